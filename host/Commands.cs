using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The player's commands: the cursor in the world, pointer actions on the elements of the open documents
/// (named as `show` lists them: "name", "name N" or "name[N]"), keys, and `show`.
/// </summary>
public partial class GameHost
{
    partial void AddCommands()
    {
        Add("mouse", "mouse X Y", a => MoveMouse(Number(a, 1), Number(a, 2)));
        Add("click", "click NAME [N] [ctrl]", Click);
        Add("key", "key KEY", a =>
        {
            KeyCode key = Key(a);
            // Down on the next frame only, held one more frame, then released.
            Input.Press(key);
            Wait(FrameTime);
            Wait(FrameTime);
            Input.Release(key);
        });
        Add("hold", "hold KEY", a => Input.Press(Key(a)));
        Add("release", "release KEY", a => Input.Release(Key(a)));
        Add("toggle", "toggle NAME on|off", a => Act<Toggle>(a, t => UIHost.SetToggle(t, On(a[2]))));
        Add("slider", "slider NAME VALUE", a => Act<Slider>(a, s => UIHost.SetSlider(s, Number(a, 2))));
        Add("wheel", "wheel NAME DELTA", a => Act<VisualElement>(a, e => UIHost.Wheel(e, Number(a, 2))));
        Add("drag", "drag NAME DX DY", a => Act<VisualElement>(a, e => UIHost.Drag(e, Number(a, 2), Number(a, 3))));
        Add("show", "show", a => Show());
    }

