/*
 * Holds start and target colours for a Color animation and hands them, with the base timing, to a
 * new ColorAnimationControl. The pair is stored as eight tab-separated byte fields.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// Color属性的动画辅助类
    /// </summary>
    public class ColorAnimationHelper : AnimationHelperBase
    {
        public const string TypeName = "Color";

        #region 动画参数

        public Color StartColor { get; set; }//动画开始时的颜色

        public Color TargetColor { get; set; }//动画结束时的颜色

        #endregion

        protected override AnimationControl CreateControlImpl(Page target)
        {
            return new ColorAnimationControl(target, StartColor,
                TargetColor,TotalTime, CycleTime);
        }

        public override string ToString()
        {
            return string.Format("Changing Color - {0}", TargetColor);
        }

        protected override bool IsValid
        {
            get { return true; }
        }

        protected override void RevertImpl(Page target)
        {
            target.Color = StartColor;
        }


        #region 字符串相关函数

        public override string TypeString
        {
            get { return TypeName; }
        }

        protected override string GetParamStringImpl()
        {
            // Each colour is written A, R, G, B, start first and then target; e.g. opaque red to
            // clear black gives "255\t255\t0\t0\t0\t0\t0\t0".
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                StartColor.A, StartColor.R, StartColor.G, StartColor.B,
                TargetColor.A, TargetColor.R, TargetColor.G, TargetColor.B);
        }

        public override bool  ParseParamImpl(string[] param, int from)
        {
            // Eight entries must follow from; with fewer, the method returns false without
            // touching either colour.
            if (param.Length < from + 8) return false;
	        
            // Convert.ToByte throws on non-numeric or out-of-range text, which can happen after
            // StartColor has already been replaced.
            byte a = Convert.ToByte(param[from]);
			byte r = Convert.ToByte(param[from + 1]);
			byte g = Convert.ToByte(param[from + 2]);
			byte b = Convert.ToByte(param[from + 3]);
			// The fields arrive in A, R, G, B order, but the Color constructor takes r, g, b, a,
			// hence the reshuffle.
			StartColor = new Color(r, g, b,a);
			a = Convert.ToByte(param[from + 4]);
			r = Convert.ToByte(param[from + 5]);
			g = Convert.ToByte(param[from + 6]);
			b = Convert.ToByte(param[from + 7]);
			TargetColor = new Color(r, g, b, a);
            return true;
                
             }

        #endregion 
    
    }
}
