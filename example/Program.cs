// The start: does the engine's part and no more. It registers the scene builders, loads the intro and runs
// frames; standard input gives one step a line (held buttons, Axis=value pairs, xN to hold them N frames).
using System;
using System.Globalization;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main()
    {
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Intro);
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            int frames = ApplyInput(line);
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Step();
            }
            Console.WriteLine(Scenes.Status());
        }
        return 0;
    }

    /// <summary>Sets the buttons and axes a line names for the next frames; returns how many frames to run.</summary>
    public static int ApplyInput(string line)
    {
        HostInput.ReleaseAll();
        int frames = 1;
        foreach (string token in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = token.IndexOf('=');
            if (equals > 0)
            {
                HostInput.SetAxis(token.Substring(0, equals), float.Parse(token.Substring(equals + 1), CultureInfo.InvariantCulture));
            }
            else if (token.Length > 1 && token[0] == 'x' && int.TryParse(token.Substring(1), out int n))
            {
                frames = n;
            }
            else
            {
                HostInput.SetButton(token, true);
            }
        }
        return frames;
    }
}
