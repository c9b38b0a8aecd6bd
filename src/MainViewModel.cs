/*
 * Holds the tab collection and the selected tab, and exposes add and close commands. Adding
 * creates a numbered tab and selects it, while closing removes the tab passed as the command
 * parameter.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace OctoIsBusyApp;

public class MainViewModel : INotifyPropertyChanged
{
    public ObservableCollection<TabViewModel> Tabs { get; set; }

    private TabViewModel _selectedTab;
    public TabViewModel SelectedTab
    {
        get => _selectedTab;
        set
        {
            // The change notification fires only when a different instance is assigned.
            if (_selectedTab != value)
            {
                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
            }
        }
    }

    public ICommand AddTabCommand { get; }
    public ICommand CloseTabCommand { get; }

    /// <summary>
    /// The counter only grows, so tab numbers are not reused after closing. The constructor's tab
    /// takes 1, which makes the next tab 2.
    /// </summary>
    private int _tabCounter = 1;

    public MainViewModel()
    {
        Tabs = new ObservableCollection<TabViewModel>();
        AddTabCommand = new RelayCommand(AddTab, null);
        CloseTabCommand = new RelayCommand(CloseTab, CanCloseTab);

        // 添加一个初始标签
        AddTab(null);
    }

    private void AddTab(object obj)
    {
        var newTab = new TabViewModel
        {
            Header = $"新标签页 {_tabCounter}",
            Content = $"这是标签页 {_tabCounter} 的内容"
        };
        Tabs.Add(newTab);
        SelectedTab = newTab;
        _tabCounter++;
    }

    private void CloseTab(object obj)
    {
        if (obj is not TabViewModel tabToClose) return;
        Tabs.Remove(tabToClose);
    }

    /// <summary>
    /// The close command is enabled only when its parameter is a TabViewModel.
    /// </summary>
    private bool CanCloseTab(object obj) => obj is TabViewModel;

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
