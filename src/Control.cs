/*
 * Holds per-control settings and does nothing with them itself: three sound names that start as
 * empty strings, a slot for a sound-playing callback, a slot for a B-button handler, and an
 * untyped tag plus an integer tag where callers can attach their own data.
 */
using Engine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GUIEngine
{
	public class Control
	{
		#region Delegates

		public delegate void OnEvent(Control sender, object arg, int intArg);

		public delegate void OnPlaySound(Control sender, string soundName, int intArg);

		#endregion

		private OnPlaySound _playSound;

		private string _selectSound = "";

		private string _confirmSound = "";

		private string _backSound = "";

		/// <summary>
		/// A public field rather than a property or event, so any holder of the control can assign
		/// it or invoke it directly.
		/// </summary>
		public OnEvent OnBPressed;

		private object _tag;

		private int _tagInt;

        public OnPlaySound SoundPlayEventHanlder
		{
			get
			{
				return _playSound;
			}
			set
			{
				_playSound = value;
			}
		}

		public string SoundSelect
		{
			get
			{
				return _selectSound;
			}
			set
			{
				_selectSound = value;
			}
		}

		public string SoundConfirm
		{
			get
			{
				return _confirmSound;
			}
			set
			{
				_confirmSound = value;
			}
		}

		public string SoundBack
		{
			get
			{
				return _backSound;
			}
			set
			{
				_backSound = value;
			}
		}

		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		public int TagInt
		{
			get
			{
				return _tagInt;
			}
			set
			{
				_tagInt = value;
			}
		}
	}
}
