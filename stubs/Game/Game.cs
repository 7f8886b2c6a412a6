// Stand-in for the game client (system\Game.exe), which is not here. It reports how the launcher
// started it: one line with its arguments and working directory, printed and appended to
// game-started.txt in its working directory; then it exits.
using System;
using System.IO;

static class Game
{
    static void Main(string[] args)
    {
        string line = "Game started with arguments [" + string.Join(" ", args) + "] in " + Environment.CurrentDirectory;
        Console.WriteLine(line);
        File.AppendAllText("game-started.txt", line + Environment.NewLine);
    }
}
