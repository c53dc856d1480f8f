// Stand-in for the WPF-UI package's FluentWindow: a plain Window that keeps the requested backdrop
// type; no backdrop is drawn.
using System.Windows;

namespace Wpf.Ui.Controls;

public enum WindowBackdropType
{
    None,
    Mica
}

public class FluentWindow : Window
{
    public WindowBackdropType WindowBackdropType { get; set; }
}
