/*
 * Draws the user interface on a graphics device: filled and textured rectangles, triangle fans,
 * sprites that can be rotated or flipped, and text. Text is drawn from glyph tables that a
 * FontManager supplies. All drawing must happen between Begin and End. Each draw call asks
 * SetBlendMode for the blend mode, shader technique and path it needs, and the sprite batch or
 * effect pass is restarted only when that combination changes. The sprite path uses SpriteBatch.
 * The shape path sends ShapeVert arrays directly to the device, with positions converted by hand
 * into clip space. PushClip and PopClip swap the device viewport and keep a stack of nested,
 * already-intersected clip rectangles.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion
using com.talrerex.HurricaneXOL.Engine;

using Engine.Base;
namespace GUIEngine
{
    /// <summary>
    /// Holds one graphics device, its sprite batch and the font effect, so an instance must be
    /// created after the device exists.
    /// </summary>
    public class Display
    {        
        public static string GetUIAssetName(string path)
        {
            return Localization.Instance.GetUIAssetName(path);
        }

        /// <summary>
        /// Lazily built by CheckFontIDs; entry i is the hash of FontNames[i], so the two arrays
        /// share indices.
        /// </summary>
        private static int[] FontIDs;
        /// <summary>
        /// Each value has a case in both branches of SpriteBegin; any other value makes SpriteBegin
        /// throw.
        /// </summary>
        public enum BlendMode
        {
            None,
            Additive,
            Translucent,
            PreAlphaTranslucent,
        };
         /// <summary>
         /// Parallel to FontAlignmentBottomLines, FontAlignmentTopLines and FontIDs, so changing
         /// the length of one means changing all of them.
         /// </summary>
         public static string[] FontNames = new string[] { "Default", "Brush", "Wide", "Bold" };
         public static int[] FontAlignmentBottomLines = new int[] { 50, 55, 50, 50 };
         public static int[] FontAlignmentTopLines = new int[] { 11, 5, 11, 11 };
         /// <summary>
         /// Computes the hash as hash = hash * 33 + character, starting at 5381. For "A" that is
         /// 5381 * 33 + 65 = 177638. Long strings overflow int and wrap under the default unchecked
         /// arithmetic. An empty string returns 5381.
         /// </summary>
         public static int GetStringHash(string str)
         {
             CharEnumerator ce = str.GetEnumerator();
             ce.Reset();
             int hash = 5381;
             while (ce.MoveNext())
             {
                 hash = ((hash << 5) + hash) + ce.Current;
             }
             return hash;
         }

        /// <summary>
        /// Set on the device only when SpriteBegin enters the non-sprite path, which the
        /// DrawUserPrimitives calls need.
        /// </summary>
        private VertexDeclaration _shapeVertDecl;
        private GUIHUDLog _hudLog;
        /// <summary>
        /// Exposed so callers can toggle or feed the HUD log that End draws on top of everything
        /// else.
        /// </summary>
        public GUIHUDLog LoggingHUD { get { return _hudLog; }}
        /// <summary>
        /// Throws IndexOutOfRangeException when index is outside 0..FontNames.Length-1.
        /// </summary>
        public static int GetFontID(int index)
        {
            CheckFontIDs();
            
            return FontIDs[index];
        }


        /// <summary>
        /// Linear search over the hashed names; returns -1 when no font name hashes to ID.
        /// </summary>
        public static int GetIndexByFontID(int ID)
        {
            CheckFontIDs();
            for (int i = 0; i < FontIDs.Length; i++)
            {
                if (FontIDs[i] == ID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search as GetIndexByFontID, but returns the font name, or an empty string when
        /// nothing matches.
        /// </summary>
        public static string GetFontStringByFontID(int ID)
        {
            CheckFontIDs();
            for (int i = 0; i < FontIDs.Length; i++)
            {
                if (FontIDs[i] == ID)
                {
                    return FontNames[i];
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the table only once. Later changes to FontNames are not reflected after the first
        /// call.
        /// </summary>
        private static void CheckFontIDs()
        {
            if (FontIDs == null)
            {
                FontIDs = new int[FontNames.Length];
                for (int i = 0; i < FontIDs.Length; i++)
                {
                    FontIDs[i] = Display.GetStringHash(FontNames[i]);
                }
            }
        }

        /// <summary>
        /// Sets up the vertex buffers, sprite batch, content managers, the font effect and its
        /// color parameters, labels, fonts and the HUD log, in that order. FontManager receives
        /// this instance, so the effect and white texture are ready before it is constructed.
        /// </summary>
        public Display(GraphicsDevice device, IServiceProvider serviceProvider, string contentroot)
        {
            int i;
            // Z = 0.5 is written once for each scratch vertex; later code only writes X and Y, so
            // Z keeps this value.
            for (i = 0; i < _verts.Length; i++)
            {
                _verts[i].Position.Z = 0.5f;
            }

            int indexValue = 0;
            // Fills a repeating pattern of six indices for every four vertices, so each quad
            // becomes two triangles: (0,1,2) and (2,3,0). With 192 entries this covers 32 quads;
            // the second quad uses 4,5,6,6,7,4.
            for (int c = 0; c < _italicIndices.Length; c += 6)
            {
                _italicIndices[c + 0] = indexValue + 0;
                _italicIndices[c + 1] = indexValue + 1;
                _italicIndices[c + 2] = indexValue + 2;
                _italicIndices[c + 3] = indexValue + 2;
                _italicIndices[c + 4] = indexValue + 3;
                _italicIndices[c + 5] = indexValue + 0;

                indexValue += 4;
            }

            //-----------------------------------------
            _shapeVertDecl = new VertexDeclaration(device, ShapeVert.VertexElements);
            // A single sprite batch serves every sprite-path draw; its GraphicsDevice is also used
            // for the shape path.
            _spriteBatch = new SpriteBatch(device);
            // Built-in assets such as "white" and "Font" come from embedded resources, not from
            // the content root.
            _internalContent = new ResourceContentManager(serviceProvider, Resource1.ResourceManager);
            _content = new ContentManager(serviceProvider);
            _content.RootDirectory = contentroot;
            _texRoot = FileSystem.Instance.GetUIPathRelative("textures/");

            
            // Used as the texture whenever a shape or rectangle call is given no image.
            _whiteTex = _internalContent.Load<Texture2D>("white");
            _device = device;

            //******************************************************/
            //for font color...
            g_FontEffect = _internalContent.Load<Effect>("Font");
            // Parameters are looked up by semantic, and the cached handles are updated later by
            // DrawString and DrawBlendColorImageEx.
            g_FontBorderColor = g_FontEffect.Parameters.GetParameterBySemantic("FontBorderColor");
            //use default font border color...
            g_FontBorderColor.SetValue(_currentBorderColor.ToVector4());


            g_HightLightColor = g_FontEffect.Parameters.GetParameterBySemantic("HighLightColor");
            g_HightLightColor.SetValue(_currentHightlightColor.ToVector4());

            g_ShadowColor = g_FontEffect.Parameters.GetParameterBySemantic("ShadowColor");
            g_ShadowColor.SetValue(_currentShadowColor.ToVector4());

            // Label formats and the font list are read from relative XML paths before any text can
            // be drawn.
            LabelFormat.Init("font/labelformat.xml");
            _fontmanager = new FontManager(device, this);
            _fontmanager.Init("font/fonts.xml");


            _hudLog = new GUIHUDLog();
            _hudLog.Initialize(_spriteBatch, _internalContent, 10);

            // Registers the HUD log with the shared Log, so log messages also reach the on-screen
            // log drawn in End.
            Engine.Base.Log.Instance.AppendLogger(_hudLog);
            //--------------------------------------------
        }


        private Microsoft.Xna.Framework.Graphics.Color _currentBorderColor = Microsoft.Xna.Framework.Graphics.Color.Black;
        private Microsoft.Xna.Framework.Graphics.Color _currentHightlightColor = Microsoft.Xna.Framework.Graphics.Color.Yellow;
        private Microsoft.Xna.Framework.Graphics.Color _currentShadowColor = Microsoft.Xna.Framework.Graphics.Color.Black;
        /// <summary>
        /// Multiplies every incoming UI coordinate before the scroll offset and viewport origin are
        /// subtracted.
        /// </summary>
        private float _zoom = 1.0f;
        public float Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }

        /// <summary>
        /// Shared scratch buffer returned by PrepareVerts and reused by the rectangle and italic
        /// drawing calls; starts with 64 vertices.
        /// </summary>
        private ShapeVert[] _verts = new ShapeVert[64];
        /// <summary>
        /// Holds clip rectangles already converted to screen pixels and intersected with their
        /// parents; grows by 32 when full.
        /// </summary>
        private Rectangle[] _clipStack = new Rectangle[32];

        private string _texRoot = "";
        private string _contentRoot = "";

        /// <summary>
        /// Starts a frame. Subtracting startX and startY from every position scrolls the UI. The
        /// device viewport at this moment is saved so that PopClip can restore it.
        /// </summary>
        public void Begin(int startX, int startY)
        {
            ResetRenderState(_spriteBatch.GraphicsDevice);
            _spriteBatch.GraphicsDevice.RenderState.DepthBufferEnable = false;
            _spriteBatch.GraphicsDevice.RenderState.CullMode = CullMode.None;
            
            _startX = startX;
            _startY = startY;

            // _oldVp is the baseline that PopClip returns to once the clip stack is empty.
            _vp = _device.Viewport;
            _oldVp = _vp;
            SpriteBegin(BlendMode.Translucent, null, 0, true);
            // The _last* fields must match the batch that SpriteBegin just opened, otherwise the
            // first SetBlendMode could skip a needed restart or end the wrong thing.
            _lastMode = Display.BlendMode.Translucent;
            _lastEffect = null;
            _lastSprite = true;
            _lastEffectIndex = 0;
        }

        /// <summary>
        /// Turns on separate alpha blending. Color is blended as SourceAlpha / InverseSourceAlpha.
        /// Alpha uses Zero for the source and One for the destination, so the destination alpha is
        /// left unchanged.
        /// </summary>
        private void ResetRenderState(GraphicsDevice device)
        {
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SeparateAlphaBlendEnabled = true;
            device.RenderState.AlphaSourceBlend = Blend.Zero;
            device.RenderState.AlphaDestinationBlend = Blend.One;
            device.RenderState.AlphaBlendOperation = BlendFunction.Add;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            device.RenderState.BlendFunction = BlendFunction.Add;
        }

        /// <summary>
        /// Ends whatever batch or effect pass is open, then, if the HUD log is enabled, draws it in
        /// a fresh translucent batch with no scroll offset.
        /// </summary>
        public void End()
        {
            SpriteEnd();

            if (_hudLog != null && _hudLog.Enabled)
            {
                // Begin(0, 0) also saves the viewport into _oldVp again and resets the _last*
                // state.
                Begin(0, 0);
                ResetRenderState(_spriteBatch.GraphicsDevice);
                _hudLog.Draw(30, 30, 15);
                SpriteEnd();
            }
        }

        /// <summary>
        /// Draws primitiveCount triangles as a fan using the white texture through font effect
        /// technique 1 on the shape path. The vertex positions in the caller's array are rewritten
        /// in place into clip space, so after the call the array holds converted values.
        /// </summary>
        public void DrawShapeFan(BlendMode mode, ShapeVert[] verts, int offset, int primitiveCount)
        {
            SetBlendMode(mode, g_FontEffect, 1, false);

            PrepareShapeImage(_whiteTex);
            // A fan of n triangles uses n + 2 vertices, so the loop converts exactly the vertices
            // the draw reads, starting at offset.
            int count = offset + primitiveCount + 2;
            for (int i = offset; i < count; i++)
            {
                // Converts pixels to clip space. With a viewport 800 wide at X = 0 and no scroll,
                // X = 200 becomes (200/800 - 0.5) * 2 = -0.5. Y is flipped, so Y = 0 on a 600-high
                // viewport becomes +1.
                verts[i].Position.X = ((verts[i].Position.X * _zoom - _startX - _vp.X) / _vp.Width - 0.5f) * 2;
                verts[i].Position.Y = (0.5f - (verts[i].Position.Y * _zoom - _startY - _vp.Y) / _vp.Height) * 2;
            }

            _spriteBatch.GraphicsDevice.DrawUserPrimitives<ShapeVert>(
                PrimitiveType.TriangleFan, verts,
                offset, primitiveCount);
        }

        /// <summary>
        /// Same as the other overload, but binds the given texture instead of the white one.
        /// </summary>
        public void DrawShapeFan(BlendMode mode, ShapeVert[] verts, int offset, int primitiveCount, Texture2D tex)
        {
            SetBlendMode(mode, g_FontEffect, 1, false);

            PrepareShapeImage(tex);
            int count = offset + primitiveCount + 2;
            for (int i = offset; i < count; i++)
            {
                verts[i].Position.X = ((verts[i].Position.X * _zoom - _startX - _vp.X) / _vp.Width - 0.5f) * 2;
                verts[i].Position.Y = (0.5f - (verts[i].Position.Y * _zoom - _startY - _vp.Y) / _vp.Height) * 2;
            }

            _spriteBatch.GraphicsDevice.DrawUserPrimitives<ShapeVert>(
                PrimitiveType.TriangleFan, verts,
                offset, primitiveCount);
        }

        /// <summary>
        /// Draws a quad as a two-triangle strip with one color per corner, using font effect
        /// technique 1 on the shape path. A null image falls back to the white texture, and the
        /// whole texture is mapped (UV 0..1).
        /// </summary>
        public void DrawShapeRectange(BlendMode mode, Rectangle rect, Color tlColor, Color trColor, Color blColor, Color brColor, Texture2D imageTex)
        {
            SetBlendMode(mode, g_FontEffect, 1, false);

            PrepareShapeImage(imageTex == null ? _whiteTex : imageTex);

            // Vertices are taken from the shared scratch buffer, so they are valid only until the
            // next call that uses PrepareVerts.
            ShapeVert[] verts = PrepareVerts(4);
            // Positions are zoomed and truncated to whole pixels, then made relative to the scroll
            // offset and the current viewport origin, so they stay correct inside a pushed clip.
            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            // Vertex layout: 0 is top-left, 1 is bottom-left, 2 is top-right and 3 is
            // bottom-right. The strip draws triangles (0,1,2) and (1,2,3).
            verts[1].Position.X = verts[0].Position.X = ((float)(x1) / _vp.Width - 0.5f) * 2;
            verts[2].Position.X = verts[3].Position.X = ((float)(x2) / _vp.Width - 0.5f) * 2;
            verts[2].Position.Y = verts[0].Position.Y = (0.5f - (float)(y1) / _vp.Height) * 2;
            verts[1].Position.Y = verts[3].Position.Y = (0.5f - (float)(y2) / _vp.Height) * 2;
 
            verts[0].Color = tlColor;
            verts[1].Color = blColor;
            verts[2].Color = trColor;
            verts[3].Color = brColor;

            verts[0].TexCoord.X = 0;
            verts[1].TexCoord.X = 0;
            verts[2].TexCoord.X = 1;
            verts[3].TexCoord.X = 1; 

            verts[0].TexCoord.Y = 0;
            verts[1].TexCoord.Y = 1; 
            verts[2].TexCoord.Y = 0; 
            verts[3].TexCoord.Y = 1;
            

            _spriteBatch.GraphicsDevice.DrawUserPrimitives<ShapeVert>(
                PrimitiveType.TriangleStrip, verts, 0, 2);
        }

        /// <summary>
        /// Like the other DrawShapeRectange, but the texture coordinates come from uvRange, given
        /// as (left, top, right, bottom) in the 0..1 range.
        /// </summary>
        public void DrawShapeRectange(BlendMode mode, Texture2D imageTex, Rectangle rect, Vector4 uvRange,
            Color tlColor, Color trColor, Color blColor, Color brColor)
        {
            SetBlendMode(mode, g_FontEffect, 1, false);

            PrepareShapeImage(imageTex == null ? _whiteTex : imageTex);
            ShapeVert[] verts = PrepareVerts(4);
            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            verts[1].Position.X = verts[0].Position.X = ((float)(x1) / _vp.Width - 0.5f) * 2;
            verts[2].Position.X = verts[3].Position.X = ((float)(x2) / _vp.Width - 0.5f) * 2;
            verts[2].Position.Y = verts[0].Position.Y = (0.5f - (float)(y1) / _vp.Height) * 2;
            verts[1].Position.Y = verts[3].Position.Y = (0.5f - (float)(y2) / _vp.Height) * 2;

            verts[0].Color = tlColor;
            verts[1].Color = blColor;
            verts[2].Color = trColor;
            verts[3].Color = brColor;

            verts[0].TexCoord.X = uvRange.X;
            verts[1].TexCoord.X = uvRange.X;
            verts[2].TexCoord.X = uvRange.Z;
            verts[3].TexCoord.X = uvRange.Z;

            verts[0].TexCoord.Y = uvRange.Y;
            verts[1].TexCoord.Y = uvRange.W;
            verts[2].TexCoord.Y = uvRange.Y;
            verts[3].TexCoord.Y = uvRange.W;

            _spriteBatch.GraphicsDevice.DrawUserPrimitives<ShapeVert>(
                PrimitiveType.TriangleStrip, verts, 0, 2);
        }

        /// <summary>
        /// Binds to texture slot 0 only when the image differs from the last one bound. SpriteBegin
        /// clears _shapeImage so the cache cannot skip a rebind after SpriteBatch has changed the
        /// texture.
        /// </summary>
        private void PrepareShapeImage(Texture2D image)
        {
            if (_shapeImage != image)
            {
                _shapeImage = image;
                _spriteBatch.GraphicsDevice.Textures[0] = _shapeImage;
            }
        }

        /// <summary>
        /// Returns the shared buffer, holding at least count vertices. Existing contents are kept
        /// unless the buffer has to grow.
        /// </summary>
        public ShapeVert[] PrepareVerts(int count)
        {
            if (_verts.Length < count)
            {
                // The new size is count rounded up past the next multiple of 64. With count 100
                // that is 64 - 36 + 100 = 128; with count 128 it is 64 - 0 + 128 = 192.
                _verts = new ShapeVert[64 - (count % 64) + count];

                for (int i = 0; i < _verts.Length; i++)
                {
                    _verts[i].Position.Z = 0.5f;
                }
            }

            return _verts;
        }

        /// <summary>
        /// Draws a filled overlay over rect in a fixed color with alpha 64. It uses its own
        /// AlphaBlend batch between ending and restarting the current state, so the state tracked
        /// in _last* is unchanged afterwards.
        /// </summary>
        public void DrawSelected(Rectangle rect)
        {
            SpriteEnd();

            _spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            // Math.Max keeps the width and height at least 1 pixel after zoom truncation, so even
            // a collapsed rectangle stays visible.
            Rectangle outline = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));
            _spriteBatch.Draw(_whiteTex, outline, new Color(255, 80, 40, 64));
            _spriteBatch.End();

            SpriteBegin(_lastMode, _lastEffect, _lastEffectIndex, _lastSprite);
        }

        /// <summary>
        /// Sprite-path rectangle with no effect, stretched from the given texture or from the white
        /// one.
        /// </summary>
        public void DrawRectange(Color color, Rectangle rect, BlendMode mode, Texture2D imageTex)
        {
            SetBlendMode(mode, null, 0, true);
            
            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            Rectangle outline = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));
            _spriteBatch.Draw(imageTex == null ? _whiteTex : imageTex, outline, color);
        }

        /// <summary>
        /// Draws the srcRect part of the texture stretched over the zoomed destination, on the
        /// sprite path with no effect.
        /// </summary>
        public void DrawImage(Color color, Rectangle dstRect, Texture2D imageTex, Rectangle srcRect, BlendMode mode)
        {
            SetBlendMode(mode, null, 0, true);

            int x1 = (int)(dstRect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(dstRect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(dstRect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(dstRect.Bottom * _zoom) - _startY - _vp.Y;

            Rectangle outline = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));
            _spriteBatch.Draw(imageTex, outline, srcRect, color);
        }

        /// <summary>
        /// Sprite-path draw with rotation in radians about the center of the destination. A srcRect
        /// with zero or negative width or height falls back to the full texture size in that
        /// dimension.
        /// </summary>
        public void DrawImageEx(Color color, Rectangle rect, Texture2D tex, Rectangle srcRect, float rot, BlendMode mode, ImageEffect effect)
        {
            SetBlendMode(mode, null, 0, true);

            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            Rectangle dstRect = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));

            int x = srcRect.X;
            int y = srcRect.Y;
            int width = srcRect.Width > 0 ? srcRect.Width : tex.Width;
            int height = srcRect.Height > 0 ? srcRect.Height : tex.Height;

            Rectangle effectSrcRect = new Rectangle(x, y, width, height);

            SpriteEffects spriteEffect;
            // For FlipCenter the source rectangle is moved to start at its right edge with a
            // negative width, and FlipHorizontally is also passed to SpriteBatch.
            if (effect == ImageEffect.FlipCenter)
            {
                effectSrcRect.X = effectSrcRect.Right;
                effectSrcRect.Width = -effectSrcRect.Width;

                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                // Any other ImageEffect is cast by its numeric value to SpriteEffects.
                spriteEffect = (SpriteEffects)effect;
            }
            // Because the origin passed to Draw is the middle of the source, the destination is
            // placed at its own center so an unrotated image still covers dstRect.
            Rectangle centerdDstRect = new Rectangle(
                dstRect.X + dstRect.Width / 2,
                dstRect.Y + dstRect.Height / 2,
                dstRect.Width,
                dstRect.Height);

            _spriteBatch.Draw(tex, centerdDstRect, effectSrcRect, color, rot,
                            new Vector2((effectSrcRect.Width / 2), (effectSrcRect.Height / 2)), spriteEffect, 0);
        }

        /// <summary>
        /// Shape-path quad with per-corner colors and texture coordinates computed from a pixel
        /// source rectangle. Technique 4 of the font effect is chosen when gray is true, and
        /// technique 1 otherwise.
        /// </summary>
        public void DrawShapeRectangeEx(Texture2D imageTex, Rectangle rect, Rectangle srcRect, BlendMode mode, ImageEffect effect,
            Color tlColor, Color trColor, Color blColor, Color brColor, bool gray)
        {
            SetBlendMode(mode, g_FontEffect, gray ? 4 : 1, false);

            Texture2D texture = imageTex == null ? _whiteTex : imageTex;
            PrepareShapeImage(texture);

            // A width or height of zero or less means the full texture size in that dimension.
            Rectangle actualSrcRect = new Rectangle(
                srcRect.X,
                srcRect.Y,
                srcRect.Width <= 0 ? texture.Width : srcRect.Width,
                srcRect.Height <= 0 ? texture.Height : srcRect.Height);

            // Converts texels to UVs. On a 256x128 texture, source (64, 32, 64, 32) gives (0.25,
            // 0.25, 0.5, 0.5).
            Vector4 uvs = new Vector4(
                (float)(actualSrcRect.X) / (float)texture.Width,
                (float)(actualSrcRect.Y) / (float)texture.Height,
                (float)(actualSrcRect.Right) / (float)texture.Width,
                (float)(actualSrcRect.Bottom) / (float)texture.Height);

            {
                float tmp;
                // Flips are made by swapping UV edges instead of moving vertices; FlipCenter swaps
                // both pairs. Any other effect leaves the UVs as they are.
                switch (effect)
                {
                    case ImageEffect.FlipHorizontally:
                        tmp = uvs.X;
                        uvs.X = uvs.Z;
                        uvs.Z = tmp;
                        break;
                    case ImageEffect.FlipVertically:
                        tmp = uvs.Y;
                        uvs.Y = uvs.W;
                        uvs.W = tmp;
                        break;
                    case ImageEffect.FlipCenter:
                        tmp = uvs.X;
                        uvs.X = uvs.Z;
                        uvs.Z = tmp;
                        tmp = uvs.Y;
                        uvs.Y = uvs.W;
                        uvs.W = tmp;
                        break;
                }
            }

            ShapeVert[] verts = PrepareVerts(4);
            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            verts[1].Position.X = verts[0].Position.X = ((float)(x1) / _vp.Width - 0.5f) * 2;
            verts[2].Position.X = verts[3].Position.X = ((float)(x2) / _vp.Width - 0.5f) * 2;
            verts[2].Position.Y = verts[0].Position.Y = (0.5f - (float)(y1) / _vp.Height) * 2;
            verts[1].Position.Y = verts[3].Position.Y = (0.5f - (float)(y2) / _vp.Height) * 2;

            verts[0].Color = tlColor;
            verts[1].Color = blColor;
            verts[2].Color = trColor;
            verts[3].Color = brColor;

            verts[0].TexCoord.X = uvs.X;
            verts[1].TexCoord.X = uvs.X;
            verts[2].TexCoord.X = uvs.Z;
            verts[3].TexCoord.X = uvs.Z;

            verts[0].TexCoord.Y = uvs.Y;
            verts[1].TexCoord.Y = uvs.W;
            verts[2].TexCoord.Y = uvs.Y;
            verts[3].TexCoord.Y = uvs.W;

            _spriteBatch.GraphicsDevice.DrawUserPrimitives<ShapeVert>(
                PrimitiveType.TriangleStrip, verts, 0, 2);
        }

        /// <summary>
        /// Converts clipRect from UI coordinates to screen pixels, intersects it with the current
        /// viewport and makes the result the device viewport. Calls must be paired with PopClip.
        /// </summary>
        public void PushClip(Rectangle clipRect)
        {
            // Grows the stack by 32 entries, copying the existing rectangles, when it is full.
            if (_currentClipCount == _clipStack.Length)
            {
                Rectangle[] newStack = new Rectangle[_currentClipCount + 32];
                _clipStack.CopyTo(newStack, 0);
                _clipStack = newStack;
            }

            // Only zoom and scroll are applied here. The viewport origin is not subtracted,
            // because the result must be in absolute device coordinates to become a viewport.
            Rectangle newRect = new Rectangle(
                (int)(clipRect.Left * _zoom) - _startX,
                (int)(clipRect.Top * _zoom) - _startY,
                (int)(clipRect.Width * _zoom),
                (int)(clipRect.Height * _zoom));

            // Intersecting with the current viewport makes nested clips never extend past their
            // parent.
            int x1 = Math.Max(_vp.X, newRect.X);
            int y1 = Math.Max(_vp.Y, newRect.Y);
            int x2 = Math.Min(_vp.X + _vp.Width, newRect.Right);
            int y2 = Math.Min(_vp.Y + _vp.Height, newRect.Bottom);

            newRect = new Rectangle(x1, y1, x2 - x1, y2 - y1);

            _clipStack[_currentClipCount] = newRect;
            // The open batch or pass is ended before the viewport changes and restarted with the
            // same state afterwards.
            SpriteEnd();

            _vp.X = newRect.Left;
            _vp.Y = newRect.Top;
            _vp.Width = newRect.Width;
            _vp.Height = newRect.Height;
            _device.Viewport = _vp;

            SpriteBegin(_lastMode, _lastEffect, _lastEffectIndex, _lastSprite);
            _currentClipCount++;
        }

        /// <summary>
        /// Removes the top clip and restores the viewport that was active before it, ending and
        /// restarting the current batch around the change.
        /// </summary>
        public void PopClip()
        {
            _currentClipCount--;
            SpriteEnd();

            // With an empty stack, the viewport saved by Begin is restored.
            if (_currentClipCount == 0)
            {
                _device.Viewport = _oldVp;
                _vp = _oldVp;
            }

            else
            {
                // Stack entries are stored already intersected, so the new top entry can be
                // applied directly.
                int index = _currentClipCount - 1;
                _vp.X = _clipStack[index].Left;
                _vp.Y = _clipStack[index].Top;
                _vp.Width = _clipStack[index].Width;
                _vp.Height = _clipStack[index].Height;
                _device.Viewport = _vp;
            }

            SpriteBegin(_lastMode, _lastEffect, _lastEffectIndex, _lastSprite);
        }

        /// <summary>
        /// These four fields mirror the state that SpriteBegin last opened. SpriteEnd reads
        /// _lastSprite and _lastEffect to know what to close.
        /// </summary>
        private Display.BlendMode _lastMode;
        private Effect _lastEffect;
        private int _lastEffectIndex;
        private bool _lastSprite;

        /// <summary>
        /// Restarts the batch and effect pass only when the mode, effect, technique index or sprite
        /// flag differs from the current state.
        /// </summary>
        private void SetBlendMode(BlendMode newMode, Effect effect, int effectIndex, bool sprite)
        {
            if (_lastMode == newMode && _lastEffect == effect &&
                effectIndex == _lastEffectIndex && sprite == _lastSprite)
                return;

            // _lastMode may be written before SpriteEnd because SpriteEnd ignores the mode.
            _lastMode = newMode;

            SpriteEnd();

            // _lastEffect and _lastSprite are written only after SpriteEnd, so the old batch and
            // effect pass are the ones closed.
            _lastEffect = effect;
            _lastEffectIndex = effectIndex;
            _lastSprite = sprite;

            SpriteBegin(_lastMode, _lastEffect, _lastEffectIndex, _lastSprite);
        }

        /// <summary>
        /// Closes the sprite batch if the sprite path is active, then ends pass 0 and the effect if
        /// one is active.
        /// </summary>
        private void SpriteEnd()
        {
            if (_lastSprite)
                _spriteBatch.End();
            if (_lastEffect != null)
            {
                _lastEffect.CurrentTechnique.Passes[0].End();
                _lastEffect.End();
            }
        }

        /// <summary>
        /// Opens either an immediate-mode SpriteBatch or the raw shape-path device state for the
        /// given blend mode, then starts the effect technique at effectIndex if an effect is given.
        /// </summary>
        private void SpriteBegin(BlendMode mode, Effect effect, int effectIndex, bool sprite)
        {
            if (sprite)
            {
                switch (mode)
                {
                    case BlendMode.None:
                        // Immediate sort mode applies the batch's state at Begin, so the
                        // render-state changes made right after it in the cases below are used by
                        // the following draws.
                        _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
                        break;
                    case BlendMode.Additive:
                        _spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.None);
                        _spriteBatch.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        _spriteBatch.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                        break;
                    case BlendMode.Translucent:
                        _spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                        break;
                    case BlendMode.PreAlphaTranslucent:
                        // PreAlphaTranslucent starts as Additive and then replaces the factors
                        // with One / InverseSourceAlpha, the blend used for premultiplied-alpha
                        // images.
                        _spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.None);
                        _spriteBatch.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                        _spriteBatch.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                        break;
                    default:
                        throw new System.Exception("unknown blend mode!");
                }
                // SpriteBatch binds its own textures, so the cached shape texture is forgotten.
                _shapeImage = null;
            }
            else
            {
                // The shape path sets clamped, linearly filtered sampling, no culling and the
                // ShapeVert declaration itself, because no SpriteBatch.Begin sets them.
                _spriteBatch.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
                _spriteBatch.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
                _spriteBatch.GraphicsDevice.SamplerStates[0].MinFilter = TextureFilter.Linear;
                _spriteBatch.GraphicsDevice.SamplerStates[0].MagFilter = TextureFilter.Linear;
                _spriteBatch.GraphicsDevice.RenderState.CullMode = CullMode.None;
                _spriteBatch.GraphicsDevice.VertexDeclaration = _shapeVertDecl;
                switch (mode)
                {
                    case BlendMode.None:
                        _spriteBatch.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                        _spriteBatch.GraphicsDevice.RenderState.AlphaTestEnable = false;
                        break;
                    case BlendMode.Additive:
                        _spriteBatch.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                        _spriteBatch.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        _spriteBatch.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                        break;
                    case BlendMode.Translucent:
                        _spriteBatch.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                        _spriteBatch.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                        _spriteBatch.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                        break;
                    case BlendMode.PreAlphaTranslucent:
                        _spriteBatch.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                        _spriteBatch.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                        _spriteBatch.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                        break;
                    default:
                        throw new System.Exception("unknown blend mode!");
                }
            }
            
            // The effect is begun after the sprite batch, so its pass is active for the draws that
            // follow. _shapeImage is cleared again so the next shape draw rebinds its texture.
            if (effect != null)
            {
                _shapeImage = null;
                effect.CurrentTechnique = effect.Techniques[effectIndex];
                effect.Begin(SaveStateMode.None);
                effect.CurrentTechnique.Passes[0].Begin();
            }
        }

        private GraphicsDevice _device;
        /// <summary>
        /// The working viewport; its X and Y are subtracted from every draw position, so
        /// coordinates are relative to the current clip.
        /// </summary>
        private Viewport _vp;
        private Viewport _oldVp;
        private int _startX;
        private int _startY;
        private Texture2D _shapeImage;
        /// <summary>
        /// Number of clip rectangles currently pushed; index count - 1 is the active clip.
        /// </summary>
        private int _currentClipCount;
        private SpriteBatch _spriteBatch;

        private ResourceContentManager _internalContent;
        private ContentManager _content;
        private Texture2D _whiteTex;

        #region content
        public ContentManager Content { get { return _content; } }

        public Texture2D WhiteTex { get { return _whiteTex; } }

        /// <summary>
        /// Resolves a UI texture name to a path with FileSystem and loads it through GetRawTexture.
        /// </summary>
        public Texture2D GetTexture(string file)
        {
            return GetRawTexture(FileSystem.Instance.GetUITexPathRelative(file));
        }
        /// <summary>
        /// Loads a Texture2D through the content manager. The extension is dropped because content
        /// is loaded by asset name: the directory part is joined with "/" to the file name without
        /// its extension.
        /// </summary>
        public Texture2D GetRawTexture(string path)
        {
            Texture2D texture;
            try
            {
                texture = _content.Load<Texture2D>(Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path));
            }
            catch (Exception)
            {
                // Every load failure, including a missing asset, returns null instead of throwing,
                // so callers must check for null.
                return null;
            }
            return texture;
        }
        #endregion
        /// <summary>
        /// Sprite-path draw through font effect technique 2: color1 tints the sprite as usual, and
        /// color2 is written to the HighLightColor parameter. Placement, rotation and flipping
        /// match DrawImageEx.
        /// </summary>
        public void DrawBlendColorImageEx(Color color1, Color color2, Rectangle rect,
            Texture2D tex, Rectangle srcRect, float rot, BlendMode mode, ImageEffect effect)
        {
            // If technique 2 is already running, its pass is ended before the parameter change and
            // started again after it, so the new value is applied when the pass begins.
            if (_currentHightlightColor != color2)
            {
                if (_lastEffect == g_FontEffect && _lastEffectIndex == 2)
                {
                    SpriteEnd();
                }
                g_HightLightColor.SetValue(color2.ToVector4());
                _currentHightlightColor = color2;

                if (_lastEffect == g_FontEffect && _lastEffectIndex == 2)
                {
                    SpriteBegin(mode, _lastEffect, _lastEffectIndex, true);
                    _lastMode = mode;
                    _lastSprite = true;
                }
            }

            // Called after any restart above, so it either finds the state already matching or
            // switches to technique 2 on the sprite path.
            SetBlendMode(mode, g_FontEffect, 2, true);

            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            Rectangle dstRect = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));




            int x = srcRect.X;
            int y = srcRect.Y;
            int width = srcRect.Width > 0 ? srcRect.Width : tex.Width;
            int height = srcRect.Height > 0 ? srcRect.Height : tex.Height;

            Rectangle effectSrcRect = new Rectangle(x, y, width, height);

            SpriteEffects spriteEffect;
            if (effect == ImageEffect.FlipCenter)
            {
                effectSrcRect.X = effectSrcRect.Right;
                effectSrcRect.Width = -effectSrcRect.Width;

                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                spriteEffect = (SpriteEffects)effect;
            }
            Rectangle centerdDstRect = new Rectangle(
                dstRect.X + dstRect.Width / 2,
                dstRect.Y + dstRect.Height / 2,
                dstRect.Width,
                dstRect.Height);

            _spriteBatch.Draw(tex, centerdDstRect, effectSrcRect, color1, rot,
                            new Vector2(effectSrcRect.Width / 2, effectSrcRect.Height / 2), spriteEffect, 0);
        }
        /// <summary>
        /// Same placement, rotation and flip handling as DrawImageEx, but drawn through font effect
        /// technique 4 on the sprite path.
        /// </summary>
        public void DrawGrayImageEx(Color color, Rectangle rect,
            Texture2D tex, Rectangle srcRect, float rot, BlendMode mode, ImageEffect effect)
        {
            SetBlendMode(mode, g_FontEffect, 4, true);

            int x1 = (int)(rect.X * _zoom) - _startX - _vp.X;
            int y1 = (int)(rect.Y * _zoom) - _startY - _vp.Y;
            int x2 = (int)(rect.Right * _zoom) - _startX - _vp.X;
            int y2 = (int)(rect.Bottom * _zoom) - _startY - _vp.Y;

            Rectangle dstRect = new Rectangle(x1, y1, Math.Max(1, x2 - x1), Math.Max(1, y2 - y1));  
 
            int x = srcRect.X;
            int y = srcRect.Y;
            int width = srcRect.Width > 0 ? srcRect.Width : tex.Width;
            int height = srcRect.Height > 0 ? srcRect.Height : tex.Height;

            Rectangle effectSrcRect = new Rectangle(x, y, width, height);

            SpriteEffects spriteEffect;
            if (effect == ImageEffect.FlipCenter)
            {
                effectSrcRect.X = effectSrcRect.Right;
                effectSrcRect.Width = -effectSrcRect.Width;

                spriteEffect = SpriteEffects.FlipHorizontally;
            }
            else
            {
                spriteEffect = (SpriteEffects)effect;
            }
            Rectangle centerdDstRect = new Rectangle(
                dstRect.X + dstRect.Width / 2,
                dstRect.Y + dstRect.Height / 2,
                dstRect.Width,
                dstRect.Height);
            _spriteBatch.Draw(tex, centerdDstRect, effectSrcRect, color, rot,
                            new Vector2(effectSrcRect.Width / 2, effectSrcRect.Height / 2), spriteEffect, 0);
        }
        /// <summary>
        /// Draws text glyph by glyph from the font's glyph table at a size of size * zoom pixels.
        /// Upright text uses SpriteBatch with technique 0. Italic text uses the shape path with
        /// technique 3 and slanted quads.
        /// </summary>
        public void DrawString(string fontname, string text, Color textColor, Color borderColor, 
            Color hightLightColor, Color shadowColor, Point position, int size, BlendMode mode, bool italic)
        {
            // The italic flag picks both the technique and the path, so switching between italic
            // and upright text always restarts the batch.
            int effectIndex = italic ? 3 : 0;
            bool sprite = !italic;

            // The three effect colors are updated together when any of them differs. The running
            // font pass is ended before the update and restarted after it, so the new values are
            // applied.
            if (_currentBorderColor != borderColor || _currentHightlightColor != hightLightColor ||
                _currentShadowColor != shadowColor)
            {
                if (_lastEffect == g_FontEffect && _lastEffectIndex == effectIndex)
                {
                    SpriteEnd();
                }
                g_FontBorderColor.SetValue(borderColor.ToVector4());
                g_HightLightColor.SetValue(hightLightColor.ToVector4());
                g_ShadowColor.SetValue(shadowColor.ToVector4());
                _currentShadowColor = shadowColor;
                _currentBorderColor = borderColor;
                _currentHightlightColor = hightLightColor;

                if (_lastEffect == g_FontEffect && _lastEffectIndex == effectIndex)
                {
                    SpriteBegin(mode, _lastEffect, _lastEffectIndex, sprite);
                    _lastMode = mode;
                    _lastSprite = sprite;
                }
            }
            SetBlendMode(mode, g_FontEffect, effectIndex, sprite);
            Rectangle srcRect = new Rectangle(0, 0, 64, 64);
            // Glyph data is measured against a 64-pixel cell, so the glyph widths below are scaled
            // by fontSize / 64.
            float fontSize = size * _zoom;
            int nFontSize = (int)(fontSize);

            // x stays a float while advancing, so rounding errors do not add up from glyph to
            // glyph; it is truncated only when placed in destRect.
            float x = position.X * _zoom - _startX - _vp.X;
            float y = position.Y * _zoom - _startY - _vp.Y;
            Rectangle destRect = new Rectangle((int)(x), (int)(y), nFontSize, nFontSize);
            FontEx font = _fontmanager.GetFont(fontname);

            if (italic)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    int c = text[i];
                    FontEx.CharInfo cInfo = font.GetCharinfo(c);
                    if (cInfo == null)
                    {
                        // A character missing from the font advances by 22/64 of the size without
                        // drawing; at size 32 that is 11 pixels.
                        x += fontSize * 22 / 64;
                        continue;
                    }
                    // Characters below 32 are skipped without moving x.
                    if (c >= 32) //32 is space...
                    {
                        // font size pixel 64x64.
                        srcRect.X = cInfo.startX;
                        srcRect.Width = cInfo.width;
                        srcRect.Y = cInfo.startY;
                        destRect.X = (int)(x);
                        // At size 32 and zoom 1, a glyph 40 units wide takes 32 * 40 / 64 = 20
                        // pixels.
                        float sizeWide = (fontSize * srcRect.Width / 64);
                        destRect.Width = (int)(sizeWide);
                        PrepareShapeImage(cInfo.ptexture);
                        // The glyph texture could be null, in which case the glyph is skipped but
                        // x still advances.
                        if (_shapeImage != null)
                        {
                            DrawItalicRectangle(destRect, srcRect, textColor, _shapeImage.Width, _shapeImage.Height);
                        }
                        x += sizeWide;
                    }
                }
            }
            else
            {
                for (int i = 0; i < text.Length; i++)
                {
                    int c = text[i];
                    FontEx.CharInfo cInfo = font.GetCharinfo(c);
                    if (cInfo == null)
                    {
                        // Same missing-glyph advance as the italic branch.
                        x += fontSize * 22 / 64;
                        continue;
                    }
                    Texture2D tex = cInfo.ptexture;
                    if (c >= 32) //32 is space...
                    {
                        // font size pixel 64x64.
                        srcRect.X = cInfo.startX;
                        srcRect.Width = cInfo.width;
                        srcRect.Y = cInfo.startY;
                        srcRect.Height = cInfo.height;
                        destRect.X = (int)(x);
                        float sizeWide = (fontSize * srcRect.Width / 64);
                        destRect.Width = (int)(sizeWide);
                    
                        if (tex != null)
                            _spriteBatch.Draw(tex,
                                destRect,
                                srcRect,
                                textColor);
                        x += sizeWide;
                    }
                }
            }
            // Draws any italic quads still queued, so none remain after the call.
            if (italic)
            {
                FlushItalicRectangle();
            }
        }

        /// <summary>
        /// With timeFormat the value is ignored and hh, mm and ss are drawn with two digits each.
        /// Hours are left out when hh is 0, so 0, 5, 7 gives "05:07" and 1, 5, 7 gives "01:05:07".
        /// </summary>
        public void DrawInt(string fontName, int value, Color textColor, Color borderColor, Color hightLightColor, Color shadowColor, Point position, int size, BlendMode mode, bool italic, bool timeFormat, int hh, int mm, int ss)
        {
            if (timeFormat)
            {
                string hs;
                string ms;
                string ss1;
                // Only values below 10 get a leading zero, so an hour of 123 is drawn as "123".
                hs = hh < 10 ? ("0" + Convert.ToString(hh)) : Convert.ToString(hh);
                ms = mm < 10 ? ("0" + Convert.ToString(mm)) : Convert.ToString(mm);
                ss1 = ss < 10 ? ("0" + Convert.ToString(ss)) : Convert.ToString(ss);
                if (hh == 0)
                {
                    DrawString(fontName, ms + ":" + ss1, textColor, borderColor, hightLightColor, shadowColor, position, size, mode, italic);
                }
                else
                {
                    DrawString(fontName, hs + ":" + ms + ":" + ss1, textColor, borderColor, hightLightColor, shadowColor, position, size, mode, italic);
                }
            }
            else
            {
                DrawString(fontName, Convert.ToString(value), textColor, borderColor, hightLightColor, shadowColor, position, size, mode, italic);
            }
        }

        /// <summary>
        /// Queues one slanted glyph quad in clip space in the shared vertex buffer and then draws
        /// it at once.
        /// </summary>
        private void DrawItalicRectangle(Rectangle destRect, Rectangle srcRect, 
            Color textColor, int imageWidth, int imageHeight)
        {
            // _italicVerts is null after every flush, so the shared buffer is fetched again with
            // at least 128 vertices.
            if (_italicVerts == null)
            {
                _italicVerts = PrepareVerts(128);
            }

            int x1 = destRect.X;
            int y1 = destRect.Y;
            int x2 = destRect.Right;
            int y2 = destRect.Bottom;

            // Quad layout: 0 is top-left, 1 is bottom-left, 2 is bottom-right and 3 is top-right,
            // matching the (0,1,2)(2,3,0) index pattern built in the constructor.
            _italicVerts[_italicVertCount + 1].Position.X = _italicVerts[_italicVertCount + 0].Position.X = ((float)(x1) / _vp.Width - 0.5f) * 2;
            _italicVerts[_italicVertCount + 2].Position.X = _italicVerts[_italicVertCount + 3].Position.X = ((float)(x2) / _vp.Width - 0.5f) * 2;
            _italicVerts[_italicVertCount + 3].Position.Y = _italicVerts[_italicVertCount + 0].Position.Y = (0.5f - (float)(y1) / _vp.Height) * 2;
            _italicVerts[_italicVertCount + 1].Position.Y = _italicVerts[_italicVertCount + 2].Position.Y = (0.5f - (float)(y2) / _vp.Height) * 2;

            // The top edge is moved right by 0.22 of the quad height. At 32 pixels high in an
            // 800-wide viewport that is 32 * 0.22 / 800 * 2 = 0.0176 in clip space, or about 7
            // pixels.
            float italicXOffset = (y2 - y1) * 0.22f / _vp.Width * 2;
            _italicVerts[_italicVertCount + 0].Position.X += italicXOffset;
            _italicVerts[_italicVertCount + 3].Position.X += italicXOffset;

            // A width or height of zero or less maps to the far texture edge (UV 1.0) instead of a
            // computed coordinate.
            Vector4 uvs = new Vector4(
                (float)(srcRect.X) / (float)imageWidth,
                (float)(srcRect.Y) / (float)imageHeight,
                srcRect.Width <= 0 ? 1.0f : (float)(srcRect.Right) / (float)imageWidth,
                srcRect.Height <= 0 ? 1.0f : (float)(srcRect.Bottom) / (float)imageHeight);

            _italicVerts[_italicVertCount + 0].Color = _italicVerts[_italicVertCount + 1].Color =
                _italicVerts[_italicVertCount + 2].Color = _italicVerts[_italicVertCount + 3].Color = textColor;

            _italicVerts[_italicVertCount + 0].TexCoord.X = uvs.X;
            _italicVerts[_italicVertCount + 1].TexCoord.X = uvs.X;
            _italicVerts[_italicVertCount + 3].TexCoord.X = uvs.Z;
            _italicVerts[_italicVertCount + 2].TexCoord.X = uvs.Z;

            _italicVerts[_italicVertCount + 0].TexCoord.Y = uvs.Y;
            _italicVerts[_italicVertCount + 1].TexCoord.Y = uvs.W;
            _italicVerts[_italicVertCount + 3].TexCoord.Y = uvs.Y;
            _italicVerts[_italicVertCount + 2].TexCoord.Y = uvs.W;

            // Each glyph adds 4 vertices and 2 triangles; the index table covers at most 32 quads.
            _italicVertCount += 4;
            _italicPrimitiveCount += 2;

            FlushItalicRectangle();
        }

        /// <summary>
        /// Draws the queued quads as an indexed triangle list and clears the queue. Does nothing
        /// when no quads are queued.
        /// </summary>
        private void FlushItalicRectangle()
        {
            if (_italicPrimitiveCount == 0)
                return;

            _spriteBatch.GraphicsDevice.DrawUserIndexedPrimitives<ShapeVert>(
                PrimitiveType.TriangleList, _italicVerts,
                0, _italicVertCount,
                _italicIndices, 0, _italicPrimitiveCount);

            // Dropping the reference makes the next DrawItalicRectangle fetch the shared buffer
            // again, because other draws may have grown or replaced it.
            _italicVerts = null;
            _italicVertCount = 0;
            _italicPrimitiveCount = 0;
        }

        /// <summary>
        /// Measures the decimal text of value the same way GetStringStandardLength does.
        /// </summary>
        public void GetIntStandardLength(string fontname, int value, out int width, out int height)
        {
            string s = Convert.ToString(value);
            GetStringStandardLength(fontname, s.GetEnumerator(), out width, out height);
        }

        /// <summary>
        /// Adds up the unscaled glyph widths in the font's 64-unit cell. Characters missing from
        /// the font count 22. The height is always 64, so callers scale both values by size / 64.
        /// </summary>
        public void GetStringStandardLength(string fontname, CharEnumerator ce, out int width, out int height)
        {
            //just set height 64.just for simple
            height = 64;
            width = 0;
            int tmpWidth = 0;
            // The enumerator is reset first, so one that was already used still measures from the
            // first character.
            ce.Reset();
            FontEx font = _fontmanager.GetFont(fontname);
            while (ce.MoveNext())
            {
                int c = ce.Current;
                FontEx.CharInfo cInfo = font.GetCharinfo(c);
                if (cInfo == null)
                {
                    tmpWidth += 22;
                }
                else
                {
                    tmpWidth += cInfo.width;
                }
            }
            // width starts at 0 and glyph widths are not expected to be negative, so this returns
            // the summed width.
            width = Math.Max(width, tmpWidth);
        }

        /// <summary>
        /// Gives the unscaled width of one character, or 22 when the font has no entry for it,
        /// matching the advance used by DrawString.
        /// </summary>
        public int GetCharacterStandardLength(string fontName, int c)
        {
            FontEx font = _fontmanager.GetFont(fontName);
            FontEx.CharInfo cInfo = font.GetCharinfo(c);
            if (cInfo == null)
            {
                return 22;
            }
            return cInfo.width;
        }

        public FontManager FontManager
        {
            get { return _fontmanager; }
        }

        //--------------------
        private ShapeVert[] _italicVerts = null;
        /// <summary>
        /// 192 indices cover 32 quads and are built once by the constructor.
        /// </summary>
        private int[] _italicIndices = new int[192];
        private int _italicPrimitiveCount = 0;
        private int _italicVertCount = 0;
        
        private Font[] _fonts;
        private FontManager _fontmanager;

        //-----------------------------
        private Effect g_FontEffect;
        /// <summary>
        /// Handles found by semantic in the constructor. The matching _current*Color fields record
        /// the values last sent to them.
        /// </summary>
        private EffectParameter g_FontBorderColor;
        private EffectParameter g_HightLightColor;
        private EffectParameter g_ShadowColor;
    }
}
