/*
 * Holds the start and target visibility for a Visible animation and creates a
 * VisibleAnimationControl from them and the base timing. The pair is stored as tab-separated text.
 */
using System;
using com.talrerex.HurricaneXOL.Engine;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// Visible属性动画辅助类
    /// </summary>
    public class VisibleAnimationHelper : AnimationHelperBase
    {
        #region 动画参数

        /// <summary>
        /// 动画开始时是否可见
        /// </summary>
        public bool StartVisible { get; set; }

        /// <summary>
        /// 动画结束时是否可见
        /// </summary>
        public bool TargetVisible { get; set; }

        #endregion

        public const string TypeName = "Visible";

        protected override AnimationControl CreateControlImpl(Page target)
        {
            // The control's constructor sets the page to StartVisible as soon as it is created.
            return new VisibleAnimationControl(target, StartVisible,
                TargetVisible,TotalTime,CycleTime);
        }

        public override string ToString()
        {
            return string.Format("Changing Visible - {0}", TargetVisible);
        }

        protected override bool IsValid
        {
            get { return true; }
        }

        protected override void RevertImpl(Page target)
        {
            target.Visible = StartVisible;
        }

        #region 字符串相关函数

        public override string TypeString
        {
            get { return TypeName; }
        }

        protected override string GetParamStringImpl()
        {
            // bool.ToString gives "True" or "False", which Convert.ToBoolean in ParseParamImpl
            // reads back.
            return string.Format("{0}\t{1}", StartVisible, TargetVisible);
        }

        public override bool ParseParamImpl(string[] param, int from)
        {
            // Needs two entries from index from; Convert.ToBoolean accepts "true" or "false" in
            // any letter case and throws on other text.
            if (param.Length < from + 2) return false;

            StartVisible = Convert.ToBoolean(param[from]);
            TargetVisible = Convert.ToBoolean(param[from + 1]);
            return true;
        }

        #endregion

    }
}
