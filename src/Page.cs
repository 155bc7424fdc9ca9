/*
 * Defines the base node of a GUI tree, where each page keeps a rectangle relative to its parent, a
 * layer that orders it among its siblings, and optional animation chains. World positions come
 * from walking up the parent chain and summing the local offsets. Drawing recurses through the
 * children from the lowest layer to the highest, and re-sorts them first whenever a child's layer
 * change has marked the parent dirty. Trees are stored in two formats, a versioned binary stream
 * (SaveToFile and FromFile, where Create reads a type code and then the virtual Load) and an XML
 * document (SaveXML and FromXML). Both formats recurse through the children, and both loaders
 * apply localization overrides to the root afterwards.
 */
using System;
using System.Collections.Generic;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using GUIEngine.AnimationControl;
using com.talrerex.HurricaneXOL.Engine;
using System.Xml;

namespace GUIEngine
{
    public abstract class Page
    {
        public delegate void OnDataChange(Page page);

        #region Properties

        /// <summary>
        /// A new page starts at its parent's origin, 128 by 128, fully transparent, visible and on
        /// layer 32.
        /// </summary>
        private string _name = "";
        private Rectangle _localRegion = new Rectangle(0, 0, 128, 128);
        private Color _bkColor = Color.TransparentBlack;
        private bool _visible = true;
        private int _layer = 32;
        private string _userProperty = "";

        #endregion

        /// <summary>
        /// Null until a binary load finds animations or a caller assigns a list; RunAnimation,
        /// StopAnimation and Save all treat null as having no animations.
        /// </summary>
        public List<AnimationChain> Animations = null;

        /// <summary>
        /// Read from both file formats and searched by GetChildByID; Save may replace it when
        /// GetRefID finds it repeated in this page's subtree.
        /// </summary>
        private int _id;

        private object _tag;

        private bool _uniformScale;

        private bool _clip;

        /// <summary>
        /// Set on the parent by a child's Layer setter when the value really changes; Draw re-sorts
        /// the children once and then clears it.
        /// </summary>
        private bool _layerDirty;

        /// <summary>
        /// Kept in step with the children lists by AddChild, RemoveChild, ClearChildren and the
        /// Load methods, and walked upward by WorldLocation and WorldPivot.
        /// </summary>
        private Page _parent;

        /// <summary>
        /// Created lazily on the first AddChild or when a load finds children, so null means no
        /// children, and every traversal checks for it.
        /// </summary>
        private List<Page> _children;

        private int _userNumber;

        /// <summary>
        /// Blends per channel in 0..1 vector space, so t = 0 gives c0, t = 1 gives c1, and red and
        /// blue at t = 0.5 give (0.5, 0, 0.5, 1); t is not clamped here.
        /// </summary>
        public static Color LerpColor(Color c0, Color c1, float t)
        {
            return new Color(c0.ToVector4() * (1 - t) + c1.ToVector4() * t);
        }

        public static void ReInitIDs()
        {
        }

