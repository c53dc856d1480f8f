using System.Text;
using CursorTester.Models;

namespace CursorTester.Services;

/// <summary>把已有的扫描结果汇总为纯文本取证报告；自身不做任何扫描。</summary>
public static class ReportEngine
{
    public static string Build(List<BaselineItem> baseline, SlotSample[] samples,
                               List<SuspectProcessItem> procs, List<FileIntegrityItem> files)
    {
        var sb = new StringBuilder();
        sb.AppendLine("光标槽位单色化取证报告");
        sb.AppendLine($"生成时间: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"计算机名: {Environment.MachineName}");
        sb.AppendLine($"系统版本: {Environment.OSVersion}");
        sb.AppendLine(AppState.Current.DpiStatusText);

        int baselineIssues = BaselineEngine.CountIssues(baseline);
        sb.AppendLine().AppendLine("== 新机基线对比 ==");
        foreach (var b in baseline)
            sb.AppendLine($"[{b.Verdict}] {b.Category} / {b.ItemName}: 新机标准 {b.FreshMachineStandard}; 当前 {b.CurrentState}; {b.Details}");
        sb.AppendLine($"问题项: {baselineIssues} 个");

        // Each sample is formatted as its live row shows it, named by the role at the same index.
        int mono = 0, monoVulnerable = 0;
        var roles = CursorEngine.Roles;
        sb.AppendLine().AppendLine("== 光标槽位采样 ==");
        for (int i = 0; i < Math.Min(samples.Length, roles.Count); i++)
        {
            var role = roles[i];
            var row = new CursorStatusItem(role.Id, role.NameZh, role.IsVulnerableSlot);
            row.Update(samples[i]);
            if (samples[i].Loaded && !samples[i].IsColor)
            {
                mono++;
                if (role.IsVulnerableSlot) monoVulnerable++;
            }
            sb.AppendLine($"{role.NameZh} ({role.NameEn}){(role.IsVulnerableSlot ? " 易受影响" : "")}: {row.TypeName}, " +
                          $"尺寸 {row.SizeStr}, {row.BppStr}, 热点 {row.HotspotStr}, 句柄 {row.HandleStr}");
        }
        sb.AppendLine($"单色槽位: {mono} 个，其中易受影响 {monoVulnerable} 个");

        int badFiles = files.Count(f => f.HazardStatus != "正常");
        sb.AppendLine().AppendLine("== 关键文件完整性 ==");
        foreach (var f in files)
            sb.AppendLine($"{f.FileName}: {f.HazardStatus}; 大小 {f.FileSizeStr}; 帧数 {f.FrameCountStr}; " +
                          $"分辨率 {f.ResolutionsStr}; WinSxS {f.WinSxSComparison}; {f.FilePath}");
        sb.AppendLine(files.Count == 0 ? "无" : $"异常文件: {badFiles} 个");

        sb.AppendLine().AppendLine("== 可疑进程 ==");
        foreach (var p in procs)
            sb.AppendLine($"{p.ProcessName} (PID {p.Pid}) [{p.RiskCategory}] {p.Description}; 窗口: {p.MainTitle}; 路径: {p.FilePath}");
        sb.AppendLine(procs.Count == 0 ? "无" : $"共 {procs.Count} 个");

        int findings = baselineIssues + monoVulnerable + badFiles + procs.Count;
        sb.AppendLine().Append(findings == 0
            ? "结论: 未发现异常。"
            : $"结论: 共发现 {findings} 项异常（基线 {baselineIssues}，易受影响单色槽位 {monoVulnerable}，异常文件 {badFiles}，可疑进程 {procs.Count}）。");
        return sb.ToString();
    }
}
