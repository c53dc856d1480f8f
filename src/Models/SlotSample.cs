/*
 * Mutable value type holding one slot's raw sample, which CursorStatusItem.Update turns into
 * display text.
 */
namespace CursorTester.Models;

/// <summary>每槽位一次光标采样的结果。</summary>
public struct SlotSample
{
    public bool Loaded;
    public bool IsColor;
    public int Width;
    public int Height;
    public int Bpp;
    public int XHot;
    public int YHot;
    public long Handle;
}
