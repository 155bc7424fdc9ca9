/*
 * Base control with a parent-child tree, an enabled flag and a focus flag. Update runs down from
 * the root, and a disabled control returns at once, so its whole subtree is skipped. A focused
 * control with an OnBPressed handler reacts to the cancel or back key before its children are
 * updated in list order. Focus is held in one static field shared by every ControlBase, so
 * focusing one control clears the flag on the one focused before it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GUIEngine;
using Microsoft.Xna.Framework;
using com.talrerex.HurricaneXOL.Extensions;
using Microsoft.Xna.Framework.Input;
using com.talrerex.HurricaneXOL.Engine;
namespace GUIEngine {
    public class ControlBase : Control {
        private ControlBase _parent;
        private bool _enabled = true;
        private bool _focus = false;
        private static ControlBase _focusControl = null;
        private List<ControlBase> _children;

        public virtual void Update(float deltaTime, IGameInput gameInput) {
            if (!_enabled) {
                return;
            }
            if (IsFocus && OnBPressed != null) {
                // Input is cleared before the back sound and the handler run. The handler receives
                // null and -1 as its last two arguments.
                if (gameInput.GetKeyPressed(GameKeys.CancleButton) || gameInput.GetKeyPressed(GameKeys.Back)) {
                    gameInput.Clear();
                    if(SoundBack!="" && SoundPlayEventHanlder!=null){
                        SoundPlayEventHanlder(this, SoundBack, 0);
                    }
                    OnBPressed(this, null, -1);
                }
            }
            if (_children != null && _children.Count > 0) {
                // Count is read again on each pass, so a child added during this loop is updated
                // in the same frame.
                for (int i = 0; i < _children.Count; i++) {
                    _children[i].Update(deltaTime, gameInput);
                }
            }
        }

        public ControlBase Parent {
            get {
                return _parent;
            }
        }

        public void Focus() {
            // The previous holder loses its flag before this one gains it; OnFocus runs after both
            // changes, so an override sees IsFocus already true.
            if (_focusControl != null) {
                _focusControl._focus = false;
            }
            _focus = true;
            _focusControl = this;
            OnFocus();
        }

        public bool IsFocus {
            get {
                return _focus;
            }
        }

        public bool Enabled {
            get {
                return _enabled;
            }
            set {
                _enabled = value;
            }
        }

        /// <summary>
        /// There is no duplicate check: adding a child twice lists it twice and updates it twice
        /// per frame.
        /// </summary>
        public void AddChild(ControlBase child) {
            if (_children == null) {
                _children = new List<ControlBase>();
            }
            _children.Add(child);
            child._parent = this;
        }

        public void RemoveChild(ControlBase child) {
            if (_children == null) {
                return;
            }
            // The removed child keeps its Parent reference.
            _children.Remove(child);
        }

        protected virtual void OnFocus() {
            
        }
    }
}
