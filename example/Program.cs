using System;
using UnityEngine;

/// <summary>
/// The start: builds the scene, starts the game after its first frame, then takes square names
/// (as "e2") from the input as taps, one once the board is still, and prints the board after
/// each change and each tap. End of input quits once the board is still.
/// </summary>
public static class Program
{
    /// <summary>
    /// How long the board may take to come to rest: the slowest computer level thinks 60 s.
    /// </summary>
    private const double StillSeconds = 120;

    public static void Main()
    {
        ChessManager manager = Scene.Build();
        Host.Frame();
        manager.BoardPositionChanged += () => Console.Write(Scene.Print(manager));
        manager.StartChess();
        Scene.RunUntilStill(manager, StillSeconds);
        Console.Write(Scene.Print(manager));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line.Trim());
            Scene.Tap(manager, line.Trim());
            Console.Write(Scene.Print(manager));
            Scene.RunUntilStill(manager, StillSeconds);
        }
    }
}
