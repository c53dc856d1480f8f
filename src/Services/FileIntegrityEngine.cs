using System.Buffers.Binary;
using System.Text;
using CursorTester.Models;

namespace CursorTester.Services;

/// <summary>出厂 Windows Aero 方案关键光标文件的完整性：缺失、损坏、仅单色，以及与 WinSxS 副本的对比。</summary>
public static class FileIntegrityEngine
{
    private const string Ok = "#107C10";
    private const string Bad = "#C42B1C";

    private static readonly string[] KeyFiles =
    {
        "aero_arrow.cur", "aero_helpsel.cur", "aero_working.ani", "aero_busy.ani", "aero_pen.cur",
        "aero_unavail.cur", "aero_ns.cur", "aero_ew.cur", "aero_nwse.cur", "aero_nesw.cur",
        "aero_move.cur", "aero_up.cur", "aero_link.cur", "aero_pin.cur", "aero_person.cur"
    };

    private static readonly byte[] PngSignature = { 0x89, (byte)'P', (byte)'N', (byte)'G' };

    private record struct CursorImage(int Width, int Height, bool Mono);

    public static List<FileIntegrityItem> Scan()
    {
        var systemRoot = Environment.GetEnvironmentVariable("SystemRoot")
                         ?? Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        // Only the component folders named for cursors are searched, not the whole store.
        var sxs = Path.Combine(systemRoot, "WinSxS");
        var sxsDirs = Directory.Exists(sxs)
            ? Directory.GetDirectories(sxs, "*cursor*", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive })
            : Array.Empty<string>();

        var list = new List<FileIntegrityItem>(KeyFiles.Length);
        foreach (var fileName in KeyFiles)
        {
            var path = Path.Combine(systemRoot, "Cursors", fileName);
            var data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            var item = new FileIntegrityItem
            {
                FileName = fileName, FilePath = path,
                FileSizeStr = data == null ? "-" : $"{data.Length / 1024.0:0.0} KB",
                FrameCountStr = "-", ResolutionsStr = "-",
                HazardStatus = data == null ? "缺失" : "损坏", HazardColorHex = Bad
            };
            if (data != null && TryRead(data, out int frameCount, out var frames))
            {
                bool mono = frames.All(frame => frame.All(image => image.Mono));
                item.FrameCountStr = frameCount.ToString();
                item.ResolutionsStr = string.Join(", ", frames[0].Select(image => $"{image.Width}×{image.Height}").Distinct());
                item.HazardStatus = mono ? "仅单色" : "正常";
                item.HazardColorHex = mono ? Bad : Ok;
            }

            var copies = sxsDirs.Select(dir => Path.Combine(dir, fileName)).Where(File.Exists).ToList();
            item.WinSxSComparison = copies.Count == 0 ? "无副本"
                : data != null && copies.Any(copy => File.ReadAllBytes(copy).AsSpan().SequenceEqual(data)) ? "一致"
                : "不一致";
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// Reads the images of a .cur (one frame) or of every frame of an .ani (RIFF "ACON", frame count
    /// from its anih header); false when the headers can't be read.
    /// </summary>
    private static bool TryRead(byte[] data, out int frameCount, out List<List<CursorImage>> frames)
    {
        frameCount = 0;
        frames = new List<List<CursorImage>>();
        try
        {
            if (Ascii(data, 0) == "RIFF" && Ascii(data, 8) == "ACON")
            {
                foreach (var chunk in Chunks(data, 12, data.Length))
                {
                    if (chunk.Id == "anih")
                        frameCount = (int)U32(data, chunk.Start + 4);
                    else if (chunk.Id == "LIST" && Ascii(data, chunk.Start) == "fram")
                        foreach (var icon in Chunks(data, chunk.Start + 4, chunk.Start + chunk.Size))
                            if (icon.Id == "icon") frames.Add(ReadIconDir(data.AsSpan(icon.Start, icon.Size)));
                }
            }
            else
            {
                frameCount = 1;
                frames.Add(ReadIconDir(data));
            }
            return frameCount > 0 && frames.Count > 0;
        }
        catch (Exception ex) when (ex is InvalidDataException or ArgumentException)
        {
            return false;
        }
    }

    private static IEnumerable<(string Id, int Start, int Size)> Chunks(byte[] data, int start, int end)
    {
        for (int pos = start; pos + 8 <= end;)
        {
            int size = (int)U32(data, pos + 4);
            if (size < 0 || pos + 8 + size > end) throw new InvalidDataException();
            yield return (Ascii(data, pos), pos + 8, size);
            pos += 8 + size + (size & 1);
        }
    }

    /// <summary>An ICONDIR with its entries; each image is a PNG (colour) or a DIB whose BITMAPINFOHEADER gives its bit count.</summary>
    private static List<CursorImage> ReadIconDir(ReadOnlySpan<byte> dir)
    {
        int count = U16(dir, 4);
        if (U16(dir, 0) != 0 || U16(dir, 2) is not (1 or 2) || count == 0) throw new InvalidDataException();
        var images = new List<CursorImage>(count);
        for (int i = 0; i < count; i++)
        {
            var entry = dir.Slice(6 + 16 * i, 16);
            var image = dir.Slice((int)U32(entry, 12), (int)U32(entry, 8));
            bool png = image[..4].SequenceEqual(PngSignature);
            // A size byte of 0 stands for 256.
            images.Add(new CursorImage(entry[0] == 0 ? 256 : entry[0], entry[1] == 0 ? 256 : entry[1], !png && U16(image, 14) == 1));
        }
        return images;
    }

    private static int U16(ReadOnlySpan<byte> data, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(data[offset..]);
    private static uint U32(ReadOnlySpan<byte> data, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(data[offset..]);
    private static string Ascii(byte[] data, int offset) => Encoding.ASCII.GetString(data, offset, Math.Min(4, data.Length - offset));
}
