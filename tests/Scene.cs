using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's scene, on a fresh save or on a saved board.</summary>
static class Scene
{
    public static StaticScript S => StaticScript.instance;

    /// <summary>A saved board: (row, column, value) cells of a 56-entry Map, the rest empty.</summary>
    public static ControllerScript Load(int balls, params (int row, int col, int value)[] cells)
    {
        PlayerPrefs.DeleteAll();
        var map = new int[56];
        foreach (var (row, col, value) in cells)
        {
            map[row * 7 + col] = value;
        }
        if (cells.Length > 0)
        {
            PlayerPrefs.SetString("Map", string.Join(".", map));
        }
        PlayerPrefs.SetInt("CountBall", balls);
        var controller = GameScene.Build();
        GameScene.Press("OnStartGame");
        return controller;
    }

    public static Transform Cell(int row, int col) => S.controller.transform.GetChild(row * 7 + col);

    /// <summary>What a cell holds: a block's health, an item's name, or null.</summary>
    public static string At(int row, int col)
    {
        var cell = Cell(row, col);
        if (cell.childCount == 0)
        {
            return null;
        }
        var thing = cell.GetChild(0);
        return thing.name.Contains("Vuong") ? thing.GetComponent<BlockScript>().health.ToString() : thing.name;
    }

    public static string[] Map => PlayerPrefs.GetString("Map").Split('.');
}
