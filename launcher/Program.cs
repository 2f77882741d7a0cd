// The start: does the engine host's part for GalnoVo. It registers the scenes, loads Splash and runs frames in
// real time, reading one command a line from standard input until `quit` or the end of input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main()
    {
        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        SceneLayouts.Register();
        SceneManager.LoadScene("Splash");

        while (!commands.IsCompleted)
        {
            if (!commands.TryTake(out var line, 0))
            {
                Host.Run(0.05);
                continue;
            }
            if (!Execute(line.Trim())) break;
        }
    }

    /// <summary>Runs one command; false means quit.</summary>
    private static bool Execute(string line)
    {
        if (line.Length == 0) return true;
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "quit":
                return false;
            case "wait":
                Host.Run(parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1);
                break;
            case "screen":
                Console.WriteLine(Host.ScreenText());
                break;
            case "click" when parts.Length > 1:
                Host.Click(line.Substring(line.IndexOf(' ') + 1));
                break;
            case "touch" when parts.Length > 1:
                if (!Host.Touch(line.Substring(line.IndexOf(' ') + 1))) Host.Print("[host] no active object " + parts[1]);
                break;
            case "type" when parts.Length > 1:
                Host.Type(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                break;
            case "key" when parts.Length > 1 && Enum.TryParse(parts[1], true, out KeyCode key):
                Host.Key(key, parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 0f);
                break;
            case "tilt" when parts.Length > 2 && TryNumbers(parts[1] + " " + parts[2], 2, out var tilt):
                Host.Tilt(tilt[0], tilt[1]);
                break;
            case "axis" when TryNamed(line, 1, out var axisName, out var axisValue):
                Host.Axis(axisName, axisValue[0]);
                break;
            case "button" when parts.Length > 1:
                Host.Button(parts[1], parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 0f);
                break;
            case "controller" when parts.Length > 1:
                Host.Controller(line.Substring(line.IndexOf(' ') + 1));
                break;
            case "drag" when TryNamed(line, 2, out var dragName, out var to):
                if (!Host.Drag(dragName, to[0], to[1])) Host.Print("[host] no active object " + dragName);
                break;
            default:
                Host.Print("[host] unknown command: " + line);
                break;
        }
        // Each command is followed by a frame, so what it started is seen by the next command.
        Host.Step();
        return true;
    }

    /// <summary>That many numbers separated by spaces (invariant culture).</summary>
    private static bool TryNumbers(string text, int count, out float[] numbers)
    {
        var parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        numbers = new float[count];
        if (parts.Length != count) return false;
        for (int i = 0; i < count; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])) return false;
        }
        return true;
    }

    /// <summary>`drag NAME X Y`, `axis NAME VALUE`: the name is everything between the command and the last count words.</summary>
    private static bool TryNamed(string line, int count, out string name, out float[] numbers)
    {
        name = null;
        numbers = null;
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length < count + 2 || !TryNumbers(string.Join(" ", words, words.Length - count, count), count, out numbers)) return false;
        name = string.Join(" ", words, 1, words.Length - count - 1);
        return true;
    }
}
