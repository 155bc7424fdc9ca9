using System.Linq;
using GUIEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class DisplayTests
    {
        [Fact]
        public void DrawsChildrenInLayerOrder()
        {
            using (GameContent game = new GameContent())
            {
                Panel root = new Panel();
                StaticImage top = new StaticImage();
                top.Layer = 50;
                top.Color = Color.Red;
                StaticImage bottom = new StaticImage();
                bottom.Layer = 10;
                bottom.Color = Color.Yellow;
                root.AddChild(top);
                root.AddChild(bottom);

                var records = game.Draw(root);

                Assert.Equal(new[] { Color.Yellow, Color.Red }, records.Select(r => r.Color).ToArray());
            }
        }
    }
}
