/*
 * Maps one cursor slot's ID, role name and vulnerable flag to display strings that Update fills
 * from a SlotSample. Every setter goes through BindableBase.Set, so bound cells can refresh. Until
 * the first Update, the row shows a sampling placeholder in gray.
 */
namespace CursorTester.Models;

/// <summary>光标 ID ↔ 角色名 + 漏洞标 + 采样状态的绑定 VM。</summary>
public sealed class CursorStatusItem : BindableBase
{
    public int OcrId { get; }
    public string RoleName { get; }
    public bool IsVulnerable { get; }

    private string _typeName;
    private string _sizeStr;
    private string _bppStr;
    private string _hotspotStr;
    private string _handleStr;
    private string _statusColorHex;

    /// <summary>
    /// IsVulnerable is fixed here, and later it only chooses between red and orange for monochrome
    /// samples.
    /// </summary>
    public CursorStatusItem(int ocrId, string roleName, bool isVulnerable)
    {
        OcrId = ocrId;
        RoleName = roleName;
        IsVulnerable = isVulnerable;
        _typeName = "采样中…";
        _sizeStr = "-";
        _bppStr = "-";
        _hotspotStr = "-";
        _handleStr = "-";
        _statusColorHex = "#5B6572"; // 中性灰=采样中
    }

    public string TypeName { get => _typeName; set => Set(ref _typeName, value); }
    public string SizeStr { get => _sizeStr; set => Set(ref _sizeStr, value); }
    public string BppStr { get => _bppStr; set => Set(ref _bppStr, value); }
    public string HotspotStr { get => _hotspotStr; set => Set(ref _hotspotStr, value); }
    public string HandleStr { get => _handleStr; set => Set(ref _handleStr, value); }
    public string StatusColorHex { get => _statusColorHex; set => Set(ref _statusColorHex, value); }

    /// <summary>由 SlotSample 刷新显示（加载失败=红；彩色=绿；单色漏洞角色=红；单色非漏洞角色=橙）。</summary>
    public void Update(SlotSample s)
    {
        // A failed load clears every field, shows the handle as 0x0 and colours the row red, then
        // returns before the colour checks below run.
        if (!s.Loaded)
        {
            TypeName = "加载失败";
            SizeStr = "-"; BppStr = "-"; HotspotStr = "-"; HandleStr = "0x0";
            StatusColorHex = "#C42B1C";
            return;
        }

        TypeName = s.IsColor ? "彩色" : "单色";
        SizeStr = $"{s.Width}×{s.Height}";
        BppStr = $"{s.Bpp} bpp";
        HotspotStr = $"({s.XHot},{s.YHot})";
        // The handle is printed as uppercase hex with no padding; for example, 65539 becomes
        // "0x10003".
        HandleStr = "0x" + s.Handle.ToString("X");
        // 彩色=绿; 单色且漏洞角色=红; 单色非漏洞角色=橙
        StatusColorHex = s.IsColor ? "#107C10" : (IsVulnerable ? "#C42B1C" : "#B7791F");
    }
}
