/*
 * Reads the mode and block options, builds a GameScene, lets its first fill settle and prints the
 * screen. It then runs one command per input line until quit or end of input. Board commands print
 * the screen after acting, save prints only the state JSON, and an unknown word prints the command
 * list. When a command throws, for example on a missing argument or a bad number, its exception
 * type and message are printed and the loop goes on.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Starts the game: dotnet run --project example -- [--mode MODE] [--with-blocks], then reads one
/// command a line: show, drag X Y up|down|left|right, click X Y, wait N, save, load JSON, quit.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        GameRules.GameMode mode = GameRules.GameMode.Standard_Action;
        bool withBlocks = false;
        for (int i = 0; i < args.Length; i++)
        {
            // --mode counts only when Enum.TryParse accepts the next argument, which i++ then
            // skips; anything else, a bare --mode included, prints usage and exits with 2.
            if (args[i] == "--with-blocks") withBlocks = true;
            else if (args[i] == "--mode" && i + 1 < args.Length && Enum.TryParse(args[i + 1], out mode)) i++;
            else
            {
                Console.WriteLine("usage: [--mode " + string.Join("|", Enum.GetNames(typeof(GameRules.GameMode))) + "] [--with-blocks]");
                return 2;
            }
        }

        GameScene scene = new GameScene(mode, withBlocks);
        scene.RunUntilStable();
        // Exit code 1 means Match3 refused the scene, for example for a mode without rules.
        if (!scene.Started) return 1;
        Console.WriteLine(scene.Screen());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Extra spaces give no empty words, so "drag  3 10  up" still yields four words.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return 0;
                    case "show":
                        break;
                    case "drag":
                        scene.Drag(int.Parse(words[1]), int.Parse(words[2]), Direction(words[3]));
                        break;
                    case "click":
                        scene.Click(int.Parse(words[1]), int.Parse(words[2]));
                        break;
                    case "wait":
                        scene.RunFrames(int.Parse(words[1]));
                        break;
                    case "save":
                        Console.WriteLine(scene.rules.GetCurrentState().ToString(Formatting.None));
                        continue;
                    case "load":
                        // After trimming, everything past the four letters of load is the JSON;
                        // with nothing there, LoadState gets null.
                        string json = line.Trim().Substring(4).Trim();
                        scene.rules.LoadState(json.Length == 0 ? null : JObject.Parse(json));
                        scene.RunUntilStable();
                        break;
                    default:
                        Console.WriteLine("commands: show, drag X Y up|down|left|right, click X Y, wait N, save, load JSON, quit");
                        continue;
                }
                Console.WriteLine(scene.Screen());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
        return 0;
    }

    static Point Direction(string name)
    {
        switch (name)
        {
            case "up": return Point.up;
            case "down": return Point.down;
            case "left": return Point.left;
            case "right": return Point.right;
            default: throw new ArgumentException("a direction is up, down, left or right");
        }
    }
}
