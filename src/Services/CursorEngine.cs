using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using CursorTester.Models;
using Microsoft.Win32;

namespace CursorTester.Services;

/// <summary>系统指针槽位：实时采样、指针方案、无障碍残留清除、出厂恢复与复现测试（Win32 + 注册表）。</summary>
public static class CursorEngine
{
    private const string CursorsPath = @"Control Panel\Cursors";
    private const string AccessibilityPath = @"Software\Microsoft\Accessibility";
    private const string FactoryScheme = "Windows Aero";

    private const int SM_CXCURSOR = 13;
    private const int SM_CYCURSOR = 14;
    private const uint SPI_SETCURSORS = 0x0057;
    private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x01 | 0x02;

    /// <summary>
    /// In the order of a scheme's definition, so that its comma-separated paths map onto Roles by
    /// index. A slot is vulnerable when the factory scheme gives it a colour file: when an
    /// accessibility override breaks the scheme, Windows falls back to its monochrome built-in
    /// cursor there. Crosshair and IBeam have no file in Windows Aero and are monochrome by design.
    /// </summary>
    public static IReadOnlyList<RoleDef> Roles { get; } = new[]
    {
        new RoleDef(32512, "正常选择", "Arrow", Cursors.Arrow, true),
        new RoleDef(32651, "帮助选择", "Help", Cursors.Help, true),
        new RoleDef(32650, "后台运行", "AppStarting", Cursors.AppStarting, true),
        new RoleDef(32514, "忙", "Wait", Cursors.Wait, true),
        new RoleDef(32515, "精确选择", "Crosshair", Cursors.Cross, false),
        new RoleDef(32513, "文本选择", "IBeam", Cursors.IBeam, false),
        new RoleDef(32631, "手写", "NWPen", Cursors.Pen, true),
        new RoleDef(32648, "不可用", "No", Cursors.No, true),
        new RoleDef(32645, "垂直调整大小", "SizeNS", Cursors.SizeNS, true),
        new RoleDef(32644, "水平调整大小", "SizeWE", Cursors.SizeWE, true),
        new RoleDef(32642, "沿对角线调整大小 1", "SizeNWSE", Cursors.SizeNWSE, true),
        new RoleDef(32643, "沿对角线调整大小 2", "SizeNESW", Cursors.SizeNESW, true),
        new RoleDef(32646, "移动", "SizeAll", Cursors.SizeAll, true),
        new RoleDef(32516, "候选", "UpArrow", Cursors.UpArrow, true),
        new RoleDef(32649, "链接选择", "Hand", Cursors.Hand, true),
        new RoleDef(32671, "位置选择", "Pin", Cursors.Arrow, true),
        new RoleDef(32672, "个人选择", "Person", Cursors.Arrow, true)
    };

    /// <summary>User schemes first, then system ones, with the Scheme Source value each is written with.</summary>
    private static readonly (RegistryKey Root, string Path, int Source)[] SchemeStores =
    {
        (Registry.CurrentUser, @"Control Panel\Cursors\Schemes", 1),
        (Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Control Panel\Cursors\Schemes", 2)
    };

    [StructLayout(LayoutKind.Sequential)]
    private struct ICONINFO
    {
        public bool fIcon;
        public int xHotspot;
        public int yHotspot;
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BITMAP
    {
        public int bmType;
        public int bmWidth;
        public int bmHeight;
        public int bmWidthBytes;
        public ushort bmPlanes;
        public ushort bmBitsPixel;
        public IntPtr bmBits;
    }

    [DllImport("user32.dll", EntryPoint = "LoadCursorW")]
    private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr cursorId);

    [DllImport("user32.dll")]
    private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO info);

