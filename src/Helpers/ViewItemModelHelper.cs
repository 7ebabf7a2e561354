/*
 * Flattens a node and all its descendants into one list in depth-first pre-order, each node placed
 * before its own children.
 */
namespace ZCustomControl.Helpers
{
    using System.Collections.Generic;

    using ZCustomControl.Models;

    /// <summary>
    /// 树节点数据模型的帮助类
    /// </summary>
    public static class ViewItemModelHelper
    {
        #region 公共方法

        /// <summary>
        /// 获取节点本身及其所有层级的子节点
        /// </summary>
        /// <param name="viewItemModel">树节点</param>
        /// <returns>节点本身在前，其后是各层子节点</returns>
        public static List<ViewItemModel> GetAllTreeNode(ViewItemModel viewItemModel)
        {
            List<ViewItemModel> nodes = new List<ViewItemModel>();
            nodes.Add(viewItemModel);
            // Children is initialized by the model but can be set to null, which is treated as
            // having no children.
            if (viewItemModel.Children != null)
            {
                foreach (ViewItemModel child in viewItemModel.Children)
                {
                    // For a root with children A (holding A1) and B, the result is root, A, A1, B.
                    nodes.AddRange(GetAllTreeNode(child));
                }
            }

            return nodes;
        }
        #endregion
    }
}
