// Stand-in for XNA 3.1's Effect. It draws nothing and runs no shader: a begun pass tells the device
// which technique is in force, so that the draws record it.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect
    {
        private GraphicsDevice _device;
        private bool _begun;
        private EffectTechniqueCollection _techniques;
        private EffectParameterCollection _parameters = new EffectParameterCollection();

        internal Effect(GraphicsDevice device)
        {
            _device = device;
            _techniques = new EffectTechniqueCollection(this);
            CurrentTechnique = _techniques[0];
        }

        internal GraphicsDevice GraphicsDevice { get { return _device; } }

        public EffectTechniqueCollection Techniques { get { return _techniques; } }
        public EffectTechnique CurrentTechnique { get; set; }
        public EffectParameterCollection Parameters { get { return _parameters; } }

        public void Begin(SaveStateMode saveStateMode)
        {
            if (_begun)
            {
                throw new InvalidOperationException("The effect has already been begun.");
            }
            _begun = true;
        }

        public void End()
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before End.");
            }
            _begun = false;
        }
    }

    public class EffectTechniqueCollection
    {
        private Effect _effect;
        private List<EffectTechnique> _techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection(Effect effect)
        {
            _effect = effect;
        }

        /// <summary>
        /// Any index creates techniques on demand, each with exactly one pass; in XNA the
        /// techniques and passes are only those compiled into the effect.
        /// </summary>
        public EffectTechnique this[int index]
        {
            get
            {
                while (_techniques.Count <= index)
                {
                    _techniques.Add(new EffectTechnique(_effect, _techniques.Count));
                }
                return _techniques[index];
            }
        }
    }

    public class EffectTechnique
    {
        private EffectPass[] _passes;

        internal EffectTechnique(Effect effect, int index)
        {
            _passes = new EffectPass[] { new EffectPass(effect, index) };
        }

        public EffectPass[] Passes { get { return _passes; } }
    }

    public class EffectPass
    {
        private Effect _effect;
        private int _technique;

        internal EffectPass(Effect effect, int technique)
        {
            _effect = effect;
            _technique = technique;
        }

        /// <summary>
        /// This stub runs no shader: it only sets the device's technique index.
        /// </summary>
        public void Begin()
        {
            if (_effect.GraphicsDevice != null)
            {
                _effect.GraphicsDevice.ActiveTechnique = _technique;
            }
        }

        public void End()
        {
            if (_effect.GraphicsDevice != null)
            {
                _effect.GraphicsDevice.ActiveTechnique = -1;
            }
        }
    }

    public class EffectParameterCollection
    {
        private Dictionary<string, EffectParameter> _parameters = new Dictionary<string, EffectParameter>();

        /// <summary>
        /// Unlike XNA, which returns null for a semantic the effect lacks, this stub creates and
        /// stores a new parameter.
        /// </summary>
        public EffectParameter GetParameterBySemantic(string semantic)
        {
            EffectParameter parameter;
            if (!_parameters.TryGetValue(semantic, out parameter))
            {
                parameter = new EffectParameter();
                _parameters[semantic] = parameter;
            }
            return parameter;
        }
    }

    public class EffectParameter
    {
        private Vector4 _value;

        public void SetValue(Vector4 value)
        {
            _value = value;
        }
    }
}
