/*
 * Turns a colour string into a frozen SolidColorBrush for XAML bindings. Each distinct string is
 * built once and then reused from a case-insensitive cache. Values that are not strings, or
 * strings shorter than seven characters, get the shared gray fallback brush.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CursorTester.Converters;

/// <summary>把 #RRGGBB string 状态色转成冻结的共享 SolidColorBrush 供 XAML 绑定。ConcurrentDictionary 缓存避免反复分配。</summary>
public sealed class HexBrushConverter : IValueConverter
{
    private static readonly ConcurrentDictionary<string, Brush> Cache = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Brush Fallback = Make("#5B6572"); // 中性灰

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is string hex && hex.Length >= 7 ? Cache.GetOrAdd(hex, Make) : Fallback;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

    private static Brush Make(string hex)
    {
        var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        // Freezing makes the brush read-only, so one cached instance can be handed to every
        // binding that asks for the same colour.
        b.Freeze();
        return b;
    }
}
