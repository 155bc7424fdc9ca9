// Replacement for the game engine's FileSystem: loose files under a root folder that the game sets.
using System.Collections.Generic;
using System.IO;

namespace com.talrerex.HurricaneXOL.Engine
{
    public enum PackingOptions
    {
        UI,
        NonPacked,
        Packing,
    }

    public class FileSystem
    {
        private static FileSystem _instance = new FileSystem();
        private string _root;

        public static FileSystem Instance
        {
            get { return _instance; }
        }

        /// <summary>The content folder; the current directory until the game sets it.</summary>
        public string Root
        {
            get { return _root == null ? Directory.GetCurrentDirectory() : _root; }
            set { _root = Path.GetFullPath(value); }
        }

        public string GetUIPathRelative(string path)
        {
            return GetFullPath("uidata/" + path);
        }

        public string GetUITexPathRelative(string file)
        {
            return GetFullPath("uidata/textures/" + file);
        }

        public Stream LoadUIStream(string path)
        {
            return File.OpenRead(GetUIPathRelative(path));
        }

        public Stream LoadStream(PackingOptions options, string path)
        {
            return File.OpenRead(GetFullPath(path));
        }

        public List<string> GetFiles(PackingOptions options, string folder)
        {
            return new List<string>(Directory.GetFiles(GetFullPath(folder)));
        }

        // backslashes are separators; a full path is taken as it is
        private string GetFullPath(string path)
        {
            path = path.Replace('\\', '/');
            return Path.IsPathRooted(path) ? path : Path.Combine(Root, path);
        }
    }
}
