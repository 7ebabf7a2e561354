/*
 * Builds a three-level tree by hand, flattens it with GetAllTreeNode, and checks the node count,
 * the set of nodes returned and that a grandchild can be found by Id.
 */
namespace ZCustomControl.Tests
{
    using System.Collections.Generic;

    using Xunit;

    using ZCustomControl.Helpers;
    using ZCustomControl.Models;

    /// <summary>
    /// 树节点帮助类的测试
    /// </summary>
    public class ViewItemModelHelperTests
    {
        /// <summary>
        /// 三层树展开后包含所有节点，孙节点可按Id找到
        /// </summary>
        [Fact]
        public void GetAllTreeNodeFlattensEveryLevel()
        {
            ViewItemModel root = new ViewItemModel { Id = "1" };
            ViewItemModel child = new ViewItemModel { Id = "1.1", Parent = root };
            ViewItemModel sibling = new ViewItemModel { Id = "1.2", Parent = root };
            ViewItemModel grandchild = new ViewItemModel { Id = "1.1.1", Parent = child };
            // Setting Parent alone does not link the nodes; GetAllTreeNode only follows Children,
            // so each node must also be added there.
            root.Children.Add(child);
            root.Children.Add(sibling);
            child.Children.Add(grandchild);

            List<ViewItemModel> nodes = ViewItemModelHelper.GetAllTreeNode(root);

            Assert.Equal(4, nodes.Count);
            // Comparing as sets ignores order, so this checks which nodes come back, not the
            // traversal order.
            Assert.Equal(new HashSet<ViewItemModel> { root, child, sibling, grandchild }, new HashSet<ViewItemModel>(nodes));
            // Find returns the first match, which is unambiguous here because every Id is unique.
            Assert.Same(grandchild, nodes.Find(p => p.Id == "1.1.1"));
        }
    }
}
