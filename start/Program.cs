// The start: signs in, then reads the player's and the editor's commands, one a line (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// Every component is offered to each describer in this order, and every non-null line is
    /// printed in the same order.
    /// </summary>
    static readonly Func<Component, string>[] Describers =
        { Describe.Core, Describe.Services, Describe.Player, Describe.Menu, Describe.Audio, Describe.Objects };

    public static int Main()
    {
        Scenes.Register();
        Host.Start();
        // The sign-in completes on the loop.
        for (int i = 0; i < 120 && !Account.Ready.IsCompleted; i++) Host.Frame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without an echo, and every other
            // line is echoed after "> " before it runs.
            if (line == "" || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            // A failing command, including one with a missing or unparsable argument, prints
            // "error: " and its message, and reading goes on.
            try { Execute(line); }
            catch (Exception e) { Console.WriteLine("error: " + e.Message); }
        }
        return 0;
    }

    static void Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // This is the text after the first word and one space, with inner spacing kept: "type
        // hello  there" gives "hello  there", and a lone word gives "".
        string rest = line.Length > words[0].Length ? line.Substring(words[0].Length + 1) : "";
        switch (words[0])
        {
            // A scene load takes effect on the next frame, so one frame runs here.
            case "load": SceneManager.LoadScene(words[1]); Host.Frame(); break;
            case "frames": Host.Frames(int.Parse(words[1])); break;
            // With the invariant culture, "0.5" parses with a dot on any system locale.
            case "wait": Host.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            case "hold":
                // Keys are joined by +: "hold a+b 30" presses both keys for 30 frames, then
                // releases them.
                var keys = words[1].Split('+');
                Host.Hold(keys);
                Host.Frames(int.Parse(words[2]));
                Host.Release(keys);
                break;
            case "look":
                Host.MouseDelta = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                Host.Frames(int.Parse(words[3]));
                Host.MouseDelta = Vector2.zero;
                break;
            case "click": Host.Click(); break;
            case "type": Host.Type(rest); break;
            case "paste": Host.Paste(rest); break;
            case "select":
                var dropdown = Find(words[1]).GetComponentInChildren<TMP_Dropdown>(true);
                Host.Run(() => dropdown.value = int.Parse(words[2]));
                Host.Frame();
                break;
            // Words after the method name are joined back with single spaces into one argument, or
            // null when there are none.
            case "call": Call(Find(words[1]), words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null); break;
            case "show": Show(words.Length > 1 ? Find(words[1]) : null); break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }

    /// An object by name, or by a path of names from a root.
    static GameObject Find(string nameOrPath)
    {
        foreach (var root in Host.Roots())
        {
            // Each root is tried in order: its own name, then a path below it, then any descendant
            // with that name, inactive ones included. The first root that matches wins, so paths
            // printed by show resolve here.
            if (root.name == nameOrPath) return root.gameObject;
            var byPath = nameOrPath.StartsWith(root.name + "/") ? root.Find(nameOrPath.Substring(root.name.Length + 1)) : null;
            if (byPath != null) return byPath.gameObject;
            var named = root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == nameOrPath);
            if (named != null) return named.gameObject;
        }
        throw new ArgumentException("no object " + nameOrPath);
    }

    /// What a button or a context-menu item does: a component's method, with one argument at most.
    static void Call(GameObject go, string target, string argument)
    {
        var parts = target.Split('.');
        // "GameObject" targets the object itself; otherwise the first component whose type name
        // matches is used, and First throws when none does.
        object component = parts[0] == "GameObject" ? go : go.GetComponents<Component>().First(c => c.GetType().Name == parts[0]);
        // Only the name and the parameter count pick the method, so among one-parameter overloads
        // the first listed is used.
        var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .First(m => m.Name == parts[1] && m.GetParameters().Length == (argument == null ? 0 : 1));
        var args = argument == null ? null
            : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
        Host.Run(() =>
        {
            // A returned Task is checked once, right after the call, and if it has already
            // faulted, its inner exception is rethrown so Main prints it.
            if (method.Invoke(component, args) is Task task && task.IsFaulted) throw task.Exception.InnerException;
        });
        Host.Frame();
    }

    static void Show(GameObject only)
    {
        Console.WriteLine($"scene {Host.ActiveScene}, frame {Time.frameCount}, time {Time.time:F2}");
        foreach (var root in only != null ? new[] { only.transform } : Host.Roots()) Show(root, root.name);
    }

    static void Show(Transform t, string path)
    {
        // An inactive object is skipped along with its whole subtree.
        if (!t.gameObject.activeInHierarchy) return;
        string where = t is RectTransform rt ? $"anchored {rt.anchoredPosition}" : $"at {t.position}";
        Console.WriteLine($"{path} {where}");
        foreach (var c in t.GetComponents<Component>())
            foreach (var describe in Describers)
                if (describe(c) is string text) Console.WriteLine("  " + text);
        foreach (Transform child in t) Show(child, path + "/" + child.name);
    }
}
