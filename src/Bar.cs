/*
 * A visible Bar loads its texture from File on its first draw; an empty File leaves it untextured.
 * It then fills Region with RenderColor and BlendMode before ImageBase draws. Save writes the Bar
 * type tag ahead of the base data.
 */
using System.IO;

namespace GUIEngine
{
    public class Bar : ImageBase
    {
        public Bar() : base()
        {
            Name = string.Format("bar{0}", Page.r.Next(9999));
        }

        public override void Draw(Display display, float deltaTime)
        {
            if (!Visible)
            {
                return;
            }

            if (_image == null && File != "")
            {
                _image = display.GetTexture(File);
            }

            display.DrawRectange(RenderColor, Region, BlendMode, _image);

            base.Draw(display, deltaTime);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write((int)Type.Bar);
            base.Save(writer);
        }
    }
}
