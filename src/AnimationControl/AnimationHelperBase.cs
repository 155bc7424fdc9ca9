/*
 * Writes an animation description as one tab-separated line, reads it back, and turns it into a
 * running AnimationControl on a named child of a Page. The first four fields (target, delay, total
 * time, cycle time) are shared by every helper. Subclasses append their own fields through
 * GetParamStringImpl and read them back in ParseParamImpl, starting at index 4. CreateControl
 * builds the control at most once per helper and keeps it in Control.
 */
using System;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// 动画helper包括代理两个部分
    /// </summary>
    public abstract class AnimationHelperBase
    {
        public abstract string TypeString { get; }

        protected abstract string GetParamStringImpl();

        protected abstract AnimationControl CreateControlImpl(Page target);

        protected abstract bool IsValid { get; }

        public string GetParamString()
        {
            // The field order here must match the indices that ParseParam reads.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}", Target, Delay, TotalTime, CycleTime,
                GetParamStringImpl());
        }

        public bool ParseParam(string param)
        {
            string[] items = param.Split('\t');
            // Fewer than four fields means the shared header is incomplete. A conversion error in
            // the header or in the subclass fields is caught below and returned as false, but
            // fields assigned before the failure keep their new values.
            if (items.Length < 4)
                return false;

            try
            {
                Target = items[0];
                Delay = Convert.ToInt32(items[1].Trim());
                TotalTime = Convert.ToSingle(items[2].Trim());
                CycleTime = Convert.ToSingle(items[3].Trim());

                return ParseParamImpl(items, 4);
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// from是已经读取到的位置，这个方法会继续前读
        /// </summary>
        /// <param name="param">The param.</param>
        /// <param name="from">From.</param>
        public virtual bool ParseParamImpl(string[] param, int from)
        {
            return true;
        }

        public AnimationControl CreateControl(Page root)
        {
            // Returns null if a control already exists, so a second call makes no duplicate; it
            // also returns null when the target path is empty or root is null.
            if (Control != null ||
                string.IsNullOrEmpty(Target) || root == null)
            {
                return null;
            }

            var target = root.FindChild(Target, true);
            if (target == null)
                return null;

            Control = CreateControlImpl(target);

            return Control;
        }

        //应用的目标对象路径
        public string Target { get; set; }

        //这个动作的延迟

        public int Delay { get; set; }

        //这个动作的时间, 如果TotalTime不大于0，则无限循环执行，只能询问停止动作来结束。
        public float TotalTime { get; set; }
        //这个动作的周期时间
        public float CycleTime { get; set; }
        //实际控制此动作的控制器
        public AnimationControl Control { get; set; }

        public bool Valid
        {
            get
            {
                // An empty target makes the helper invalid before any subclass check runs.
                if (string.IsNullOrEmpty(Target))
                    return false;

                return IsValid;
            }
        }

        //还原
        public void Revert(Page parent)
        {
            if (parent == null)
                return;

            // The target is looked up again by path instead of being taken from Control, so
            // reverting does not depend on CreateControl having run.
            var target = parent.FindChild(Target, true);
            RevertImpl(target);
        }

        protected virtual void RevertImpl(Page target)
        {
            
        }

    }
}
