/*
 * Shows recent log messages on screen, kept in a fixed-size ring of strings and drawn newest first
 * with a sprite batch. Initialize must run before WriteLine or Draw, because it loads the font,
 * stores the batch and creates the ring. WriteLine stores a message at _index and moves _index
 * forward, while Draw walks backwards from the slot just before it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Engine.Base;
using com.talrerex.HurricaneXOL.Engine;

namespace GUIEngine
{
    public class GUIHUDLog : ILogger
    {
        private SpriteFont _spriteFont;
        private List<string> _messages;
        /// <summary>
        /// Next slot to write, wrapped modulo _maxlines.
        /// </summary>
        private short _index;
        private short _maxlines;
        Microsoft.Xna.Framework.Graphics.SpriteBatch _spriteBatch;

        public bool Enabled { get; set; }
        public short MaxLines
        {
            get
            {
                return _maxlines;
            }
            // Raising the limit pads the list with empty slots. Lowering it leaves the extra
            // entries in the list, but Draw and WriteLine only use the first MaxLines.
            set
            {
                _maxlines = value;
                while (_messages.Count < _maxlines)
                    _messages.Add(string.Empty);
            }
        }
        public Color LogColor { get; set; }
        public Log.Category LogCategory { get; set; }

        public void Initialize(SpriteBatch batch,ContentManager Content,short maxline)
        {
            _spriteFont = Content.Load<SpriteFont>("Arial");
            _spriteBatch = batch; 
            LogColor = Color.White;
            LogCategory = Log.Category.Debug;
            InitMessages(maxline);
        }

        public void InitMessages(short maxline)
        {
            _maxlines = maxline;

            // The list is created only once. Later calls keep the existing entries and only reset
            // the limit and the write position.
            if (_messages == null)
            {
                _messages = new List<string>();
                for (short i = 0; i < _maxlines; i++)
                {
                    _messages.Add(string.Empty);
                }
            }

            _index = 0;
        }

        public void Draw(int left, int top, int lineoffset)
        {
            if (Enabled)
            {
                Vector2 start = new Vector2(left, top);
                for (int i = 0; i < _maxlines; i++)
                {
                    // Walks backwards with wraparound: with 5 lines and _index 1, it reads slot 0
                    // and then slot 4. It stops at the first empty slot, so an empty message ends
                    // the drawn list.
                    if (_messages[(_index - i - 1 + _maxlines) % _maxlines] == string.Empty)
                        break;
                    _spriteBatch.DrawString(_spriteFont, _messages[(_index - i - 1 + _maxlines) % _maxlines], start, LogColor);
                    start.Y += lineoffset;
                }
            }
        }

        public void Close()
        {
        }

        public void WriteLine(Log.Category category, string message)
        {
            // A Debug filter accepts messages of every category; any other filter accepts only its
            // own category.
            if (category == LogCategory || LogCategory == Log.Category.Debug)
            {
                // Wraps the position before writing, so after the ring fills, the oldest message
                // is overwritten.
                _index %= _maxlines;

                if (_index < 0)
                {
                    _index = 0;
                    return;
                }
                _messages[_index] = message;
                _index++;
            }
        }

        public ILogger NextLogger
        {
            get;
            set;
        }
    }
}
