/*
 * Builds a form that fills a FeatureTreeView with a small feature hierarchy, all under one product
 * code, and runs it. Each AddFeature call returns the new node, which then serves as the parent
 * for the next level. When a context menu item is clicked, the form caption shows that node's
 * title and whether its feature is selected.
 */
using System;
using System.Windows.Forms;

namespace DorraRo
{
    // Пример приложения, размещающего дерево объектов на форме
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();

            Form form = new Form();
            form.Text = "Features";
            form.Width = 480;
            form.Height = 320;

            FeatureTreeView tree = new FeatureTreeView();
            tree.Dock = DockStyle.Fill;
            form.Controls.Add(tree);

            // Every feature gets the same product code, because the tree finds a feature by its id
            // together with its product code.
            const string productCode = "{00000000-0000-0000-0000-000000000001}";

            // A null parent puts the node at the top level.
            TreeNode group = tree.AddFeature(null, new FeatureInfo("Main", "Main program",
                "The program and its tools", "", FeatureInfo.enFeatureState.fsInstall, productCode));

            FeatureInfo core = new FeatureInfo("Core", "Core files", "Always installed", "",
                FeatureInfo.enFeatureState.fsInstall, productCode);
            // Required is set before the feature is added, so the core feature stays selected when
            // its group is deselected.
            core.Required = true;
            tree.AddFeature(group, core);

            TreeNode tools = tree.AddFeature(group, new FeatureInfo("Tools", "Tools", "Extra tools", "",
                FeatureInfo.enFeatureState.fsInstall, productCode));
            tree.AddFeature(tools, new FeatureInfo("Converter", "File converter", "Converts files", "",
                FeatureInfo.enFeatureState.fsInstall, productCode));

            // Samples starts in the removed state, while its siblings start installed.
            tree.AddFeature(group, new FeatureInfo("Samples", "Samples", "Sample files", "",
                FeatureInfo.enFeatureState.fsRemove, productCode));

            // ExpandAll is called after every node is added, so the whole hierarchy is visible.
            tree.ExpandAll();

            // Выбранный пункт меню показывается в заголовке формы
            tree.ContextMenuClicked += delegate(object sender, TreeViewEventArgs e)
            {
                // The node's Tag holds the FeatureInfo that AddFeature was given.
                FeatureInfo fi = (FeatureInfo)e.Node.Tag;
                form.Text = fi.FeatureTitle + ": " +
                    (tree.IsFeatureSelected(fi) ? "selected" : "not selected");
            };

            Application.Run(form);
        }
    }
}
