/*
 * Plain row data for the key-file integrity table. Size, frame count and resolutions are already
 * formatted as strings, and HazardColorHex holds a colour string.
 */
namespace CursorTester.Models;

/// <summary>«关键文件完整性»表格行。</summary>
public sealed class FileIntegrityItem
{
    public string FileName { get; set; }
    public string FilePath { get; set; }
    public string FileSizeStr { get; set; }
    public string FrameCountStr { get; set; }
    public string ResolutionsStr { get; set; }
    public string HazardStatus { get; set; }
    public string HazardColorHex { get; set; }
    public string WinSxSComparison { get; set; }
}
