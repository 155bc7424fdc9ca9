/*
 * Blinks a page's Visible flag while the animation runs and leaves it at the target value once
 * TotalTime has passed. The constructor shows the start state at once and Revert puts it back;
 * Start and Stop change nothing.
 */
using System;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// Visble属性动画控制类。
    /// visible属性值的改变采用使用正余弦函数控制，
    /// 余弦函数结果负数则设置为目标可见属性的相反值,
    /// 余弦函数结果的正数部分，则设置为目标的可见属性。
    /// </summary>
    public class VisibleAnimationControl : AnimationControl
    {
        Page _page;
        bool _startVisible, _targetVisible;

        float _currenttime;
        public VisibleAnimationControl(Page thepage, 
                                        bool startVisible, 
                                        bool targetVisible,float time,float cycleTime)
            : base(time,cycleTime)
        {
            _page = thepage;
            thepage.Visible = startVisible;
            _startVisible = startVisible;
            _targetVisible = targetVisible;
            _currenttime = 0;
        }

        #region AnimationControl 成员

        public override void Start()
        {
            //do nothing 动画开始函数暂时不使用
        }

        public override void Stop()
        {
            //do nothing 中断动画暂时不使用
        }

        protected override void UpdateImpl(float deltatime)
        {
            _currenttime += deltatime;
            
            // With a TotalTime of zero or less, the blinking never stops.
            if (_currenttime > TotalTime && TotalTime > 0.0f)
            {
                Dispose();
                _page.Visible = _targetVisible;
                return;
            }

            

            // sin(t/CycleTime·π/2) is zero or positive for t in [0, 2·CycleTime] and negative for
            // the next 2·CycleTime; so with CycleTime 0.5 the target state shows for the first
            // second and the opposite for the next.
            float result = (float)(Math.Sin(_currenttime / CycleTime * Math.PI / 2));
            if (result < 0)
            {
                _page.Visible = !_targetVisible;
            }
            else
            {
                _page.Visible = _targetVisible;
            }
        }

        public override void Revert()
        {
            _page.Visible = _startVisible;
        }

        #endregion
    }
}
