/*
 * Drives a page's Alpha along a raised sine curve from a start value toward a target. The page is
 * written on every update and is left at the target once TotalTime passes. The constructor applies
 * the start value at once. Stop and the time-out both dispose and then force the target, and
 * Revert restores the start.
 */
using System;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// Alpha通道动画控制器。
    /// Alpha通道采使用整余弦值控制变化。
    /// </summary>
    public class AlphaAnimationControl : AnimationControl
    {
        private Page _page;
        private byte _startAlpha;
        private byte _targetAlpha;

        private float _currenttime;
        public AlphaAnimationControl(Page thepage,
                                        byte startAlpha,
                                        byte targetAlpha,
                                        float time,float cycleTime)
            : base(time,cycleTime)
        {
            _page = thepage;
            _page.Alpha = startAlpha;
            _startAlpha = startAlpha;
            _targetAlpha = targetAlpha;
            _currenttime = 0;
        }

        #region AnimationControl 成员

        public override void Start()
        {
            //do nothing 动画开始函数暂时不使用
        }

        public override void Stop()
        {
            Dispose();
            _page.Alpha = _targetAlpha;
        }

        protected override void UpdateImpl(float deltatime)
        {
            _currenttime += deltatime;
            // A TotalTime of zero or less never ends, so the alpha keeps swinging back and forth.
            if (_currenttime > TotalTime && TotalTime > 0.0f)
            {
                Dispose();
                _page.Alpha = _targetAlpha;
                return;
            }
            // The factor (1 + sin(t/CycleTime·π/2 − π/2))/2 is 0 at t=0, 0.5 at t=CycleTime and 1
            // at 2·CycleTime, then swings back; e.g. 0→255 at t=CycleTime gives 127.
            _page.Alpha = (byte)(_startAlpha + (_targetAlpha - _startAlpha)
                * ((1 + Math.Sin(_currenttime / CycleTime * Math.PI / 2 - Math.PI / 2)) * 0.5));
        }

        public override void Revert()
        {
            _page.Alpha = _startAlpha;
        }

        #endregion

    }
}
