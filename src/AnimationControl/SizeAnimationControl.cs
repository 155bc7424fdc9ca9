/*
 * Animates a page from a start size to an end size while keeping it centred on the point it had at
 * construction. Each update eases the size along a sine curve and shifts Left and Top by half the
 * change. When TotalTime is reached it fires the arrival callback and disposes itself. Stop jumps
 * to the end size and Revert to the start size, both centred on that stored point.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using com.talrerex.HurricaneXOL.Extensions;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl {
    public class SizeAnimationControl : AnimationControl {
        public delegate void OnSizeArrived();
        private Page _page;
        private Point _startsize;
        private Point _endsize;
        private Point _centerposition;
        private OnSizeArrived _onArrived;
        private float _currenttime;
        
        public SizeAnimationControl(Page page, Point startsize, Point endsize, float totaltime, float cycletime,OnSizeArrived onArrived) : base(totaltime, cycletime) {
            _page = page;
            _startsize = startsize;
            _endsize = endsize;
            _centerposition = new Point(page.Left + page.Width / 2, page.Top + page.Height / 2);
            _onArrived = onArrived;
        }

        public override void Start() {
        }

        public override void Stop() {
            _page.Width = _endsize.X;
            _page.Height = _endsize.Y;
            _page.Left = _centerposition.X - _endsize.X / 2;
            _page.Top = _centerposition.Y - _endsize.Y / 2;
        }

        protected override void UpdateImpl(float deltatime) {
            _currenttime += deltatime;
            // Clamping to TotalTime makes the exact equality test below true on the final frame. A
            // TotalTime of zero or less never clamps, so the animation never finishes by itself.
            if (_currenttime > TotalTime && TotalTime>0) {
                _currenttime = TotalTime;
            }
            // The factor 1 + sin(t/CycleTime*π/2 - π/2) is 0 at t=0 and 1 at t=CycleTime. Example:
            // 100 to 200 wide, CycleTime 1, t=0.5 gives sin(-π/4)≈-0.707, so the factor is 0.293
            // and the width is 129.
            int newWidth = _startsize.X + Convert.ToInt32((_endsize.X - _startsize.X) * (1 + Math.Sin(_currenttime / CycleTime * Math.PI / 2 - Math.PI / 2)));
            int newHeight = _startsize.Y + Convert.ToInt32((_endsize.Y - _startsize.Y) * (1 + Math.Sin(_currenttime / CycleTime * Math.PI / 2 - Math.PI / 2)));
            // Half the growth is taken off Left and Top so that the centre stays in place; integer
            // division rounds that half toward zero.
            _page.Left -= (newWidth - _page.Width) / 2;
            _page.Top -= (newHeight - _page.Height) / 2;
            _page.Width = newWidth;
            _page.Height = newHeight;
            if(_currenttime==TotalTime && TotalTime>0){
                if(_onArrived!=null){
                    _onArrived();
                }
                Dispose();
            }
        }

        public override void Revert() {
            _page.Width = _startsize.X;
            _page.Height = _startsize.Y;
            _page.Left = _centerposition.X - _startsize.X / 2;
            _page.Top = _centerposition.Y - _startsize.Y / 2;
        }
    }
}
