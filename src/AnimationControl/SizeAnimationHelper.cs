/*
 * Describes a size animation by a start size and a target size, round-trips both through a
 * tab-separated parameter string, and builds a SizeAnimationControl for a page. TotalTime and
 * CycleTime come from AnimationHelperBase.
 */
using System;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl
{
    public class SizeAnimationHelper : AnimationHelperBase {
        public const String TypeName = "Size";
        public Point StartSize { get; set; }
        public Point TargetSize { get; set; }
        protected override AnimationControl CreateControlImpl(Page target) {
            // No arrival callback is passed, so the control just disposes itself when it finishes.
            return new SizeAnimationControl(target, StartSize, TargetSize, TotalTime, CycleTime, null);
        }
        public override String ToString() {
            return string.Format("Change Size - {0}", Target);
        }
        protected override bool IsValid {
            get {
                // Equal start and target sizes are reported as invalid.
                return StartSize != TargetSize;
            }
        }
        /// <summary>
        /// Only the size is restored; Left and Top keep whatever values the animation last set.
        /// </summary>
        protected override void RevertImpl(Page target) {
            target.Width = StartSize.X;
            target.Height = StartSize.Y;
        }

        public override string TypeString {
            get {
                return TypeName;
            }
        }

        protected override string GetParamStringImpl() {
            // The field order matches what ParseParamImpl reads back: start X, start Y, target X,
            // target Y.
            return String.Format("{0}\t{1}\t{2}\t{3}", StartSize.X, StartSize.Y, TargetSize.X, TargetSize.Y); 
        }

        public override bool ParseParamImpl(string[] param, int from) {
            // With fewer than four fields after from, both sizes stay unchanged and false is
            // returned. A non-numeric field makes Convert.ToInt32 throw FormatException.
            if (param.Length < from + 4) {
                return false;
            }
            int x = Convert.ToInt32(param[from]);
            int y = Convert.ToInt32(param[from + 1]);
            StartSize = new Point(x, y);
            x = Convert.ToInt32(param[from + 2]);
            y = Convert.ToInt32(param[from + 3]);
            TargetSize = new Point(x, y);
            System.Diagnostics.Trace.WriteLine(String.Format("Scale from {0} to {1}", StartSize, TargetSize));
            return true;
        }
    }
}
