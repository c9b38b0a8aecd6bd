/*
 * Shows the media download task dialog laid out in its XAML.
 */
using System.Windows;

namespace OctoIsBusyApp.View;

public partial class AddMediaDowloadTaskWindow : Window
{
    public AddMediaDowloadTaskWindow()
    {
        InitializeComponent();
    }
}
