/*
 * Builds a menu out of Label items that the user moves through with Up/Down or Left/Right keys and
 * confirms with an Enter key. Each item carries an enabled flag and enter, leave and select
 * callbacks; movement skips disabled items and can wrap around. Each frame, Update counts down any
 * disable time. If the menu is focused, enabled and not disabled, it eases the optional per-item
 * animation values, moves the selection and handles confirm. It then recolours the items with a
 * pulsing colour for the selection, calls UpdateEvent, and finally runs the base update. A hint
 * label, if one is set, shows the selected item's UserProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using GUIEngine;
using Microsoft.Xna.Framework;
using com.talrerex.HurricaneXOL.Extensions;
using Microsoft.Xna.Framework.Input;
using com.talrerex.HurricaneXOL.Engine;

namespace GUIEngine {
    public class TextMenu : ControlBase{
        /// <summary>
        /// One menu entry: the label shown, its select, enter and leave callbacks, and whether it
        /// can be chosen. Disabled entries are skipped by movement and drawn in DisableColor.
        /// </summary>
        public class SubItem {
            public Label item;
            public Control.OnEvent onSelect;
            public Control.OnEvent onEnter;
            public Control.OnEvent onLeave;
            public bool enabled;
        }
        public enum MenuMode{
            Vertical, Horizental
        }
        /// <summary>
        /// Runs at the end of each Update with the menu and the current selection, after input and
        /// colours have been handled.
        /// </summary>
        public delegate void OnUpdate(Control sender, int selectIndex, float deltaTime, IGameInput gameInput);

        private OnUpdate _update;
        /// <summary>
        /// Per-item animation values, null until EnableAnimation is called. Each current value
        /// moves toward its target: 1 for the selected item, 0 otherwise.
        /// </summary>
        private float[] _currentAnimDatas;
        private float[] _targetAnimDatas;
        private float _animSpeedFactor;
        private MenuMode _mode = MenuMode.Vertical;
        private bool _roundMove = true;
        private List<SubItem> _subItems = new List<SubItem>();
        private int _currentSelection = -1;
        private bool _autoColorControl = true;
        private float _animSpeed = 1;
        private float _disableTime;
        private LabelBase.FontColorSet _selectColor0;
        private LabelBase.FontColorSet _selectColor1;
        private LabelBase.FontColorSet _normalColor;
        private LabelBase.FontColorSet _disableColor;
        private float _animAngle = 0f;

        private Label _hintLabel = null;

        public OnUpdate UpdateEvent {
            get { return _update; }
            set { _update = value; }
        }

        public void EnableAnimation(float speedFactor) {
            // The arrays are sized to ItemCount at this moment, so this must be called after all
            // items are added. Every Update marks the current selection's target as 1 again
            // through SetSelection.
            _currentAnimDatas = new float[ItemCount];
            _targetAnimDatas = new float[ItemCount];
            for (int i = 0; i < _currentAnimDatas.Length; i++) {
                _currentAnimDatas[i] = _targetAnimDatas[i] = 0f;
            }
            _animSpeedFactor = speedFactor;
        }

        public float[] AnimDatas {
            get { return _currentAnimDatas; }
        }

        public TextMenu() {
            // _selectColor1 starts equal to _selectColor0, so the selected item shows a steady
            // yellow until SelectColor1 is changed.
            _normalColor.Init(Color.White, Color.White, Color.White, Color.Black);
            _selectColor0.Init(Color.Yellow, Color.Yellow, Color.White, Color.Black);
            _selectColor1 = _selectColor0;
            _disableColor.Init(Color.Gray, Color.Gray, Color.White, Color.Black);
        }

        public MenuMode Mode {
            get {
                return _mode;
            }
            set {
                _mode = value;
            }
        }

        public bool RoundMove {
            get {
                return _roundMove;
            }
            set {
                _roundMove = value;
            }
        }

        public Label GetLabel(int index) {
            return _subItems[index].item;
        }

        /// <summary>
        /// Every call runs SetSelection(0) without sound. The selection therefore moves back to
        /// item 0 and fires the leave and enter callbacks, unless it is already 0.
        /// </summary>
        public void AddSubItem(Label item, OnEvent onEnter, OnEvent onLeave, OnEvent onSelect) {
            SubItem si = new SubItem();
            si.item = item;
            si.onEnter = onEnter;
            si.onLeave = onLeave;
            si.onSelect = onSelect;
            si.enabled = true;
            _subItems.Add(si);
            SetSelection(0, false, false);
        }

        public SubItem GetSubItem(int index) {
            return _subItems[index];
        }

        public void SetEnable(int itemIndex, bool enabled) {
            // A negative index applies the flag to every item.
            if (itemIndex < 0) {
                for (int i = 0; i < _subItems.Count; i++) {
                    _subItems[i].enabled = enabled;
                }
            } else {
                _subItems[itemIndex].enabled = enabled;
            }
        }

        public int SetEnable(string itemName, bool enabled) {
            // Returns -1 after changing all items for an empty name. Otherwise it returns the
            // index of the first item with that name, or -2 when none matches.
            if (itemName == "") {
                for (int i = 0; i < _subItems.Count; i++) {
                    _subItems[i].enabled = enabled;
                }
                return -1;
            }
            for (int i = 0; i < _subItems.Count; i++) {
                if (_subItems[i].item.Name == itemName) {
                    _subItems[i].enabled = enabled;
                    return i;
                }
            }
            return -2;
        }

        protected override void OnFocus() {
            // Moves forward from the current selection past disabled items, wrapping when
            // RoundMove is set and otherwise stopping at the last item, for at most ItemCount
            // tries. The index changes directly, so no sound, onEnter or onLeave fires. It needs
            // at least one item, because the selection is -1 before that. Example: with 3 items,
            // item 2 disabled and selected, the selection wraps to 0.
            for (int i = 0; !_subItems[_currentSelection].enabled && i < _subItems.Count; i++) {
                _currentSelection++;
                if (_currentSelection < 0) {
                    _currentSelection = _roundMove ? _currentSelection + _subItems.Count : 0;
                } else if (_currentSelection >= _subItems.Count) {
                    _currentSelection = _roundMove ? _currentSelection - _subItems.Count : _subItems.Count - 1;
                }
            }
            UpdateHint();
            base.OnFocus();
        }

        public void Disable(float time) {
            // Blocks input handling and animation steps for time seconds; Update counts it down.
            _disableTime = time;
        }

        public int CurrentSelection {
            get {
                return _currentSelection;
            }
        }

        public Label GetCurrentSelectLabel() {
            if (_currentSelection < 0) {
                return null;
            }
            return _subItems[_currentSelection].item;
        }

        public override void Update(float deltaTime, IGameInput gameInput) {
            // The countdown runs even while the menu is unfocused.
            if (_disableTime > 0) {
                _disableTime -= deltaTime;
            }
            if (IsFocus && Enabled && _disableTime <= 0) {

                // Values step toward their target by deltaTime*speedFactor and are clamped, so
                // they never overshoot: 0.95 moving toward 1 with dt 0.016 and factor 10 becomes
                // 1, not 1.11.
                if (_targetAnimDatas != null) {
                    for (int i = 0; i < ItemCount; i++) {
                        if (_currentAnimDatas[i] > _targetAnimDatas[i]) {
                            _currentAnimDatas[i] = Math.Max(_currentAnimDatas[i] - deltaTime * _animSpeedFactor, _targetAnimDatas[i]);
                        } else if (_currentAnimDatas[i] < _targetAnimDatas[i]) {
                            _currentAnimDatas[i] = Math.Min(_currentAnimDatas[i] + deltaTime * _animSpeedFactor, _targetAnimDatas[i]);
                        }
                    }
                }
                int newSelection = _currentSelection;

                int amount = 0;
                switch (_mode) {
                    // Up or Left wins when both keys of its pair are pressed.
                    case MenuMode.Vertical:
                        if (gameInput.GetKeyPressed(GameKeys.Up)) {
                            amount = -1;
                        } else if (gameInput.GetKeyPressed(GameKeys.Down)) {
                            amount = 1;
                        }
                        break;
                    case MenuMode.Horizental:
                        if (gameInput.GetKeyPressed(GameKeys.Left)) {
                            amount = -1;
                        } else if (gameInput.GetKeyPressed(GameKeys.Right)) {
                            amount = 1;
                        }
                        break;
                }
                
                int triedTime = 0;
                // Runs at least once. With 4 items, stepping back from 0 gives -1, which becomes 3
                // when RoundMove is set and 0 otherwise. Disabled items are passed by repeating
                // the move, and after ItemCount tries the last candidate is kept even if it is
                // disabled. With no key pressed the selection stays put.
                do {
                    newSelection += amount;
                    if (newSelection < 0) {
                        newSelection = _roundMove ? newSelection + _subItems.Count : 0;
                    } else if (newSelection >= _subItems.Count) {
                        newSelection = _roundMove ? newSelection - _subItems.Count : _subItems.Count - 1;
                    }
                    triedTime++;
                } while (!_subItems[newSelection].enabled && triedTime < _subItems.Count);
                
                // Called every frame; the sound and the callbacks fire only when the index
                // actually changed.
                SetSelection(newSelection, true, false);

                if (gameInput.GetKeyPressed(GameKeys.EnterButton) || gameInput.GetKeyPressed(GameKeys.Enter)) {
                    // Only an item with an onSelect handler reacts. Input is cleared, then the
                    // confirm sound plays with the index, then onSelect runs.
                    if (_subItems[_currentSelection].onSelect != null) {
                        gameInput.Clear();
                        if(SoundConfirm!="" && SoundPlayEventHanlder!=null){
                            SoundPlayEventHanlder.Invoke(this, SoundConfirm, _currentSelection);
                        }
                        _subItems[_currentSelection].onSelect.Invoke(this, _subItems[_currentSelection].item, _currentSelection);
                    }
                }
            }

            // Colours are updated even while the menu is unfocused or timed out.
            if (_autoColorControl) {
                // The angle grows by π*_animSpeed per second, so one pulse takes 2/_animSpeed
                // seconds. The factor 0.5+0.5·sin(angle) runs from 0 to 1 and back; SetSelection
                // sets the angle to -π/2, so a new selection starts at SelectColor0.
                _animAngle += MathHelper.Pi * deltaTime * _animSpeed;
                if (_animAngle >= MathHelper.TwoPi) {
                    _animAngle -= MathHelper.TwoPi;
                }
                float factor = (float)Math.Sin(_animAngle) * 0.5f + 0.5f;
                for (int i = 0; i < _subItems.Count; i++) {
                    if (i == _currentSelection) {
                        _subItems[i].item.ColorSet = LabelBase.FontColorSet.Lerp(ref _selectColor0, ref _selectColor1, factor);
                    } else {
                        _subItems[i].item.ColorSet = _subItems[i].enabled ? _normalColor : _disableColor;
                    }
                }
            }

            if (_update != null) {
                _update(this, _currentSelection, deltaTime, gameInput);
            }
            // The base update handles the back key and the children, and returns early when
            // Enabled is false.
            base.Update(deltaTime, gameInput);
        }

        /// <summary>
        /// select must be a valid index. With resetColorImmediately, colours and animation values
        /// are set now instead of being eased by Update. When the index changes, the old item's
        /// onLeave runs before the new item's onEnter, and CurrentSelection still returns the old
        /// index during both.
        /// </summary>
        public void SetSelection(int select, bool playSound,bool resetColorImmediately) {
            if (resetColorImmediately) {
                _subItems[select].item.ColorSet = SelectColor0;
            }
            if (_targetAnimDatas != null && select >= 0) {
                _targetAnimDatas[select] = 1f;
                if (resetColorImmediately) {
                    _currentAnimDatas[select] = 1f;
                }
            }
            if (select != _currentSelection) {
                if (_targetAnimDatas != null && _currentSelection >= 0) {
                    _targetAnimDatas[_currentSelection] = 0f;
                    if (resetColorImmediately) {
                        _currentAnimDatas[_currentSelection] = 0f;
                    }
                }
                if (SoundSelect != "" && SoundPlayEventHanlder != null) {
                    if (playSound) {
                        SoundPlayEventHanlder(this, SoundSelect, select);
                    }
                }

                if (_currentSelection >= 0) {
                    if (resetColorImmediately) {
                        _subItems[_currentSelection].item.ColorSet = NormalColor;
                    }
                    if (_subItems[_currentSelection].onLeave != null) {
                        _subItems[_currentSelection].onLeave.Invoke(this, _subItems[_currentSelection].item, _currentSelection);
                    }
                }
                if (_subItems[select].onEnter != null) {
                    _subItems[select].onEnter.Invoke(this, _subItems[select].item, select);
                }
                _currentSelection = select;
                _animAngle = -MathHelper.PiOver2;
                UpdateHint();
            }
        }

        private void UpdateHint() {
            // Does nothing without a hint label or before any item exists; otherwise it copies the
            // selected label's UserProperty into the hint.
            if (_hintLabel == null || _currentSelection < 0) {
                return;
            }
            _hintLabel.Text = _subItems[_currentSelection].item.UserProperty;
        }

        public int ItemCount {
            get {
                return _subItems.Count;
            }
        }

        public bool AutoColorControl {
            get {
                return _autoColorControl;
            }
            set {
                _autoColorControl = value;
            }
        }

        public LabelBase.FontColorSet SelectColor0 {
            get {
                return _selectColor0;
            }
            set {
                _selectColor0 = value;
            }
        }

        public LabelBase.FontColorSet SelectColor1 {
            get {
                return _selectColor1;
            }
            set {
                _selectColor1 = value;
            }
        }

        public bool IsEnable(int index) {
            return _subItems[index].enabled;
        }

        public LabelBase.FontColorSet NormalColor {
            get {
                return _normalColor;
            }
            set {
                _normalColor = value;
            }
        }

        public LabelBase.FontColorSet DisableColor {
            get {
                return _disableColor;
            }
            set {
                _disableColor = value;
            }
        }

        /// <summary>
        /// Sets the speed of the colour pulse, not the rate passed to EnableAnimation.
        /// </summary>
        public float AnimSpeedFactor {
            get {
                return _animSpeed;
            }
            set {
                _animSpeed = value;
            }
        }

        public Label HintLabel {
            get {
                return _hintLabel;
            }
            set {
                _hintLabel = value;
            }
        }
    }
}
