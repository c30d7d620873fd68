using System;
using System.Collections.Generic;

namespace MWLib
{
    /// <summary>
    /// The macro of a key for one scope (layer and, for software macros, application) and one
    /// half (press or release): its steps and, for hardware macros, their device bytes (Hex,
    /// space-separated two-digit hex bytes).
    /// </summary>
    public class Macro
    {
        public Layer Layer;
        public App App;
        public MacroState MacroState;
        public string Hex = "";
        public List<MacroElement> MacroElements = new List<MacroElement>();
    }

    /// <summary>
    /// One step of a macro: captured keys (ScanCodes, {scan code, 1 press / 0 release} pairs),
    /// a text, a shortcut or URL, a scriptlet or custom script lines.
    /// </summary>
    public class MacroElement
    {
        public string Description = "";
        public bool isKeycaptureMacro;
        public List<int[]> ScanCodes = new List<int[]>();
        public bool isTextMacro;
        public string Text = "";
        public bool isShortcutMacro;
        public string ShortcutPath = "";
        public string URL = "";
        public string WebBrowser = "";
        public string Scriplet;
        public List<string> CustomMacro = new List<string>();
    }

    /// <summary>
    /// A layer: the name shown (hardware layers are "Layer_1" and "Layer_2") and the script
    /// variable that is 1 while the layer is active. Layers sort and compare by DisplayName.
    /// </summary>
    public class Layer : IComparable<Layer>
    {
        public string DisplayName { get; set; }
        public string VarName { get; set; }

        public Layer()
        {
        }

        public Layer(string displayName, string varName)
        {
            DisplayName = displayName;
            VarName = varName;
        }

        public int CompareTo(Layer other)
        {
            return string.CompareOrdinal(DisplayName, other == null ? null : other.DisplayName);
        }

        public override bool Equals(object obj)
        {
            Layer other = obj as Layer;
            return other != null && DisplayName == other.DisplayName;
        }

        public override int GetHashCode()
        {
            return DisplayName == null ? 0 : DisplayName.GetHashCode();
        }
    }

    /// <summary>
    /// An application scope: the name shown and the process name the script compares with.
    /// Applications compare by ProcessName.
    /// </summary>
    public class App
    {
        public string DisplayName { get; set; }
        public string ProcessName { get; set; }

        public App()
        {
        }

        public App(string displayName, string processName)
        {
            DisplayName = displayName;
            ProcessName = processName;
        }

        public override bool Equals(object obj)
        {
            App other = obj as App;
            return other != null && ProcessName == other.ProcessName;
        }

        public override int GetHashCode()
        {
            return ProcessName == null ? 0 : ProcessName.GetHashCode();
        }
    }

    /// <summary>
    /// The layer and application a software macro applies to; the defaults are every layer
    /// and every application.
    /// </summary>
    public class Scope
    {
        public static Layer LayerDefault_SW = new Layer("Default", "");
        public static App AppDefault_SW = new App("All Applications", "");

        public Layer Layer;
        public App App;

        public Scope(Layer layer, App app)
        {
            Layer = layer;
            App = app;
        }
    }

    /// <summary>
    /// Whether decoded key bytes belong to a key's press or its release.
    /// </summary>
    public enum KeyState
    {
        Press,
        Release
    }
}
