/*
 * Checks the parent-child bookkeeping of pages. This covers adding children in layer order,
 * keeping or converting world positions, detaching and clearing, searching by name and ID, and
 * deep cloning. At builds each test page as a 10 by 10 Panel at a given local position and layer.
 */
using System.Collections.Generic;
using System.Linq;
using GUIEngine;
using Microsoft.Xna.Framework;
using Xunit;

namespace GUIEngine.Tests
{
    public class PageTreeTests
    {
        private static Panel At(int x, int y, int layer)
        {
            Panel page = new Panel();
            page.LocalRegion = new Rectangle(x, y, 10, 10);
            page.Layer = layer;
            return page;
        }

        [Fact]
        public void AddChildKeepsLayerOrderAndWorldPlace()
        {
            Panel root = At(100, 50, 32);
            Panel middle = At(10, 20, 32);
            Panel leaf = At(1, 2, 32);
            root.AddChild(middle);
            middle.AddChild(leaf);
            // The world location sums the local offsets down the chain: 100+10+1 = 111 and 50+20+2
            // = 72.
            Assert.Equal(new Point(111, 72), leaf.WorldLocation);
            leaf.WorldLocation = new Point(200, 100);
            // Setting the world location subtracts the parent's world position of (110, 70):
            // 200−110 = 90 and 100−70 = 30.
            Assert.Equal((90, 30), (leaf.Left, leaf.Top));

            Panel top = At(0, 0, 50);
            Panel same = At(0, 0, 32);
            Panel bottom = At(150, 80, 10);
            Panel last = At(300, 60, 60);
            root.AddChild(top);
            root.AddChild(same);
            // Passing true keeps the page's world position, so its local offset is converted
            // against root's (100, 50).
            root.AddChild(bottom, true);
            root.AddChild(last, true);

            // Children are sorted by ascending layer (10, 32, 32, 50, 60). The two layer-32 pages
            // keep their insertion order, middle before same.
            Assert.Equal(new Page[] { bottom, middle, same, top, last },
                Enumerable.Range(0, root.ChildCount).Select(root.GetChild));
            // bottom's local position becomes 150−100 = 50 and 80−50 = 30, and last's becomes
            // 300−100 = 200 and 60−50 = 10.
            Assert.Equal((new Point(150, 80), 50, 30), (bottom.WorldLocation, bottom.Left, bottom.Top));
            Assert.Equal((new Point(300, 60), 200, 10), (last.WorldLocation, last.Left, last.Top));
            Assert.Same(root, last.Parent);

            Panel square = At(0, 0, 32);
            square.UniformScale = true;
            square.Width = 40;
            // With UniformScale on, setting Width also sets Height to the same value.
            Assert.Equal((40, 40), (square.Width, square.Height));
        }

        [Fact]
        public void DettachRemoveAndClearChildren()
        {
            Panel root = At(100, 50, 32);
            Panel kept = At(10, 20, 32);
            Panel moved = At(10, 20, 32);
            Panel other = At(0, 0, 32);
            root.AddChild(kept);
            root.AddChild(moved);
            root.AddChild(other);

            kept.Dettach(true);
            moved.Dettach(false);
            // Dettach(true) keeps the world place (100+10, 50+20). Dettach(false) leaves the local
            // offset as the new world location.
            Assert.Equal((new Point(110, 70), (Page)null), (kept.WorldLocation, kept.Parent));
            Assert.Equal((new Point(10, 20), (Page)null), (moved.WorldLocation, moved.Parent));
            // RemoveChild returns false for a page that is no longer a child and for a page under
            // another parent. Neither call changes root's count.
            Assert.False(root.RemoveChild(kept));
            Assert.False(kept.RemoveChild(other));
            Assert.Equal(1, root.ChildCount);

            root.AddChild(kept);
            root.ClearChildren();
            // ClearChildren also clears each removed child's Parent.
            Assert.Equal((0, (Page)null, (Page)null), (root.ChildCount, kept.Parent, other.Parent));
        }

        [Fact]
        public void FindsChildrenByNameAndID()
        {
            Panel root = new Panel();
            Panel a = PageFileTests.Child<Panel>(root, "a");
            Label deep = PageFileTests.Child<Label>(a, "x");
            Panel b = PageFileTests.Child<Panel>(root, "b");
            Panel near = PageFileTests.Child<Panel>(b, "x");
            StaticImage far = PageFileTests.Child<StaticImage>(near, "x");
            deep.ID = 5;
            far.ID = 9;

            // No direct child of root is named x, so only a recursive search finds one.
            Assert.Null(root.FindChild("x", false));
            // The recursive search reaches a's branch before b's, so it returns deep and not near.
            Assert.Same(deep, root.FindChild("x", true));
            // From b, the direct child near is found before its own child far.
            Assert.Same(near, b.FindChild("x", true));
            Assert.Null(root.FindChild("none", true));
            List<Page> found = new List<Page>();
            root.FindChildren(found, "x", false);
            Assert.Empty(found);
            root.FindChildren(found, "x", true);
            Assert.Equal(new Page[] { deep, near, far }, found);
            // GetChildByID searches at any depth, down to far three levels below root, and returns
            // null for an ID that no page has.
            Assert.Same(far, root.GetChildByID(9));
            Assert.Same(deep, root.GetChildByID(5));
            Assert.Null(root.GetChildByID(7));
        }

        [Fact]
        public void CloneCopiesTheWholeTree()
        {
            Panel tree = PageFileTests.BuildTree();

            Page clone = tree.Clone();

            // The clone must pass the same full property check as a loaded tree.
            PageFileTests.AssertTree(clone);
            Assert.NotSame(tree, clone);
            // The nested bar is also a separate object, which shows that children are copied and
            // not shared with the original.
            Assert.NotSame(tree.FindChild("bar", true), clone.FindChild("bar", true));
        }
    }
}
