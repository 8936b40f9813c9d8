/*
 * xUnit checks that play whole turns through Scene. Each test writes fresh counters with Save,
 * starts on a board of (row, column, value) cells with Load, fires with Shoot or Aim or presses
 * buttons, then reads the cells with At and the saved Map. In these boards negative values stand
 * for items and positive ones for blocks.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class GameTests
{
    [Fact]
    public void NewGameFillsTheFirstRowAndSavesIt()
    {
        Save();
        Load();
        var row = Enumerable.Range(0, 7).Select(j => At(0, j)).Where(x => x != null).ToList();
        // Assert.Single with a value demands exactly one "-6" in row 0, and each other filled cell
        // there is 1.
        Assert.Single(row, "-6");
        Assert.Contains("1", row);
        Assert.All(row.Where(x => !x.StartsWith("-")), x => Assert.Equal("1", x));
        // Eight rows of seven cells, indexed as row * 7 + col.
        Assert.Equal(56, Map.Length);
        Assert.True(S.isTouch);
    }

    [Fact]
    public void BallHittingABlockShowsTheHitEffect()
    {
        Save();
        // A 9 block straight above a ball shot up with no sideways part, so the single hit effect
        // comes from the block face.
        Load((5, 3, 9));
        GameScene.Shoot(0, 1);
        var effect = Assert.Single(Enumerable.Range(0, S.objPoolEffCollisionBlock.childCount).Select(S.objPoolEffCollisionBlock.GetChild));
        Assert.Contains("Collision", effect.name);
        Assert.Equal(180, effect.eulerAngles.z);
    }

    [Fact]
    public void TurnEndingOnRemoveItemLeavesABallForTheNextShot()
    {
        Save();
        // The -8 item sits in the last row. The turn counter goes 1, 2, 3, so the second Shoot
        // still had a ball to fire.
        Load((7, 3, -8));
        GameScene.Shoot(0, 1);
        Assert.Equal(2, S.countBlock);
        GameScene.Shoot(0, 1);
        Assert.Equal(3, S.countBlock);
    }

    [Fact]
    public void FiveDamageShotOfTenBallsEndsWithABlankLabel()
    {
        Save(balls: 10);
        var c = Load((0, 0, 1));
        S.isActive5Dame = true;
        GameScene.Aim(0, 1);
        Host.Run(0.15f);
        Assert.Equal(string.Empty, c.txtBall.text);
    }

    [Fact]
    public void ButtonContinuePaysAndClearsTheLowerRows()
    {
        Save(turn: 5, gems: 10);
        // With a block in row 7, the game is lost at turn 5. The checks after the press show that
        // Continue cost 10 - 6 = 4 gems and emptied the blocks from row 4 down. Row 3 and the -1
        // item in row 7 stay.
        var c = Load((3, 0, 4), (4, 1, 4), (7, 2, 5), (7, 3, -1));
        Assert.True(c.btnContinue.activeInHierarchy);
        GameScene.Press("ButtonContinue");
        Assert.Equal(6, S.countGem);
        Assert.Equal("4", At(3, 0));
        Assert.Null(At(4, 1));
        Assert.Null(At(7, 2));
        Assert.Equal("-1", At(7, 3));
        Assert.Equal(6, PlayerPrefs.GetInt("Gem"));
        // 7 * 7 + 2 = 51 is the cleared 5 block at row 7, column 2, saved as 0.
        Assert.Equal("0", Map[7 * 7 + 2]);
        Assert.True(S.isTouch);
    }

    [Fact]
    public void ButtonRateLeadsToGameOverFromThenOn()
    {
        Save(turn: 5);
        PlayerPrefs.SetInt("Best", 8);
        var c = Load((7, 2, 5));
        Assert.True(c.objRate.activeInHierarchy);
        GameScene.Press("ButtonRate");
        Assert.True(c.objGameOver.activeInHierarchy);
        GameScene.Press("ButtonPlay");
        Assert.True(c.objGameOver.activeInHierarchy);
        Assert.False(c.objRate.activeInHierarchy);
        // The score is the turn reached, 5, and the best stays at the saved 8.
        Assert.Equal("5", c.txtOverScore.text);
        Assert.Equal("8", c.txtOverBest.text);
    }
}
