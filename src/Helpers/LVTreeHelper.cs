/*
 * Helpers for walking up the visual tree and for reaching two non-public WPF members through
 * reflection. GetAncestor tests the start element itself before each visual parent. GetItemsHost
 * and CallEnsureGenerator look their member up by name on every call, while CallBringIndexIntoView
 * goes through a public method and needs no reflection.
 */
namespace ZCustomControl.Helpers
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// 可视树的帮助类
    /// </summary>
    public static class LVTreeHelper
    {
        #region 公共方法

        /// <summary>
        /// 在元素本身及其可视树上的父元素中查找最近的指定类型元素
        /// </summary>
        /// <typeparam name="T">要查找的元素类型</typeparam>
        /// <param name="element">开始查找的元素</param>
        /// <returns>找到的元素，找不到时返回null</returns>
        public static T GetAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            // The loop stops once the visual root's null parent is reached, so null comes back
            // when no element of type T is found.
            while (element != null)
            {
                T ancestor = element as T;
                if (ancestor != null)
                {
                    return ancestor;
                }

                // Only visual parents are followed; a parent that exists only in the logical tree
                // is never visited.
                element = VisualTreeHelper.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// 获取承载控件各项的面板（WPF内部的ItemsControl.ItemsHost）
        /// </summary>
        /// <param name="itemsControl">列表控件</param>
        /// <returns>承载各项的面板，尚未生成时为null</returns>
        public static Panel GetItemsHost(this ItemsControl itemsControl)
        {
            // The lookup is made on ItemsControl itself, so it also serves derived controls such
            // as TreeView and ListBox.
            PropertyInfo itemsHost = typeof(ItemsControl).GetProperty("ItemsHost", BindingFlags.Instance | BindingFlags.NonPublic);
            // The as-cast returns null when no host panel has been generated yet.
            return itemsHost.GetValue(itemsControl, null) as Panel;
        }

        /// <summary>
        /// 确保面板已有其项生成器（WPF内部的Panel.EnsureGenerator）
        /// </summary>
        /// <param name="panel">承载各项的面板</param>
        public static void CallEnsureGenerator(this Panel panel)
        {
            MethodInfo ensureGenerator = typeof(Panel).GetMethod("EnsureGenerator", BindingFlags.Instance | BindingFlags.NonPublic);
            // The method takes no arguments, so null is passed as the argument array.
            ensureGenerator.Invoke(panel, null);
        }

        /// <summary>
        /// 把指定下标的项滚动到可见区域，使其容器被生成
        /// </summary>
        /// <param name="virtualizingPanel">虚拟化面板</param>
        /// <param name="index">项的下标</param>
        public static void CallBringIndexIntoView(this VirtualizingPanel virtualizingPanel, int index)
        {
            virtualizingPanel.BringIndexIntoViewPublic(index);
        }
        #endregion
    }
}
