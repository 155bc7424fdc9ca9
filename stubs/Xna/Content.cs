// Stand-in for XNA 3.1's ContentManager and ResourceContentManager; it draws nothing. Textures are DDS
// files whose header gives their size; an effect or a sprite font is a blank placeholder, only looked up.
using System;
using System.IO;
using System.Resources;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager
    {
        private IServiceProvider _serviceProvider;

        public ContentManager(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            RootDirectory = "";
        }

        public string RootDirectory { get; set; }

        /// <summary>
        /// Unlike XNA, which reads compiled .xnb assets and caches each one by name so that repeat
        /// loads give the same object, this stub parses raw files and builds a new object on every
        /// call.
        /// </summary>
        public T Load<T>(string assetName)
        {
            byte[] data = ReadAsset(assetName);
            object asset;
            if (typeof(T) == typeof(Texture2D))
            {
                if (data.Length < 20 || data[0] != 'D' || data[1] != 'D' || data[2] != 'S' || data[3] != ' ')
                {
                    throw new ContentLoadException(assetName + " is not a DDS texture.");
                }
                asset = new Texture2D(assetName, BitConverter.ToInt32(data, 16), BitConverter.ToInt32(data, 12));
            }
            else if (typeof(T) == typeof(Effect))
            {
                IGraphicsDeviceService service = _serviceProvider == null ? null :
                    _serviceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                asset = new Effect(service == null ? null : service.GraphicsDevice);
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                asset = new SpriteFont();
            }
            else
            {
                throw new ContentLoadException("The stand-in cannot load a " + typeof(T).Name + ".");
            }
            return (T)asset;
        }

        protected virtual byte[] ReadAsset(string assetName)
        {
            string path = assetName.Replace('\\', '/');
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(RootDirectory, path);
            }
            // The .dds extension is added for every asset type, so an effect or a font also needs
            // a .dds file on disk.
            path += ".dds";
            if (!File.Exists(path))
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            }
            return File.ReadAllBytes(path);
        }
    }

    public class ResourceContentManager : ContentManager
    {
        private ResourceManager _resourceManager;

        public ResourceContentManager(IServiceProvider serviceProvider, ResourceManager resourceManager)
            : base(serviceProvider)
        {
            _resourceManager = resourceManager;
        }

        protected override byte[] ReadAsset(string assetName)
        {
            byte[] data = _resourceManager.GetObject(assetName) as byte[];
            if (data == null)
            {
                throw new ContentLoadException("Error loading \"" + assetName + "\". Resource not found.");
            }
            return data;
        }
    }
}
