// The host program: plays Unity's part for the demos and nothing more. It registers every demo scene with the stand-in
// engine, loads the named one (the Megademo loads the others), runs frames and prints, for each frame, each draw
// (shader, pass, count) and what the scripts logged, and at the end the texts of the UI.
//
//   dotnet run --project example -- <Scene> [--frames N] [--edit] [--key Key@frame]... [--next frame]... [--previous frame]...
using System;
using System.Collections.Generic;
using System.Linq;
using QuickDraw.Example;
using UnityEngine;
using UnityEngine.UI;

var scene = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "Megademo";
int frames = 120;
bool editMode = false;
var keys = new List<(KeyCode key, int frame)>();
var clicks = new List<(string method, int frame)>();
// Unknown arguments are skipped; a flag without its value, or a value that does not parse, throws.
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--frames": frames = int.Parse(args[++i]); break;
        case "--edit": editMode = true; break;
        case "--key":
            var key = args[++i].Split('@');
            keys.Add((Enum.Parse<KeyCode>(key[0]), int.Parse(key[1])));
            break;
        case "--next": clicks.Add(("NextScene", int.Parse(args[++i]))); break;
        case "--previous": clicks.Add(("PreviousScene", int.Parse(args[++i]))); break;
    }
}

DemoScenes.Register();
// Set before the scene loads, because play mode at that moment decides whether Awake and OnEnable
// reach scripts without ExecuteAlways.
StandInEngine.SetPlaying(!editMode);
StandInEngine.LoadScene(scene);
int logged = 0;
for (int frame = 1; frame <= frames; frame++)
{
    // Pressed ahead of RunFrame, so Input.GetKeyDown reports the key during this same frame.
    foreach (var (key, _) in keys.Where(k => k.frame == frame))
        StandInEngine.PressKey(key);
    foreach (var (method, _) in clicks.Where(c => c.frame == frame))
        DemoScenes.Click("MegademoController", method);
    StandInEngine.RunFrame();

    Console.WriteLine($"frame {frame}");
    foreach (var draw in StandInEngine.Draws)
        Console.WriteLine($"  draw {draw}");
    // Lines logged while the scene loaded, before any frame ran, are printed under frame 1; logged
    // counts the lines already printed.
    foreach (var line in StandInEngine.Log.Skip(logged))
        Console.WriteLine($"  {line}");
    logged = StandInEngine.Log.Count;
}

foreach (var text in Resources.FindObjectsOfTypeAll<Text>())
    Console.WriteLine($"text {text.name}: {text.text}{(text.enabled && text.gameObject.activeInHierarchy ? "" : " (hidden)")}");
