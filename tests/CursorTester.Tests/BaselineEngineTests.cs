using CursorTester.Models;
using CursorTester.Services;
using Xunit;

namespace CursorTester.Tests;

public class BaselineEngineTests
{
    [Fact]
    public void EveryVerdictButNormalCountsAsAnIssue()
    {
        var items = new[] { "正常", "注意", "偏离", "正常" }
            .Select(verdict => new BaselineItem { Verdict = verdict })
            .ToList();
        Assert.Equal(2, BaselineEngine.CountIssues(items));
    }
}
