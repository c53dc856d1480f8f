/*
 * Plain row data for the baseline comparison table; VerdictColorHex holds a colour string of the
 * kind HexBrushConverter turns into a brush.
 */
namespace CursorTester.Models;

/// <summary>«新机基线对比»表格行。</summary>
public sealed class BaselineItem
{
    public string Category { get; set; }
    public string ItemName { get; set; }
    public string FreshMachineStandard { get; set; }
    public string CurrentState { get; set; }
    public string Verdict { get; set; }
    public string VerdictColorHex { get; set; }
    public string Details { get; set; }
}
