/*
 * Tab control whose empty override skips the base keyboard handling, such as switching tabs by
 * keys.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace OctoIsBusyApp.View;

// 必须继承 TabControl
public class CustomTabControl : TabControl
{
    protected override void OnKeyDown(KeyEventArgs e)
    {
    }
}
