// Stand-in for the Unity engine's immediate-mode GUI (GUILayout, called from scripts' OnGUI).
// Once a frame (the GUI hook, after LateUpdate, registered when the assembly loads) the OnGUI of
// every active and enabled script runs; the controls it draws are recorded in order. The host's
// side, GUIHost:
//   GUIHost.Controls       the controls of the last pass: (kind "label" | "button" | "textfield", text)
//   GUIHost.Press(text)    on the next pass, the first button with that text returns true (once)
//   GUIHost.Type(n, value) on the next pass, the n-th text field (from 0) returns that value
// A press or typing that no control of the next pass takes is dropped.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Runs the OnGUI passes and lets the host read and work the controls they draw.
    /// </summary>
    public static class GUIHost
    {
        static List<(string kind, string text)> _drawing = new List<(string, string)>();
        static readonly List<string> _presses = new List<string>();
        static readonly Dictionary<int, string> _typed = new Dictionary<int, string>();
        static int _fields;

        public static IReadOnlyList<(string kind, string text)> Controls { get; private set; } = new List<(string, string)>();

        /// <summary>Registers the pass when the stand-in engine loads.</summary>
#pragma warning disable CA2255 // the stand-in engine is the player's runtime: it starts its own GUI pass
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            EngineLoop.AddHook(HookPhase.GUI, Pass);
            EngineLoop.OnReset += () => { Controls = new List<(string, string)>(); _presses.Clear(); _typed.Clear(); };
        }

        public static void Press(string text) => _presses.Add(text);
        public static void Type(int field, string value) => _typed[field] = value;

        static void Pass()
        {
            _drawing = new List<(string, string)>();
            _fields = 0;
            foreach (MonoBehaviour mb in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                if (mb.isActiveAndEnabled && mb.started) EngineLoop.CallMessage(mb, "OnGUI", null);
            Controls = _drawing;
            _presses.Clear();
            _typed.Clear();
        }

        internal static void Draw(string kind, string text) => _drawing.Add((kind, text));

        internal static bool Pressed(string text) => _presses.Remove(text);

        internal static string Typed(string text) => _typed.TryGetValue(_fields++, out string value) ? value : text;
    }

    /// <summary>
    /// Layout controls drawn in an OnGUI pass and recorded for the host.
    /// </summary>
    public static class GUILayout
    {
        public static void Label(string text) => GUIHost.Draw("label", text);

        public static bool Button(string text)
        {
            GUIHost.Draw("button", text);
            return GUIHost.Pressed(text);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }

        public static string TextField(string text)
        {
            string value = GUIHost.Typed(text);
            GUIHost.Draw("textfield", value);
            return value;
        }
    }
}
