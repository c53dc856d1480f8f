using System.Diagnostics;
using CursorTester.Services;
using Xunit;

namespace CursorTester.Tests;

public class ProcessScanEngineTests
{
    [Fact]
    public void ScanListsAProcessNamedInTheTable()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var exe = Path.Combine(dir, "autohotkey");
        File.Copy("/bin/sleep", exe);
        using var process = Process.Start(exe, "30");
        try
        {
            var row = Assert.Single(ProcessScanEngine.Scan(), r => r.Pid == process.Id);
            Assert.Equal(("输入增强", "#B7791F", exe, "-"), (row.RiskCategory, row.RiskColorHex, row.FilePath, row.MainTitle));
        }
        finally
        {
            process.Kill();
            process.WaitForExit();
            Directory.Delete(dir, true);
        }
    }
}
