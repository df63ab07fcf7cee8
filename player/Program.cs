using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the scene, drives the player loop about 60 times a second and turns each typed
/// line into what a user does. At the end of input, or on quit, the engine quits.
/// </summary>
public static class Program
{
    private const string Commands =
        "commands:\n" +
        "  copy TEXT          TEXT goes on the clipboard, as a copy in another program\n" +
        "  click NAME         clicks button NAME\n" +
        "  toggle NAME        flips toggle NAME\n" +
        "  choose NAME N      sets dropdown NAME to option N\n" +
        "  onenote-add TEXT   OneNoteHelper.AddTextToPage(TEXT)\n" +
        "  onenote-type TEXT  WindowsOneNoteHelper.AddTextToOneNote(TEXT)\n" +
        "  paste TEXT         PasteService.Insert(TEXT)\n" +
        "  wait SECONDS       the loop runs on for that long\n" +
        "  screen             prints the window and what it shows\n" +
        "  quit";

    public static void Main(string[] args)
    {
        // The arguments, joined by spaces, name the scene; with no arguments it gets "Student".
        Scene scene = new Scene(args.Length > 0 ? string.Join(" ", args) : "Student");

        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own thread and the player loop keeps
        // running while nothing is typed.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            // Once the end of input is marked and every queued line is taken, IsCompleted turns
            // true and the loop ends.
            lines.CompleteAdding();
        });
        // As a background thread, a reader still blocked in ReadLine does not keep the process
        // alive after quit.
        reader.IsBackground = true;
        reader.Start();

        while (!lines.IsCompleted)
        {
            // TryTake returns at once, so at most one line runs per pass and the loop goes on with
            // no input.
            if (lines.TryTake(out string line) && !Run(scene, line))
                break;
            scene.Wait(0);
        }
        PlayerLoop.Quit();
    }

    /// <summary>
    /// Runs one typed line; false on quit.
    /// </summary>
    private static bool Run(Scene scene, string line)
    {
        // Only the first space splits, so "copy a b" copies "a b". An empty line gives an empty
        // command, which prints the command list.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        // For choose, exactly NAME and N are allowed, so a name with a space cannot be chosen.
        string[] choice = rest.Split(' ');
        bool known = true;
        switch (words[0])
        {
            case "copy":
                scene.Copy(rest);
                break;
            case "click":
                known = scene.Click(rest);
                break;
            case "toggle":
                known = scene.Toggle(rest);
                break;
            case "choose":
                known = choice.Length == 2 && int.TryParse(choice[1], out int option) && scene.Choose(choice[0], option);
                break;
            case "onenote-add":
                scene.Input(() => scene.oneNote.AddTextToPage(rest));
                break;
            case "onenote-type":
                scene.Input(() => scene.windowsOneNote.AddTextToOneNote(rest));
                break;
            case "paste":
                scene.Input(() => PasteService.Insert(rest));
                break;
            case "wait":
                // The invariant culture makes "1.5" parse the same whatever the machine's locale.
                known = double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds);
                if (known)
                    scene.Wait(seconds);
                break;
            case "screen":
                Console.Write(scene.Screen());
                break;
            case "quit":
                return false;
            default:
                known = false;
                break;
        }
        // An unknown command, or one whose target or number failed, prints the list and the loop
        // goes on.
        if (!known)
            Console.WriteLine(Commands);
        return true;
    }
}