        /// <summary>
        /// Starts only the first chain whose Name matches, passing this page as the owner, and
        /// returns that chain; it returns null for an empty name, a null list or no match.
        /// </summary>
        public AnimationChain RunAnimation(string name)
        {
            if (Animations == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            for (int i = 0; i < Animations.Count; ++i)
            {
                if (Animations[i].Name == name)
                {
                    Animations[i].Start(this);
                    return Animations[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Stops every chain in the list, not only the one that RunAnimation last started.
        /// </summary>
        public void StopAnimation()
        {
            if (Animations == null)
            {
                return;
            }

            for (int i = 0; i < Animations.Count; ++i)
            {
                Animations[i].Stop();
            }
        }

        /// <summary>
        /// Builds a deep copy. It creates a new instance of the runtime type through that type's
        /// public parameterless constructor, so a subclass without one fails here. It then applies
        /// the virtual CopyProperties, the user data, the position and the visibility, and adds a
        /// clone of each child through AddChild so the copied children are ordered by layer. ID,
        /// Tag and Animations are not set here.
        /// </summary>
        public Page Clone()
        {
            Page page = GetType().GetConstructor(System.Type.EmptyTypes).Invoke(null) as Page;
            page.CopyProperties(this);
            page.UserNumber = UserNumber;
            page.UserProperty = UserProperty;
            page.Left = Left;
            page.Top = Top;
            page.Visible = Visible;

            for (int i = 0; i < ChildCount; ++i)
            {
                page.AddChild(this.GetChild(i).Clone());
            }

            return page;
        }

        /// <summary>
        /// The runtime class name: the same string that WritePreTags writes as the XML Type
        /// attribute and that Create(XmlNode) matches.
        /// </summary>
        public string TypeName
        {
            get
            {
                return GetType().Name;
            }
        }

        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Copies appearance and size only. Width is set before Height, so when this page has
        /// UniformScale on, the copied Height decides both sides.
        /// </summary>
        public virtual void CopyProperties(Page page)
        {
            this.Color = page.Color;
            this.Layer = page.Layer;
            this.Clip = page.Clip;
            this.Width = page.Width;
            this.Height = page.Height;
            this.Name = page.Name;
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// The numeric values of these members are the type codes that Create(BinaryReader) reads,
        /// so their order must stay as it is for existing binary files to load.
        /// </summary>
        public enum Type
        {
            Panel,
            StaticImage,
            Label,
            IntLabel,
            AdvancedImage,
            Bar,
            Fan,
            ImagePanel,
        };

        /// <summary>
        /// Written at the start of binary files and as the XML version attribute; the Load methods
        /// skip any field that a lower version number did not contain.
        /// </summary>
        public static readonly int Version = 23;

        #region Display Size Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// With UniformScale on, a non-square value is squared to its larger side, so 40 by 25
        /// becomes 40 by 40; X and Y are kept.
        /// </summary>
        public Rectangle LocalRegion
        {
            get
            {
                return _localRegion;
            }
            set
            {
                _localRegion = value;
                if (_uniformScale && _localRegion.Width != _localRegion.Height)
                {
                    if (_localRegion.Width > _localRegion.Height)
                    {
                        _localRegion.Height = _localRegion.Width;
                    }
                    else
                    {
                        _localRegion.Width = _localRegion.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Affects only later size assignments; turning it on does not square the current region.
        /// </summary>
        public bool UniformScale
        {
            get
            {
                return _uniformScale;
            }
            set
            {
                _uniformScale = value;
            }
        }

        public int Left
        {
            get
            {
                return _localRegion.X;
            }
            set
            {
                _localRegion.X = value;
            }
        }

        public int Top
        {
            get
            {
                return _localRegion.Y;
            }
            set
            {
                _localRegion.Y = value;
            }
        }

        /// <summary>
        /// With UniformScale on, setting Width also sets Height to the same value; the Height
        /// setter below does the reverse.
        /// </summary>
        public int Width
        {
            get
            {
                return _localRegion.Width;
            }
            set
            {
                _localRegion.Width = value;
                if (_uniformScale)
                {
                    _localRegion.Height = _localRegion.Width;
                }
            }
        }

        public int Height
        {
            get
            {
                return _localRegion.Height;
            }
            set
            {
                _localRegion.Height = value;
                if (_uniformScale)
                {
                    _localRegion.Width = _localRegion.Height;
                }
            }
        }

        /// <summary>
        /// Rebuilds the colour from the old RGB and the new alpha and assigns it through the Color
        /// setter, so OnColorChange fires.
        /// </summary>
        public byte Alpha
        {
            get
            {
                return this.Color.A;
            }
            set
            {
                this.Color = new Color(this.Color.R, this.Color.G, this.Color.B, value);
            }
        }

        /// <summary>
        /// Every assignment calls OnColorChange, even when the value is unchanged, and that
        /// includes the assignments made while loading.
        /// </summary>
        public Color Color
        {
            get
            {
                return _bkColor;
            }
            set
            {
                _bkColor = value;
                OnColorChange();
            }
        }

        protected virtual void OnColorChange()
        {
        }

        /// <summary>
        /// A world-space rectangle: the position comes from WorldLocation and the size from the
        /// local region. Draw uses it as the clip rectangle.
        /// </summary>
        public Rectangle Region
        {
            get
            {
                Point p = WorldLocation;
                return new Rectangle(p.X, p.Y, _localRegion.Width, _localRegion.Height);
            }
        }

        #endregion

        #region Spaitial Traverse
        /// <summary>
        /// Sums the local X and Y of this page and of every ancestor, so a child at (20, 30) under
        /// a parent at world (100, 50) lies at (120, 80). The setter reverses this against the
        /// parent's current world position, so setting (120, 80) on that child stores (20, 30)
        /// again.
        /// </summary>
        public Point WorldLocation
        {
            get
            {
                if (_parent != null)
                {
                    Point pp = _parent.WorldLocation;
                    return new Point(pp.X + _localRegion.X, pp.Y + _localRegion.Y);
                }
                else
                {
                    return new Point(_localRegion.X, _localRegion.Y);
                }
            }
            set
            {
                if (_parent != null)
                {
                    Point pp = _parent.WorldLocation;
                    _localRegion.X = value.X - pp.X;
                    _localRegion.Y = value.Y - pp.Y;
                }
                else
                {
                    _localRegion.X = value.X;
                    _localRegion.Y = value.Y;
                }
            }
        }

        /// <summary>
        /// Adds this page's GetPivot to the parent's world pivot. With the default GetPivot this
        /// equals WorldLocation; an override moves the point that every descendant's pivot is
        /// measured from.
        /// </summary>
        public Point WorldPivot
        {
            get
            {
                if (_parent == null)
                {
                    return GetPivot();
                }
                else
                {
                    Point pp = _parent.WorldPivot;
                    Point p = GetPivot();
                    return new Point(pp.X + p.X, pp.Y + p.Y);
                }
            }
        }

        /// <summary>
        /// The default pivot is the local top-left corner, in parent space.
        /// </summary>
        protected virtual Point GetPivot()
        {
            return new Point(_localRegion.X, _localRegion.Y);
        }

        protected void OnPivotModeChange(Point oldPivot)
        {
            if (_children != null)
            {
                int count = _children.Count;
            }
        }

        #endregion

        /// <summary>
        /// The base implementation draws only the children, so a page without children draws
        /// nothing here. When Clip is on, this page's world Region is pushed before the children
        /// and popped after them, which keeps the push and pop paired.
        /// </summary>
        public virtual void Draw(Display display, float deltaTime)
        {
            if (_children == null)
                return;

            if (_clip)
            {
                display.PushClip(Region);
            }

            // 如果层有变化，重排层
            if (_layerDirty)
            {
                // Exchange sort into ascending Layer, so layers 5, 2, 7 become 2, 5, 7. Children
                // with equal layers may swap their relative order.
                for (int i = 0; i < _children.Count; ++i)
                {
                    for (int j = i + 1; j < _children.Count; ++j)
                    {
                        if (_children[i].Layer > _children[j].Layer)
                        {
                            Page temp = _children[i];
                            _children[i] = _children[j];
                            _children[j] = temp;
                        }
                    }
                }
                _layerDirty = false;
            }

            // from bottom to top
            for (int i = 0; i < _children.Count; i++)
            {
                // Ascending layer order means higher layers are drawn later and therefore appear
                // on top.
                _children[i].Draw(display, deltaTime);
            }

            if (_clip)
            {
                display.PopClip();
            }
        }

        #region Other Properties

        public bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                _visible = value;
            }
        }

        public bool Clip
        {
            get
            {
                return _clip;
            }
            set
            {
                _clip = value;
            }
        }

        /// <summary>
        /// Only a real change marks the parent for re-sorting; a page with no parent just stores
        /// the value.
        /// </summary>
        public int Layer
        {
            get
            {
                return _layer;
            }
            set
            {
                if (_layer != value)
                {
                    _layer = value;
                    if (_parent != null)
                    {
                        _parent._layerDirty = true;
                    }
                }
            }
        }

        public Page Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// The world position is captured before the page leaves its parent, because the parent's
        /// offset is lost afterwards. With keepGlobalLocation, the old world position becomes the
        /// new local one; otherwise the local offsets are kept and now count from the origin. A
        /// page with no parent is left as it is.
        /// </summary>
        public void Dettach(bool keepGlobalLocation)
        {
            if (_parent == null)
            {
                return;
            }

            Point p = this.WorldLocation;
            _parent.RemoveChild(this);

            if (keepGlobalLocation)
            {
                _localRegion.X = p.X;
                _localRegion.Y = p.Y;
            }
        }

        public void AddChild(Page page)
        {
            AddChild(page, false);
        }

        /// <summary>
        /// Inserts the page before the first child with a strictly higher layer. This keeps the
        /// list sorted and places the page after existing children of equal layer, so adding layer
        /// 3 to 1, 3, 3, 8 puts it at index 3. With keepGlobalLocation, the page's current
        /// coordinates are treated as world coordinates and converted to local ones by subtracting
        /// this page's WorldLocation, so (130, 70) under a parent at (100, 50) becomes (30, 20).
        /// </summary>
        public void AddChild(Page page, bool keepGlobalLocation)
        {
            if (_children == null)
            {
                _children = new List<Page>();
            }

            page._parent = this;
            for (int i = 0; i < _children.Count; ++i)
            {
                if (page.Layer < _children[i].Layer)
                {
                    _children.Insert(i, page);
                    if (keepGlobalLocation)
                    {
                        Point p = WorldLocation;
                        page._localRegion.X -= p.X;
                        page._localRegion.Y -= p.Y;
                    }

                    return;
                }
            }
            _children.Add(page);

            if (keepGlobalLocation)
            {
                Point p = WorldLocation;
                page._localRegion.X -= p.X;
                page._localRegion.Y -= p.Y;
            }
        }

        /// <summary>
        /// Returns false for a page that is parented elsewhere, so the list and the Parent link
        /// stay consistent. On success the page's parent link is cleared but its local position is
        /// kept.
        /// </summary>
        public bool RemoveChild(Page page)
        {
            if (_children == null)
            {
                return false;
            }

            if (page.Parent != this)
            {
                return false;
            }

            _children.Remove(page);
            page._parent = null;
            return true;
        }

        public string UserProperty
        {
            get
            {
                return _userProperty;
            }
            set
            {
                _userProperty = value;
            }
        }

        public int UserNumber
        {
            get
            {
                return _userNumber;
            }
            set
            {
                _userNumber = value;
            }
        }

        /// <summary>
        /// The centre in parent-space coordinates, with integer halves truncated: a region at (10,
        /// 20) sized 31 by 40 gives (25, 40).
        /// </summary>
        public Point Center
        {
            get
            {
                Rectangle r = LocalRegion;
                return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
            }
        }

        public int ChildCount
        {
            get
            {
                if (_children != null)
                    return _children.Count;
                return 0;
            }
        }

        /// <summary>
        /// Returns null when there are no children at all; an out-of-range index while children
        /// exist throws from the list.
        /// </summary>
        public Page GetChild(int index)
        {
            if (_children != null)
            {
                return _children[index];
            }
            return null;
        }

        /// <summary>
        /// Depth-first search: each child is checked, then its whole subtree, before the next
        /// sibling, and the first match wins. This page's own ID is not checked.
        /// </summary>
        public Page GetChildByID(int id)
        {
            Page tempPage = null;
            if (_children == null)
                return null;

            foreach (Page child in _children)
            {
                if (id == child.ID)
                {
                    return child;
                }
                else
                {
                    tempPage = child.GetChildByID(id);

                    if (tempPage != null)
                        return tempPage;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears each child's parent link before emptying the list, so removed pages no longer
        /// report this page as their Parent; the list object itself is kept.
        /// </summary>
        public void ClearChildren()
        {
            if (_children == null || _children.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _children.Count; ++i)
            {
                _children[i]._parent = null;
            }
            _children.Clear();
        }


        /// <summary>
        /// 查找子节点
        /// </summary>
        /// <param name="name">子节点的名称</param>
        /// <param name="recursive">是否遍历所有子节点</param>
        /// <returns>被查找的子节点；若查不到返回null</returns>
        public Page FindChild(string name, bool recursive)
        {
            if (_children == null || _children.Count == 0)
                return null;

            for (int i = 0; i < _children.Count; ++i)
            {
                Page childPage = _children[i];
                if (childPage.Name == name)
                {
                    return childPage;
                }
            }

            // All direct children are checked before any subtree, so a match one level down wins
            // over a deeper match under an earlier sibling.
            if (recursive)
            {
                for (int i = 0; i < _children.Count; ++i)
                {
                    Page childPage = _children[i].FindChild(name, true);

                    if (childPage != null)
                    {
                        return childPage;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Appends every match to the caller's list, which must not be null: direct children first,
        /// then each child's subtree in order. Entries already in the list are kept.
        /// </summary>
        public void FindChildren(List<Page> list, string name, bool recursive)
        {
            if (_children == null || _children.Count == 0)
                return;

            for (int i = 0; i < _children.Count; ++i)
            {
                Page childPage = _children[i];
                if (childPage.Name == name)
                {
                    list.Add(childPage);
                }
            }

            if (recursive)
            {
                for (int i = 0; i < _children.Count; ++i)
                {
                    _children[i].FindChildren(list, name, true);
                }
            }
        }

        /// <summary>
        /// The binary layout, in order: name; X, Y, Width, Height; R, G, B, A; visible; clip;
        /// layer; user property; user number; ID; the animation block; then the child count
        /// followed by each child's own record. Load reads the fields back in the same order, so
        /// the two must change together.
        /// </summary>
        public virtual void Save(BinaryWriter writer)
        {
            writer.Write(_name);
            writer.Write(LocalRegion.X);
            writer.Write(LocalRegion.Y);
            writer.Write(LocalRegion.Width);
            writer.Write(LocalRegion.Height);
            writer.Write(Color.R);
            writer.Write(Color.G);
            writer.Write(Color.B);
            writer.Write(Color.A);
            writer.Write(_visible);
            writer.Write(_clip);
            writer.Write(_layer);
            writer.Write(_userProperty);
            writer.Write(_userNumber);

            // 防止出现重复ID
            if (GetRefID(_id) > 1)
            {
                _id = GetNextUniqueID(_id);
            }
            writer.Write(_id);

            //version >= 22
            // Animations
            if (Animations == null)
            {
                // Writing a zero count keeps the record readable by Load even when no chains
                // exist.
                writer.Write(0);
            }
            else
            {
                writer.Write(Animations.Count);
                for (int i = 0; i < Animations.Count; ++i)
                {
                    writer.Write(Animations[i].Name);
                    // Stores the resolved root's name when there is one and otherwise the stored
                    // RootItem text, so a root that was not found still survives a save and load.
                    writer.Write(Animations[i].Root != null ? Animations[i].Root.Name : Animations[i].RootItem);
                    writer.Write(Animations[i].Actions.Count);

                    for (int j = 0; j < Animations[i].Actions.Count; ++j)
                    {
                        writer.Write(Animations[i].Actions[j].TypeString);
                        writer.Write(Animations[i].Actions[j].GetParamString());
                    }
                }
            }

            // The children follow the animation block, which matches the order Load expects.
            int count = _children == null ? 0 : _children.Count;
            writer.Write(count);
            for (int i = 0; i < count; ++i)
            {
                _children[i].Save(writer);
            }
        }

        /// <summary>
        /// Reads the fields in Save's order but skips those added after the file's version: user
        /// property from version 2, user number from 4, ID from 19 and animations from 22. Skipped
        /// fields keep their defaults. Layer is written straight into the field, so no parent is
        /// marked dirty.
        /// </summary>
        protected virtual void Load(BinaryReader reader, int version)
        {
            Name = reader.ReadString();
            LocalRegion = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            Color = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            Visible = reader.ReadBoolean();
            Clip = reader.ReadBoolean();
            _layer = reader.ReadInt32();
            if (version >= 2)
            {
                UserProperty = reader.ReadString();
            }
            if (version >= 4)
            {
                UserNumber = reader.ReadInt32();
            }
            if (version >= 19)
            {
                _id = reader.ReadInt32();
            }
            _id = GetNextUniqueID(_id);

            if (version >= 22)
            {
                int animationCount = reader.ReadInt32();
                string animationName, root;
                AnimationChain chain;
                int actionCount, j;
                string actionTypeString, actionParamString;
                if (animationCount > 0)
                {
                    Animations = new List<AnimationChain>();
                    for (int i = 0; i < animationCount; ++i)
                    {
                        animationName = reader.ReadString();
                        root = reader.ReadString();

                        chain = new AnimationChain();
                        chain.Name = animationName;
                        chain.RootItem = root;
                        // Children are read later in this method, so a root that lives among them
                        // is not found yet; the loop after the children are read resolves each
                        // root again.
                        chain.Root = FindChild(root, true);

                        // Each action is rebuilt from the type string and parameter string that
                        // Save writes for it.
                        for (actionCount = reader.ReadInt32(), j = 0; j < actionCount; ++j)
                        {
                            actionTypeString = reader.ReadString();
                            actionParamString = reader.ReadString();
                            chain.Actions.Add(AnimationChain.CreateAnimation(actionTypeString, actionParamString));
                        }
                        Animations.Add(chain);
                    }
                }
            }

            // Children are appended in stream order and linked directly, without AddChild's
            // layer-ordered insertion or position conversion.
            int count = reader.ReadInt32();
            if (count > 0)
            {
                _children = new List<Page>();
            }
            for (int i = 0; i < count; ++i)
            {
                // Each child record starts with its own type code, which Create reads.
                Page page = Page.Create(reader, version);
                _children.Add(page);
                page._parent = this;
            }

            if (Animations != null)
            {
                foreach (var animation in Animations)
                {
                    animation.Root = FindChild(animation.RootItem, true);
                }
            }
        }

        /// <summary>
        /// Counts this page and every descendant whose ID equals id; for example, the result is 2
        /// when one child repeats the parent's ID.
        /// </summary>
        private int GetRefID(int id)
        {
            int count = 0;
            if (_children != null)
            {
                for (int i = 0; i < _children.Count; ++i)
                {
                    count += _children[i].GetRefID(id);
                }
            }

            if (_id == id)
            {
                ++count;
            }

            return count;
        }

        private int GetNextUniqueID(int id)
        {
            lock (this)
            {
                return id;
            }
        }

        /// <summary>
        /// Calls the virtual binary Load, so any override still runs.
        /// </summary>
        protected void PageLoad(BinaryReader reader, int version)
        {
            Load(reader, version);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Reads a type code, builds the matching subclass with its own constructor, and then lets
        /// that subclass's virtual Load read the rest of the record. The codes follow the order of
        /// the Type enum.
        /// </summary>
        public static Page Create(BinaryReader reader, int version)
        {
            int type = reader.ReadInt32();
            Page page = null;
            switch (type)
            {
                case (int)Type.Panel:
                    page = new Panel();
                    break;
                case (int)Type.StaticImage:
                    page = new StaticImage();
                    break;
                case (int)Type.Label:
                    page = new Label();
                    break;
                case (int)Type.IntLabel:
                    page = new IntLabel();
                    break;
                case (int)Type.AdvancedImage:
                    page = new AdvancedImage();
                    break;
                case (int)Type.Bar:
                    page = new Bar();
                    break;
                case (int)Type.Fan:
                    page = new Fan();
                    break;
                case (int)Type.ImagePanel:
                    page = new ImagePanel();
                    break;
                default:
                    break;
            }
            page.Load(reader, version);

            return page;
        }

        /// <summary>
        /// Two specific file names are rewritten by GetControllerStr before loading; every other
        /// path loads as a relative, packed UI file.
        /// </summary>
        public static Page FromFile(string path)
        {
            // Hurricane-specific
            if (path == "howtoplay2.ui" || path == "ingameTutorial.ui")
                path = Engine.EngineX.GetControllerStr(path, 3);
            return FromFile(path, true);
        }

        /// <summary>
        /// A missing element yields Rectangle.Empty. A present element that lacks one of the four
        /// attributes throws, and so does a value that Convert cannot parse.
        /// </summary>
        protected Rectangle ReadRect(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            if (child == null)
            {
                return Rectangle.Empty;
            }
            else
            {
                int x = Convert.ToInt32(child.Attributes["X"].Value);
                int y = Convert.ToInt32(child.Attributes["Y"].Value);
                int w = Convert.ToInt32(child.Attributes["Width"].Value);
                int h = Convert.ToInt32(child.Attributes["Height"].Value);
                return new Rectangle(x, y, w, h);
            }
        }

        protected void WriteRect(XmlWriter writer, string name, Rectangle rect)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("X", rect.X.ToString());
            writer.WriteAttributeString("Y", rect.Y.ToString());
            writer.WriteAttributeString("Width", rect.Width.ToString());
            writer.WriteAttributeString("Height", rect.Height.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Follows the same pattern as ReadRect, returning Point.Zero for a missing element.
        /// </summary>
        protected Point ReadPoint(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            if (child == null)
            {
                return Point.Zero;
            }
            else
            {
                int x = Convert.ToInt32(child.Attributes["X"].Value);
                int y = Convert.ToInt32(child.Attributes["Y"].Value);
                return new Point(x, y);
            }
        }

        protected void WritePoint(XmlWriter writer, string name, Point point)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("X", point.X.ToString());
            writer.WriteAttributeString("Y", point.Y.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// A missing element yields opaque black rather than transparent. Each channel must parse
        /// as a byte, so a value above 255 throws.
        /// </summary>
        public static Color ReadColor(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            if (child == null)
            {
                return Color.Black;
            }
            else
            {
                byte r = Convert.ToByte(child.Attributes["R"].Value);
                byte g = Convert.ToByte(child.Attributes["G"].Value);
                byte b = Convert.ToByte(child.Attributes["B"].Value);
                byte a = Convert.ToByte(child.Attributes["A"].Value);
                return new Color(r, g, b, a);
            }
        }

        protected void WriteColor(XmlWriter writer, string name, Color color)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("R", color.R.ToString());
            writer.WriteAttributeString("G", color.G.ToString());
            writer.WriteAttributeString("B", color.B.ToString());
            writer.WriteAttributeString("A", color.A.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns the element's text, or an empty string when the element is absent.
        /// </summary>
        protected string ReadString(XmlNode node, string name)
        {
            XmlNode child = node.SelectSingleNode(name);
            if (child == null)
            {
                return string.Empty;
            }
            else
            {
                return child.InnerText;
            }
        }

        /// <summary>
        /// Loads a packed UI file as XML with external resolution turned off. It expects the root
        /// element that SaveXML writes, with a version attribute, and builds the tree from the
        /// first Page element. Localization overrides are then applied, keyed by the file name as
        /// it was given.
        /// </summary>
        public static Page FromXML(string fileName)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            using (Stream s = FileSystem.Instance.LoadStream(PackingOptions.UI, fileName))
            {
                xDoc.Load(s);
            }

            ReInitIDs();
            {
                XmlNode rootNode = xDoc.SelectSingleNode("HurricaneXGUI");
                {
                    int version = Convert.ToInt32(rootNode.Attributes["version"].Value);
                    {
                        XmlNode pageNode = rootNode.SelectSingleNode("Page");
                        {
                            Page page = Create(pageNode, version);
                            Localization.Instance.OverrideLocaleSettings(fileName, page);
                            return page;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches the Type attribute against the subclass names that WritePreTags writes; an
        /// unknown name returns null without reading the node.
        /// </summary>
        public static Page Create(XmlNode node, int version)
        {
            string type = node.Attributes["Type"].Value;
            Page page = null;

            if (type == typeof(Panel).Name)
            {
                page = new Panel();
            }
            else if (type == typeof(StaticImage).Name)
            {
                page = new StaticImage();
            }
            else if (type == typeof(Label).Name)
            {
                page = new Label();
            }
            else if (type == typeof(IntLabel).Name)
            {
                page = new IntLabel();
            }
            else if (type == typeof(AdvancedImage).Name)
            {
                page = new AdvancedImage();
            }
            else if (type == typeof(Bar).Name)
            {
                page = new Bar();
            }
            else if (type == typeof(Fan).Name)
            {
                page = new Fan();
            }
            else if (type == typeof(ImagePanel).Name)
            {
                page = new ImagePanel();
            }

            if (page != null)
            {
                try
                {
                    page.Load(node, version);
                }
                catch (System.Exception )
                {
                    throw;
                }
            }
            else
            {
                page = null;
            }
            return page;
        }

        /// <summary>
        /// Parses the attributes that WritePreTags writes and the elements that WriteXMLImpl
        /// writes. Visible and Clip are true only for the exact text True. UserProperty and
        /// UserNumber are required from versions 2 and 4, while ID is optional from 19, and a
        /// missing ID keeps the current value.
        /// </summary>
        protected virtual void Load(XmlNode node, int version)
        {
            Name = node.Attributes["Name"].Value;
            LocalRegion = ReadRect(node, "LocalRegion");
            Color = ReadColor(node, "Color");
            Visible = (node.Attributes["Visible"].Value == "True");
            Clip = (node.Attributes["Clip"].Value == "True");
            _layer = Convert.ToInt32(node.Attributes["Layer"].Value);
            if (version >= 2)
            {
                UserProperty = node.Attributes["UserProperty"].Value;
            }
            if (version >= 4)
            {
                UserNumber = Convert.ToInt32(node.Attributes["UserNumber"].Value);
            }
            if (version >= 19 && node.Attributes["ID"] != null)
            {
                _id = Convert.ToInt32(node.Attributes["ID"].Value);
            }
            _id = GetNextUniqueID(_id);

            // 调入子节点
            int childCount = Convert.ToInt32(node.Attributes["ChildCount"].Value);
            // ChildCount only decides whether the list is created; the children actually loaded
            // are the Page elements directly under this node, and they are linked without
            // layer-ordered insertion.
            if (childCount > 0)
            {
                _children = new List<Page>();
            }
            XmlNodeList children = node.SelectNodes("Page");
            for (int i = 0; i < children.Count; ++i)
            {
                Page page = Create(children[i], version);
                _children.Add(page);
                page._parent = this;
            }
        }

        /// <summary>
        /// An existing file at path is first renamed to path_&lt;tick count&gt;.backup, so its old
        /// content is kept. The writer is closed in finally, so the file is released even if
        /// writing throws.
        /// </summary>
        public static void SaveXML(string path, Page page)
        {
            FileInfo fi = new FileInfo(path);
            if (fi.Exists)
            {
                string newPath = String.Format("{0}_{1}.backup", path, Environment.TickCount);
                File.Move(path, newPath);
            }
            // 防止不必要的后退符
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            XmlWriter writer = XmlWriter.Create(path, settings);
            try
            {
                writer.WriteStartElement("HurricaneXGUI");
                writer.WriteAttributeString("version", Version.ToString());
                {
                    page.WriteXML(writer);
                }
                writer.WriteEndElement();
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// XmlWriter requires attributes before any child element, so WritePreTags must run before
        /// WriteXMLImpl adds LocalRegion, Color and the nested pages.
        /// </summary>
        void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("Page");

            WritePreTags(writer);
            WriteXMLImpl(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the header attributes that Create(XmlNode) and Load(XmlNode) read; Type is the
        /// runtime class name.
        /// </summary>
        void WritePreTags(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", _name);
            writer.WriteAttributeString("Type", this.GetType().Name);
            writer.WriteAttributeString("ID", this._id.ToString());
            writer.WriteAttributeString("Visible", _visible ? "True" : "False");
            writer.WriteAttributeString("Clip", _clip ? "True" : "False");
            writer.WriteAttributeString("Layer", _layer.ToString());
            writer.WriteAttributeString("UserProperty", _userProperty);
            writer.WriteAttributeString("UserNumber", _userNumber.ToString());
            int count = _children == null ? 0 : _children.Count;
            writer.WriteAttributeString("ChildCount", count.ToString());
        }

        /// <summary>
        /// The base version writes the children inside this page's element, so an override that
        /// does not call it writes no nested pages.
        /// </summary>
        protected virtual void WriteXMLImpl(XmlWriter writer)
        {
            {
                writer.WriteStartElement("LocalRegion");
                writer.WriteAttributeString("X", LocalRegion.X.ToString());
                writer.WriteAttributeString("Y", LocalRegion.Y.ToString());
                writer.WriteAttributeString("Width", LocalRegion.Width.ToString());
                writer.WriteAttributeString("Height", LocalRegion.Height.ToString());
                writer.WriteEndElement();
            }
            {
                writer.WriteStartElement("Color");
                writer.WriteAttributeString("R", Color.R.ToString());
                writer.WriteAttributeString("G", Color.G.ToString());
                writer.WriteAttributeString("B", Color.B.ToString());
                writer.WriteAttributeString("A", Color.A.ToString());
                writer.WriteEndElement();
            }

            int count = _children == null ? 0 : _children.Count;
            for (int i = 0; i < count; ++i)
            {
                _children[i].WriteXML(writer);
            }
        }

        /// <summary>
        /// A relative path is prefixed with uidata/ and read through the packed file system; any
        /// other path is opened from disk. The first Int32 is the file version and governs every
        /// Load that follows. Localization is keyed on the file name without its directory, and the
        /// stream is closed in finally even if parsing throws.
        /// </summary>
        public static Page FromFile(string path, bool locale, bool isrelativePath)
        {
            Stream s;
            if (isrelativePath)
            {
                s = FileSystem.Instance.LoadStream(PackingOptions.UI, "uidata/" + path);
            }
            else
            {
                s = File.Open(path, FileMode.Open);
            }

            BinaryReader reader = new BinaryReader(s);

            int localVersion = reader.ReadInt32();
            ReInitIDs();
            try
            {
                Page root = Page.Create(reader, localVersion);

                FileInfo fi = new FileInfo(path);
                Localization.Instance.OverrideLocaleSettings(fi.Name, root);

                return root;
            }
            finally
            {
                s.Close();
            }
        }

        public static Page FromFile(string path, bool locale)
        {
            return Page.FromFile(path, locale, true);
        }

        /// <summary>
        /// Writes the current Version and then the page tree. File.Create replaces any existing
        /// file, and the stream is closed in finally.
        /// </summary>
        public static void SaveToFile(string path, Page content)
        {
            Stream s = File.Create(path);
            try
            {
                BinaryWriter writer = new BinaryWriter(s);
                writer.Write(Version);
                content.Save(writer);
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// A shared static generator, seeded from the tick count when the type is initialised.
        /// </summary>
        public static Random r = new Random(Environment.TickCount);

        #region Page Constructor

        /// <summary>
        /// The constructor is protected, so pages come into being only through subclasses, such as
        /// those that Create builds by type.
        /// </summary>
        protected Page()
        {
        }

        #endregion

        #endregion
    }
}
