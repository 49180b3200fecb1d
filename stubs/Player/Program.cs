// Host stand-in for the Unity player: boots the engine stand-in with the game, loads the first
// scene (Menu, or the one named as the argument) and runs frames while it reads commands from
// standard input: wait S | tap NAME | swipe NAME DX | keys [LETTERS] | screen | background |
// foreground | quit. The end of input quits too.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

EngineLoop.Boot(args.Length > 0 ? args[0] : "Menu");
EngineLoop.Step();

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    int sp = line.IndexOf(' ');
    string cmd = sp < 0 ? line : line.Substring(0, sp);
    string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
    switch (cmd)
    {
        case "": continue;
        case "wait": EngineLoop.Run(float.Parse(arg, CultureInfo.InvariantCulture)); continue;
        case "tap": Tap(arg); break;
        case "swipe": Swipe(arg); break;
        case "keys": Keyboard.SetHeld(arg); break;
        case "screen": PrintScreen(); continue;
        case "background": EngineLoop.SendApplicationPause(true); break;
        case "foreground": EngineLoop.SendApplicationPause(false); break;
        case "quit": EngineLoop.SendApplicationQuit(); return;
        default: Console.WriteLine($"> unknown command: {line}"); continue;
    }
    for (int i = 0; i < 3; i++) EngineLoop.Step();   // let the command take effect
}
EngineLoop.SendApplicationQuit();

// A finger on the first active, interactable button of that name.
static void Tap(string name)
{
    foreach (Button b in UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None))
        if (b.name == name && b.interactable && b.isActiveAndEnabled) { b.onClick.Invoke(); return; }
    Console.WriteLine($"> no active button '{name}'");
}

// A horizontal drag of DX pixels across the named object: begin, drag, end.
static void Swipe(string arg)
{
    int sp = arg.LastIndexOf(' ');
    GameObject go = sp < 0 ? null : GameObject.Find(arg.Substring(0, sp));
    if (go == null) { Console.WriteLine($"> no active object for 'swipe {arg}'"); return; }
    float dx = float.Parse(arg.Substring(sp + 1), CultureInfo.InvariantCulture);
    var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
    var e = new PointerEventData(EventSystem.current) { position = start, pressPosition = start, delta = Vector2.zero };
    foreach (IBeginDragHandler h in go.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(e);
    e.position = start + new Vector2(dx, 0f);
    e.delta = new Vector2(dx, 0f);
    foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(e);
    foreach (IEndDragHandler h in go.GetComponents<IEndDragHandler>()) h.OnEndDrag(e);
}

// What the screen shows: active texts in hierarchy order, active buttons' names in brackets.
static void PrintScreen()
{
    foreach (Component c in UnityEngine.Object.FindObjectsByType<Component>(FindObjectsSortMode.None))
    {
        if (c is Text t && t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text))
            Console.WriteLine(t.text.Replace("\n", " | "));
        else if (c is Button b && b.isActiveAndEnabled)
            Console.WriteLine($"[{b.name}]");
    }
    Console.WriteLine("--");
}
