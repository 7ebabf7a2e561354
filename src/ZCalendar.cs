namespace ZCustomControl.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// 日历字定义控件
    /// </summary>
    public class ZCalendar : Control
    {
    }
}
