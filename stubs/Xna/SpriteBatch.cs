// Stand-in for XNA 3.1's SpriteBatch, Texture2D and SpriteFont. It draws nothing: each draw is
// recorded on the GraphicsDevice, as XNA would draw it. A Deferred batch (the default) applies its
// blend states and its own shader at End, where its draws are recorded with technique -1; an
// Immediate one applies them at Begin and records each draw at once, under any states and effect
// pass set after Begin.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D
    {
        private string _name;
        private int _width;
        private int _height;

        internal Texture2D(string name, int width, int height)
        {
            _name = name;
            _width = width;
            _height = height;
        }

        public string Name { get { return _name; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
    }

    /// <summary>A loaded sprite font; the stand-in measures and draws nothing with it.</summary>
    public class SpriteFont
    {
    }

    public class SpriteBatch
    {
        private GraphicsDevice _device;
        private bool _begun;
        private SpriteBlendMode _blendMode;
        private SpriteSortMode _sortMode;
        private List<DrawRecord> _deferred = new List<DrawRecord>();

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            _device = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get { return _device; } }

        public void Begin(SpriteBlendMode blendMode)
        {
            Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);
        }

        /// <summary>
        /// stateMode is ignored here, whereas XNA's SaveStateMode.SaveState restores the device
        /// states at End.
        /// </summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (_begun)
            {
                throw new InvalidOperationException("Begin cannot be called again until End has been called.");
            }
            _begun = true;
            _blendMode = blendMode;
            _sortMode = sortMode;
            if (sortMode == SpriteSortMode.Immediate)
            {
                ApplyStates();
            }
        }

        public void End()
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before End.");
            }
            _begun = false;
            if (_sortMode == SpriteSortMode.Deferred)
            {
                ApplyStates();
                foreach (DrawRecord record in _deferred)
                {
                    record.Viewport = _device.Viewport;
                    _device.Records.Add(record);
                }
                _deferred.Clear();
            }
        }

        private void ApplyStates()
        {
            _device.RenderState.AlphaBlendEnable = _blendMode != SpriteBlendMode.None;
            _device.RenderState.SourceBlend = Blend.SourceAlpha;
            _device.RenderState.DestinationBlend = _blendMode == SpriteBlendMode.Additive ? Blend.One : Blend.InverseSourceAlpha;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0, new Vector2(), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0, new Vector2(), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }
            // origin and layerDepth are not recorded, so they change nothing here; XNA places and
            // rotates the sprite around origin and sorts by layerDepth in its depth sort modes.
            DrawRecord record = Record("Draw");
            record.Texture = texture.Name;
            record.Destination = destinationRectangle;
            record.Source = sourceRectangle;
            record.Color = color;
            record.Rotation = rotation;
            record.Effects = effects;
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            // spriteFont is neither checked nor read, so a null font is recorded like any other;
            // XNA's DrawString throws ArgumentNullException for a null font.
            DrawRecord record = Record("DrawString");
            record.Text = text;
            record.Destination = new Rectangle((int)position.X, (int)position.Y, 0, 0);
            record.Color = color;
        }

        private DrawRecord Record(string call)
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before " + call + ".");
            }
            if (_sortMode == SpriteSortMode.Immediate)
            {
                return _device.Record(call);
            }
            DrawRecord record = new DrawRecord();
            record.Call = call;
            record.Technique = -1;
            _deferred.Add(record);
            return record;
        }
    }
}
