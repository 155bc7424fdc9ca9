/*
 * A Page that draws its base only while Visible, and saves with the Panel type tag written ahead
 * of the Page data.
 */
using System.IO;

namespace GUIEngine
{
    public class Panel : Page
    {
        public Panel() : base()
        {
            Name = string.Format("panel{0}", Page.r.Next(9999));
        }

        public override void Draw(Display display, float deltaTime)
        {
            if (!Visible)
            {
                return;
            }

            base.Draw(display, deltaTime);
        }

        public override void Save(BinaryWriter writer)
        {
            writer.Write((int)Type.Panel);
            base.Save(writer);
        }
    }
}
