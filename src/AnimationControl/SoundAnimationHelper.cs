/*
 * Describes a delayed sound cue for page animations. The helper holds a sound name and a voice
 * flag, writes them as tab-separated text and parses them back. It then builds a control that
 * plays the sound once its total time has passed. Playback goes through a static callback that the
 * host sets, and because the control changes no page state, reverting does nothing.
 */
using System;
using System.Linq;

namespace GUIEngine.AnimationControl {
    public class SoundAnimationHelper : AnimationHelperBase{
        public const string TypeName = "Sound";

        public string SoundName {
            get;
            set;
        }

        public bool IsVoice {
            get;
            set;
        }

        protected override AnimationControl CreateControlImpl(Page target) {
            // TotalTime serves as the delay before the sound plays, and the cycle time is zero
            // because nothing repeats.
            return new SoundAnimationControl(SoundName, IsVoice, TotalTime);
        }

        public override string ToString() {
            return string.Format("Play Sound - {0}", SoundName);
        }

        protected override bool IsValid {
            get {
                return true;
            }
        }

        protected override void RevertImpl(Page target) {
        }

        public override string TypeString {
            get {
                return TypeName;
            }
        }

        protected override string GetParamStringImpl() {
            return string.Format("{0}\t{1}", SoundName, IsVoice);
        }

        public override bool ParseParamImpl(string[] param, int from) {
            // Needs two entries starting at from, so from=1 needs Length of at least 3; otherwise
            // the properties are left unchanged.
            if (param.Length < from + 2) { return false; }

            SoundName = param[from];
            // Convert.ToBoolean accepts only "True" or "False" in any letter case, which is what
            // GetParamStringImpl writes, and throws on any other text.
            IsVoice = Convert.ToBoolean(param[from + 1]);
            return true;
        }
    }

    public class SoundAnimationControl : AnimationControl {
        /// <summary>
        /// Being static, one callback serves every instance; while it is null, sounds are skipped
        /// without error.
        /// </summary>
        public static Func<string, bool, bool> PlaySoundCallback;
        Page _page;
        bool _isVoice;
        string _soundName;
        float _currenttime;
        public SoundAnimationControl(string soundName, bool isVoice, float time)
          : base(time, 0.0f) {
            _soundName = soundName;
            _isVoice = isVoice;
            _currenttime = 0.0f;
        }

        public override void Start() {
        }

        public override void Stop() {
            Dispose();
        }

        protected override void UpdateImpl(float deltatime) {
            _currenttime += deltatime;
            // Fires on the first update where elapsed time exceeds the delay; with a zero delay,
            // that is the first update with a positive delta.
            if (_currenttime > TotalTime) {
                Dispose();
                PlaySound();
                return;
            }
        }

        void PlaySound() {
            if (PlaySoundCallback != null) {
                PlaySoundCallback(_soundName, _isVoice);
            }
        }

        public override void Revert() {
        }
    }
}
