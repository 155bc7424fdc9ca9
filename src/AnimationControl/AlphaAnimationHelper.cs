/*
 * Holds the start and target alpha for an Alpha animation and builds an AlphaAnimationControl from
 * them plus the base timing. It also turns the two values to and from tab-separated text.
 */
using System;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// Alpha通道动画辅助类。
    /// </summary>
    public class AlphaAnimationHelper : AnimationHelperBase
    {
        public const string TypeName = "Alpha";

        #region 动画参数

        ///<summary>
        ///动画开始时的透明度
        ///</summary>
        public byte StartAlpha { get; set; }

        ///<summary>
        ///动画结束时的透明度
        ///</summary>
        public byte TargetAlpha { get; set; }

        #endregion

        protected override AnimationControl CreateControlImpl(Page target)
        {
            return new AlphaAnimationControl(target, StartAlpha, TargetAlpha,
                TotalTime, CycleTime);
        }

        public override string ToString()
        {
            return string.Format("Changing Alpha - {0}", TargetAlpha);
        }

        protected override bool IsValid
        {
            get { return true; }
        }

        protected override void RevertImpl(Page target)
        {
            // Restores the start value without needing a running control.
            target.Alpha = StartAlpha;
        }

        #region 字符串相关函数

        public override string TypeString
        {
            get { return TypeName; }
        }

        protected override string GetParamStringImpl()
        {
            // Writes the two bytes as "start<TAB>target", the same order ParseParamImpl reads them
            // back in.
            return string.Format("{0}\t{1}", StartAlpha, TargetAlpha);
        }

        public override bool ParseParamImpl(string[] param, int from)
        {
            // Needs two entries starting at from; Convert.ToByte throws on text that is not a
            // whole number in 0–255.
            if (param.Length < from + 2) return false;

            StartAlpha = Convert.ToByte(param[from]);
            TargetAlpha = Convert.ToByte(param[from + 1]);
            return true;
        }

        #endregion

    }
}
