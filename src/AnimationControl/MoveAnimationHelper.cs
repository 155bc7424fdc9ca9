/*
 * Move variant of the animation helper. It stores a start and a target point and writes them as
 * four tab-separated integers after the shared header. It reads them back the same way and builds
 * a MoveAnimationControl with no arrival callback.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace GUIEngine.AnimationControl
{
    public class MoveAnimationHelper : AnimationHelperBase
    {
        public const string TypeName = "Move";

        public Point StartPosition { get; set; }
        public Point TargetPosition { get; set; }
        public bool Relative { get; set; }          //this is a relative move.

        protected override bool IsValid
        {
            get
            {
                // A move whose start equals its target is treated as invalid.
                return StartPosition != TargetPosition;
            }
        }

        protected override AnimationControl CreateControlImpl(Page target)
        {
            return new MoveAnimationControl(target, StartPosition, TargetPosition, TotalTime, CycleTime, null);
        }

        public override string ToString()
        {
            return string.Format("Move Position - {0}", Target);
        }

        protected override void RevertImpl(Page target)
        {
            // Puts the page straight back at the stored start point, whether or not a control was
            // ever created.
            target.Left = StartPosition.X;
            target.Top = StartPosition.Y;
        }

        public override string TypeString
        {
            get { return TypeName; }
        }

        protected override string GetParamStringImpl()
        {
            return string.Format("{0}\t{1}\t{2}\t{3}", StartPosition.X, StartPosition.Y, TargetPosition.X, TargetPosition.Y);
        }

        public override bool ParseParamImpl(string[] param, int from)
        {
            // Four more fields are needed after from. For example, header fields followed by 10,
            // 20, 110, 20 give start (10,20) and target (110,20). A non-integer field throws, and
            // ParseParam turns that into false.
            if (param.Length < from + 4)
            {
                return false;
            }

            int x = Convert.ToInt32(param[from]);
            int y = Convert.ToInt32(param[from + 1]);

            StartPosition = new Point(x, y);

            x = Convert.ToInt32(param[from + 2]);
            y = Convert.ToInt32(param[from + 3]);

            TargetPosition = new Point(x, y);

            return true;

        }
    }
}
