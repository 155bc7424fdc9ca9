// Replacement for the game engine's log: a chain of loggers that every line is written to.
using System;

namespace Engine.Base
{
    public interface ILogger
    {
        void WriteLine(Log.Category category, string message);
        void Close();
        ILogger NextLogger { get; set; }
    }

    public class Log
    {
        public enum Category
        {
            Debug,
            Warning,
        }

        private static Log _instance = new Log();
        private ILogger _first;

        public static Log Instance
        {
            get { return _instance; }
        }

        public void AppendLogger(ILogger logger)
        {
            lock (this)
            {
                if (_first == null)
                {
                    _first = logger;
                    return;
                }
                ILogger last = _first;
                while (last.NextLogger != null)
                {
                    last = last.NextLogger;
                }
                last.NextLogger = logger;
            }
        }

        public void Warn(string format, params object[] args)
        {
            string line = string.Format(format, args);
            lock (this)
            {
                for (ILogger logger = _first; logger != null; logger = logger.NextLogger)
                {
                    logger.WriteLine(Category.Warning, line);
                }
            }
        }
    }
}
