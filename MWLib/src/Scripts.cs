using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Interfaces;

namespace MWLib
{
    /// <summary>
    /// A loaded script that belongs to no device; it hears of devices arriving and leaving.
    /// </summary>
    public class GenericScript
    {
        public IScript ScriptInterface;
    }

    /// <summary>
    /// Plugin assemblies scripts can load (the Plugins folder beside the program).
    /// </summary>
    public class PluginServices
    {
        /// <summary>
        /// A loaded plugin assembly.
        /// </summary>
        public class AvailablePlugin
        {
            public string AssemblyPath;
            public Assembly Assembly;
        }

        /// <summary>
        /// Every assembly (*.dll) in the folder and its subfolders; files that are no assembly
        /// are left out.
        /// </summary>
        public static List<AvailablePlugin> FindPlugins(string folder)
        {
            List<AvailablePlugin> plugins = new List<AvailablePlugin>();
            if (!Directory.Exists(folder))
                return plugins;
            foreach (string file in Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    plugins.Add(GetPlugin(file));
                }
                catch (System.BadImageFormatException)
                {
                }
            }
            return plugins;
        }

        /// <summary>
        /// Loads the assembly at assemblyPath; throws when it is no assembly.
        /// </summary>
        public static AvailablePlugin GetPlugin(string assemblyPath)
        {
            AvailablePlugin plugin = new AvailablePlugin();
            plugin.AssemblyPath = assemblyPath;
            plugin.Assembly = Assembly.LoadFrom(assemblyPath);
            return plugin;
        }
    }

    /// <summary>
    /// Predicate for List&lt;string&gt;.FindIndex: a line containing the text.
    /// </summary>
    public class stringMatcher
    {
        private string text;

        public stringMatcher(string s)
        {
            text = s;
        }

        public bool Match(string line)
        {
            return line != null && line.Contains(text);
        }
    }

    /// <summary>
    /// Predicate for List&lt;string&gt;.FindIndex: a line matching the pattern.
    /// </summary>
    public class regexMatcher
    {
        private Regex regex;

        public regexMatcher(string pattern)
        {
            regex = new Regex(pattern);
        }

        public bool Match(string line)
        {
            return line != null && regex.IsMatch(line);
        }
    }
}
