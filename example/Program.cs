// The host: plays the engine's part for the game's scripts. Builds the scenes, runs frames in real
// time on the main thread and takes typed commands between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first command-line argument, if there is one, names the prefs file; otherwise
        // prefs.txt is used. The path is set before level 0 loads.
        PlayerPrefs.Path = args.Length > 0 ? args[0] : "prefs.txt";
        // Scenes.Build becomes the level builder before the first Engine.Load call.
        Engine.Builder = Scenes.Build;
        Engine.Load(0);
        var commands = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through a
        // concurrent queue. The main thread only takes lines between frames. IsBackground lets the
        // process end while this thread is still waiting for input.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Enqueue(line);
            }
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        var last = 0.0;
        // Each pass runs every queued command, then advances one frame by the real time since the
        // last frame, then sleeps.
        while (Engine.Running)
        {
            string command;
            while (commands.TryDequeue(out command))
            {
                // Trimming lets " quit " match. Returning from Main ends the loop even while the
                // engine is still running.
                if (command.Trim() == "quit")
                {
                    return;
                }
                // The line is split into at most three parts, so the last part keeps its spaces:
                // "type name hello world" gives ["type", "name", "hello world"].
                Run(command.Split(' ', 3));
            }
            // The first frame's delta is the time since the stopwatch started.
            var now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last));
            last = now;
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// click NAME, slide NAME VALUE, type NAME TEXT or screen; NAME is an active object.
    /// </summary>
    private static void Run(string[] words)
    {
        // An unknown name, a missing word (index out of range) or a bad number is printed as its
        // message, and the loop goes on.
        try
        {
            if (words[0] == "click")
            {
                var button = Find<Button>(words[1]);
                // A non-interactable button ignores the click.
                if (button.interactable)
                {
                    button.onClick.Invoke();
                }
            }
            else if (words[0] == "slide")
            {
                // The invariant culture makes "0.5" parse the same whatever the machine's locale
                // is.
                Find<Slider>(words[1]).value = float.Parse(words[2], CultureInfo.InvariantCulture);
            }
            else if (words[0] == "type")
            {
                // With no third word, the field is cleared.
                Find<InputField>(words[1]).text = words.Length > 2 ? words[2] : string.Empty;
            }
            else if (words[0] == "screen")
            {
                Screen();
            }
            else
            {
                Console.WriteLine("commands: click NAME, slide NAME VALUE, type NAME TEXT, screen, quit");
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private static T Find<T>(string name) where T : Object
    {
        // When several matching objects share a name, the first one returned is used.
        var found = Object.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);
        if (found == null)
        {
            throw new ArgumentException("no active " + typeof(T).Name + " named " + name);
        }
        return found;
    }

    /// <summary>
    /// Each active object that shows a text, a field, a button, a slider, a fill, a sprite or a fade.
    /// </summary>
    private static void Screen()
    {
        foreach (var transform in Object.FindObjectsOfType<Transform>())
        {
            var shown = new List<string>();
            var text = transform.GetComponent<Text>();
            var input = transform.GetComponent<InputField>();
            var button = transform.GetComponent<Button>();
            var slider = transform.GetComponent<Slider>();
            var image = transform.GetComponent<Image>();
            if (text != null && text.text != string.Empty) shown.Add("\"" + text.text + "\"");
            if (input != null) shown.Add("[" + input.text + "]");
            if (button != null) shown.Add(button.interactable ? "<button>" : "<button, inactive>");
            if (slider != null) shown.Add("slider " + slider.value.ToString("0.00"));
            // A fill is printed for health bars (objects named progress) and for buttons that are
            // partly filled, such as the cannon buttons, which start at 0.
            if (image != null && (transform.name == "progress" || (button != null && image.fillAmount < 1f))) shown.Add("fill " + image.fillAmount.ToString("0.00"));
            if (image != null && image.sprite != null) shown.Add("sprite " + image.sprite.name);
            // The alpha is printed only for enabled images below full opacity, so that fades in
            // progress show up.
            if (image != null && image.enabled && image.color.a < 1f) shown.Add("alpha " + image.color.a.ToString("0.00"));
            if (shown.Count > 0)
            {
                Console.WriteLine(Path(transform) + " " + string.Join(" ", shown));
            }
        }
    }

    private static string Path(Transform transform)
    {
        // Builds the path recursively from the root, for example Canvas/result_panel/tap.
        return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
    }
}
