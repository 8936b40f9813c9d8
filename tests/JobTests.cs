/*
 * xUnit checks on the turn cycle. They cover saving and resuming a game, aiming and firing, block
 * damage and pooling, the end of a turn, the watchdog tornado, checkpoints, replay, the turn-50
 * pause, five-damage shots, popup animation and sounds. Each test starts from Save and Load,
 * drives the game with Shoot, Aim, Press, Host.Run and Until, and compares the screen, the cells
 * and the saved PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class JobTests
{
    [Fact]
    public void RelaunchResumesTheSavedGame()
    {
        Save(balls: 2, gems: 3);
        Load((0, 0, 5), (1, 3, -2), (4, 6, 2));
        // A slightly slanted shot, so the ball lands away from x = 0 and the saved launch x is
        // worth checking.
        GameScene.Shoot(0.2f, 1);
        string screen = GameScene.Screen();
        float launch = S.PosBall;
        // Building the scene again and pressing start reads everything back from PlayerPrefs, like
        // a relaunch.
        GameScene.Build();
        GameScene.Press("OnStartGame");
        Assert.Equal(screen, GameScene.Screen());
        Assert.Equal(Map, Board());
        Assert.Equal(launch, S.PosBall);
        Assert.Equal(2, S.objRootBall.childCount);
    }

    [Fact]
    public void AimDownCancelsAndAimUpFiresEachBallInTurn()
    {
        Save(balls: 3);
        var c = Load((0, 0, 9));
        // Aiming down fires nothing. Touch stays on, Pause stays usable, and the ball is still.
        GameScene.Aim(0, -1);
        Assert.True(S.isTouch);
        Assert.True(c.btnPause.interactable);
        Assert.Equal(0, Ball(0).GetComponent<Rigidbody2D>().velocity.y);
        GameScene.Aim(0, 1);
        Assert.False(S.isTouch);
        // The label counts the balls not yet fired: after 1, 2 and 3 shots it shows 2, 1, then
        // blank. A further ball starts moving every 0.1 s.
        string[] labels = { "2", "1", "" };
        for (int fired = 1; fired <= 3; fired++)
        {
            Assert.Equal(labels[fired - 1], c.txtBall.text);
            Assert.Equal(fired, Enumerable.Range(0, 3).Count(i => Ball(i).GetComponent<Rigidbody2D>().velocity.y != 0));
            Host.Run(0.1f);
        }
    }

    [Fact]
    public void BlockHitTakesOneOrTwoAndABrokenBlockGoesBackToItsPool()
    {
        Save();
        Load((4, 3, 4), (6, 3, -3));
        // The block object is taken before the first shot so it can be followed as the rows move
        // down.
        var block = Cell(4, 3).GetChild(0);
        GameScene.Shoot(0, 1);
        // The first turn takes the 4 block to 2, and it moves down to row 5. The next turn takes
        // it to 1 in row 6. The third shot breaks it.
        Assert.Equal("2", At(5, 3));
        GameScene.Shoot(0, 1);
        Assert.Equal("1", At(6, 3));
        GameScene.Aim(0, 1);
        Until(() => !block.gameObject.activeInHierarchy);
        // A broken block goes back under objPoolBlockVuong, and a ParBlockDestroy clone is left in
        // objPoolPrefBlock.
        Assert.Equal(S.objPoolBlockVuong, block.parent);
        Assert.Equal("ParBlockDestroy(Clone)", S.objPoolPrefBlock.GetChild(0).name);
    }

    [Fact]
    public void TurnEndsOnceEveryBallHasLanded()
    {
        Save(balls: 2);
        Load((3, 0, 5), (6, 3, -3));
        GameScene.Aim(0.1f, 1);
        // With one of two balls still out, the turn counter stays 1.
        Until(() => S.countBallLeft == 1);
        Assert.Equal(1, S.countBlock);
        Until(() => S.isTouch);
        GameScene.Settle();
        Assert.Equal(2, S.countBlock);
        // After the turn, bestBlock follows the turn counter to 2.
        Assert.Equal(2, S.bestBlock);
        // The launch x has moved from 0, and both balls wait at it.
        Assert.NotEqual(0, S.PosBall);
        Assert.All(new[] { Ball(0), Ball(1) }, b => Assert.Equal(S.PosBall, b.position.x));
        // The 5 block moved from row 3 to row 4 untouched, and the -3 item was used up instead of
        // moving to row 7.
        Assert.Equal("5", At(4, 0));
        Assert.Null(At(7, 3));
        Assert.Contains("-6", Enumerable.Range(0, 7).Select(j => At(0, j)));
        // The saved Map matches the screen, and CountBlock was saved too.
        Assert.Equal(Board(), Map);
        Assert.Equal(2, PlayerPrefs.GetInt("CountBlock"));
    }

    [Fact]
    public void WatchdogPutsATornadoInTheWayOfAFlatBallWhichSendsItHome()
    {
        Save();
        Load((5, 3, 9));
        GameScene.Aim(0, 1);
        // Waiting for the 9 block to read 8 makes sure the shot is in flight before the ball is
        // forced onto a nearly flat path.
        Until(() => At(5, 3) == "8");
        Ball(0).position = new Vector3(0, 0);
        Ball(0).GetComponent<Rigidbody2D>().velocity = new Vector2(10, 0.5f);
        // No tornado within 4.9 s of flat flight. One appears later, level with the ball. 1.2 s
        // after that the turn has ended and the tornado is back off.
        Host.Run(4.9f);
        Assert.Equal(0, S.objPoolSpin.childCount);
        Until(() => S.objPoolSpin.childCount > 0);
        var tornado = S.objPoolSpin.GetChild(0);
        Assert.Equal(Ball(0).position.y, tornado.position.y);
        Host.Run(1.2f);
        Assert.Equal(2, S.countBlock);
        Assert.False(tornado.gameObject.activeInHierarchy);
    }

    [Fact]
    public void BlockReachingTheLastRowOffersTheCheckpoint()
    {
        Save(turn: 5);
        PlayerPrefs.SetInt("Checkpoint", 4);
        // The 9 block moves into row 7 on this turn, which opens the continue popup. It offers
        // only the checkpoint button, for level 4, and disables touch.
        var c = Load((6, 0, 9));
        GameScene.Shoot(0, 1);
        Assert.True(c.objContinue.activeInHierarchy);
        Assert.Equal("check point at level 4", c.txtContinueCheckpoint.text);
        Assert.True(c.btnContinueCheckpoint.activeInHierarchy);
        Assert.False(c.btnContinueReplay.activeInHierarchy);
        Assert.False(c.btnContinue.activeInHierarchy);
        Assert.False(S.isTouch);
    }

    [Fact]
    public void ClearedBoardStoresACheckpointThatComesBackOnce()
    {
        Save(balls: 2, turn: 3);
        // A single 1 block is the whole board, so breaking it clears the board at turn 3. The
        // popup names the next level, 4.
        var c = Load((6, 3, 1));
        GameScene.Aim(0, 1);
        Until(() => At(6, 3) == null);
        Assert.Equal("level 4\ncheck point", c.txtCheckpoint.text);
        Until(() => S.isTouch);
        GameScene.Settle();
        string checkpointMap = PlayerPrefs.GetString("CMap");
        // After the turn, CMap holds the board as it now stands, and Checkpoint holds 4.
        Assert.Equal(Board(), checkpointMap.Split('.'));
        Assert.Equal(4, PlayerPrefs.GetInt("Checkpoint"));
        Assert.False(c.txtCheckpoint.gameObject.activeInHierarchy);

        // A fresh lost state: one 7 block in the last cell, index 55, with different counters.
        // Restarting on it must offer the checkpoint.
        PlayerPrefs.SetString("Map", string.Join(".", Enumerable.Repeat("0", 55).Append("7")));
        PlayerPrefs.SetInt("CountBall", 6);
        PlayerPrefs.SetInt("CountBlock", 9);
        GameScene.Build();
        GameScene.Press("OnStartGame");
        Assert.True(S.controller.btnContinueCheckpoint.activeInHierarchy);
        GameScene.Press("Checkpoint");
        // Restoring brings back the board, 2 balls and turn 4, and sets the saved Checkpoint back
        // to 1. A further relaunch keeps 2 and 4, so the restore was saved.
        Assert.Equal(checkpointMap.Split('.'), Board());
        Assert.Equal(2, S.countBall);
        Assert.Equal(4, S.countBlock);
        Assert.Equal(1, PlayerPrefs.GetInt("Checkpoint"));
        Assert.True(S.isTouch);

        GameScene.Build();
        GameScene.Press("OnStartGame");
        Assert.Equal((2, 4), (S.countBall, S.countBlock));
    }

    [Fact]
    public void ReplayStartsAgainAtTurnOne()
    {
        Save(balls: 4, turn: 9);
        PlayerPrefs.SetFloat("PosBall", 1.5f);
        Load((3, 3, 9));
        // Replay resets to turn 1 with one active ball at x = 0. The old board is gone and a new
        // first row holds a -6.
        GameScene.Press("Replay");
        Assert.Equal(1, S.countBlock);
        Assert.Equal(1, S.countBall);
        Assert.Single(Enumerable.Range(0, S.objRootBall.childCount), i => Ball(i).gameObject.activeInHierarchy);
        Assert.Equal(new Vector3(0, -4.44f), Ball(0).position);
        Assert.Null(At(3, 3));
        Assert.Contains("-6", Enumerable.Range(0, 7).Select(j => At(0, j)));
    }

    [Fact]
    public void MilestoneTurnWaitsForButtonPlay()
    {
        // Turn 49 plus one shot reaches 50. The popup then blocks aiming, the ball keeps zero
        // velocity, until ButtonPlay.
        Save(turn: 49);
        var c = Load((0, 0, 1));
        GameScene.Shoot(0, 1);
        Assert.True(c.objAds.activeInHierarchy);
        Assert.Equal("50", c.txtAds.text);
        GameScene.Aim(0, 1);
        Assert.Equal(Vector2.zero, Ball(0).GetComponent<Rigidbody2D>().velocity);
        GameScene.Press("ButtonPlay");
        GameScene.Shoot(0, 1);
        Assert.Equal(51, S.countBlock);
    }

    [Fact]
    public void FiveDamageBallsHitForFiveOrTenAndTheTurnWaitsForAll()
    {
        Save(balls: 13);
        Load((5, 3, 99));
        S.isActive5Dame = true;
        GameScene.Shoot(0, 1);
        // Without an item the 99 block loses 13 (99 → 86). With the -3 item in its path it loses
        // 26 (99 → 73). The turn still ends once, and all 13 balls are kept.
        Assert.Equal("86", At(6, 3));
        Assert.Equal(2, S.countBlock);
        Assert.Equal(13, S.countBall);

        Save(balls: 13);
        Load((5, 3, 99), (6, 3, -3));
        S.isActive5Dame = true;
        GameScene.Shoot(0, 1);
        Assert.Equal("73", At(6, 3));
    }

    [Fact]
    public void PopupsGrowTheirPartsInOrderAndHideThem()
    {
        Save();
        var c = Load();
        var cont = c.objContinue.transform;
        // The parts are child 0 of the panel, child 0 of the panel's second child, and the three
        // children of that second child's second child.
        var parts = new[] { cont.GetChild(0).GetChild(0), cont.GetChild(0).GetChild(1).GetChild(0) }
            .Concat(Enumerable.Range(0, 3).Select(cont.GetChild(0).GetChild(1).GetChild(1).GetChild)).ToArray();
        c.objContinue.SetActive(true);
        c.objContinue.SendMessage("ContinueHide");
        Assert.All(parts, p => Assert.Equal(Vector3.zero, p.localScale));
        c.objContinue.SendMessage("ContinueShow");
        // After 0.05 s the first part is already growing while the fifth is still at zero, so the
        // parts grow one after another. All reach full size within 1 s.
        Host.Run(0.05f);
        Assert.True(parts[0].localScale.x > 0);
        Assert.Equal(Vector3.zero, parts[4].localScale);
        Host.Run(1);
        Assert.All(parts, p => Assert.Equal(Vector3.one, p.localScale));

        var over = c.objGameOver.transform.GetChild(0);
        c.objGameOver.SetActive(true);
        c.objGameOver.SendMessage("GameoverHide");
        c.objGameOver.SendMessage("GameoverShow");
        Host.Run(1);
        Assert.Equal(Vector3.one, over.GetChild(over.childCount - 1).localScale);
        // PauseHide and PauseShow move only parts[1] here.
        c.objContinue.SendMessage("PauseHide");
        Assert.Equal(Vector3.zero, parts[1].localScale);
        c.objContinue.SendMessage("PauseShow");
        Host.Run(1);
        Assert.Equal(Vector3.one, parts[1].localScale);

        c.objGameOver.SendMessage("EndDisable");
        Assert.False(c.objGameOver.activeInHierarchy);
        var canvas = c.objRate.transform.parent;
        c.objRate.SendMessage("EndLoading");
        // EndLoading takes objRate off the canvas altogether.
        Assert.DoesNotContain(c.objRate.transform, Enumerable.Range(0, canvas.childCount).Select(canvas.GetChild));
    }

    [Fact]
    public void SoundsPlayTheirClipAndEffectsEnd()
    {
        Save();
        Load();
        S.AddSound(7);
        Assert.True(S.objSound[7].activeInHierarchy);
        // The sound object is switched off again within 0.25 s.
        Host.Run(0.25f);
        Assert.False(S.objSound[7].activeInHierarchy);

        // A shallow shot to the right hits the side wall first. The wall effect is turned 180
        // degrees about z.
        GameScene.Aim(1, 0.2f);
        Until(() => S.PoolAll.childCount > 0);
        var effect = S.PoolAll.GetChild(0);
        Assert.Equal("EffLeftRight(Clone)", effect.name);
        Assert.Equal(180, effect.localEulerAngles.z);
        effect.gameObject.SendMessage("EndDisable");
        Assert.False(effect.gameObject.activeInHierarchy);
        // EndDisable only hides the effect. EndDestroy removes it from the pool.
        effect.gameObject.SendMessage("EndDestroy");
        Assert.Equal(0, S.PoolAll.childCount);
    }
}
