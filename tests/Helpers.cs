// Test helpers: a content folder of the test's own, the game's part of starting a Display over the
// stand-in device, and input that the test scripts.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using com.talrerex.HurricaneXOL.Engine;
using GUIEngine;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GUIEngine.Tests
{
    /// <summary>A copy of the shipped content/ in a temporary folder, with a Display started over it.</summary>
    public class GameContent : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance, named with a Guid, so tests never see each other's written
        /// files.
        /// </summary>
        public readonly string Root;
        /// <summary>
        /// 800x600 is the full viewport the drawing tests expect.
        /// </summary>
        public readonly GraphicsDevice Device = new GraphicsDevice(800, 600);
        private Display _display;

        public GameContent()
        {
            Root = Path.Combine(Path.GetTempPath(), "guiengine-" + Guid.NewGuid().ToString("N"));
            string shipped = Path.Combine(AppContext.BaseDirectory, "content");
            // Copied file by file so a test can write textures and font data without touching the
            // build output.
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Root, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Directory.CreateDirectory(UiPath("textures"));
            // FileSystem.Instance is shared, and parallel tests are turned off for the assembly so
            // no test swaps Root under another.
            FileSystem.Instance.Root = Root;
        }

        /// <summary>The Display, started on first use, so that a test can add to the content first.</summary>
        public Display Display
        {
            get
            {
                // Started lazily, so files a test writes before first use are in place when the
                // Display starts.
                if (_display == null)
                {
                    ServiceContainer services = new ServiceContainer();
                    services.AddService(typeof(IGraphicsDeviceService), Device);
                    // Root is passed with a trailing "/".
                    _display = new Display(Device, services, Root + "/");
                }
                return _display;
            }
        }

        public string UiPath(string name)
        {
            return Path.Combine(Root, "uidata", name);
        }

        /// <summary>Writes a DDS header of the given size: all the stand-in reads of a texture.</summary>
        public void WriteTexture(string path, int width, int height)
        {
            // A 128-byte DDS file: the "DDS " magic, header size 124 at offset 4, then height at
            // offset 12 and width at 16. The rest stays zero.
            byte[] header = new byte[128];
            "DDS "u8.ToArray().CopyTo(header, 0);
            BitConverter.GetBytes(124).CopyTo(header, 4);
            BitConverter.GetBytes(height).CopyTo(header, 12);
            BitConverter.GetBytes(width).CopyTo(header, 16);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, header);
        }

        /// <summary>Draws one frame of the page and gives what the device received.</summary>
        public List<DrawRecord> Draw(Page page, float deltaTime = 0.016f)
        {
            Display.Begin(0, 0);
            // Cleared after Begin, so the list holds only what the page drew.
            Device.Records.Clear();
            page.Draw(Display, deltaTime);
            Display.End();
            return Device.Records;
        }

        public static List<DrawRecord> Glyphs(IEnumerable<DrawRecord> records)
        {
            return records.Where(r => r.Texture != null && r.Texture.EndsWith("font/Default/0")).ToList();
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    /// <summary>The game's input: the keys the test holds down, until Clear.</summary>
    public class ScriptedInput : IGameInput
    {
        public readonly HashSet<GameKeys> Keys = new HashSet<GameKeys>();
        public readonly HashSet<InputKey> InputKeys = new HashSet<InputKey>();

        public ScriptedInput Press(params GameKeys[] keys)
        {
            // Press replaces the held keys of that kind and leaves the other kind's set as it was.
            Keys.Clear();
            Keys.UnionWith(keys);
            return this;
        }

        public ScriptedInput Press(params InputKey[] keys)
        {
            InputKeys.Clear();
            InputKeys.UnionWith(keys);
            return this;
        }

        public bool GetKeyPressed(GameKeys key)
        {
            return Keys.Contains(key);
        }

        public bool GetKeyPressed(InputKey key)
        {
            return InputKeys.Contains(key);
        }

        public void Clear()
        {
            Keys.Clear();
            InputKeys.Clear();
        }
    }
}
