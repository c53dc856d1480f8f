/*
 * Plain row data for the suspect-process table; RiskColorHex carries the colour string for the
 * risk category.
 */
namespace CursorTester.Models;

/// <summary>«可疑进程»表格行。</summary>
public sealed class SuspectProcessItem
{
    public string ProcessName { get; set; }
    public int Pid { get; set; }
    public string MainTitle { get; set; }
    public string RiskCategory { get; set; }
    public string RiskColorHex { get; set; }
    public string FilePath { get; set; }
    public string Description { get; set; }
}
