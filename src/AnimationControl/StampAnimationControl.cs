/*
 * Plays a stamp effect on a label. Over CycleTime it fades the label in from fully transparent and
 * shrinks its font from five times the target size down to the target size. Once TotalTime has
 * passed it disposes itself and fires the stamp callback. The constructor zeroes alpha so the
 * label is hidden before the first update.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using com.talrerex.HurricaneXOL.Extensions;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl {
    public class StampAnimationControl : AnimationControl {
        public delegate void OnStamp();
        private OnStamp _onStamp;
        private Label _page;
        private Rectangle _targetposition;

        private float _passedtime;
        private int _targetfontsize;

        private Point _targetPosition;

        public StampAnimationControl(Label thelabel, Point targetposition, int targetfontsize, float totaltime, float cycletime,OnStamp onStamp) : base(totaltime, cycletime) {
            _page = thelabel;
            _onStamp = onStamp;
            thelabel.Alpha = 0;
            _targetPosition = targetposition;
            _targetfontsize = targetfontsize;
        }

        public override void Start() {
        }

        public override void Stop() {
        }

        protected override void UpdateImpl(float deltatime) {
            // On the finishing frame the time is clamped, the control is disposed and the callback
            // runs before the last alpha and size are written, so that frame still lands on the
            // end values.
            _passedtime += deltatime;
            if(_passedtime>=TotalTime){
                _passedtime = TotalTime;
                Dispose();
                if(_onStamp!=null){
                    _onStamp();
                }
            }
            UpdateAlpha();
            UpdateSize();
        }

        void UpdateAlpha() {
            // Example: with CycleTime 1 and t=0.5, cos(π/4)≈0.707 gives alpha 255*0.293≈75. From
            // t=CycleTime onward the angle is π/2 and alpha rounds to 255.
            _page.Alpha = Convert.ToByte(255 * (1-Math.Cos(Math.Min(_passedtime, CycleTime)/CycleTime*Math.PI/2)));
        }

        void UpdateSize() {
            // Font size is target*(1 + 4cos): a target of 20 starts at 100, is about 77 at half of
            // CycleTime and settles at 20.
            _page.FontSize = Convert.ToInt32(_targetfontsize * 4 * Math.Cos(Math.Min(_passedtime, CycleTime) / CycleTime * Math.PI / 2) + _targetfontsize);
        }
    }
    
}
