// The start: boots the game as Unity would and runs commands, one per argument or stdin line,
// printing the screen, score, player and visible texts after each.
//   dotnet run --project example -- [--save DIR] [--fresh] [--splash] "wait 2" "click btn_play" "swipe left" show
using System;
using System.Collections.Generic;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        string save = "save";
        bool fresh = false;
        bool splash = false;
        var commands = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            // A "--save" with no value after it is taken as a command.
            if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
            else if (args[i] == "--fresh") fresh = true;
            else if (args[i] == "--splash") splash = true;
            else commands.Add(args[i]);
        }

        var session = new Session(save, fresh, splash);
        Console.WriteLine("== start");
        Console.Write(session.Block());
        // With no commands given, stdin is read line by line until it ends or the game asks to
        // quit.
        if (commands.Count == 0)
        {
            string line;
            while ((line = Console.ReadLine()) != null && !Host.QuitRequested)
            {
                Run(session, line);
            }
        }
        foreach (var c in commands)
        {
            if (Host.QuitRequested) break;
            Run(session, c);
        }
        if (Host.QuitRequested) Console.WriteLine("== the game quit");
        // Reached after the last command whether or not the game asked to quit, so PlayerPrefs are
        // written either way.
        session.Quit();
        return 0;
    }

    static void Run(Session session, string command)
    {
        if (command.Trim().Length == 0) return;
        Console.WriteLine("== " + command.Trim());
        session.Do(command);
        Console.Write(session.Block());
    }
}
