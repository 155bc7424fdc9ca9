// The game's part, and no more: point the FileSystem at content/, create the device and a Display,
// build a small page, draw one frame and print what was drawn.
using System;
using System.ComponentModel.Design;
using com.talrerex.HurricaneXOL.Engine;
using GUIEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

class Program
{
    static void Main(string[] args)
    {
        FileSystem.Instance.Root = args.Length > 0 ? args[0] : "content";

        GraphicsDevice device = new GraphicsDevice(800, 600);
        ServiceContainer services = new ServiceContainer();
        services.AddService(typeof(IGraphicsDeviceService), device);
        Display display = new Display(device, services, FileSystem.Instance.Root);

        Panel page = new Panel();
        page.LocalRegion = new Rectangle(100, 50, 400, 300);

        Label label = new Label();
        label.Text = "Hi [there:title]";
        label.FontSize = 32;
        label.Color = Color.White;
        label.Left = 20;
        label.Top = 20;
        label.Layer = 40;
        page.AddChild(label);

        StaticImage image = new StaticImage();
        image.LocalRegion = new Rectangle(0, 0, 400, 300);
        image.Color = Color.Gray;
        image.Layer = 10;
        page.AddChild(image);

        display.Begin(0, 0);
        page.Draw(display, 1 / 60f);
        display.End();

        foreach (DrawRecord record in device.Records)
        {
            Console.WriteLine(record);
        }
    }
}
