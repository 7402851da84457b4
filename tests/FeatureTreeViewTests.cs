/*
 * NUnit tests for FeatureTreeView, each run on a fresh form and tree made in SetUp, with the form
 * disposed in TearDown. The helpers add features under product code "P", read the private context
 * menu by reflection, and pick a menu item by calling ToolStrip's protected OnItemClicked. They
 * also fake a left click left of a node's bounds, where its icon is drawn. The tests check node
 * placement and image indices, selection cascading up and down, lookup by product code, clearing,
 * and which menu items an icon click makes available.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace DorraRo.Tests
{
    [TestFixture]
    public class FeatureTreeViewTests
    {
        // Дерево, в котором щелчок мыши можно вызвать из теста
        private class ClickableTree : FeatureTreeView
        {
            /// <summary>
            /// Calls the protected OnNodeMouseClick directly with one left click, so no real mouse
            /// input is needed.
            /// </summary>
            public void ClickAt(TreeNode node, Point location)
            {
                OnNodeMouseClick(new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, location.X, location.Y));
            }
        }

        private Form form;
        private ClickableTree tree;

        [SetUp]
        public void SetUp()
        {
            form = new Form();
            tree = new ClickableTree();
            tree.Dock = DockStyle.Fill;
            form.Controls.Add(tree);
        }

        [TearDown]
        public void TearDown()
        {
            form.Dispose();
        }

        /// <summary>
        /// Each feature gets product code "P" and the title id + " title", which the tests use for
        /// lookups and for checking node text.
        /// </summary>
        private TreeNode Add(TreeNode parent, string id, FeatureInfo.enFeatureState state, bool required = false)
        {
            FeatureInfo fi = new FeatureInfo(id, id + " title", "", "", state, "P");
            fi.Required = required;
            return tree.AddFeature(parent, fi);
        }

        /// <summary>
        /// The field name must match the one in FeatureTreeView, otherwise GetField returns null
        /// and the call throws.
        /// </summary>
        private ContextMenuStrip Menu()
        {
            return (ContextMenuStrip)typeof(FeatureTreeView)
                .GetField("contextMenuFeatureState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree);
        }

        // Mono's PerformClick raises no ItemClicked, so the strip's own handler is called as a mouse click calls it
        private void Choose(ContextMenuStrip menu, int index)
        {
            // The index counts into menu.Items, so the tests depend on the order of the menu
            // items.
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(menu.Items[index]) });
        }

        private void ClickIcon(TreeNode node)
        {
            // Ten pixels left of the text bounds falls on the node's icon, and two pixels down
            // stays inside the row.
            tree.ClickAt(node, new Point(node.Bounds.X - 10, node.Bounds.Y + 2));
        }

        [Test]
        public void AddFeaturePlacesNodeWithTitleTagAndStateIcon()
        {
            TreeNode root = Add(null, "root", FeatureInfo.enFeatureState.fsInstall);
            TreeNode child = Add(root, "child", FeatureInfo.enFeatureState.fsRemove);

            Assert.AreSame(root, tree.Nodes[0]);
            Assert.AreSame(child, root.Nodes[0]);
            Assert.AreEqual("child title", child.Text);
            Assert.AreEqual("child", ((FeatureInfo)child.Tag).FeatureID);
            // A removed child shows index 1, its installed parent shows 2, and an installed leaf
            // with no children shows 0.
            Assert.AreEqual(1, child.ImageIndex);
            Assert.AreEqual(2, root.ImageIndex);
            Assert.AreEqual(0, Add(null, "leaf", FeatureInfo.enFeatureState.fsInstall).ImageIndex);
        }

        [Test]
        public void SelectFeatureInstallsSubtreeOrNodeWithAncestors()
        {
            TreeNode root = Add(null, "root", FeatureInfo.enFeatureState.fsRemove);
            TreeNode mid = Add(root, "mid", FeatureInfo.enFeatureState.fsRemove);
            TreeNode leaf = Add(mid, "leaf", FeatureInfo.enFeatureState.fsRemove);
            TreeNode other = Add(root, "other", FeatureInfo.enFeatureState.fsRemove);

            // Selecting the leaf also selects mid and root above it but not the sibling other.
            // Root therefore shows 2 while other stays removed.
            tree.SelectFeature("leaf", "P");
            Assert.IsTrue(tree.IsFeatureSelected(mid));
            Assert.IsTrue(tree.IsFeatureSelected(root));
            Assert.AreEqual(0, mid.ImageIndex);
            Assert.AreEqual(2, root.ImageIndex);
            Assert.IsFalse(tree.IsFeatureSelected(other));

            // The third argument makes the selection reach the whole subtree, so all four nodes
            // become selected and show 0.
            tree.SelectFeature("root", "P", true);
            foreach (TreeNode node in new[] { root, mid, leaf, other })
            {
                Assert.IsTrue(tree.IsFeatureSelected(node));
                Assert.AreEqual(0, node.ImageIndex);
            }
        }

        [Test]
        public void DeselectFeatureRemovesSubtreeButKeepsRequired()
        {
            TreeNode root = Add(null, "root", FeatureInfo.enFeatureState.fsInstall);
            TreeNode mid = Add(root, "mid", FeatureInfo.enFeatureState.fsInstall);
            TreeNode leaf = Add(mid, "leaf", FeatureInfo.enFeatureState.fsInstall);
            TreeNode must = Add(mid, "must", FeatureInfo.enFeatureState.fsInstall, true);

            // Deselection goes down from mid through leaf but skips the required must. Root stays
            // selected and shows 2.
            tree.DeselectFeature("mid", "P");
            Assert.IsFalse(tree.IsFeatureSelected(mid));
            Assert.IsFalse(tree.IsFeatureSelected(leaf));
            Assert.AreEqual(1, mid.ImageIndex);
            Assert.AreEqual(1, leaf.ImageIndex);
            Assert.IsTrue(tree.IsFeatureSelected(must));
            Assert.IsTrue(tree.IsFeatureSelected(root));
            Assert.AreEqual(2, root.ImageIndex);

            // Deselecting a required feature directly leaves it selected.
            tree.DeselectFeature(must);
            Assert.IsTrue(tree.IsFeatureSelected(must));
            Assert.AreEqual(0, must.ImageIndex);
        }

        [Test]
        public void FindFeatureTellsProductCodesApart()
        {
            // Both features have id "F" and differ only in product code.
            TreeNode first = tree.AddFeature(null, new FeatureInfo("F", "A"));
            TreeNode second = tree.AddFeature(first, new FeatureInfo("F", "B"));
            // Only the "B" feature changes, which shows that lookups match the product code as
            // well as the id.
            tree.DeselectFeature("F", "B");

            Assert.AreSame(first, tree.FindFeature("F", "A"));
            Assert.AreSame(second, tree.FindFeature(new FeatureInfo("F", "B")));
            Assert.IsTrue(tree.IsFeatureSelected("F", "A"));
            Assert.IsFalse(tree.IsFeatureSelected("F", "B"));
            // An unknown id gives null, and IsFeatureSelected then reports false rather than
            // throwing.
            Assert.IsNull(tree.FindFeature("G", "A"));
            Assert.IsFalse(tree.IsFeatureSelected("G", "A"));
        }

        [Test]
        public void ClearTreeRemovesAllNodes()
        {
            Add(Add(null, "root", FeatureInfo.enFeatureState.fsInstall), "child", FeatureInfo.enFeatureState.fsInstall);
            tree.ClearTree();
            // Passing true counts nested nodes as well, so the child must be gone too.
            Assert.AreEqual(0, tree.GetNodeCount(true));
        }

        [Test]
        public void IconClickOpensMenuFittingTheNode()
        {
            TreeNode root = Add(null, "root", FeatureInfo.enFeatureState.fsInstall);
            TreeNode leaf = Add(root, "leaf", FeatureInfo.enFeatureState.fsInstall);
            TreeNode group = Add(null, "group", FeatureInfo.enFeatureState.fsInstall);
            Add(group, "must", FeatureInfo.enFeatureState.fsInstall, true);
            tree.ExpandAll();
            // The form is shown so that nodes have real Bounds and the menu can become visible.
            form.Show();
            ContextMenuStrip menu = Menu();

            // A click on the text, not the icon, leaves the menu closed.
            tree.ClickAt(leaf, new Point(leaf.Bounds.X + 2, leaf.Bounds.Y + 2));
            Assert.IsFalse(menu.Visible);
            ((FeatureInfo)leaf.Tag).AllowChange = false;
            // With AllowChange false, even an icon click opens no menu.
            ClickIcon(leaf);
            Assert.IsFalse(menu.Visible);

            ((FeatureInfo)leaf.Tag).AllowChange = true;
            ClickIcon(leaf);
            Assert.IsTrue(menu.Visible);
            // For a leaf, item 1 is hidden and items 2 and 3 are offered. For a group with a
            // required child, it is the other way round.
            Assert.IsFalse(menu.Items[1].Available);
            Assert.IsTrue(menu.Items[2].Available);
            Assert.IsTrue(menu.Items[3].Available);
            // The menu is closed first, so the next Visible check reflects the click on group.
            menu.Close();

            ClickIcon(group);
            Assert.IsTrue(menu.Visible);
            Assert.IsTrue(menu.Items[1].Available);
            Assert.IsFalse(menu.Items[2].Available);
            Assert.IsFalse(menu.Items[3].Available);
        }

        [Test]
        public void MenuItemsApplyStateToSelectedNodeAndRaiseEvent()
        {
            TreeNode root = Add(null, "root", FeatureInfo.enFeatureState.fsRemove);
            TreeNode leaf = Add(root, "leaf", FeatureInfo.enFeatureState.fsRemove);
            TreeNode raised = null;
            tree.ContextMenuClicked += delegate(object sender, TreeViewEventArgs e) { raised = e.Node; };
            ContextMenuStrip menu = Menu();
            // Without an icon click, menu actions apply to the tree's SelectedNode.
            tree.SelectedNode = root;

            // Item 0 selects root alone, leaving its child removed.
            Choose(menu, 0);
            Assert.AreSame(root, raised);
            Assert.IsTrue(tree.IsFeatureSelected(root));
            Assert.IsFalse(tree.IsFeatureSelected(leaf));

            // Item 1 carries the selection down to leaf.
            Choose(menu, 1);
            Assert.IsTrue(tree.IsFeatureSelected(leaf));

            raised = null;
            // Item 3 deselects root together with leaf.
            Choose(menu, 3);
            Assert.AreSame(root, raised);
            Assert.IsFalse(tree.IsFeatureSelected(root));
            Assert.IsFalse(tree.IsFeatureSelected(leaf));

            // Щелчок по иконке другого узла: действие относится к нему, а не к выделенному
            ClickIcon(leaf);
            Choose(menu, 0);
            // The event reports leaf, the node whose icon was clicked.
            Assert.AreSame(leaf, raised);
            Assert.IsTrue(tree.IsFeatureSelected(leaf));
        }
    }
}