    void Add(string name, string usage, Action<string[]> command)
        => _commands[name] = a =>
        {
            try { command(a); }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                _output.WriteLine("usage: " + usage);
            }
        };

    static bool On(string value) => value == "on" ? true : value == "off" ? false : throw new FormatException();

    static KeyCode Key(string[] a) => (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);

    void MoveMouse(float x, float y)
    {
        Camera camera = Camera.main;
        if (camera == null) { _output.WriteLine("mouse: no main camera"); return; }
        Input.mousePosition = camera.WorldToScreenPoint(new Vector3(x, y, 0f));
        UIHost.Leave();
    }

    void Click(string[] a)
    {
        bool ctrl = a.Skip(2).Any(x => x.Equals("ctrl", StringComparison.OrdinalIgnoreCase));
        int n = a.Length > 2 && int.TryParse(a[2], out int given) ? given : 1;
        if (UIHost.Find(Name(a[1])).Count == 0 && PressGuiButton(a)) return;
        VisualElement element = Element(a[1], n);
        if (element == null) return;
        VisualElement cover = Cover(element);
        if (cover != null) _output.WriteLine("click: " + a[1] + " is covered by " + cover.name);
        else if (!element.enabledInHierarchy) _output.WriteLine("click: " + a[1] + " is disabled");
        // The click may hide or disable what was clicked (a maxed card), so its answer is not reported.
        else UIHost.Click(element, ctrl);
    }

    /// <summary>
    /// Presses a button of the immediate-mode panel (DebugCheats) named by the words after `click`.
    /// </summary>
    bool PressGuiButton(string[] a)
    {
        string text = string.Join(" ", a.Skip(1));
        if (!GUIHost.Controls.Contains(("button", text))) return false;
        GUIHost.Press(text);
        Wait(FrameTime);
        return true;
    }

    void Act<T>(string[] a, Func<T, bool> action) where T : VisualElement
    {
        VisualElement element = Element(a[1], 1);
        if (element == null) return;
        if (!(element is T typed)) _output.WriteLine(a[0] + ": " + a[1] + " is a " + element.GetType().Name);
        else if (!action(typed)) _output.WriteLine(a[0] + ": " + a[1] + " did not take it");
    }

    static string Name(string spec) => spec.Contains('[') ? spec.Substring(0, spec.IndexOf('[')) : spec;

    /// <summary>
    /// The Nth shown element of that name in the open documents ("name[N]" also picks the Nth);
    /// reports why there is none.
    /// </summary>
    VisualElement Element(string spec, int n)
    {
        string name = Name(spec);
        if (spec.EndsWith("]")) n = int.Parse(spec.Substring(name.Length + 1, spec.Length - name.Length - 2));
        List<VisualElement> shown = UIHost.Find(name);
        if (n >= 1 && n <= shown.Count) return shown[n - 1];
        bool exists = UIHost.Documents.Any(d => d.rootVisualElement.Query<VisualElement>(name).ToList().Count > 0);
        _output.WriteLine(shown.Count > 0 ? "no " + name + " number " + n + " (" + shown.Count + " shown)"
            : exists ? name + " is not shown" : "no element " + name + " in the open documents");
        return null;
    }

    /// <summary>
    /// The element drawn over the target's center, if any: a shown, pickable element that comes after
    /// the target or one of its ancestors among its siblings (later elements are drawn on top), as a
    /// lock overlay lies over its button.
    /// </summary>
    static VisualElement Cover(VisualElement target)
    {
        Vector2 center = target.worldBound.center;
        for (VisualElement child = target, parent = target.parent; parent != null; child = parent, parent = parent.parent)
        {
            foreach (VisualElement sibling in parent.hierarchy.Children().SkipWhile(c => c != child).Skip(1))
                foreach (VisualElement e in sibling.Query<VisualElement>().ToList())
                    if (e.pickingMode == PickingMode.Position && e.worldBound.Contains(center) && UIHost.IsShown(e))
                        return e;
        }
        return null;
    }

    static readonly (string kind, Type type, bool always)[] Kinds =
    {
        ("items", typeof(Item), true), ("special items", typeof(SpecialItem), false), ("sea items", typeof(SeaItem), false),
        ("generators", typeof(Generator), true), ("workers", typeof(Worker), true), ("bins", typeof(Bin), true),
        ("cars", typeof(RecycleCar), true), ("pickup areas", typeof(PickupArea), false), ("popups", typeof(GainText), false),
        ("thieves", typeof(Thief), false), ("fish", typeof(Fish), false), ("seabirds", typeof(Seabird), false),
        ("harpooners", typeof(Harpooner), false), ("fans", typeof(Fan), false), ("sea spots", typeof(SeaSpot), false),
        ("angels", typeof(BBGumAngel), false),
    };

    /// <summary>
    /// Prints money and gum, the run's counters, the scene's objects by kind, the values the upgrades set
    /// (those changed since the scene was built), the open documents' shown controls and the GUI panel.
    /// </summary>
    void Show()
    {
        var w = _output;
        GameManager gm = GameObject.FindGameObjectWithTag("GameManager")?.GetComponent<GameManager>();
        if (gm != null) w.WriteLine("money " + Num(gm.money) + "  gum " + Num(gm.gum));
        w.WriteLine("stats: trash added to bin " + GameStats.TrashAddedToBin + ", produced by generators "
            + GameStats.TrashProducedByGenerators + ", sea items sold " + GameStats.SeaItemsSold);
        var scripts = UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
            .GroupBy(m => m.GetType()).ToDictionary(g => g.Key, g => g.ToList());
        var kinds = new List<string>();
        foreach (var (kind, type, always) in Kinds)
        {
            int count = scripts.TryGetValue(type, out var found) ? found.Count : 0;
            if (count == 0 && !always) continue;
            string detail = type == typeof(Bin) && count > 0
                ? " (" + string.Join(", ", found.Cast<Bin>().Select(b => b.trashCount + "/" + b.maxTrashCount)) + ")" : "";
            kinds.Add(kind + " " + count + detail);
        }
        w.WriteLine("objects: " + string.Join(", ", kinds));
        var landed = scripts.GetValueOrDefault(typeof(Item), new List<MonoBehaviour>()).Cast<Item>().Where(i => i._hasStopped)
            .Concat<MonoBehaviour>(scripts.GetValueOrDefault(typeof(SpecialItem), new List<MonoBehaviour>())).Take(15).ToList();
        if (landed.Count > 0)
            w.WriteLine("landed: " + string.Join(" ", landed.Select(m => m.name.Replace("(Clone)", "") + "@"
                + Num(m.transform.position.x) + "," + Num(m.transform.position.y))));
        if (gm != null)
        {
            var changed = MainScene.ChangedValues(gm);
            if (changed.Count > 0) w.WriteLine("upgrade values: " + string.Join(", ", changed));
        }
        foreach (string line in UIHost.Describe()) w.WriteLine(line);
        if (GUIHost.Controls.Count > 0)
        {
            w.WriteLine("gui");
            foreach (var (kind, text) in GUIHost.Controls) w.WriteLine("  " + kind + " \"" + text + "\"");
        }
    }

    static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
