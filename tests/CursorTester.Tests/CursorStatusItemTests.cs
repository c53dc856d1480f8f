using System.ComponentModel;
using CursorTester.Models;
using Xunit;

namespace CursorTester.Tests;

public class CursorStatusItemTests
{
    private static readonly SlotSample Color = new()
    {
        Loaded = true, IsColor = true, Width = 32, Height = 32, Bpp = 32, XHot = 1, YHot = 2, Handle = 65539
    };

    [Fact]
    public void FailedLoadResetsEveryFieldOfAnEarlierSample()
    {
        var item = new CursorStatusItem(32512, "正常选择", true);
        item.Update(Color);
        Assert.Equal(("彩色", "32×32", "32 bpp", "(1,2)", "0x10003"),
                     (item.TypeName, item.SizeStr, item.BppStr, item.HotspotStr, item.HandleStr));

        item.Update(new SlotSample { Loaded = false, IsColor = true, Width = 32 });

        Assert.Equal(("加载失败", "-", "-", "-", "0x0", "#C42B1C"),
                     (item.TypeName, item.SizeStr, item.BppStr, item.HotspotStr, item.HandleStr, item.StatusColorHex));
    }

    [Theory]
    [InlineData(true, true, "#107C10")]
    [InlineData(false, true, "#C42B1C")]
    [InlineData(false, false, "#B7791F")]
    public void StatusColourFollowsTypeAndSlot(bool isColor, bool vulnerable, string expected)
    {
        var item = new CursorStatusItem(32513, "文本选择", vulnerable);
        item.Update(Color with { IsColor = isColor, Bpp = isColor ? 32 : 1 });
        Assert.Equal(expected, item.StatusColorHex);
    }

    [Fact]
    public void RepeatedSampleRaisesNoChange()
    {
        var item = new CursorStatusItem(32512, "正常选择", true);
        item.Update(Color);
        var changed = new List<string?>();
        ((INotifyPropertyChanged)item).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        item.Update(Color);
        Assert.Empty(changed);

        item.Update(Color with { IsColor = false, Bpp = 1 });
        Assert.Equal(new[] { "TypeName", "BppStr", "StatusColorHex" }, changed);
    }
}
