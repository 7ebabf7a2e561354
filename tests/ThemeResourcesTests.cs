/*
 * Opens the assembly's compiled WPF resource set, checks that the default icon holds data and that
 * the theme's BAML contains the template part names the control looks for.
 */
namespace ZCustomControl.Tests
{
    using System.IO;
    using System.Resources;
    using System.Text;

    using Xunit;

    using ZCustomControl.Models;

    /// <summary>
    /// 主题与默认图标资源的测试
    /// </summary>
    public class ThemeResourcesTests
    {
        /// <summary>
        /// 程序集带有默认图标和主题，主题中有代码查找的模板部件名
        /// </summary>
        [Fact]
        public void ThemeAndNoDataIconAreBuiltIntoTheAssembly()
        {
            // WPF stores compiled XAML and images in the resource named after the assembly with
            // ".g.resources", under lower-case keys.
            using (Stream stream = typeof(ViewItemModel).Assembly.GetManifestResourceStream("ZCustomControl.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                string type;
                byte[] icon;
                byte[] theme;
                reader.GetResourceData("images/nodatagray.png", out type, out icon);
                reader.GetResourceData("themes/generic.baml", out type, out theme);

                Assert.NotEmpty(icon);
                // Decoding the binary BAML as UTF-8 is only used to search for names stored as
                // text inside it; the theme is not parsed.
                string baml = Encoding.UTF8.GetString(theme);
                Assert.Contains("PART_Canvas", baml);
                Assert.Contains("ItemHost", baml);
            }
        }
    }
}
