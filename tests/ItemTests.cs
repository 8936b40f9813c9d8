/*
 * xUnit checks, one per item value -1, -2, -4, -5, -6 and -7. Each puts the item in column 3, in
 * the path of a ball aimed straight up. Each then waits with Until for the item to show its
 * effect, and for the turn to end where that matters.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class ItemTests
{
    [Fact]
    public void SplitAddsABallThatTheTurnWaitsFor()
    {
        Save();
        Load((6, 3, -1));
        GameScene.Aim(0, 1);
        // Waiting for two balls in flight shows the split has happened. The cell shows "-1EAT"
        // once the item has been taken.
        Until(() => S.countBallLeft == 2);
        Assert.Equal(2, S.objRootBall.childCount);
        Assert.Equal("-1EAT", At(6, 3));
        Until(() => S.countBallLeft == 1);
        // With one ball still out, the turn is not yet over, so the counter stays 1. Afterwards
        // the ball count is 1 again, so the extra ball lasts only for this shot.
        Assert.Equal(1, S.countBlock);
        Until(() => S.isTouch);
        Assert.Equal(2, S.countBlock);
        Assert.Equal(1, S.countBall);
    }

    [Fact]
    public void ReflectBouncesOnceOffTheFloor()
    {
        Save();
        Load((6, 3, -2));
        GameScene.Aim(0, 1);
        var body = Ball(0).GetComponent<Rigidbody2D>();
        // Each pair of Untils waits for one fall and then one rise or stop. The first pair ends
        // with an upward bounce below y = -4, and the second ends in a full stop.
        Until(() => body.velocity.y < 0);
        Until(() => body.velocity.y >= 0);
        Assert.True(body.velocity.y > 0);
        Assert.True(Ball(0).position.y < -4);
        Until(() => body.velocity.y < 0);
        Until(() => body.velocity.y >= 0);
        Assert.Equal(Vector2.zero, body.velocity);
        Until(() => S.isTouch);
        Assert.Equal(2, S.countBlock);
    }

    [Fact]
    public void RowClearHitsEveryBlockInTheRow()
    {
        Save();
        Load((5, 3, -4), (5, 0, 2), (5, 6, 1), (4, 1, 3));
        GameScene.Aim(0, 1);
        // Row 5 loses one hit: 2 → 1, and the 1 block breaks. The row 4 block keeps 3.
        Until(() => At(5, 3) == "-4EAT");
        Assert.Equal("1", At(5, 0));
        Assert.Null(At(5, 6));
        Assert.Equal("3", At(4, 1));
    }

    [Fact]
    public void ColumnClearHitsEveryBlockInTheColumn()
    {
        Save();
        Load((5, 3, -5), (2, 3, 5), (0, 3, 5), (2, 2, 5));
        GameScene.Aim(0, 1);
        Until(() => At(5, 3) == "-5EAT");
        // Both column 3 blocks lose one, 5 → 4. The column 2 block is untouched. The effect is
        // turned 90 degrees.
        Assert.Equal(new[] { "4", "4", "5" }, new[] { At(2, 3), At(0, 3), At(2, 2) });
        Assert.Equal(90, S.PoolAll.GetChild(0).localEulerAngles.z);
    }

    [Fact]
    public void ExtraBallCountsFromTheNextTurn()
    {
        Save();
        var c = Load((6, 3, -6));
        GameScene.Aim(0, 1);
        Until(() => S.countAddBall == 1);
        Assert.Null(At(6, 3));
        // The extra ball is counted at once in countAddBall, but countBall only rises after the
        // turn ends and Settle runs.
        Assert.Equal(1, S.countBall);
        Until(() => S.isTouch);
        GameScene.Settle();
        Assert.Equal(2, S.countBall);
        Assert.Equal(2, S.objRootBall.childCount);
        Assert.Equal("2", c.txtBall.text);
    }

    [Fact]
    public void GemIsCountedShownAndSaved()
    {
        Save(gems: 2);
        var c = Load((6, 3, -7));
        GameScene.Shoot(0, 1);
        Assert.Equal(3, S.countGem);
        Assert.Equal("3", c.txtGem.text);
        Assert.Equal(3, PlayerPrefs.GetInt("Gem"));
        // The taken gem does not move down with the rows.
        Assert.Null(At(7, 3));
    }
}
