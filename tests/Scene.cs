using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's scene, on a fresh save or on a saved board.</summary>
static class Scene
{
    public static StaticScript S => StaticScript.instance;

    /// <summary>A fresh save with these counters, for Load to start on.</summary>
    public static void Save(int balls = 1, int turn = 1, int gems = 0)
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("CountBall", balls);
        PlayerPrefs.SetInt("CountBlock", turn);
        PlayerPrefs.SetInt("Gem", gems);
    }

    /// <summary>
    /// Builds the scene and presses Play on a saved board of (row, column, value) cells, the rest
    /// empty; with no cells, on a new game.
    /// </summary>
    public static ControllerScript Load(params (int row, int col, int value)[] cells)
    {
        var map = new int[56];
        foreach (var (row, col, value) in cells)
        {
            map[row * 7 + col] = value;
        }
        PlayerPrefs.SetString("Map", cells.Length == 0 ? string.Empty : string.Join(".", map));
        var controller = GameScene.Build();
        GameScene.Press("OnStartGame");
        return controller;
    }

    public static Transform Cell(int row, int col) => S.controller.transform.GetChild(row * 7 + col);

    public static string At(int row, int col) => GameScene.Shown(Cell(row, col));

    public static string[] Map => PlayerPrefs.GetString("Map").Split('.');

    /// <summary>The board in the Map's form: 56 entries, 0 where empty.</summary>
    public static string[] Board() => Enumerable.Range(0, 56).Select(i => At(i / 7, i % 7) ?? "0").ToArray();

    public static Transform Ball(int index) => S.objRootBall.GetChild(index);

    /// <summary>Runs frames until the condition holds, for at most a minute of game time.</summary>
    public static void Until(System.Func<bool> condition) => Host.Run(60, condition);
}
