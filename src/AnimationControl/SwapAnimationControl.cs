/*
 * Alternates two pages, showing one and hiding the other, and flips them every CycleTime seconds
 * until TotalTime has elapsed; then it disposes itself. CreateControl looks both pages up by name
 * anywhere under a parent and returns null if either one is missing. Start makes the original
 * first page the visible one again and restarts the swap timer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using com.talrerex.HurricaneXOL.Extensions;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl {
    public class SwapAnimationControl : AnimationControl {
        private Page _page1;
        private Page _page2;
        private Page _startPage;
        private float _swapInterval;
        private float _totalTime;

        private float _timer;
        private float _timerTotal;

        public static SwapAnimationControl CreateControl(Page parent, String target1, String target2, float cycleTime, float totalTime) {
            Page page1 = parent.FindChild(target1, true);
            Page page2 = parent.FindChild(target2, true);
            if (page1 == null || page2 == null) {
                return null;
            }
            return new SwapAnimationControl(page1, page2, cycleTime, totalTime);
        }

        public SwapAnimationControl(Page p1, Page p2, float cycleTime, float totalTime) : base(totalTime, cycleTime) {
            _startPage = p1;
            _page1 = p1;
            _page2 = p2;
            _swapInterval = cycleTime;
            _totalTime = totalTime;
        }

        public override void Start() {
            if (_page1 != _startPage) {
                // Interlocked.Exchange stores _page1 into _page2 and returns the old _page2, so
                // this single line swaps the two fields.
                _page1 = Interlocked.Exchange(ref _page2, _page1);
            }
            _page1.Visible = true;
            _page2.Visible = false;
            _timer = 0f;
        }

        public override void Stop() {
        }

        protected override void UpdateImpl(float dt) {
            _timer += dt;
            // Start does not reset _timerTotal, so the TotalTime limit counts from this instance's
            // first update.
            _timerTotal += dt;
            // A TotalTime of zero or less means the swapping never stops by itself.
            if (_timerTotal > _totalTime && _totalTime > 0f){
                Trace.WriteLine("just for test purpose");
                Dispose();
                return;
            }
            if (_timer > _swapInterval) {
                _page1 = Interlocked.Exchange(ref _page2, _page1);
                _page1.Visible = true;
                _page2.Visible = false;

                // Subtracting rather than zeroing keeps the overshoot. With interval 0.5 and timer
                // 0.52, the next swap comes 0.48 s later. At most one swap happens per update,
                // however large dt is.
                _timer -= _swapInterval;
            }
        }
    }
    
}
