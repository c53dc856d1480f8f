/*
 * Immutable description of one cursor slot: id, Chinese and English names, WPF cursor and the
 * vulnerable flag, from which the badge label and colour are derived.
 */
using System.Windows.Input;

namespace CursorTester.Services;

public sealed class RoleDef
{
    public int Id { get; }
    public string NameZh { get; }
    public string NameEn { get; }
    public Cursor WpfCursor { get; }
    public bool IsVulnerableSlot { get; }

    /// <summary>槽位类型文字（非色彩依赖）。</summary>
    public string SlotKind => IsVulnerableSlot ? "易受影响" : "常规槽位";

    /// <summary>徽章背景色：易受影响槽位与其他槽位采用不同色相（非纯红/绿二元对比）。</summary>
    public string SlotColorHex => IsVulnerableSlot ? "#C42B1C" : "#0067C0";

    public RoleDef(int id, string zh, string en, Cursor cursor, bool vulnerable)
    {
        Id = id;
        NameZh = zh;
        NameEn = en;
        WpfCursor = cursor;
        IsVulnerableSlot = vulnerable;
    }
}
