/*
 * Abstract base for timed animations: each instance registers itself with AnimationControlManager
 * when constructed and removes itself on Dispose, while subclasses supply Start, Stop and the
 * per-step UpdateImpl.
 */
using System;
namespace GUIEngine.AnimationControl
{
    public abstract class AnimationControl : IDisposable
    {
        public AnimationControl(float totalTime, float cycleTime)
        {
            AnimationControlManager.Instance.Add(this);
            TotalTime = totalTime;
            // A cycle time of zero or less falls back to the absolute total time, so a total of
            // 2.5 with cycle 0 gives CycleTime 2.5, and a total of -3 with cycle -1 gives 3.
            CycleTime = (cycleTime <= 0) ? Math.Abs(totalTime): cycleTime;
        }
        public bool Disposed { get; set; }
        public float TotalTime { get; set; }
        public float CycleTime { get; set; }
        private bool _enable = true;

        public abstract void Start();
        public abstract void Stop();

        public virtual void Revert()
        {
        }

        public virtual void Dispose()
        {
            AnimationControlManager.Instance.Remove(this);
            Disposed = true;
        }

        public void Update(float deltatime)
        {
            // Once disposed, further calls do nothing, so a subclass that disposes itself inside
            // UpdateImpl stops advancing from the next call on.
            if (Disposed)
                return;

            UpdateImpl(deltatime);
        }

        protected abstract void UpdateImpl(float deltatime);

        public bool Enable { get { return _enable; } set { _enable = value; } }
    }
}
