/*
 * A plain image control that loads its texture by file name the first time it draws and then draws
 * it over the control's region. It saves its own type tag ahead of the shared image data.
 */
using System.IO;

namespace GUIEngine
{
    public class StaticImage : ImageBase
    {
        public StaticImage() : base()
        {
            Name = string.Format("img{0}", Page.r.Next(9999));
            Width = 128;
            Height = 128;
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

            // Uses the rectangle drawing call even when no texture has loaded, passing the null
            // texture through.
            display.DrawRectange(RenderColor, Region, BlendMode, _image);

            base.Draw(display, deltaTime);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write((int)Type.StaticImage);
            base.Save(writer);
        }
    }
}
