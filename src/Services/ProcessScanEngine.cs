using System.ComponentModel;
using System.Diagnostics;
using CursorTester.Models;

namespace CursorTester.Services;

/// <summary>扫描正在运行的、会修改、重绘或挂钩系统指针的进程。</summary>
public static class ProcessScanEngine
{
    private const string Warn = "#B7791F";
    private const string Bad = "#C42B1C";

    private const string Theme = "光标美化";
    private const string Accessibility = "无障碍工具";
    private const string Remote = "远程控制";
    private const string Input = "输入增强";
    private const string RemoteEffect = "远程会话期间会隐藏、替换或重绘本地指针。";
    private const string ScriptEffect = "脚本可调用 SetSystemCursor 替换任意系统指针槽位。";

    /// <summary>Process names (without .exe), matched without regard to case.</summary>
    private static readonly Dictionary<string, (string Category, string ColorHex, string Description)> Known =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["CursorFX"] = (Theme, Bad, "以自有引擎接管并重绘全部系统指针，可覆盖指针方案。"),
            ["YoloMouse"] = (Theme, Bad, "替换桌面与游戏中的指针图像。"),
            ["Magnify"] = (Accessibility, Bad, "放大镜自行绘制指针，并会写入无障碍光标设置。"),
            ["Narrator"] = (Accessibility, Bad, "讲述人可改写光标粗细与指针样式等无障碍设置。"),
            ["mstsc"] = (Remote, Warn, RemoteEffect),
            ["TeamViewer"] = (Remote, Warn, RemoteEffect),
            ["AnyDesk"] = (Remote, Warn, RemoteEffect),
            ["ToDesk"] = (Remote, Warn, RemoteEffect),
            ["SunloginClient"] = (Remote, Warn, RemoteEffect),
            ["rustdesk"] = (Remote, Warn, RemoteEffect),
            ["AutoHotkey"] = (Input, Warn, ScriptEffect),
            ["AutoHotkey64"] = (Input, Warn, ScriptEffect),
            ["AutoHotkeyU64"] = (Input, Warn, ScriptEffect),
            ["XMouseButtonControl"] = (Input, Warn, "全局鼠标钩子，可改变指针行为与形状。"),
            ["SetPoint"] = (Input, Warn, "鼠标驱动工具，挂钩鼠标输入并可修改指针设置。")
        };

    public static List<SuspectProcessItem> Scan()
    {
        var list = new List<SuspectProcessItem>();
        foreach (var process in Process.GetProcesses())
        {
            using (process)
            {
                try
                {
                    if (!Known.TryGetValue(process.ProcessName, out var entry)) continue;
                    var title = process.MainWindowTitle;
                    list.Add(new SuspectProcessItem
                    {
                        ProcessName = process.ProcessName,
                        Pid = process.Id,
                        MainTitle = string.IsNullOrEmpty(title) ? "-" : title,
                        RiskCategory = entry.Category,
                        RiskColorHex = entry.ColorHex,
                        FilePath = MainModulePath(process),
                        Description = entry.Description
                    });
                }
                catch (InvalidOperationException)
                {
                    // The process exited during the scan.
                }
            }
        }
        return list;
    }

    private static string MainModulePath(Process process)
    {
        try
        {
            return process.MainModule?.FileName ?? "-";
        }
        catch (Win32Exception)
        {
            return "拒绝访问（需管理员权限）";
        }
    }
}
