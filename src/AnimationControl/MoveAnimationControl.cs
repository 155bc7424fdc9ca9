/*
 * Moves a Page from a start point toward a target point with a sine ease-in curve. The constructor
 * places the page at the start. Each UpdateImpl call advances the elapsed time and recomputes Left
 * and Top. Once a positive TotalTime is passed, it clamps the time, fires the arrival callback and
 * disposes itself.
 */
using Microsoft.Xna.Framework;
using System;

namespace GUIEngine.AnimationControl
{
    public class MoveAnimationControl : AnimationControl
    {
        Page _page;

        Point _startposition;
        Point _targetposition;
        OnmoveArrived _onArrived;

        float _currenttime;

        public MoveAnimationControl(Page thepage, Point startposition, Point targetposition, float time, float cycletime, OnmoveArrived onArrived)
            : base(time, cycletime)
        {
            _page = thepage;
            _page.Left = startposition.X;
            _page.Top = startposition.Y;
            _onArrived = onArrived;
            _startposition = startposition;
            _targetposition = targetposition;
            _currenttime = 0.0f;
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            if (_onArrived != null)
            {
                _onArrived();
            }
        }

        //now, we always use a sin curve function to mimic normal human's move style.
        protected override void UpdateImpl(float deltatime)
        {
            _currenttime += deltatime;
            // With a TotalTime of zero or less this branch never runs, so the movement keeps going
            // until something else stops it.
            if (_currenttime > TotalTime && TotalTime > 0)
            {
                _currenttime = TotalTime;
                if (_onArrived != null)
                {
                    _onArrived();
                }
                Dispose();
            }

            // The progress factor is 1 + sin(t/CycleTime·π/2 − π/2), which is 0 at t=0 and 1 at
            // t=CycleTime. For example, start X 0, target X 100, CycleTime 2 and t 1 give 1 +
            // sin(−π/4) ≈ 0.293, so X ≈ 29.
            int newx = Convert.ToInt32(_startposition.X + (_targetposition.X - _startposition.X) * (1.0 + Math.Sin((_currenttime / CycleTime) * Math.PI / 2 - Math.PI / 2)));
            int newy = Convert.ToInt32(_startposition.Y + (_targetposition.Y - _startposition.Y) * (1.0 + Math.Sin((_currenttime / CycleTime) * Math.PI / 2 - Math.PI / 2)));
            _page.Left = newx;
            _page.Top = newy;
        }

        public override void Revert()
        {
            _page.Left = _startposition.X;
            _page.Top = _startposition.Y;
        }

        public delegate void OnmoveArrived();
    }
}
