// The host: plays Unity's part for one scene (builds it, runs the player loop in real time, applies device lines from stdin).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    const float FrameTime = 1f / 60f;
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    static double holdUntil;

    static int Main(string[] args)
    {
        float seconds = 60f;
        string scene = null;
        int port = 8001;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seconds" && i + 1 < args.Length)
            {
                seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
            }
            else if (scene == null)
            {
                scene = args[i];
            }
            else if (scene == "game")
            {
                port = int.Parse(args[i]);
            }
        }
        if (Array.IndexOf(Scenes.Names, scene) < 0)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- game [port] | phone | menu | sensors [--seconds N]");
            return 1;
        }

        // The phone app and the game are two products, each with its own prefs.
        bool phone = scene == "phone" || scene == "sensors";
        UnityHost.SetPlayerPrefsFile(phone ? "PlayerPrefs-phone.json" : "PlayerPrefs-game.json");
        Scenes.Register(port);
        if (phone)
        {
            Scenes.PhoneSensors();
        }
        SceneManager.LoadScene(scene);

        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        string shown = null;
        for (int frame = 1; frame * FrameTime <= seconds; frame++)
        {
            ApplyInput(clock.Elapsed.TotalSeconds);
            UnityHost.Step(FrameTime);
            if (Scenes.Screen != null && Scenes.Screen.text != shown)
            {
                shown = Scenes.Screen.text;
                Console.WriteLine("[screen] " + shown.TrimEnd('\n').Replace("\n", " | "));
            }
            double wait = frame * FrameTime - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
        // Quitting saves the prefs and destroys the world, as the player does (OnDisable runs, servers close).
        PlayerPrefs.Save();
        UnityHost.Reset();
        return 0;
    }

    static void ApplyInput(double now)
    {
        while (now >= holdUntil && lines.TryDequeue(out string line))
        {
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                continue;
            }
            try
            {
                Apply(w, now);
            }
            catch (Exception e)
            {
                Console.WriteLine("[input] cannot apply '" + line + "': " + e.Message);
            }
        }
    }

    static void Apply(string[] w, double now)
    {
        switch (w[0])
        {
            case "wait":
                holdUntil = now + double.Parse(w[1], CultureInfo.InvariantCulture);
                break;
            case "key":
                UnityHost.Press(Enum.Parse<KeyCode>(w[1], true));
                break;
            case "hold":
                UnityHost.Hold(Enum.Parse<KeyCode>(w[1], true));
                break;
            case "release":
                UnityHost.Release(Enum.Parse<KeyCode>(w[1], true));
                break;
            case "click":
                Click(w[1]);
                break;
            case "type":
                Find(w[1]).GetComponent<InputField>().text = w.Length > 2 ? w[2] : "";
                break;
            case "sensor":
                string[] v = w.Length > 2 ? w[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
                UnityHost.SetSensor(w[1], Array.ConvertAll(v, s => float.Parse(s, CultureInfo.InvariantCulture)));
                break;
            default:
                throw new ArgumentException("unknown command");
        }
    }

    static void Click(string name)
    {
        Selectable s = Find(name).GetComponent<Selectable>();
        if (s == null || !s.IsActive() || !s.IsInteractable())
        {
            Console.WriteLine("[input] " + name + " is not clickable now");
        }
        else if (s is Toggle toggle)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            ((Button)s).onClick.Invoke();
        }
    }

    static GameObject Find(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
        {
            throw new ArgumentException("no active object named " + name);
        }
        return go;
    }
}
