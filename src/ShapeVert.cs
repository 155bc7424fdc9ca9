/*
 * Defines one XNA vertex with a position, a color and a texture coordinate, together with its byte
 * layout for the graphics device.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GUIEngine;
namespace GUIEngine
{
    public struct ShapeVert
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TexCoord;

        public static int SizeInBytes
        {
            // 24 bytes is 12 for the Vector3, 4 for the packed Color and 8 for the Vector2,
            // matching offsets 0, 12 and 16 in VertexElements.
            get { return 24; }
        }

        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, 
                VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, 
                VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, 
                VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
