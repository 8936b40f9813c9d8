using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class GameTests
{
    [Fact]
    public void NewGameFillsTheFirstRowAndSavesIt()
    {
        Load(1);
        var row = Enumerable.Range(0, 7).Select(j => At(0, j)).Where(x => x != null).ToList();
        Assert.Single(row, "-6");
        Assert.Contains("1", row);
        Assert.All(row.Where(x => !x.StartsWith("-")), x => Assert.Equal("1", x));
        Assert.Equal(56, Map.Length);
        Assert.True(S.isTouch);
    }
}
