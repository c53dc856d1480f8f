/*
 * Runs six fixed cursor-related checks against the registry and the local cursor cache folder and
 * turns each into a BaselineItem. Each item holds the fresh-machine expectation, the current
 * state, a verdict and a colour. In order, the checks cover: Cursor* accessibility overrides, the
 * count of *_eoa.cur files, the scheme name and Scheme Source, settings sync, Cursor* values under
 * the .DEFAULT profile, and the pointer-change policy. A missing key or value counts as the normal
 * state. CountIssues tallies every item whose verdict is not 正常.
 */
using CursorTester.Models;

namespace CursorTester.Services;

public static class BaselineEngine
{
    /// <summary>
    /// Verdict colours: Ok goes with 正常, Warn with 注意 and Bad with 偏离.
    /// </summary>
    private const string Ok = "#107C10";
    private const string Warn = "#B7791F";
    private const string Bad = "#C42B1C";

    public static List<BaselineItem> Scan()
    {
        // Capacity matches the six items added below.
        var list = new List<BaselineItem>(6);

        var overrides = new List<string>();
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Accessibility"))
        {
            if (key != null)
            {
                foreach (var name in key.GetValueNames())
                {
                    // Case-insensitive prefix match, so both CursorSize and cursorcolor are
                    // checked.
                    if (!name.StartsWith("Cursor", StringComparison.OrdinalIgnoreCase)) continue;
                    var value = Convert.ToString(key.GetValue(name));
                    // Empty values and the literal "0" are not counted; for example, CursorSize=3
                    // is recorded as "CursorSize=3", while CursorColor=0 is skipped.
                    if (!string.IsNullOrEmpty(value) && value != "0")
                        overrides.Add(name + "=" + value);
                }
            }
        }
        bool cursorOverride = overrides.Count > 0;
        list.Add(new BaselineItem
        {
            Category = "无障碍设置", ItemName = "光标覆盖键值",
            FreshMachineStandard = "无 Cursor* 键值",
            CurrentState = cursorOverride ? string.Join("; ", overrides) : "无",
            Verdict = cursorOverride ? "偏离" : "正常",
            VerdictColorHex = cursorOverride ? Bad : Ok,
            Details = cursorOverride ? "设置中改过的鼠标样式会覆盖指针方案。" : "未被覆盖。"
        });

        var eoaDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                  @"Microsoft\Windows\Cursors");
        // A missing folder counts as zero; only files directly in the folder that match the
        // pattern are counted.
        int eoaCount = Directory.Exists(eoaDir) ? Directory.GetFiles(eoaDir, "*_eoa.cur").Length : 0;
        list.Add(new BaselineItem
        {
            Category = "本地缓存", ItemName = "_eoa.cur 临时文件",
            FreshMachineStandard = "无",
            CurrentState = eoaCount > 0 ? eoaCount + " 个" : "无",
            Verdict = eoaCount > 0 ? "偏离" : "正常",
            VerdictColorHex = eoaCount > 0 ? Bad : Ok,
            Details = eoaCount > 0 ? "可能导致方案被重定向。" : "无重定向缓存。"
        });

        var schemeName = "Windows 默认";
        // -1 means the Scheme Source value was absent or the key did not exist; it and any value
        // other than the standard 1 or 2 give a "注意" verdict instead of normal.
        int source = -1;
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Cursors"))
        {
            if (key != null)
            {
                // An empty name reads the key's default value; if that is absent or not a string,
                // the label stays "Windows 默认".
                schemeName = key.GetValue("") as string ?? "Windows 默认";
                var sVal = key.GetValue("Scheme Source");
                if (sVal != null) source = Convert.ToInt32(sVal);
            }
        }
        list.Add(new BaselineItem
        {
            Category = "指针方案", ItemName = "方案注册表",
            FreshMachineStandard = "Source=1 或 2",
            CurrentState = $"{schemeName} (Source={source})",
            Verdict = source is 1 or 2 ? "正常" : "注意",
            VerdictColorHex = source is 1 or 2 ? Ok : Warn,
            Details = "当前方案名与来源。"
        });

        bool syncOn = false;
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\SettingSync"))
        {
            // A missing key yields null here, so sync counts as off; only a value of exactly 1
            // turns it on.
            var v = key?.GetValue("Enabled");
            if (v != null && Convert.ToInt32(v) == 1) syncOn = true;
        }
        list.Add(new BaselineItem
        {
            Category = "云同步", ItemName = "设置漫游",
            FreshMachineStandard = "未开启",
            CurrentState = syncOn ? "已开启" : "未开启",
            Verdict = syncOn ? "注意" : "正常",
            VerdictColorHex = syncOn ? Warn : Ok,
            Details = syncOn ? "云端旧配置可能在登录时回写。" : "无回写风险。"
        });

        bool defaultHit = false;
        using (var key = Microsoft.Win32.Registry.Users.OpenSubKey(@".DEFAULT\Software\Microsoft\Accessibility"))
        {
            if (key != null)
            {
                foreach (var name in key.GetValueNames())
                {
                    // Unlike the first check, any Cursor* name counts here whatever its value,
                    // including 0, and the loop stops at the first match.
                    if (name.StartsWith("Cursor", StringComparison.OrdinalIgnoreCase)) { defaultHit = true; break; }
                }
            }
        }
        list.Add(new BaselineItem
        {
            Category = "登录模板", ItemName = ".DEFAULT 配置",
            FreshMachineStandard = "无 Cursor* 键值",
            CurrentState = defaultHit ? "存在覆盖" : "无",
            Verdict = defaultHit ? "偏离" : "正常",
            VerdictColorHex = defaultHit ? Bad : Ok,
            Details = defaultHit ? "锁屏与新用户的光标可能异常。" : "登录界面正常。"
        });

        bool policy = false;
        // Only the current user's policy hive is read.
        using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Policies\Microsoft\Windows\Personalization"))
        {
            var v = key?.GetValue("NoChangingMousePointers");
            if (v != null && Convert.ToInt32(v) == 1) policy = true;
        }
        list.Add(new BaselineItem
        {
            Category = "组策略", ItemName = "禁止修改指针",
            FreshMachineStandard = "未配置",
            CurrentState = policy ? "已启用" : "未配置",
            Verdict = policy ? "偏离" : "正常",
            VerdictColorHex = policy ? Bad : Ok,
            Details = policy ? "策略阻止修改指针方案。" : "可自由切换方案。"
        });

        return list;
    }

    /// <summary>
    /// Counts both warnings and deviations: one 偏离 item plus one 注意 item gives 2.
    /// </summary>
    public static int CountIssues(List<BaselineItem> items)
    {
        int n = 0;
        foreach (var item in items)
            if (item.Verdict != "正常") n++;
        return n;
    }
}
