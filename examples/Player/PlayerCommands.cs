// The start's commands, as design.md gives them: tap, click, drag, pinch, wait, screen, quit; and pause, resume
// (the player leaves the game and comes back).
// The tests run the same commands, with game time passing at once instead of in real time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCommands
{
    const float Frame = 1f / 30f;
    readonly TextWriter output;
    readonly bool realTime;

    public PlayerCommands(TextWriter output, bool realTime = false)
    {
        this.output = output;
        this.realTime = realTime;
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>Runs one command line; false once the program should end.</summary>
    public bool Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try
        {
            switch (words[0])
            {
                case "tap": Tap(words[1], words.Skip(2).ToArray()); break;
                case "click": Click(new Vector3(F(words[1]), F(words[2]), 0)); break;
                case "drag": Drag(new Vector3(F(words[1]), F(words[2]), 0), new Vector3(F(words[3]), F(words[4]), 0)); break;
                case "pinch": Pinch(F(words[1])); break;
                case "wait": Wait(F(words[1])); break;
                case "screen": Screen(); break;
                case "pause":
                    EngineHost.SendApplicationFocus(false);
                    EngineHost.SendApplicationPause(true);
                    break;
                case "resume":
                    EngineHost.SendApplicationPause(false);
                    EngineHost.SendApplicationFocus(true);
                    break;
                case "quit":
                    EngineHost.SendApplicationQuit();
                    return false;
                default: output.WriteLine("unknown command: " + words[0]); break;
            }
        }
        catch (Exception e)
        {
            output.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e));
        }
        return true;
    }

    /// <summary>Lets game time pass: in real time for the start, at once for the tests.</summary>
    public void Wait(float seconds)
    {
        if (!realTime)
        {
            EngineHost.Run(seconds);
            return;
        }
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            System.Threading.Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.Step((float)(now - last));
            last = now;
        }
    }

    static IEnumerable<Component> Live(string typeName)
    {
        return EngineHost.Objects.Where(o => o.activeInHierarchy)
            .SelectMany(o => o.GetComponents<Component>())
            .Where(c => c != null && c.GetType().Name == typeName);
    }

    /// <summary>A press of the button wired to Type.Method on the live object of that type (Type[i]: the i-th).</summary>
    public void Tap(string target, string[] args)
    {
        int dot = target.LastIndexOf('.');
        string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
        int index = 0;
        int bracket = typeName.IndexOf('[');
        if (bracket >= 0)
        {
            index = int.Parse(typeName.Substring(bracket + 1).TrimEnd(']'));
            typeName = typeName.Substring(0, bracket);
        }
        Component component = Live(typeName).ElementAtOrDefault(index);
        if (component == null)
        {
            output.WriteLine("nothing to tap: " + target);
            return;
        }
        MethodInfo info = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == method && m.GetParameters().Length == args.Length);
        object[] values = info.GetParameters()
            .Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        info.Invoke(component, values);
        EngineHost.Step(Frame);
    }

    static Vector3 ToScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

    /// <summary>A finger's tap at a world point.</summary>
    public void Click(Vector3 world)
    {
        EngineHost.PointerDown(ToScreen(world));
        EngineHost.Step(Frame);
        EngineHost.PointerUp(ToScreen(world));
        EngineHost.Step(Frame);
    }

    /// <summary>A finger held at one world point, then moved to another and lifted.</summary>
    public void Drag(Vector3 from, Vector3 to)
    {
        EngineHost.PointerDown(ToScreen(from));
        for (int i = 0; i < 10; i++) EngineHost.Step(Frame);
        for (int i = 1; i <= 10; i++)
        {
            EngineHost.PointerMove(ToScreen(Vector3.Lerp(from, to, i / 10f)));
            EngineHost.Step(Frame);
        }
        EngineHost.PointerUp(ToScreen(to));
        EngineHost.Step(Frame);
    }

    /// <summary>Two fingers about the screen's centre, their distance multiplied by the factor.</summary>
    public void Pinch(float factor)
    {
        Vector2 centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
        float start = 100f;
        Vector2 a = centre, b = centre;
        for (int i = 0; i <= 10; i++)
        {
            float d = start * Mathf.Lerp(1f, factor, i / 10f);
            Vector2 na = centre - new Vector2(d, 0), nb = centre + new Vector2(d, 0);
            TouchPhase phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            EngineHost.SetTouches(
                new Touch { fingerId = 0, position = na, deltaPosition = i == 0 ? Vector2.zero : na - a, phase = phase },
                new Touch { fingerId = 1, position = nb, deltaPosition = i == 0 ? Vector2.zero : nb - b, phase = phase });
            a = na; b = nb;
            EngineHost.Step(Frame);
        }
        EngineHost.SetTouches();
        EngineHost.Step(Frame);
    }

    /// <summary>What the screen shows: the text of every active Text, and the panels that are open with their
    /// buttons and parts that are showing.</summary>
    public void Screen()
    {
        foreach (Text text in Live("Text").Cast<Text>())
            if (!string.IsNullOrEmpty(text.text) && !Ancestors(text.transform).Any(t => t.GetComponent<Animator>() is Animator a && a.GetBool("isHidden"))) output.WriteLine("text " + text.gameObject.name + ": " + text.text);
        foreach (MonoBehaviour panel in EngineHost.Objects.Where(o => o.activeInHierarchy)
                     .SelectMany(o => o.GetComponents<MonoBehaviour>())
                     .Where(IsOpen))
        {
            IEnumerable<string> parts = panel.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => f.FieldType == typeof(GameObject) || f.FieldType == typeof(Button))
                .Select(f => (f.Name, part: f.GetValue(panel) as UnityEngine.Object))
                .Where(p => p.part && Part(p.part).activeInHierarchy && Part(p.part) != panel.gameObject && Ancestors(Part(p.part).transform).Contains(panel.transform))
                .Select(p => p.Name);
            output.WriteLine("open " + panel.GetType().Name + ": " + string.Join(" ", parts));
        }
        // What the field shows: the view (camera centre and half height) and each thing on it (no grass) at its
        // world point, for click and drag.
        Camera view = Camera.main;
        if (view != null) output.WriteLine("camera " + (int)view.transform.position.x + " " + (int)view.transform.position.y + " size " + (int)view.orthographicSize);
        foreach (GameEntity thing in EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<GameEntity>()))
            if (!(thing is GrassPatch) && thing.GetComponent<BoxCollider2D>() is BoxCollider2D box)
                output.WriteLine("field " + thing.GetType().Name + " " + thing.typeID + ": " + (int)box.bounds.center.x + " " + (int)box.bounds.center.y + " size " + (int)box.bounds.size.x + " " + (int)box.bounds.size.y);
    }

    static IEnumerable<Transform> Ancestors(Transform t)
    {
        for (; t != null; t = t.parent) yield return t;
    }

    static GameObject Part(UnityEngine.Object o) { return o is Component c ? c.gameObject : (GameObject)o; }

    static bool IsOpen(MonoBehaviour m)
    {
        if (m == null) return false;
        string n = m.GetType().Name;
        if (!(n.EndsWith("Menu") || n.EndsWith("Detail") || n == "CustomAlert" || n == "TutorialView" || n == "SheepPicker" || n == "HUD"))
            return false;
        if (m is SettingsMenu settings) return settings.settingsPanel.activeSelf;
        Animator animator = m.GetComponent<Animator>();
        return animator == null || !(animator.GetBool("isHidden") || animator.GetBool("hideMe"));    // hideMe: AboutMenu's
    }
}
