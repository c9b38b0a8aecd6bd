/*
 * Dialog that asks for a display name for a web account and prefills it from an existing account.
 * An account with a positive Id counts as existing, so the OK button shows the localized update
 * label. On OK with non-blank text, the trimmed name goes into AccountName and the dialog returns
 * true, while blank text keeps the dialog open.
 */
using System.Windows;
using System.Windows.Input;
using OctoIsBusyApp.Entity;
using OctoIsBusyApp.Util;

namespace OctoIsBusyApp.View;

public partial class AddAccountWindow : Window
{
    /// <summary>
    /// Stays null unless OK succeeds, so read it only after the dialog returns true.
    /// </summary>
    public string? AccountName;
    public AddAccountWindow(WebAccount webAccount)
    {
        InitializeComponent();
        if (!string.IsNullOrEmpty(webAccount.AccountName))
        {
            TextBoxAccountName.Text = webAccount.AccountName;
        }
        TextBlockPlatform.Text = webAccount.Platform;
        if (webAccount.Id > 0)
        {
            ButtonOk.Content = LocUtil.Get("ButtonUpdate");
        }
    }

    private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TextBoxAccountName.Text))
        {
            return;
        }
        AccountName = TextBoxAccountName.Text.Trim();
        DialogResult = true;
        this.Close();
    }

    private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        this.Close();
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            DialogResult = false;
            ButtonClose_OnClick(ButtonClose, new RoutedEventArgs());
        }
    }
}
