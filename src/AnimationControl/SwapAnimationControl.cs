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
        private float _deltaTime;
        private float _totalTime;

        private float _timer;
        private float _timerTotal;

        public static SwapAnimationControl CreateControl(Page p, String p1, String p2, float dt, float totalTime) {
            Page page1 = p.FindChild(p1, true);
            Page page2 = p.FindChild(p2, true);
            if (page1 == null || page2 == null) {
                return null;
            }
            return new SwapAnimationControl(page1, page2, dt, totalTime);
        }

        public SwapAnimationControl(Page p1, Page p2, float dt, float totalTime) : base(totalTime, dt) {
            _startPage = p1;
            _page1 = p1;
            _page2 = p2;
            _deltaTime = dt;
            _totalTime = totalTime;
        }

        public override void Start() {
            if (_page1 != _startPage) {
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
            _timerTotal += dt;
            if (_timerTotal > _totalTime && _totalTime > 0f){
                Trace.WriteLine("just for test purpose");
                Dispose();
                return;
            }
            if (_timer > _deltaTime) {
                _page1 = Interlocked.Exchange(ref _page2, _page1);
                _page1.Visible = true;
                _page2.Visible = false;

                _timer -= _deltaTime;
            }
        }
    }
    
}
