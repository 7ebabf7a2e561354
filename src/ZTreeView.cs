/*
 * A TreeView that turns mouse input on its items into commands and callbacks, starts drag-and-drop
 * with an item's data, and keeps the SelectedViewItem dependency property in step with the tree's
 * selection. Selection flows both ways. OnSelectedItemChanged copies the tree's selected item into
 * SelectedViewItem. A change of SelectedViewItem raises SelectedViewItemChanged and, when a node
 * with the same Id is found under ItemsSource, walks that node's Parent chain from the root,
 * generating and expanding containers down to the target and selecting it. The mouse handlers are
 * wired in OnApplyTemplate and share the press state that the drag logic reads.
 */
namespace ZCustomControl.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using ZCustomControl.Helpers;
    using ZCustomControl.Models;

    /// <summary>
    /// 自定义TreeView控件
    /// </summary>
    public class ZTreeView : TreeView
    {
        #region 变量

        /// <summary>
        /// 鼠标右键按下时所在的节点
        /// </summary>
        private TreeViewItem _rightButtonDownHitItem = null;

        /// <summary>
        /// 鼠标左键是否在按下状态中
        /// </summary>
        private bool _isMouseLeftButtonDown = false;

        /// <summary>
        /// 被拖动的节点
        /// </summary>
        private TreeViewItem _draggingItem = null;

        /// <summary>
        /// 是否已经应用到了模板上
        /// </summary>
        private bool _hasTemplateApplied = false;

        /// <summary>
        /// 当选中某项的时候，是否将选中的项展开
        /// </summary>
        private bool _isExpandedWhenSelected = false;
        #endregion

        #region 依赖属性定义
        /// <summary>
        /// 无数据图标的高度依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataIconHeightProperty =
            DependencyProperty.Register("NoDataIconHeight", typeof(double), typeof(ZTreeView),
            new PropertyMetadata(64.0, null));

        /// <summary>
        /// 无数据图标的宽度依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataIconWidthProperty =
            DependencyProperty.Register("NoDataIconWidth", typeof(double), typeof(ZTreeView),
            new PropertyMetadata(64.0, null));

        /// <summary>
        /// 无数据图标的图片依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataIconProperty =
            DependencyProperty.Register("NoDataIcon", typeof(ImageSource), typeof(ZTreeView),
            new PropertyMetadata(null, null));

        /// <summary>
        /// 双击命令依赖属性
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(ZTreeView),
            new PropertyMetadata(null, null));

        /// <summary>
        /// 鼠标右键单击命令依赖属性
        /// </summary>
        public static readonly DependencyProperty RightClickCommandProperty =
            DependencyProperty.Register("RightClickCommand", typeof(ICommand), typeof(ZTreeView),
            new PropertyMetadata(null, null));

        /// <summary>
        /// 无数据时的提示文本依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataTipsTextProperty =
            DependencyProperty.Register("NoDataTipsText", typeof(string), typeof(ZTreeView),
            new PropertyMetadata("无数据", null));

        /// <summary>
        /// 无数据时的提示文本颜色依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataTipsTextForegroundProperty =
            DependencyProperty.Register("NoDataTipsTextForeground", typeof(Brush), typeof(ZTreeView),
            new PropertyMetadata(new SolidColorBrush(Colors.Gray), null));

        /// <summary>
        /// 无数据时的图标依赖属性
        /// </summary>
        public static readonly DependencyProperty NoDataIconSourceProperty =
            DependencyProperty.Register("NoDataIconSource", typeof(ImageSource), typeof(ZTreeView),
            new PropertyMetadata(null, null));

        /// <summary>
        /// 拖拽控件依赖属性
        /// </summary>
        public static readonly DependencyProperty IsDragEnableProperty =
            DependencyProperty.Register("IsDragEnable", typeof(bool), typeof(ZTreeView),
            new PropertyMetadata(true, null));

        /// <summary>
        /// 当前选中项 依赖属性
        /// </summary>
        public static readonly DependencyProperty SelectedViewItemProperty =
            DependencyProperty.Register("SelectedViewItem", typeof(ViewItemModel), typeof(ZTreeView),
            new PropertyMetadata(null, OnSelectedViewItemChanged));

        /// <summary>
        /// 当前选中项更改事件
        /// </summary>
        public static readonly RoutedEvent SelectedViewItemChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedViewItemChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZTreeView));

        /// <summary>
        /// 当前选中项更改事件
        /// </summary>
        public event RoutedEventHandler SelectedViewItemChanged
        {
            // The event is registered with the Bubble strategy, so handlers on this control's
            // ancestors also receive it.
            add { AddHandler(SelectedViewItemChangedEvent, value); }
            remove { RemoveHandler(SelectedViewItemChangedEvent, value); }
        }

        /// <summary>
        /// 当选中某项的时候，是否将选中的项展开
        /// </summary>
        public bool IsExpandedWhenSelected
        {
            // A plain field-backed property, not a dependency property, so it cannot be bound or
            // styled; ExpandTreeNode reads the field when deciding whether to expand the target
            // node.
            get
            {
                return _isExpandedWhenSelected;
            }
            set
            {
                _isExpandedWhenSelected = value;
            }
        }

        /// <summary>
        /// 无数据图标的高度
        /// </summary>
        public double NoDataIconHeight
        {
            get { return (double)GetValue(NoDataIconHeightProperty); }
            set { SetValue(NoDataIconHeightProperty, value); }
        }

        /// <summary>
        /// 无数据图标的宽度
        /// </summary>
        public double NoDataIconWidth
        {
            get { return (double)GetValue(NoDataIconWidthProperty); }
            set { SetValue(NoDataIconWidthProperty, value); }
        }

        /// <summary>
        /// 无数据图标的图片
        /// </summary>
        public ImageSource NoDataIcon
        {
            get { return (ImageSource)GetValue(NoDataIconProperty); }
            set { SetValue(NoDataIconProperty, value); }
        }

        /// <summary>
        /// 双击命令
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get { return (ICommand)GetValue(DoubleClickCommandProperty); }
            set { SetValue(DoubleClickCommandProperty, value); }
        }

        /// <summary>
        /// 鼠标右键单击命令
        /// </summary>
        public ICommand RightClickCommand
        {
            get { return (ICommand)GetValue(RightClickCommandProperty); }
            set { SetValue(RightClickCommandProperty, value); }
        }

        /// <summary>
        /// 无数据时的提示文本
        /// </summary>
        public string NoDataTipsText
        {
            get { return (string)GetValue(NoDataTipsTextProperty); }
            set { SetValue(NoDataTipsTextProperty, value); }
        }

        /// <summary>
        /// 无数据时的提示文本颜色
        /// </summary>
        public Brush NoDataTipsTextForeground
        {
            get { return (Brush)GetValue(NoDataTipsTextForegroundProperty); }
            set { SetValue(NoDataTipsTextForegroundProperty, value); }
        }

        /// <summary>
        /// 无数据时的图标
        /// </summary>
        public ImageSource NoDataIconSource
        {
            get { return (ImageSource)GetValue(NoDataIconSourceProperty); }
            set { SetValue(NoDataIconSourceProperty, value); }
        }

        /// <summary>
        /// 拖拽控件
        /// </summary>
        public bool IsDragEnable
        {
            get { return (bool)GetValue(IsDragEnableProperty); }
            set { SetValue(IsDragEnableProperty, value); }
        }

        /// <summary>
        /// 当前选中项
        /// </summary>
        public ViewItemModel SelectedViewItem
        {
            get { return (ViewItemModel)GetValue(SelectedViewItemProperty); }
            set { SetValue(SelectedViewItemProperty, value); }
        }
        #endregion

        /// <summary>
        /// 鼠标右键按下时
        /// </summary>
        public System.Action<ViewItemModel> OnRightButtonClick = null;

        /// <summary>
        /// 在树节点上双击
        /// </summary>
        public System.Action<ViewItemModel> OnDoubleClickTreeItem = null;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static ZTreeView()
        {
            // Points the default style key at this type, so a theme style keyed to ZTreeView is
            // looked up instead of the TreeView one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZTreeView), new FrameworkPropertyMetadata(typeof(ZTreeView)));
        }

        #region 重写父类

        /// <summary>
        /// 应用模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            // OnApplyTemplate can run again when Template or Style changes, so the steps below are
            // written to be repeatable.
            base.OnApplyTemplate();
            // The fallback icon is a pack URI into this assembly's Images folder. It is set as a
            // local value, which outranks any value a style provides later. A value already
            // supplied by a style or binding is non-null here and is kept.
            if (NoDataIcon == null)
            {
                NoDataIcon = new BitmapImage(new System.Uri(@"pack://application:,,,/ZCustomControl;component/Images/NoDataGray.png", System.UriKind.Absolute));
            }

            // The mouse handlers are added only with the first template, so a new Template or Style
            // does not add the same handler once more.
            if (_hasTemplateApplied)
            {
                return;
            }

            // Set before the handlers are added, and also read by BringItemIntoView to decide
            // whether it must force a template first.
            _hasTemplateApplied = true;
            PreviewMouseRightButtonDown += ZTreeView_PreviewMouseRightButtonDown;
            PreviewMouseRightButtonUp += ZTreeView_PreviewMouseRightButtonUp;

            PreviewMouseLeftButtonDown += ZTreeView_PreviewMouseLeftButtonDown;
            PreviewMouseLeftButtonUp += ZTreeView_PreviewMouseLeftButtonUp;

            MouseMove += ZTreeView_MouseMove;
            PreviewMouseDoubleClick += ZTreeView_PreviewMouseDoubleClick;
        }

        /// <summary>
        /// 树的选中项改变时，当前选中项随之改变
        /// </summary>
        /// <param name="e">事件</param>
        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            // SetCurrentValue changes the value without replacing a binding on SelectedViewItem. A
            // selected item that is not a ViewItemModel stores null. The new value then runs
            // OnSelectedViewItemChanged.
            SetCurrentValue(SelectedViewItemProperty, e.NewValue as ViewItemModel);
        }
        #endregion

        #region 静态方法

        /// <summary>
        /// 选项改变时
        /// </summary>
        /// <param name="d">依赖对象</param>
        /// <param name="e">事件</param>
        private static void OnSelectedViewItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZTreeView tv = d as ZTreeView;

            if (tv == null)
            {
                return;
            }

            // Raised for every change, including changes to null and changes made before
            // ItemsSource is set, because it comes before all the early returns below.
            tv.RaiseEvent(new RoutedEventArgs(SelectedViewItemChangedEvent, tv));

            ViewItemModel newVim = e.NewValue as ViewItemModel;
            // The equality test compares object references, so a different instance with the same
            // Id still goes on to the lookup.
            if (newVim == null || e.NewValue == e.OldValue)
            {
                return;
            }

            //  因为这个TreeView有可能是异步生成的，所以，实际上ItemSource还未被赋值，
            //  这种情况下，如果使用old value做参数，会导致这里大量的转圈圈计算
            if (tv.ItemsSource == null)
            {
                return;
            }

            List<ViewItemModel> allNodes = new List<ViewItemModel>();
            // Every top-level item in ItemsSource must be a ViewItemModel, or the cast in this
            // foreach throws. Each root is flattened with its descendants into one list.
            foreach (ViewItemModel vm in tv.ItemsSource)
            {
                allNodes.AddRange(ViewItemModelHelper.GetAllTreeNode(vm));
            }

            // Takes the first node in allNodes whose Id matches. The tree's own instance, not
            // newVim, is passed on, because BringIntoView matches items against this instance with
            // ==.
            var foundNode = allNodes.Find(p => p.Id == newVim.Id);
            if (foundNode == null)
            {
                return;
            }

            tv.BringItemIntoView(foundNode);
        }
        #endregion

        #region 对象事件响应

        #region 鼠标事件
        /// <summary>
        /// 鼠标右键按下时
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void ZTreeView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cleared first, so a press that hits no item leaves no item stored from an earlier
            // press.
            _rightButtonDownHitItem = null;

            Point mousePosition = e.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, mousePosition);
            if (result == null)
            {
                return;
            }

            // Stores whatever GetAncestor returns for the hit visual, which can be null when the
            // press lands outside any item.
            _rightButtonDownHitItem = LVTreeHelper.GetAncestor<TreeViewItem>(result.VisualHit);
        }

        /// <summary>
        /// 鼠标右键弹起事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">对象</param>
        private void ZTreeView_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //  这个事件是继右键按下事件后的，因此拿得到node
            Point mousePosition = e.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, mousePosition);
            if (result == null)
            {
                return;
            }
            // The item is found again from the release point, not taken from the press.
            TreeViewItem tvi = LVTreeHelper.GetAncestor<TreeViewItem>(result.VisualHit);
            if (tvi == null)
            {
                return;
            }
            // Only items whose data is a ViewItemModel are reported; other data is ignored.
            ViewItemModel vm = tvi.DataContext as ViewItemModel;
            if (vm == null)
            {
                return;
            }
            // Here the command runs before the OnRightButtonClick callback; the double-click
            // handler uses the opposite order.
            if (RightClickCommand != null)
            {
                RightClickCommand.Execute(vm);
            }
            if (OnRightButtonClick != null)
            {
                OnRightButtonClick(vm);
            }
        }

        /// <summary>
        /// 鼠标光迹双击时事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void ZTreeView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(this);
            HitTestResult result = VisualTreeHelper.HitTest(this, mousePosition);
            if (result == null)
            {
                return;
            }

            // A double-click on a button inside an item is not reported as a node double-click, so
            // the button handles its own clicks alone.
            Button btn = LVTreeHelper.GetAncestor<Button>(result.VisualHit);
            if (btn != null)
            {
                return;
            }

            TreeViewItem tvi = LVTreeHelper.GetAncestor<TreeViewItem>(result.VisualHit);
            if (tvi == null)
            {
                return;
            }
            ViewItemModel vm = tvi.DataContext as ViewItemModel;
            if (vm == null)
            {
                return;
            }
            // The OnDoubleClickTreeItem callback runs before DoubleClickCommand, and both get the
            // same model.
            if (OnDoubleClickTreeItem != null)
            {
                OnDoubleClickTreeItem(vm);
            }
            if (DoubleClickCommand != null)
            {
                DoubleClickCommand.Execute(vm);
            }
        }

        /// <summary>
        /// 左键单击预处理事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void ZTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every press resets the drag candidate. A press inside a TextBox or Button, or on no
            // item, leaves it null, so MouseMove starts no drag.
            _isMouseLeftButtonDown = true;
            _draggingItem = null;

            if (!IsHitDraggableControl(sender, e))
            {
                return;
            }
            _draggingItem = GetHitTreeViewItem(sender, e);
        }

        /// <summary>
        /// 左键单击预抬起事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void ZTreeView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // _draggingItem is not cleared here; the flag alone stops further moves from starting
            // a drag until the next press.
            _isMouseLeftButtonDown = false;
        }

        /// <summary>
        /// 鼠标在控件上移动的响应事件
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">事件</param>
        private void ZTreeView_MouseMove(object sender, MouseEventArgs e)
        {
            if (!IsDragEnable)
            {
                return;
            }

            // Both checks are needed. The flag is set only by a press inside this control, and the
            // live button state covers a release that happened elsewhere and never cleared the
            // flag.
            if (!_isMouseLeftButtonDown || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (_draggingItem == null)
            {
                return;
            }
            // The item's DataContext is handed to DoDragDrop as the drag data, with Copy as the
            // only allowed effect; DoDragDrop does not return until the drag ends.
            ViewItemModel vm = _draggingItem.DataContext as ViewItemModel;
            DragDrop.DoDragDrop(_draggingItem, vm, DragDropEffects.Copy);
        }
        #endregion

        #endregion

        /// <summary>
        /// 判断点击处是否可以开始拖拽
        /// </summary>
        /// <param name="sender">点击的那个对象</param>
        /// <param name="e">鼠标事件</param>
        /// <returns>点击处可以开始拖拽（不在TextBox或Button内）则返回true，反之返回false</returns>
        private bool IsHitDraggableControl(object sender, MouseButtonEventArgs e)
        {
            // The handlers are attached to this control, so sender is the tree. Any other sender
            // is treated as not draggable.
            TreeView tv = sender as TreeView;
            if (tv == null)
            {
                return false;
            }

            Point mousePosition = e.GetPosition(tv);
            HitTestResult result = VisualTreeHelper.HitTest(tv, mousePosition);
            if (result == null)
            {
                return false;
            }

            // Editing text or pressing a button inside an item must not turn into a drag, so a hit
            // under either control returns false.
            TextBox txtBox = LVTreeHelper.GetAncestor<TextBox>(result.VisualHit);
            if (txtBox != null)
            {
                return false;
            }

            Button btn = LVTreeHelper.GetAncestor<Button>(result.VisualHit);
            if (btn != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取鼠标点击时点击的树节点
        /// </summary>
        /// <param name="sender">树控件</param>
        /// <param name="e">鼠标操作事件</param>
        /// <returns>命中的节点元素</returns>
        private TreeViewItem GetHitTreeViewItem(object sender, MouseButtonEventArgs e)
        {
            TreeView tv = sender as TreeView;
            if (tv == null)
            {
                return null;
            }

            Point mousePosition = e.GetPosition(tv);
            HitTestResult result = VisualTreeHelper.HitTest(tv, mousePosition);
            if (result == null)
            {
                return null;
            }

            // Returns what GetAncestor gives for the hit visual, or null when the hit test finds
            // nothing.
            return LVTreeHelper.GetAncestor<TreeViewItem>(result.VisualHit);
        }

        /// <summary>
        /// 展开树
        /// </summary>
        /// <param name="viewItemModel">树节点</param>
        /// <param name="treeView">树对象</param>
        private void ExpandTreeNode(ViewItemModel viewItemModel, ItemsControl treeView)
        {
            // Nothing is expanded or selected when either argument is null.
            if (viewItemModel == null || treeView == null)
            {
                return;
            }

            //右边找到父节点，一直找到根节点
            ItemsControl currentNode = treeView;
            Stack<ViewItemModel> stack = new Stack<ViewItemModel>();

            // The stack ends with the root on top. Example: target C whose Parent is B, whose
            // Parent is A. The pushes are C, B, A and the pops are A, B, C, so A and B are
            // expanded and C is expanded only when IsExpandedWhenSelected is set.
            stack.Push(viewItemModel);
            while (viewItemModel.Parent != null)
            {
                viewItemModel = viewItemModel.Parent;
                stack.Push(viewItemModel);
            }

            //左边开始定位，把树展开到当前项
            while (stack.Count > 0)
            {
                ViewItemModel vim = stack.Pop();
                // Once BringIntoView returns null because an item was not found or its container
                // was not generated, currentNode stays null and the rest of the path is skipped,
                // so nothing is selected.
                if (currentNode != null)
                {
                    // Every ancestor on the path is expanded; the target itself is expanded only
                    // when IsExpandedWhenSelected is set.
                    bool isExpandNode = (stack.Count > 0) ? true : _isExpandedWhenSelected;
                    currentNode = BringIntoView(vim, currentNode, isExpandNode);
                }
            }

            // currentNode is still the tree itself only when it is not a TreeViewItem, which this
            // check excludes; otherwise it is the target's container.
            if (currentNode != null && currentNode is TreeViewItem)
            {
                (currentNode as TreeViewItem).IsSelected = true;
            }
        }

        /// <summary>
        /// 把树节点显示在当前界面的可见坐标系中
        /// </summary>
        /// <param name="treeNode">树节点</param>
        /// <param name="itemsControl">树节点的父控件</param>
        /// <param name="isExpanded">是否展开</param>
        /// <returns>生成的树节点元素</returns>
        private ItemsControl BringIntoView(ViewItemModel treeNode, ItemsControl itemsControl, bool isExpanded)
        {
            if (itemsControl == null)
            {
                return null;
            }

            // Applying the control's template and then the template of the presenter named
            // "ItemHost" makes the items host panel exist before it is queried. If no element has
            // that name, the presenter step is skipped. The cast throws if the named element is
            // not an ItemsPresenter.
            itemsControl.ApplyTemplate();
            if (itemsControl.Template != null)
            {
                ItemsPresenter itemsPresenter = (ItemsPresenter)itemsControl.Template.FindName("ItemHost", itemsControl);
                if (itemsPresenter != null)
                {
                    itemsPresenter.ApplyTemplate();
                }
            }
            // Forces a layout pass, so containers for the current items are generated before they
            // are searched.
            itemsControl.UpdateLayout();

            //for virtual tree node, we need bring the parent virtual tree node into view
            //生成界面元素
            VirtualizingPanel virtualizingPanel = itemsControl.GetItemsHost() as VirtualizingPanel;
            // Only a virtualizing host takes part in this step. Other panels are assumed to have
            // generated every container already.
            if (virtualizingPanel != null)
            {
                virtualizingPanel.CallEnsureGenerator();
            }

            // 找到当前Node的index
            int index = -1;
            // This is a linear search over the items, matched with ==. A node missing from this
            // level returns null and ends the walk in ExpandTreeNode.
            int ic = itemsControl.Items.Count;
            for (int i = 0; i < ic; i++)
            {
                ViewItemModel curVim = itemsControl.Items[i] as ViewItemModel;
                if (curVim != null && curVim == treeNode)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0)
            {
                return null;
            }

            // A virtualizing panel may hold no container for an item that is scrolled out, so the
            // index is brought into view before ContainerFromIndex is read.
            if (virtualizingPanel != null)
            {
                virtualizingPanel.CallBringIndexIntoView(index);
            }

            // ContainerFromIndex returns null when no container was generated, and that null is
            // returned to the caller. The cast assumes containers are TreeViewItems, as TreeView
            // generates by default.
            TreeViewItem tvi = (TreeViewItem)(itemsControl.ItemContainerGenerator.ContainerFromIndex(index));
            if (tvi != null)
            {
                //this is for normal tree nodes
                if (isExpanded)
                {
                    // Expanding before the layout update lets the next level's containers be
                    // generated, so the next BringIntoView call can find its item among them.
                    tvi.IsExpanded = true;
                }
                tvi.UpdateLayout();
                tvi.BringIntoView();
            }

            return tvi;
        }

        /// <summary>
        /// 把树节点显示在当前界面的可见坐标系中
        /// </summary>
        /// <param name="vim">树节点</param>
        private void BringItemIntoView(ViewItemModel vim)
        {
            // A node can be selected through the property before the control has a template.
            // ApplyTemplate runs OnApplyTemplate, which also wires the mouse handlers and sets the
            // flag.
            if (!_hasTemplateApplied)
            {
                ApplyTemplate();
                if (Template != null)
                {
                    ItemsPresenter itemsPresenter = (ItemsPresenter)Template.FindName("ItemHost", this);
                    if (itemsPresenter != null)
                    {
                        itemsPresenter.ApplyTemplate();
                    }
                }
                else
                {
                    // Layout is forced here only when no template exists. The branch above instead
                    // relies on BringIntoView's own layout pass.
                    UpdateLayout();
                }
            }

            // The walk starts at the tree itself, so the first pop looks for the root model among
            // the tree's own items.
            ExpandTreeNode(vim, this);
        }
    }
}
