// The start: a short console program that plays the engine's part. It builds the scene that
// SceneManager asks for, runs frames through the engine stand-in, and passes a person's input in
// from its command line: the data folder, then actions run in order (see the README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Host
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: host DATA_FOLDER [frames:N] [click:Script.field] [type:Script.field=TEXT] [slide:Script.field=V] [toggle:Script.field=true|false] [key:KeyCode[+KeyCode]] [mouse:X,Y[,B]] [point:NAME[,B]] [dump] ...");
            return 2;
        }
        Start(args[0]);
        foreach (string action in args.Skip(1))
        {
            if (Engine.QuitRequested) break;
            string shown = Do(action);
            if (shown.Length > 0) Console.Write(shown);
        }
        return 0;
    }

    public static void Start(string dataPath)
    {
        Engine.Reset();
        Application.dataPath = System.IO.Path.GetFullPath(dataPath);
        Engine.SceneBuilder = Build;
        Engine.Filler = Fill;
        Engine.Runtime = Runtime;
        // The pointer rests mid-screen until an action moves it.
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Engine.LoadScene(0);
        Frames(1);
    }

    public static string Do(string action)
    {
        int colon = action.IndexOf(':');
        string verb = colon < 0 ? action : action.Substring(0, colon), arg = colon < 0 ? "" : action.Substring(colon + 1);
        string target = arg.Split('=')[0], value = arg.Contains('=') ? arg.Substring(arg.IndexOf('=') + 1) : "";
        switch (verb)
        {
            case "frames":
                Frames(int.Parse(arg));
                break;
            case "key":
                // Keys joined by '+' are held together.
                foreach (string key in arg.Split('+')) Engine.PressKey(Enum.Parse<KeyCode>(key));
                Frames(1);
                break;
            case "mouse":
                // "X,Y" moves the pointer; "X,Y,B" moves it with button B held for one frame.
                int[] xyb = arg.Split(',').Select(int.Parse).ToArray();
                Input.mousePosition = new Vector3(xyb[0], xyb[1], 0f);
                if (xyb.Length < 3) break;
                Input.mouseHeld[xyb[2]] = Input.mouseDown[xyb[2]] = true;
                Frames(1);
                break;
            case "click":
                InFrame(() => ((IPointerClickHandler)Find(target)).OnPointerClick(new PointerEventData()));
                break;
            case "type":
                InFrame(() =>
                {
                    var field = (InputField)Find(target);
                    field.text = value;
                    field.onEndEdit.Invoke(value);
                });
                break;
            case "slide":
                InFrame(() => ((Slider)Find(target)).value = float.Parse(value, CultureInfo.InvariantCulture));
                break;
            case "toggle":
                InFrame(() => ((Toggle)Find(target)).isOn = bool.Parse(value));
                break;
            case "enter":
                Event(() => ((IPointerEnterHandler)Find(target)).OnPointerEnter(new PointerEventData()));
                break;
            case "exit":
                Event(() => ((IPointerExitHandler)Find(target)).OnPointerExit(new PointerEventData()));
                break;
            case "point":
                // "NAME" puts the pointer on that object, "NAME,B" with button B held for one frame, "" takes it off.
                string[] nb = arg.Split(',');
                Engine.Point(nb[0].Length == 0 ? null : Pointed(nb[0]));
                if (nb.Length > 1) Input.mouseHeld[int.Parse(nb[1])] = Input.mouseDown[int.Parse(nb[1])] = true;
                Frames(1);
                break;
            case "dump":
                return Dump();
            default:
                throw new ArgumentException("unknown action: " + action);
        }
        return "";
    }

    // An input event: what its handlers throw is logged, as Unity's event system logs it.
    static void Event(Action handle)
    {
        try { handle(); }
        catch (Exception e) { Debug.LogException(e); }
    }

    // An input event that a frame handles: a click, a typed text, a slider or a toggle.
    static void InFrame(Action handle)
    {
        if (!Engine.QuitRequested) Engine.Frame(() => Event(handle));
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
    }

    // "Script.field" or "Script.field[i]": a field of the scene's script, as the host filled it.
    public static object Find(string path)
    {
        string[] parts = path.Split('.');
        object value = Script(parts[0]);
        foreach (string part in parts.Skip(1))
        {
            string name = part.Split('[')[0];
            value = value.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(value);
            if (part.Contains('[')) value = ((System.Collections.IList)value)[int.Parse(part.Split('[', ']')[1])];
        }
        return value;
    }

    // "Prefab.field[i]": the i-th object that the game made from that prefab, as `made:` counts them; else a scene object.
    static GameObject Pointed(string name)
    {
        string made = name.Split('[')[0];
        int i = name.Contains('[') ? int.Parse(name.Split('[', ']')[1]) : 0;
        GameObject[] clones = Engine.SceneObjects().Where(g => MadeFrom(g) == made).ToArray();
        return clones.Length > 0 ? clones[i] : Find(name) is Component c ? c.gameObject : (GameObject)Find(name);
    }

    static string MadeFrom(GameObject g) =>
        g.name.EndsWith("(Clone)") ? System.Text.RegularExpressions.Regex.Replace(g.name, @"(\[\d+\])?\(Clone\)$", "") : null;

    public static Component Script(string typeName) =>
        Engine.SceneObjects().SelectMany(g => g.GetComponents<MonoBehaviour>()).First(c => c.GetType().Name == typeName);

    public static string Dump()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene: " + Engine.ActiveScene);
        sb.AppendLine("money: " + GameManager.money);
        sb.AppendLine(FormattableString.Invariant($"time: {Time.time:0.00} s, speed {Time.timeScale}"));
        // The panels and scripts that show: the scene's scripts, and the plain objects they hold.
        sb.AppendLine("shown: " + string.Join(", ", Engine.SceneObjects()
            .Where(g => g.activeInHierarchy && (g.GetComponents<Component>().Length == 1 || sceneScripts.Any(s => s.gameObject == g))
                && !g.name.EndsWith("(Clone)") && (g.transform.parent == null || sceneScripts.Any(s => s.transform == g.transform.parent)))
            .Select(g => g.name)));
        // What the game made from its prefabs, by prefab: how many, and how many of them show.
        sb.AppendLine("made: " + string.Join(", ", Engine.SceneObjects().Where(g => MadeFrom(g) != null).GroupBy(MadeFrom)
            .Select(k => k.Key + " x" + k.Count() + " (" + k.Count(g => g.activeInHierarchy) + " shown)")));
        foreach (GameObject go in Engine.SceneObjects())
            if (go.activeInHierarchy)
                foreach (Component c in go.GetComponents<Component>())
                    if (Shown(c) is string shown) sb.AppendLine(go.name + ": " + shown.Replace("\n", "\\n"));
        return sb.ToString();
    }

    static string Shown(Component c) => c switch
    {
        Text t when t.enabled => t.text,
        Slider s when s.enabled => s.value.ToString(CultureInfo.InvariantCulture),
        Toggle t when t.enabled => t.isOn.ToString(),
        InputField f when f.enabled => f.text,
        _ => null
    };
}
