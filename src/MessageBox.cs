/*
 * Drives a modal message dialog built from an existing page tree, whose parts are found by child
 * names such as Message, Yes, No, YesSlash, NoSlash and OK. The Show overloads set up either a
 * yes/no or an OK-only layout and store the callbacks and arguments. While the dialog is shown,
 * Update reads input: it toggles the choice and, on confirm, calls the disappear delegate supplied
 * by the owner. DisappeareOver hides the box and fires the callback that matches the layout and
 * selection.
 */
using System;

using Microsoft.Xna.Framework;

using com.talrerex.HurricaneXOL.Engine;

namespace GUIEngine
{
    public class MessageBox
    {
        private Control.OnPlaySound _playSound = null;

        private bool _currentIsYes = true;

        private string _selectSound = "";
        private string _confirmSound = "";
        private string _backSound = "";

        public delegate void DisAppear();

        private bool _show = false;

        private Object _arg = null;
        private int _intArg = 0;

        public Page _root = null;
        private Page _back = null;
        private Label _message = null;

        private Page _buttonRoot = null;
        private Label _yes = null;
        private Page _yesSlash = null;
        private Label _no = null;
        private Page _noSlash = null;
        private Page _ok = null;

        private Page _backgroundUI;


        private Control.OnEvent _yesSelect = null;
        private Control.OnEvent _noSelect = null;

        private DisAppear _disappear;

        private LabelBase.FontColorSet _selectColor;
        private LabelBase.FontColorSet _normalColor;

        public MessageBox(Page root)
        {
            _message = root.FindChild("Message", true) as Label;
            _yes = root.FindChild("Yes", true) as Label;
            _no = root.FindChild("No", true) as Label;
            _yesSlash = root.FindChild("YesSlash", true) as Page;
            _noSlash = root.FindChild("NoSlash", true) as Page;
            _back = root.FindChild("Back", true) as Page;
            _root = root;
            _ok = root.FindChild("OK", true) as Page;
            // OK must exist, since its parent is read immediately as the button container.
            _buttonRoot = _ok.Parent as Page;

            _backgroundUI = root.FindChild("MassageBoxBig_BG", true) as Page;
            
            if (_no != null)
            {
                // The colour sets that the No and Yes labels start with become the normal and
                // selected palettes that SetYes swaps between.
                _normalColor = _no.ColorSet;
            }

            if (_yes != null)
            {
                _selectColor = _yes.ColorSet;
            }
        }

        public Control.OnPlaySound SoundPlayEventHanlder
        {
            get
            {
                return _playSound;
            }
            set
            {
                _playSound = value;
            }
        }

        public string SoundSelect
        {
            get
            {
                return _selectSound;
            }
            set
            {
                _selectSound = value;
            }
        }

        public string SoundConfirm
        {
            get
            {
                return _confirmSound;
            }
            set
            {
                _confirmSound = value;
            }
        }
        public void Show(string message, bool defaultYes, Control.OnEvent yesEvent, Control.OnEvent noEvent, Object arg, int intArg)
        {
            _message.Text = message;

            SetYes(defaultYes);

            _show = true;
            _yesSelect = yesEvent;
            _noSelect = noEvent;
            _arg = arg;
            _intArg = intArg;

            _yes.Visible = true;
            _no.Visible = true;
            _ok.Visible = false;
        }

        private void SetYes(bool yes)
        {
            // The slash marker and the selected colours follow the current choice; both slash
            // pages and both labels must exist for this.
            _currentIsYes = yes;

            if (yes)
            {
                _yesSlash.Visible = true;
                _noSlash.Visible = false;

                _no.ColorSet = _normalColor;
                _yes.ColorSet = _selectColor;
            }
            else
            {
                _noSlash.Visible = true;
                _yesSlash.Visible = false;

                _no.ColorSet = _selectColor;
                _yes.ColorSet = _normalColor;
            }
        }