    [DllImport("gdi32.dll", EntryPoint = "GetObjectW")]
    private static extern int GetObject(IntPtr hObject, int size, out BITMAP bitmap);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll")]
    private static extern uint GetDpiForSystem();

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint action, uint param, IntPtr value, uint winIni);

    public static int CursorBaseWidth => GetSystemMetrics(SM_CXCURSOR);
    public static int CursorBaseHeight => GetSystemMetrics(SM_CYCURSOR);
    public static int Dpi => (int)GetDpiForSystem();

    public static SlotSample[] SampleAll() => Roles.Select(role => Sample(role.Id)).ToArray();

    private static SlotSample Sample(int id)
    {
        // The shared system cursor of the slot: it is not destroyed, but the bitmaps GetIconInfo
        // creates are.
        IntPtr handle = LoadCursor(IntPtr.Zero, (IntPtr)id);
        if (handle == IntPtr.Zero || !GetIconInfo(handle, out var info)) return default;
        try
        {
            bool isColor = info.hbmColor != IntPtr.Zero;
            if (GetObject(isColor ? info.hbmColor : info.hbmMask, Marshal.SizeOf<BITMAP>(), out var bitmap) == 0) return default;
            return new SlotSample
            {
                Loaded = true,
                IsColor = isColor,
                Width = bitmap.bmWidth,
                // A monochrome cursor keeps its AND and XOR masks stacked in one bitmap.
                Height = isColor ? bitmap.bmHeight : bitmap.bmHeight / 2,
                Bpp = isColor ? bitmap.bmBitsPixel : 1,
                XHot = info.xHotspot,
                YHot = info.yHotspot,
                Handle = handle.ToInt64()
            };
        }
        finally
        {
            if (info.hbmMask != IntPtr.Zero) DeleteObject(info.hbmMask);
            if (info.hbmColor != IntPtr.Zero) DeleteObject(info.hbmColor);
        }
    }

    public static List<string> LoadSchemeNames(out string? current)
    {
        var names = new List<string>();
        foreach (var store in SchemeStores)
        {
            using var key = store.Root.OpenSubKey(store.Path);
            if (key == null) continue;
            foreach (var name in key.GetValueNames())
                if (!names.Contains(name, StringComparer.OrdinalIgnoreCase)) names.Add(name);
        }
        using (var cursors = Registry.CurrentUser.OpenSubKey(CursorsPath))
            current = cursors?.GetValue("") as string;
        return names;
    }

    public static void ApplyScheme(string name)
    {
        string? definition = null;
        int source = 0;
        foreach (var store in SchemeStores)
        {
            using var key = store.Root.OpenSubKey(store.Path);
            // Unexpanded, so that %SystemRoot% stays in the paths written back as expandable strings.
            definition = key?.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            source = store.Source;
            if (definition != null) break;
        }
        if (definition == null) throw new InvalidOperationException($"未找到指针方案「{name}」。");

        var paths = definition.Split(',');
        using (var cursors = Registry.CurrentUser.CreateSubKey(CursorsPath))
        {
            for (int i = 0; i < Roles.Count; i++)
                cursors.SetValue(Roles[i].NameEn, i < paths.Length ? paths[i].Trim() : "", RegistryValueKind.ExpandString);
            cursors.SetValue("", name);
            cursors.SetValue("Scheme Source", source, RegistryValueKind.DWord);
        }
        ReloadCursors();
    }

    public static void ResetAccessibility()
    {
        using (var key = Registry.CurrentUser.OpenSubKey(AccessibilityPath, writable: true))
        {
            if (key != null)
                foreach (var name in key.GetValueNames())
                    if (name.StartsWith("Cursor", StringComparison.OrdinalIgnoreCase)) key.DeleteValue(name, false);
        }
        var eoaDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                  @"Microsoft\Windows\Cursors");
        if (Directory.Exists(eoaDir))
            foreach (var file in Directory.GetFiles(eoaDir, "*_eoa.cur")) File.Delete(file);
        ReloadCursors();
    }

    public static void RestoreCleanBaseline() => ApplyScheme(FactoryScheme);

    public static void SimulateAccessibilityTouch()
    {
        using var key = Registry.CurrentUser.CreateSubKey(AccessibilityPath);
        key.SetValue("CursorTestMarker", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
    }

    public static string RunReproductionTest()
    {
        var before = SampleAll();
        ReloadCursors();
        // Gives the programs that receive the broadcast time to reload before the slots are read again.
        Thread.Sleep(1000);
        var after = SampleAll();

        var lines = new StringBuilder();
        int mono = 0, vulnerable = 0;
        for (int i = 0; i < after.Length; i++)
        {
            if (!after[i].Loaded || after[i].IsColor) continue;
            var role = Roles[i];
            mono++;
            if (role.IsVulnerableSlot) vulnerable++;
            lines.Append($"\r\n[单色] {role.NameZh} ({role.NameEn})")
                 .Append(role.IsVulnerableSlot ? " [易受影响]" : "")
                 .Append(before[i].Loaded && before[i].IsColor ? " 刷新前为彩色" : "");
        }
        var verdict = vulnerable == 0
            ? $"[通过] 刷新并广播后易受影响槽位均未变为单色（单色常规槽位 {mono} 个）。"
            : $"[复现] 刷新并广播后 {vulnerable} 个易受影响槽位为单色（单色槽位共 {mono} 个）。";
        return verdict + lines;
    }

    private static void ReloadCursors()
    {
        if (!SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_UPDATEINIFILE_SENDCHANGE))
            throw new Win32Exception();
    }
}
