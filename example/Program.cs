// The example host: builds the scene, runs about 30 frames a second and takes one command a line
// from standard input (send, set, show, wait, quit; see README). Debug output goes to stderr.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Main owns the frame loop and the input thread, and Execute, FindActive and Show each serve one
/// command against the scene that SceneBuilder built last.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        UIRoot root = SceneBuilder.Build(args.Length > 0 ? args[0] : "Title");
        BlockingCollection<string> commands = new BlockingCollection<string>();
        // The reader blocks on Console.ReadLine on its own thread, so frames keep running while no
        // input arrives; CompleteAdding at end of input lets the loop stop once the queued
        // commands have run.
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        });
        // As a background thread, a reader still blocked in ReadLine does not keep the process
        // alive after quit.
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The delta covers everything since the previous frame started, including the sleep
            // and any command run in between.
            PlayerLoop.RunFrame((float)(now - last));
            last = now;
            // Sleeps for what is left of a 33 ms frame after RunFrame: if RunFrame took 10 ms, it
            // sleeps 23 ms; at 33 ms or more, it sleeps 0.
            Thread.Sleep(Math.Max(0, 33 - (int)((clock.Elapsed.TotalSeconds - now) * 1000)));
            // During a wait, frames keep running but no command is taken.
            if (clock.Elapsed.TotalSeconds < waitUntil) continue;
            string command;
            // At most one command is taken per frame, so each command sees at least one frame run
            // after the one before it.
            if (commands.TryTake(out command))
            {
                // The limit of 3 keeps the tail whole: "send Foo OnClick a b" gives send, Foo and
                // "OnClick a b".
                string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                // "wait 1.5" holds commands for 1.5 seconds, parsed the same way in any locale; a
                // bare "wait" goes to Execute, which prints the usage.
                if (words[0] == "wait" && words.Length > 1) waitUntil = clock.Elapsed.TotalSeconds + double.Parse(words[1], CultureInfo.InvariantCulture);
                else Console.Write(Execute(root, words));
                Console.Out.Flush();
            }
            else if (commands.IsCompleted)
            {
                // Input has ended and every queued command has been taken.
                break;
            }
        }
    }

    /// <summary>Runs send, set or show; returns what it prints.</summary>
    public static string Execute(UIRoot root, string[] words)
    {
        // Any words after show are ignored.
        if (words[0] == "show") return Show(root.gameObject, 0);
        if (words.Length < 2) return "usage: send <object> <method> [text] | set <object> <text> | show | wait <seconds> | quit\n";
        GameObject target = FindActive(words[1]);
        if (target == null) return "no active object " + words[1] + "\n";
        // words[2] is split once more: "OnClick hello world" gives method OnClick with argument
        // "hello world"; set takes words[2] whole.
        string[] rest = words.Length > 2 ? words[2].Split(new[] { ' ' }, 2) : new string[0];
        if (words[0] == "send" && rest.Length > 0) target.SendMessage(rest[0], rest.Length > 1 ? rest[1] : null);
        else if (words[0] == "set" && target.GetComponent<UIInput>() != null) target.GetComponent<UIInput>().value = words.Length > 2 ? words[2] : string.Empty;
        else return "cannot " + string.Join(" ", words) + "\n";
        // An empty result means the command ran and there is nothing to print.
        return string.Empty;
    }

    /// <summary>The N-th (name#N, from 1) active object of that name, with or without "(Clone)".</summary>
    public static GameObject FindActive(string reference)
    {
        string[] parts = reference.Split('#');
        // "Button#2" asks for the second match; a non-numeric suffix makes int.Parse throw, and 0
        // or a number past the matches gives null.
        int index = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        List<GameObject> found = new List<GameObject>();
        // Matches are counted depth-first, roots in creation order; the Prefabs holder stays
        // inactive, so prefabs never match.
        foreach (GameObject top in SceneBuilder.Roots) Collect(top, parts[0], found);
        return index >= 1 && index <= found.Count ? found[index - 1] : null;
    }

    private static void Collect(GameObject go, string name, List<GameObject> found)
    {
        // An object that is not active in the hierarchy is skipped along with all its children.
        if (go == null || !go.activeInHierarchy) return;
        if (go.name == name || go.name == name + "(Clone)") found.Add(go);
        for (int i = 0; i < go.transform.childCount; i++) Collect(go.transform.GetChild(i).gameObject, name, found);
    }

    /// <summary>The active objects under go, indented, with each label's text and input's value.</summary>
    public static string Show(GameObject go, int depth)
    {
        StringBuilder text = new StringBuilder();
        // Each level is indented by two spaces.
        text.Append(' ', depth * 2).Append(go.name);
        UILabel label = go.GetComponent<UILabel>();
        UIInput input = go.GetComponent<UIInput>();
        if (label != null && label.text.Length > 0) text.Append(": \"").Append(label.text).Append('"');
        if (input != null) text.Append(" [").Append(input.value).Append(']');
        text.Append('\n');
        for (int i = 0; i < go.transform.childCount; i++)
        {
            GameObject child = go.transform.GetChild(i).gameObject;
            // Only active children are listed, and their subtrees are walked the same way.
            if (child.activeSelf) text.Append(Show(child, depth + 1));
        }
        return text.ToString();
    }
}
