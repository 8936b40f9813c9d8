// Starts the game as the engine would load its scene: builds it, presses Play and prints the screen.
// Then each line of standard input is an aim "X Y" (one shot along X, Y) or a button word.
using System;
using System.Globalization;

GameScene.Build();
GameScene.Press("OnStartGame");
Console.Write(GameScene.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 2 && float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
        && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
    {
        GameScene.Shoot(x, y);
    }
    else if (words.Length != 1 || !GameScene.Press(words[0]))
    {
        Console.WriteLine("unknown: " + line);
        continue;
    }
    Console.WriteLine("> " + line);
    Console.Write(GameScene.Screen());
}