        public void Show(string message, Control.OnEvent okEvent, Object arg, int intArg)
        {
            _message.Text = message;
            // In the OK layout both slash markers are hidden, which DisappeareOver uses to fire
            // the OK callback stored in _yesSelect.
            _noSlash.Visible = false;
            _yesSlash.Visible = false;
            _yes.Visible = false;
            _no.Visible = false;
            _ok.Visible = true;

            _show = true;
            _yesSelect = okEvent;
            _noSelect = null;
            _arg = arg;
            _intArg = intArg;
        }

        /// <summary>
        /// Only stores the callback and arguments and shows the box. The message text and button
        /// visibility keep whatever state they had before.
        /// </summary>
        public void ShowBig(Control.OnEvent okEvent, Object arg, int intArg)
        {
            _yesSelect = okEvent;
            _show = true;
            _arg = arg;
            _intArg = intArg;
        }

        public bool IsShow
        {
            set
            {
                _show = value;
            }
            get
            {
                return _show;
            }
        }

        public void DisappeareOver()
        {

            IsShow = false;

            // If neither slash page exists there is no yes/no choice, so the yes or OK callback
            // fires.
            if (_yesSlash == null && _noSlash == null)
            {
                if (_yesSelect != null)
                {
                    _yesSelect(null, _arg, _intArg);
                }
            }
            else if (_yesSlash.Visible || _noSlash.Visible)
            {
                // A visible slash means the yes/no layout, so the callback for the current
                // selection fires, always with a null sender.
                if (_currentIsYes && _yesSelect != null)
                {
                    _yesSelect(null, _arg, _intArg);
                }

                if (!_currentIsYes && _noSelect != null)
                {
                    _noSelect(null, _arg, _intArg);
                }
            }
            else
            {
                // Both slashes hidden means the OK layout, whose callback sits in _yesSelect.
                if (_yesSelect != null)
                {
                    _yesSelect(null, _arg, _intArg);
                }
            }
        }

        public void Update(float deltaTime, com.talrerex.HurricaneXOL.Engine.IGameInput gameInput)
        {
            if (!_show)
            {
                return;
            }

            // Left or Right toggles the choice only in the yes/no layout; either key flips between
            // the two states.
            if (!_ok.Visible)
            {
                if (gameInput.GetKeyPressed(InputKey.Left) || gameInput.GetKeyPressed(InputKey.Right))
                {
                    SetYes(!Yes);

                    if (SoundPlayEventHanlder != null && SoundSelect != "")
                    {
                        SoundPlayEventHanlder(null, SoundSelect, _intArg);
                    }
                }
            }

            // Fire2 or Start confirms. Input is cleared first, then the owner's disappear delegate
            // runs; it must be assigned through disappear beforehand, because it is called
            // directly.
            if (gameInput.GetKeyPressed(InputKey.Fire2) || gameInput.GetKeyPressed(InputKey.Start))
            {
                gameInput.Clear();
                _disappear();

                if (SoundPlayEventHanlder != null && SoundConfirm != "")
                {
                    SoundPlayEventHanlder(null, SoundConfirm, _intArg);
                }
            }

            // In the yes/no layout, Fire3 forces No and then dismisses like a confirm, so
            // DisappeareOver fires the no callback.
            if (gameInput.GetKeyPressed(InputKey.Fire3) && !_ok.Visible)
            {
                gameInput.Clear();
                SetYes(false);
                _disappear();

                if (SoundPlayEventHanlder != null && SoundConfirm != "")
                {
                    SoundPlayEventHanlder(null, SoundConfirm, _intArg);
                }
            }
        }

        public bool Yes
        {
            get
            {
                return _currentIsYes;
            }
        }

        public void Draw(Display display, float deltaTime)
        {
            if (!_show)
            {
                return;
            }

            if (_message != null)
            {
                // The message label recomputes its text region before the tree is drawn.
                _message.UpdateTextRegion(display);
            }

            _root.Draw(display, deltaTime);
        }

        public DisAppear disappear
        {
            set
            {
                _disappear = value;
            }
        }

        public Page BigbackgroundUI
        {
            get
            {
                return _backgroundUI;
            }
        }
    }
}
