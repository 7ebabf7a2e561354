namespace ZCustomControl.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// 一个下拉框，实现类似于QQ群授权时包含checkbox的选择框
    /// </summary>
    public class MultipleSelectComboBox : Control
    {
    }
}
