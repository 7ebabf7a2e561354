/*
 * Builds a sample tree of two roots, each with three children that each hold two grandchildren,
 * hands the roots to the Tree control and shows in text blocks what the control reports.
 * CreateNode links every new node both ways, setting Parent and adding it to the parent's
 * Children, so the tree can be walked up or down. Double-click, right-click and selection changes
 * all go through Report, while dropped data is read on its own as a ViewItemModel.
 */
namespace ZCustomControl.Example
{
    using System.Collections.Generic;
    using System.Windows;

    using ZCustomControl.Models;

    /// <summary>
    /// 示例主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 构造函数，生成三层的树
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Only the roots go into this list; deeper nodes reach the control through each node's
            // Children, giving 2 + 6 + 12 = 20 nodes in all.
            List<ViewItemModel> roots = new List<ViewItemModel>();
            for (int i = 1; i <= 2; i++)
            {
                ViewItemModel root = CreateNode(null, i.ToString());
                roots.Add(root);
                for (int j = 1; j <= 3; j++)
                {
                    ViewItemModel child = CreateNode(root, i + "." + j);
                    for (int k = 1; k <= 2; k++)
                    {
                        // The result is dropped because CreateNode has already attached the
                        // grandchild to child.
                        CreateNode(child, i + "." + j + "." + k);
                    }
                }
            }

            Tree.ItemsSource = roots;
            Tree.OnDoubleClickTreeItem = vim => Report("双击", vim);
            Tree.OnRightButtonClick = vim => Report("右键", vim);
        }

        #region 私有方法

        /// <summary>
        /// 创建节点并挂到父节点下
        /// </summary>
        /// <param name="parent">父节点，根节点为null</param>
        /// <param name="id">节点标识</param>
        /// <returns>新节点</returns>
        private static ViewItemModel CreateNode(ViewItemModel parent, string id)
        {
            ViewItemModel node = new ViewItemModel { Id = id, Name = "节点 " + id, Parent = parent };
            if (parent != null)
            {
                parent.Children.Add(node);
            }

            return node;
        }

        /// <summary>
        /// 显示树报告的节点
        /// </summary>
        /// <param name="action">操作</param>
        /// <param name="vim">节点</param>
        private void Report(string action, ViewItemModel vim)
        {
            // A null node leaves only the action and the separator in the text.
            ReportTextBlock.Text = action + "：" + (vim == null ? string.Empty : vim.Name);
        }

        /// <summary>
        /// 按输入的Id选中节点
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigns a new model that holds only the typed Id, not one of the nodes built in the
            // constructor; its Name stays null.
            Tree.SelectedViewItem = new ViewItemModel { Id = IdTextBox.Text };
        }

        /// <summary>
        /// 当前选中项更改时
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void Tree_SelectedViewItemChanged(object sender, RoutedEventArgs e)
        {
            Report("选中", Tree.SelectedViewItem);
        }

        /// <summary>
        /// 节点被拖到放置区时
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void DropTarget_Drop(object sender, DragEventArgs e)
        {
            // The as-cast gives null when the drag data holds no ViewItemModel, and the text block
            // is then left as it was.
            ViewItemModel vim = e.Data.GetData(typeof(ViewItemModel)) as ViewItemModel;
            if (vim != null)
            {
                DropTextBlock.Text = vim.Name;
            }
        }
        #endregion
    }
}
