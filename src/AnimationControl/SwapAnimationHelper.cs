/*
 * Names two pages by string, round-trips the names through a tab-separated parameter string, and
 * builds a SwapAnimationControl that searches for both names under the target page.
 */
using System;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl {
    public class SwapAnimationHelper : AnimationHelperBase {
        public const String TypeName = "Swap";
        public String Target1 { get; set; }
        public String Target2 { get; set; }
        protected override AnimationControl CreateControlImpl(Page target) {
            // Returns null when either name is not found under the target.
            return SwapAnimationControl.CreateControl(target, Target1, Target2, CycleTime, TotalTime);
        }
        public override String ToString() {
            return string.Format("SwapControls - {0}, {1}", Target1, Target2);
        }
        protected override bool IsValid {
            get {
                // Two identical names are reported as invalid.
                return Target1 != Target2;
            }
        }
        /// <summary>
        /// There is nothing to restore here; the control's Start already resets which page is
        /// visible.
        /// </summary>
        protected override void RevertImpl(Page target) {
        }

        public override string TypeString {
            get {
                return TypeName;
            }
        }

        protected override string GetParamStringImpl() {
            return String.Format("{0}\t{1}", Target1, Target2);
        }

        public override bool ParseParamImpl(string[] param, int from) {
            // Takes the two fields after from as names, untrimmed; fewer than two fields returns
            // false and leaves the names unchanged.
            if (param.Length < from + 2) {
                return false;
            }
            Target1 = param[from];
            Target2 = param[from + 1];
            return true;
        }
    }
}
