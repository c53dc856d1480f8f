// Stand-in for the WPF-UI package's NavigationView: a menu of items, each naming a page type, beside
// a Frame that shows a new instance of the page picked in the menu or passed to Navigate.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Wpf.Ui.Controls;

public class NavigationViewItem : ListBoxItem
{
    public Type? TargetPageType { get; set; }
}

public class NavigationView : ContentControl
{
    private readonly ListBox _menu = new() { Width = 180 };
    private readonly Frame _frame = new() { NavigationUIVisibility = NavigationUIVisibility.Hidden };

    public ObservableCollection<NavigationViewItem> MenuItems { get; } = new();

    public NavigationView()
    {
        _menu.ItemsSource = MenuItems;
        _menu.SelectionChanged += (_, _) =>
        {
            if (_menu.SelectedItem is NavigationViewItem { TargetPageType: { } type })
                Show(type);
        };
        var root = new DockPanel();
        DockPanel.SetDock(_menu, Dock.Left);
        root.Children.Add(_menu);
        root.Children.Add(_frame);
        Content = root;
    }

    /// <summary>Selects the menu item of that page type, which shows the page; a page with no item, or
    /// whose item is already selected, is shown directly.</summary>
    public void Navigate(Type pageType)
    {
        var item = MenuItems.FirstOrDefault(i => i.TargetPageType == pageType);
        if (item == null || item.IsSelected)
            Show(pageType);
        else
            _menu.SelectedItem = item;
    }

    private void Show(Type pageType) => _frame.Navigate(Activator.CreateInstance(pageType));
}
