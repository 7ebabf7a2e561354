namespace ZCustomControl.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// 树节点的数据模型
    /// </summary>
    public class ViewItemModel
    {
        #region 属性

        /// <summary>
        /// 节点标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 节点显示的名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 父节点，根节点为null
        /// </summary>
        public ViewItemModel Parent { get; set; }

        /// <summary>
        /// 子节点集合
        /// </summary>
        public ObservableCollection<ViewItemModel> Children { get; set; } = new ObservableCollection<ViewItemModel>();
        #endregion
    }
}
