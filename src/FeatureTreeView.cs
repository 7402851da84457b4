using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DorraRo.Properties;

namespace DorraRo
{
    // Класс, реализующий дерево в виде дерева,
    // реализует логику отображения состояния элемента
    // сразу по всем узлам, кроме того умеет работать 
    // контекстным меню при клике мыши на картинке-иконке
    // элемента.
    public class FeatureTreeView : TreeView
    {
        private IContainer components;

        private ContextMenuStrip contextMenuFeatureState;

        private ImageList imageFeatureStates;

        private ToolStripMenuItem menuFeatureDeselect;

        private ToolStripMenuItem menuFeatureSelectMult;

        private ToolStripSeparator menuFeatureSeparator;

        private ToolStripMenuItem menuFetureSelectSingle;

        /// <summary>
        /// Selection is kept visible after focus leaves the tree, because the context-menu handler
        /// acts on SelectedNode, which a click on a node's icon sets to that node.
        /// </summary>
        public FeatureTreeView()
        {
            InitializeComponent();
            this.HideSelection = false;
        }

        // Событие используется для обработки действий от приложения
        // После выбора пункта меню
        public event EventHandler<TreeViewEventArgs> ContextMenuClicked;

        // Функция вызова события
        protected void OnContextMenuClicked(TreeViewEventArgs e)
        {
            // The delegate is copied into a local first, so a handler removed on another thread
            // between the null test and the call cannot cause a NullReferenceException.
            var eh = ContextMenuClicked;

            // условие проверка пустого указателя функции
            // приложения на внешние функции
            if (eh != null)
            {
                eh(this, e);
            }
        }

        // Осуществляется проверка на попадание
        // курсора мыши на "картинку-иконку" объекта
        private bool IsNodeImageClicked(Point mouseLocation, TreeNode node)
        {
            // вспомогательные переменные    
            bool isClicked = false;
            // The icon is taken to sit directly left of the node text, with a 3-pixel gap. For a
            // 16x16 image and text bounds starting at X=60, Y=20, the hit box spans X 41..57 and Y
            // 20..36. Both edges are inclusive.
            int mouseX = mouseLocation.X;
            int mouseY = mouseLocation.Y;
            int imgleft = 0;
            int imgtop = 0;
            int imgright = 0;
            int imgbottom = 0;

            // Вычисление границ для "картинки-иконки"
            // но это не всегда так, поскольку 0, 0 - 
            // правый верхний угол левой колонки
            imgleft = node.Bounds.X - this.imageFeatureStates.ImageSize.Width - 3;
            imgtop = node.Bounds.Y;
            imgright = imgleft + imageFeatureStates.ImageSize.Width;
            imgbottom = imgtop + imageFeatureStates.ImageSize.Height;

            if ((mouseX >= imgleft) && (mouseX <= imgright)
                && (mouseY >= imgtop) && (mouseY <= imgbottom))
            {
                isClicked = true;
            }

            return isClicked;
        }

