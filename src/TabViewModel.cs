namespace OctoIsBusyApp;

/// <summary>
/// One tab of MainViewModel.
/// </summary>
public class TabViewModel
{
    public string Header { get; set; }

    public object Content { get; set; }
}
