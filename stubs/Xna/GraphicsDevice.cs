// Stand-in for XNA 3.1's GraphicsDevice and its states. It draws nothing: it keeps, in order,
// a record of each draw that it and its SpriteBatch receive.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum CullMode { None }
    public enum TextureAddressMode { Clamp }
    public enum TextureFilter { Linear }
    public enum SaveStateMode { None }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum PrimitiveType { TriangleList, TriangleStrip, TriangleFan }
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }
    public enum VertexElementFormat { Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color, TextureCoordinate }

    /// <summary>
    /// This stub declares only the GraphicsDevice property, while XNA's IGraphicsDeviceService also
    /// declares the DeviceCreated, DeviceDisposing, DeviceReset and DeviceResetting events.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public override string ToString()
        {
            return string.Format("{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public bool AlphaTestEnable { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
    }

    public class SamplerStateCollection
    {
        private Dictionary<int, SamplerState> _states = new Dictionary<int, SamplerState>();

        public SamplerState this[int index]
        {
            get
            {
                SamplerState state;
                if (!_states.TryGetValue(index, out state))
                {
                    state = new SamplerState();
                    _states[index] = state;
                }
                return state;
            }
        }
    }

    public class TextureCollection
    {
        private Dictionary<int, Texture2D> _textures = new Dictionary<int, Texture2D>();

        public Texture2D this[int index]
        {
            get
            {
                Texture2D texture;
                _textures.TryGetValue(index, out texture);
                return texture;
            }
            set { _textures[index] = value; }
        }
    }

    public struct VertexElement
    {
        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration
    {
        private VertexElement[] _elements;

        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements)
        {
            _elements = elements;
        }

        public VertexElement[] GetVertexElements()
        {
            return _elements;
        }
    }

    /// <summary>One draw the device or its SpriteBatch received.</summary>
    public class DrawRecord
    {
        public string Call;
        public string Texture;
        public Rectangle Destination;
        public Rectangle? Source;
        public Color Color;
        public string Text;
        public float Rotation;
        public SpriteEffects Effects;
        public PrimitiveType Primitive;
        public int PrimitiveCount;
        public Vector3[] Positions;
        public Color[] Colors;
        public Viewport Viewport;
        /// <summary>The index of the effect technique whose pass was begun, or -1.</summary>
        public int Technique;

        public override string ToString()
        {
            if (Positions != null)
            {
                return string.Format("{0} {1} x{2} texture={3} technique={4} first={5},{6} color={7} viewport={8}",
                    Call, Primitive, PrimitiveCount, Texture, Technique,
                    Positions[0].X, Positions[0].Y, Colors[0], Viewport);
            }
            return string.Format("{0} texture={1}{2} dest={3} src={4} color={5} technique={6} viewport={7}",
                Call, Texture, Text == null ? "" : " text=\"" + Text + "\"", Destination, Source, Color, Technique, Viewport);
        }
    }

    public class GraphicsDevice : IGraphicsDeviceService
    {
        private List<DrawRecord> _records = new List<DrawRecord>();
        private RenderState _renderState = new RenderState();
        private SamplerStateCollection _samplerStates = new SamplerStateCollection();
        private TextureCollection _textures = new TextureCollection();

        /// <summary>
        /// This stub takes only a size, which becomes the viewport at 0,0; XNA's constructor takes
        /// an adapter, a device type, a window handle and presentation parameters.
        /// </summary>
        public GraphicsDevice(int width, int height)
        {
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            Viewport = viewport;
            ActiveTechnique = -1;
        }

        /// <summary>
        /// The device serves as its own IGraphicsDeviceService here, so it can go straight into a
        /// ServiceContainer; in XNA that service comes from GraphicsDeviceManager, not from the
        /// device.
        /// </summary>
        GraphicsDevice IGraphicsDeviceService.GraphicsDevice
        {
            get { return this; }
        }

        /// <summary>Every draw received, in order.</summary>
        public List<DrawRecord> Records { get { return _records; } }

        public Viewport Viewport { get; set; }
        public RenderState RenderState { get { return _renderState; } }
        public SamplerStateCollection SamplerStates { get { return _samplerStates; } }
        public TextureCollection Textures { get { return _textures; } }
        public VertexDeclaration VertexDeclaration { get; set; }

        internal int ActiveTechnique { get; set; }

        internal DrawRecord Record(string call)
        {
            DrawRecord record = new DrawRecord();
            record.Call = call;
            record.Viewport = Viewport;
            record.Technique = ActiveTechnique;
            _records.Add(record);
            return record;
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            int count = primitiveType == PrimitiveType.TriangleList ? primitiveCount * 3 : primitiveCount + 2;
            RecordVertices("DrawUserPrimitives", primitiveType, vertexData, vertexOffset, count, primitiveCount);
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
            int[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            // indexData and indexOffset are ignored: this stub records numVertices vertices from
            // vertexOffset in array order, while XNA draws the primitives that the indices select.
            RecordVertices("DrawUserIndexedPrimitives", primitiveType, vertexData, vertexOffset, numVertices, primitiveCount);
        }

        // reads the vertices as the vertex declaration lays them out
        private void RecordVertices<T>(string call, PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int count, int primitiveCount) where T : struct
        {
            if (VertexDeclaration == null)
            {
                throw new InvalidOperationException("A vertex declaration must be set before drawing primitives.");
            }
            if (vertexOffset + count > vertexData.Length)
            {
                throw new ArgumentOutOfRangeException("vertexData");
            }

            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(vertexData));
            int stride = bytes.Length / vertexData.Length;
            DrawRecord record = Record(call);
            record.Texture = Textures[0] == null ? null : Textures[0].Name;
            record.Primitive = primitiveType;
            record.PrimitiveCount = primitiveCount;
            record.Positions = new Vector3[count];
            record.Colors = new Color[count];
            for (int i = 0; i < count; i++)
            {
                ReadOnlySpan<byte> vertex = bytes.Slice((vertexOffset + i) * stride, stride);
                foreach (VertexElement element in VertexDeclaration.GetVertexElements())
                {
                    if (element.VertexElementUsage == VertexElementUsage.Position)
                    {
                        record.Positions[i] = MemoryMarshal.Read<Vector3>(vertex.Slice(element.Offset));
                    }
                    else if (element.VertexElementUsage == VertexElementUsage.Color)
                    {
                        record.Colors[i] = MemoryMarshal.Read<Color>(vertex.Slice(element.Offset));
                    }
                }
            }
        }
    }
}