        // Функция, позволяющая узнать, установлен
        // хоть один подэлемент
        private bool IsChildRequired(TreeNode node)
        {
            // Reports true if any descendant at any depth has Required set. The search stops at
            // the first one found. A node without children gives false.
            bool bResult = false;

            if (IsNodeHasChilds(node))
            {
                // Проходим по всем дочерним
                // элементам
                foreach (TreeNode curnode in node.Nodes)
                {
                    // Проверяем состояние
                    if (curnode.Tag != null)
                    {
                        // A child with a null Tag keeps the result of the previous child. That
                        // result is always false here, because a true result would already have
                        // broken out of the loop.
                        bResult = ((FeatureInfo)curnode.Tag).Required;
                    }

                    // если данный элемент не требуется
                    // но у него есть подэлементы - то
                    // проверяем рекурсивно их состояние
                    if (!bResult)
                    {
                        // The subtree is searched only when the child itself is not required, so
                        // the check goes depth-first and stops early.
                        bResult = IsChildRequired(curnode);
                    }
                    if (bResult)
                    {
                        // один из побэлементов отмечен - выходим
                        break;
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Reports true if any descendant at any depth is not in the install state. A child with a
        /// null Tag counts as deselected, because IsFeatureSelected returns false for it.
        /// </summary>
        private bool IsChildDeselected(TreeNode node)
        {
            bool bResult = false;

            if (this.IsNodeHasChilds(node))
            {
                foreach (TreeNode curnode in node.Nodes)
                {
                    bResult = !IsFeatureSelected(curnode);
                    if (!bResult)
                    {
                        bResult = IsChildDeselected(curnode);
                    }
                    if (bResult)
                    {
                        break;
                    }
                }
            }

            return bResult;
        }

        // Функция является обработчиком события нажатия
        // кнопки мыши
        private void FeatureTreeView_NodeMouseClick(object sender,
            TreeNodeMouseClickEventArgs e)
        {
            // Анализируем куда кликнули, если клик был 
            // осуществлен по картинке-иконке и этот 
            // объект может быть изменен, то выводим
            // контекстное меню в нужном месте
            if (IsNodeImageClicked(e.Location, e.Node) &&
                ((FeatureInfo)e.Node.Tag).AllowChange)
            {
                // Пункты меню выбора всех подэлементов доступно
                // лишь в том случае, если есть хотя бы в одном
                // элменте
                if (!IsNodeHasChilds(e.Node))
                {
                    menuFeatureSelectMult.Visible = false;
                }
                else
                {
                    menuFeatureSelectMult.Visible = true;
                }

                // Пункты меню "Выбрать" и "Удалить" становятся
                // недоступным если объект требуется или требуется
                // хотя бы один дочерний
                if (e.Node.Tag != null)
                {
                    // Both the separator and the leave-out item are hidden when the node or any of
                    // its descendants is mandatory. This keeps the user from deselecting a subtree
                    // that holds a required entry.
                    if (((FeatureInfo)e.Node.Tag).Required || IsChildRequired(e.Node))
                    {
                        menuFeatureSeparator.Visible = false;
                        menuFeatureDeselect.Visible = false;
                    }
                    else
                    {
                        menuFeatureSeparator.Visible = true;
                        menuFeatureDeselect.Visible = true;
                    }
                }

                // Меню действует на SelectedNode, поэтому выделяем узел, по иконке которого кликнули
                SelectedNode = e.Node;

                // Показываем контекстное меню
                contextMenuFeatureState.Show(this, new Point(e.Node.Bounds.X - this.imageFeatureStates.ImageSize.Width - 3,
                    e.Node.Bounds.Y + e.Node.Bounds.Height));
            }
        }

        // Функция устанавливает индекс картинки для узла
        private void SetImageIndex(int nImageIndex, TreeNode node)
        {
            // The same index is written to the normal, selected and state images, so the icon does
            // not change when a node is highlighted.
            if (node != null)
            {
                node.ImageIndex = nImageIndex;
                node.SelectedImageIndex = nImageIndex;
                node.StateImageIndex = nImageIndex;
            }
        }

        // Функция проверяет наличие подэлементов у узла
        private bool IsNodeHasChilds(TreeNode node)
        {
            bool bRes = false;

            // Passing true counts descendants at every depth. Any child at all therefore makes
            // this true.
            if ((node != null) && (node.GetNodeCount(true) > 0))
            {
                bRes = true;
            }

            return bRes;
        }

        // Функция обработчик события "выбора" пункта
        // контекстного меню
        private void contextMenuFeatureState_ItemClicked(object sender,
            ToolStripItemClickedEventArgs e)
        {
            // Определяем тригер, активировавший действие Id
            // и иконку, на которую был произведен клик
            int nID = Convert.ToInt32(e.ClickedItem.Tag);
            // The action comes from the Tag of the clicked item ("0", "1" or "2"), not from its
            // position. The separator has no Tag, so Convert.ToInt32(null) gives 0; in practice a
            // separator cannot be clicked.
            int nImgIndex = SelectedNode.ImageIndex;

            switch (nID)
            {
                case 0:
                    // Работаем только с одним объектом
                    SelectFeature(SelectedNode);
                    break;
                case 1:
                    // Работаем со всеми дочерними подэлементами
                    SelectFeature(SelectedNode, true);
                    break;
                case 2:
                    DeselectFeature(SelectedNode);
                    break;
            }

            // Отправляем событие уведомления для контейнера
            // формы, так как нет вызовов - ругается VS
            OnContextMenuClicked(new TreeViewEventArgs(SelectedNode));
        }


        // Рекурсивный поиск узла в дереве
        private TreeNode FindFeature(string featureID, string productCode, TreeNodeCollection src)
        {
            // Returns the first node in depth-first order whose FeatureID and ProductCode both
            // match. Children are searched only when the node itself does not match. Nodes with a
            // null Tag are passed through and their children are still searched.
            TreeNode resNode = null;
            FeatureInfo fi = null;

            foreach (TreeNode node in src)
            {
                if (node.Tag != null)
                {
                    fi = (FeatureInfo)node.Tag;
                    if ((fi.FeatureID == featureID)
                        && (fi.ProductCode == productCode))
                    {
                        resNode = node;
                    }
                    else
                    {
                        // Рекурсивный поиск для дочерних елементов
                        resNode = FindFeature(featureID, productCode, node.Nodes);
                    }
                }
                else
                {
                    resNode = FindFeature(featureID, productCode, node.Nodes);
                }

                if (resNode != null)
                {
                    break;
                }
            }

            return resNode;
        }

        // Проставление состояния выбрано для объекта без его дочерних
        // элментов
        public void SelectFeature(TreeNode feature, bool bWithChilds)
        {
            // Проверка параметров
            if (feature != null)
            {
                // Придерживаемся схемы иконок:
                // 0 - select - Будет установлен на локальный жесткий диск
                // 1 - deselect - Не будет доступен
                // 2 - select_parent - Будет установлен на локальный 
                //                     жесткий диск, но все или 
                //                     некоторые подэлементы будут установлены / отменены
                // 3 - deselect_parent - Будет установлен на локальный 
                //                     жесткий диск, но все или 
                //                     некоторые подэлементы будут установлены / отменены

                int nIndex = 0;

                // Установка по всем подэлеменатм
                if (IsNodeHasChilds(feature))
                {
                    // With children included, every descendant is installed first. The node then
                    // keeps index 0, because none of its children can still be deselected.
                    if (bWithChilds)
                    {
                        foreach (TreeNode currnode in feature.Nodes)
                        {
                            SelectFeature(currnode, true);
                        }
                    }
                    else
                    {
                        // Installing without children gives index 2 (installed, with mixed
                        // children) when any descendant is deselected, and index 0 otherwise.
                        if (IsChildDeselected(feature))
                        {
                            // Установленть иконку с зелеными галочками
                            // нет смысла т.к. переключение узла на 1 происходит
                            // только если все чайлды тоже переключены
                            // а тут устанолено значение false - следовательно
                            // значение изменилось в любом случае
                            nIndex = nIndex + 2;
                        }
                    }
                }

                // The icon is set before the state is stored, but it does not depend on this
                // node's own state. It depends only on the states of its children.
                SetImageIndex(nIndex, feature);

                // Установка состояния
                if (feature.Tag != null)
                {
                    ((FeatureInfo)feature.Tag).FeatureState = FeatureInfo.enFeatureState.fsInstall;
                }

                // Вызов функции установки иконок для объекта без его дочерних
                // элементов для всех родительских
                if (feature.Parent != null)
                {
                    // Each parent is re-selected without its children, so its icon is recomputed
                    // all the way up to the root. A side effect is that every ancestor is marked
                    // for install as well.
                    SelectFeature(feature.Parent);
                }
            }
        }

        public void SelectFeature(TreeNode feature)
        {
            this.SelectFeature(feature, false);
        }

        public void SelectFeature(string featureID, string productCode, bool withChilds)
        {
            this.SelectFeature(FindFeature(featureID, productCode), withChilds);
        }

        public void SelectFeature(string featureID, string productCode)
        {
            this.SelectFeature(FindFeature(featureID, productCode), false);
        }

        public void SelectFeature(FeatureInfo fi)
        {
            this.SelectFeature(FindFeature(fi), false);
        }

        // Снятие отметки выбрано с объекта без его дочерних
        // элементов
        public void DeselectFeature(TreeNode feature)
        {
            // Mandatory nodes and nodes with a null Tag are ignored completely. Their subtrees are
            // then left untouched as well.
            if ((feature != null) && (feature.Tag != null) && ((FeatureInfo)feature.Tag).Required == false)
            {
                // Придерживаемся схемы иконок:
                // 0 - select - Будет установлен на локальный жесткий диск
                // 1 - deselect - Не будет доступен
                // 2 - select_parent - Будет установлен на локальный 
                //                     жесткий диск, но все или 
                //                     некоторые подэлементы будут установлены / отменены
                // 3 - deselect_parent - Будет установлен на локальный 
                //                     жесткий диск, но все или 
                //                     некоторые подэлементы будут установлены / отменены

                int nIndex = 1;

                if (IsNodeHasChilds(feature))
                {
                    // Установка по всем подэлеменатм
                    foreach (TreeNode currnode in feature.Nodes)
                    {
                        // Every descendant is cleared first. Mandatory descendants are skipped by
                        // the guard above, so they keep their install state.
                        DeselectFeature(currnode);
                    }
                }

                SetImageIndex(nIndex, feature);

                // Установка состояния
                if (feature.Tag != null)
                {
                    ((FeatureInfo)feature.Tag).FeatureState = FeatureInfo.enFeatureState.fsRemove;
                }

                // Работа с родительскими узлами
                if ((feature.Parent != null) && (IsFeatureSelected(feature.Parent)))
                {
                    SelectFeature(feature.Parent);
                }
            }
        }

        public void DeselectFeature(string featureID, string productCode)
        {
            this.DeselectFeature(FindFeature(featureID, productCode));
        }

        public void DeselectFeature(FeatureInfo fi)
        {
            this.DeselectFeature(FindFeature(fi));
        }

        // Функция, проверяющая выделен элемент или нет
        public bool IsFeatureSelected(TreeNode feature)
        {
            bool bRes = false;

            if ((feature != null) && (feature.Tag != null) && ((FeatureInfo)feature.Tag).FeatureState ==
                                    FeatureInfo.enFeatureState.fsInstall)
            {
                bRes = true;
            }

            return bRes;
        }

        public bool IsFeatureSelected(string featureID, string productCode)
        {
            return this.IsFeatureSelected(FindFeature(featureID, productCode));
        }

        public bool IsFeatureSelected(FeatureInfo fi)
        {
            return this.IsFeatureSelected(FindFeature(fi));
        }

        // Функция добавляет элемент в дерево
        public TreeNode AddFeature(TreeNode parentFeature, FeatureInfo fi)
        {
            // The node is added to the tree before its state is applied. SelectFeature and
            // DeselectFeature walk node.Parent, so the node must already be attached.
            TreeNode newNode = new TreeNode(fi.FeatureTitle);

            // Временно присваеваем Tag указатель на информацию
            newNode.Tag = fi;
            TreeNodeCollection nc = this.Nodes;

            if (parentFeature != null)
            {
                nc = parentFeature.Nodes;
            }

            // Добавляем полученные данные в коллекцию
            nc.Add(newNode);

            // Перерисовываем (меняем состояние элемента)
            if (fi.FeatureState == FeatureInfo.enFeatureState.fsInstall)
            {
                this.SelectFeature(newNode);
            }
            else
            {
                this.DeselectFeature(newNode);
            }

            return newNode;
        }

        // Поиск узла дерева по идентификаторам объекта
        public TreeNode FindFeature(string featureID, string productCode)
        {
            return FindFeature(featureID, productCode, this.Nodes);
        }

        public TreeNode FindFeature(FeatureInfo fi)
        {
            return this.FindFeature(fi.FeatureID, fi.ProductCode);
        }

        public void ClearTree()
        {
            Nodes.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureTreeView));
            this.imageFeatureStates = new System.Windows.Forms.ImageList(this.components);
            this.contextMenuFeatureState = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuFetureSelectSingle = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFeatureSelectMult = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFeatureSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.menuFeatureDeselect = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuFeatureState.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageFeatureStates
            // 
            this.imageFeatureStates.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageFeatureStates.ImageStream")));
            this.imageFeatureStates.TransparentColor = System.Drawing.Color.Gray;
            this.imageFeatureStates.Images.SetKeyName(0, "select.bmp");
            this.imageFeatureStates.Images.SetKeyName(1, "deselect.bmp");
            this.imageFeatureStates.Images.SetKeyName(2, "selectparent.bmp");
            this.imageFeatureStates.Images.SetKeyName(3, "deselect_parent.bmp");
            // 
            // contextMenuFeatureState
            // 
            this.contextMenuFeatureState.ImageScalingSize = new System.Drawing.Size(32, 16);
            this.contextMenuFeatureState.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFetureSelectSingle,
            this.menuFeatureSelectMult,
            this.menuFeatureSeparator,
            this.menuFeatureDeselect});
            this.contextMenuFeatureState.Name = "contextMenuStrip1";
            this.contextMenuFeatureState.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuFeatureState.Size = new System.Drawing.Size(449, 76);
            this.contextMenuFeatureState.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuFeatureState_ItemClicked);
            // 
            // menuFetureSelectSingle
            // 
            this.menuFetureSelectSingle.Image = global::DorraRo.Properties.Resources.menu_select_single;
            this.menuFetureSelectSingle.Name = "menuFetureSelectSingle";
            this.menuFetureSelectSingle.Size = new System.Drawing.Size(448, 22);
            this.menuFetureSelectSingle.Tag = "0";
            this.menuFetureSelectSingle.Text = "This feature will be installed on local hard drive.";
            // 
            // menuFeatureSelectMult
            // 
            this.menuFeatureSelectMult.Image = global::DorraRo.Properties.Resources.menu_select_mult;
            this.menuFeatureSelectMult.Name = "menuFeatureSelectMult";
            this.menuFeatureSelectMult.Size = new System.Drawing.Size(448, 22);
            this.menuFeatureSelectMult.Tag = "1";
            this.menuFeatureSelectMult.Text = "This feature, and all subfeatures, will be installed on local hard drive.";
            // 
            // menuFeatureSeparator
            // 
            this.menuFeatureSeparator.Name = "menuFeatureSeparator";
            this.menuFeatureSeparator.Size = new System.Drawing.Size(445, 6);
            // 
            // menuFeatureDeselect
            // 
            this.menuFeatureDeselect.Image = global::DorraRo.Properties.Resources.menu_deselect;
            this.menuFeatureDeselect.Name = "menuFeatureDeselect";
            this.menuFeatureDeselect.Size = new System.Drawing.Size(448, 22);
            this.menuFeatureDeselect.Tag = "2";
            this.menuFeatureDeselect.Text = "This feature will not be available.";
            // 
            // FeatureTreeView
            // 
            this.ImageIndex = 0;
            this.ImageList = this.imageFeatureStates;
            this.LineColor = System.Drawing.Color.Black;
            this.SelectedImageIndex = 0;
            this.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.FeatureTreeView_NodeMouseClick);
            this.contextMenuFeatureState.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
