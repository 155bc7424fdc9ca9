/*
 * Runs a named list of animation helpers as a timed chain. Start queues each non-null action and
 * registers the chain with AnimationControlManager. Each Update then adds the elapsed seconds,
 * turns every queued action whose millisecond Delay has passed into a control on Root (or on
 * Start's page when Root is null), and starts it. The chain leaves the manager by itself once
 * nothing is queued and no action holds a live control, or at once through Stop. CreateAnimation
 * builds a helper from a type name and a parameter string.
 */
using System.Collections.Generic;

namespace GUIEngine.AnimationControl
{
    /// <summary>
    /// 命名的动画链：每个动作在其延迟(毫秒)之后作用于Root中的目标。
    /// A named chain of actions: each one starts after its delay (milliseconds) on its target under Root.
    /// </summary>
    public class AnimationChain
    {
        /// <summary>
        /// All actions in order; entries may be null, and every loop here skips them.
        /// </summary>
        private List<AnimationHelperBase> _actions = new List<AnimationHelperBase>();
        /// <summary>
        /// Actions of the current run whose delay has not yet passed.
        /// </summary>
        private List<AnimationHelperBase> _waiting = new List<AnimationHelperBase>();
        private Page _page;
        /// <summary>
        /// Seconds since Start, summed from Update's deltaTime.
        /// </summary>
        private float _passedTime;

        public string Name { get; set; }

        //保存目标的子节点名称
        public string RootItem { get; set; }

        public Page Root { get; set; }

        public List<AnimationHelperBase> Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// An unknown type name returns null before paramString is read; a known one yields a new
        /// helper that reads its settings from paramString.
        /// </summary>
        public static AnimationHelperBase CreateAnimation(string typeString, string paramString)
        {
            AnimationHelperBase helper;
            switch (typeString)
            {
                case AlphaAnimationHelper.TypeName:
                    helper = new AlphaAnimationHelper();
                    break;
                case ColorAnimationHelper.TypeName:
                    helper = new ColorAnimationHelper();
                    break;
                case VisibleAnimationHelper.TypeName:
                    helper = new VisibleAnimationHelper();
                    break;
                case MoveAnimationHelper.TypeName:
                    helper = new MoveAnimationHelper();
                    break;
                case SizeAnimationHelper.TypeName:
                    helper = new SizeAnimationHelper();
                    break;
                case StampAnimationHelper.TypeName:
                    helper = new StampAnimationHelper();
                    break;
                case SwapAnimationHelper.TypeName:
                    helper = new SwapAnimationHelper();
                    break;
                case SoundAnimationHelper.TypeName:
                    helper = new SoundAnimationHelper();
                    break;
                default:
                    return null;
            }
            helper.ParseParam(paramString);
            return helper;
        }

        public void Start(Page page)
        {
            _page = page;
            _passedTime = 0;
            _waiting.Clear();
            foreach (AnimationHelperBase action in _actions)
            {
                if (action != null)
                {
                    // Dropping a previous run's control keeps the end check in Update from waiting
                    // on it.
                    action.Control = null;
                    _waiting.Add(action);
                }
            }
            AnimationControlManager.Instance.Add(this);
        }

        public void Stop()
        {
            _waiting.Clear();
            foreach (AnimationHelperBase action in _actions)
            {
                if (action != null && action.Control != null && !action.Control.Disposed)
                {
                    action.Control.Stop();
                    action.Control.Dispose();
                }
            }
            AnimationControlManager.Instance.Remove(this);
        }

        public void Update(float deltaTime)
        {
            _passedTime += deltaTime;
            // i moves on only for an action that keeps waiting, because RemoveAt shifts the next
            // action into slot i.
            for (int i = 0; i < _waiting.Count; )
            {
                AnimationHelperBase action = _waiting[i];
                // Delay is in milliseconds and _passedTime in seconds: with Delay 500 and 0.1 s
                // updates, the action waits until the summed time reaches 0.5 s, around the fifth
                // update, while Delay 0 starts at the first update.
                if (action.Delay > _passedTime * 1000)
                {
                    ++i;
                    continue;
                }
                _waiting.RemoveAt(i);
                AnimationControl control = action.CreateControl(Root != null ? Root : _page);
                if (control != null)
                {
                    control.Start();
                }
            }

            if (_waiting.Count > 0)
            {
                return;
            }
            // 所有动作都已开始；TotalTime不大于0的动作只能由Stop结束
            foreach (AnimationHelperBase action in _actions)
            {
                // A null Control does not hold the chain, and neither does a disposed one.
                if (action != null && action.Control != null && !action.Control.Disposed)
                {
                    return;
                }
            }
            AnimationControlManager.Instance.Remove(this);
        }
    }
}
