/*
 * Runs a Game, seeded by an integer first argument, on typed commands until quit or end of input,
 * printing status or help.
 */
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        var game = new Game(args.Length > 0 && int.TryParse(args[0], out int seed) ? seed : null);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(game.Command(line) ? game.Status() : "commands: start, tap, touch, restart, pause, resume, wait SECONDS, quit");
        }
    }
}
