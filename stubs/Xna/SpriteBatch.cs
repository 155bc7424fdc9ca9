// Stand-in for XNA 3.1's SpriteBatch, Texture2D and SpriteFont. It draws nothing: each draw is
// recorded on the GraphicsDevice.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D
    {
        private string _name;
        private int _width;
        private int _height;

        internal Texture2D(string name, int width, int height)
        {
            _name = name;
            _width = width;
            _height = height;
        }

        public string Name { get { return _name; } }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
    }

    /// <summary>A loaded sprite font; the stand-in measures and draws nothing with it.</summary>
    public class SpriteFont
    {
    }

    public class SpriteBatch
    {
        private GraphicsDevice _device;
        private bool _begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            _device = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get { return _device; } }

        public void Begin(SpriteBlendMode blendMode)
        {
            if (_begun)
            {
                throw new InvalidOperationException("Begin cannot be called again until End has been called.");
            }
            _begun = true;
        }

        public void End()
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before End.");
            }
            _begun = false;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            Draw(texture, destinationRectangle, null, color, 0, new Vector2(), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0, new Vector2(), SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
            float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }
            DrawRecord record = Record("Draw");
            record.Texture = texture.Name;
            record.Destination = destinationRectangle;
            record.Source = sourceRectangle;
            record.Color = color;
            record.Rotation = rotation;
            record.Effects = effects;
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawRecord record = Record("DrawString");
            record.Text = text;
            record.Destination = new Rectangle((int)position.X, (int)position.Y, 0, 0);
            record.Color = color;
        }

        private DrawRecord Record(string call)
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before " + call + ".");
            }
            return _device.Record(call);
        }
    }
}
