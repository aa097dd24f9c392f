using CSInterface;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RunPlugin
{
    /// <summary>
    /// Does the part of the program that loads the plug-in: loads WinUI.dll from this folder,
    /// creates its PluginClass and runs it with the first argument.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WinUI.dll"));
            Type type = plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(PluginClass)) && !t.IsAbstract);
            ((PluginClass)Activator.CreateInstance(type)).Run(args.Length > 0 ? args[0] : null);
        }
    }
}
