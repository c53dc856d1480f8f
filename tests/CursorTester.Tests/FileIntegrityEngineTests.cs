using System.Text;
using CursorTester.Services;
using Xunit;

namespace CursorTester.Tests;

public class FileIntegrityEngineTests
{
    /// <summary>A .cur whose images are bare BITMAPINFOHEADERs of the given size and bit count.</summary>
    private static byte[] Cur(params (int Size, int Bpp)[] images)
    {
        using var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        w.Write((ushort)0); w.Write((ushort)2); w.Write((ushort)images.Length);
        int offset = 6 + 16 * images.Length;
        foreach (var (size, _) in images)
        {
            w.Write((byte)size); w.Write((byte)size); w.Write((ushort)0); w.Write(0);
            w.Write(40); w.Write(offset);
            offset += 40;
        }
        foreach (var (size, bpp) in images)
        {
            w.Write(40); w.Write(size); w.Write(size * 2); w.Write((ushort)1); w.Write((ushort)bpp);
            w.Write(new byte[24]);
        }
        return stream.ToArray();
    }

    private static byte[] Chunk(string id, byte[] body) =>
        [.. Encoding.ASCII.GetBytes(id), .. BitConverter.GetBytes(body.Length), .. body, .. new byte[body.Length & 1]];

    private static byte[] Ani(int frames, byte[] frame)
    {
        var anih = new byte[36];
        BitConverter.GetBytes(36).CopyTo(anih, 0);
        BitConverter.GetBytes(frames).CopyTo(anih, 4);
        byte[] list = [.. "fram"u8, .. Enumerable.Range(0, frames).SelectMany(_ => Chunk("icon", frame))];
        byte[] body = [.. "ACON"u8, .. Chunk("anih", anih), .. Chunk("LIST", list)];
        return Chunk("RIFF", body);
    }

    [Fact]
    public void ScanReadsHazardFramesResolutionsAndWinSxSCopies()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        var cursors = Directory.CreateDirectory(Path.Combine(root, "Cursors")).FullName;
        var sxs = Directory.CreateDirectory(Path.Combine(root, "WinSxS", "amd64_microsoft-windows-Cursors-aero_10.0")).FullName;
        var colour = Cur((32, 32), (256, 32));
        var ani = Ani(2, Cur((48, 32)));
        File.WriteAllBytes(Path.Combine(cursors, "aero_arrow.cur"), colour);
        File.WriteAllBytes(Path.Combine(cursors, "aero_helpsel.cur"), Cur((32, 1)));
        File.WriteAllBytes(Path.Combine(cursors, "aero_working.ani"), ani);
        File.WriteAllBytes(Path.Combine(cursors, "aero_busy.ani"), ani[..(ani.Length - 50)]);
        File.WriteAllBytes(Path.Combine(sxs, "aero_arrow.cur"), colour);
        File.WriteAllBytes(Path.Combine(sxs, "aero_helpsel.cur"), Cur((32, 32)));

        var saved = Environment.GetEnvironmentVariable("SystemRoot");
        Environment.SetEnvironmentVariable("SystemRoot", root);
        try
        {
            var rows = FileIntegrityEngine.Scan().ToDictionary(r => r.FileName);

            Assert.Equal(15, rows.Count);
            var row = (string name) => (rows[name].HazardStatus, rows[name].HazardColorHex, rows[name].FrameCountStr,
                                        rows[name].ResolutionsStr, rows[name].WinSxSComparison);
            Assert.Equal(("正常", "#107C10", "1", "32×32, 256×256", "一致"), row("aero_arrow.cur"));
            Assert.Equal(("仅单色", "#C42B1C", "1", "32×32", "不一致"), row("aero_helpsel.cur"));
            Assert.Equal(("正常", "#107C10", "2", "48×48", "无副本"), row("aero_working.ani"));
            Assert.Equal(("损坏", "#C42B1C", "-", "-", "无副本"), row("aero_busy.ani"));
            Assert.Equal(("缺失", "#C42B1C", "-", "-", "无副本"), row("aero_pen.cur"));
            Assert.Equal("-", rows["aero_pen.cur"].FileSizeStr);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SystemRoot", saved);
            Directory.Delete(root, true);
        }
    }
}
