/*
 * Holds a target position and font size for a stamp animation and round-trips them through a
 * tab-separated parameter string. It creates a StampAnimationControl only when the target page is
 * a Label.
 */
using System;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl
{
    public class StampAnimationHelper : AnimationHelperBase {
        public const String TypeName = "Stamp";
        public Point TargetPosition { get; set; }
        public int TargetFontSize { get; set; }
        protected override AnimationControl CreateControlImpl(Page target) {
            // Any other page type yields null, so no control is made for non-label targets.
            if (target is Label) {
                return new StampAnimationControl(target as Label, TargetPosition, TargetFontSize, TotalTime, CycleTime, null);
            }
            return null;
        }
        public override String ToString() {
            return string.Format("Stamp Size - {0}", Target);
        }
        protected override bool IsValid {
            // Always valid, because there is no start and target pair to compare here.
            get {
                return true;
            }
        }

        public override string TypeString {
            get {
                return TypeName;
            }
        }

        protected override string GetParamStringImpl() {
            // Written as X, Y, font size, the same order ParseParamImpl expects.
            return String.Format("{0}\t{1}\t{2}", TargetPosition.X, TargetPosition.Y, TargetFontSize);
        }

        public override bool ParseParamImpl(string[] param, int from) {
            // Needs three fields starting at from. Each field is trimmed before conversion, so
            // surrounding spaces are accepted; non-numeric text makes Convert.ToInt32 throw
            // FormatException.
            if (param.Length < from + 3) {
                return false;
            }
            int x = Convert.ToInt32(param[from].Trim());
            int y = Convert.ToInt32(param[from + 1].Trim());
            TargetPosition = new Point(x, y);
            TargetFontSize = Convert.ToInt32(param[from+2].Trim());
            return true;
        }
    }
}
