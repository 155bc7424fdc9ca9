/*
 * Animates a page's color from a start color toward a target color along a sine-eased curve. It
 * snaps to the target and disposes itself once a positive total time has passed, or when Stop is
 * called.
 */
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GUIEngine.AnimationControl {
    public class ColorAnimationControl : AnimationControl {
        Page _page;
        Color _startColor;
        Color _targetColor;
        float _currenttime;
        public ColorAnimationControl(Page thepage, Color startColor, Color targetColor, float time, float cycletime)
            : base(time, cycletime) {
            _page = thepage;
            // The page shows the start color as soon as the control is built, before any update
            // runs.
            thepage.Color = startColor;
            _startColor = startColor;
            _targetColor = targetColor;
            _currenttime = 0.0f;
        }

        public override void Start() {
        }

        public override void Stop() {
            Dispose();
            _page.Color = _targetColor;
        }

        protected override void UpdateImpl(float deltatime) {
            _currenttime += deltatime;
            // A total time of zero or less never ends here, so the color keeps oscillating until
            // Stop is called.
            if (_currenttime > TotalTime && TotalTime > 0) {
                Dispose();
                _page.Color = _targetColor;
                return;
            }

            // With x = elapsed / CycleTime, t = (1 + sin(x·π/2 − π/2)) / 2. x=0 gives 0, x=1 gives
            // 0.5, x=2 gives 1 and x=4 returns to 0, so reaching the target takes two cycle times.
            float t = (float)((1.0f + Math.Sin(_currenttime / CycleTime * Math.PI / 2.0f - Math.PI / 2.0f)) * 0.5f);
            _page.Color = Page.LerpColor(_startColor, _targetColor, t);
        }

        public override void Revert() {
            _page.Color = _startColor;
        }
    }
}
