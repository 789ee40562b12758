using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Maps.Network;
using Microsoft.Maps.Plugins;

namespace SamplePlugin
{
    /// <summary>
    /// Stands in for the host program that loads plug-ins, which this library does not include: it
    /// creates the network manager, sets the plug-in's imports of it, activates the plug-in with
    /// the command line's key=value pairs, and exits once the network has gone idle.
    /// </summary>
    static class Host
    {
        static int Main(string[] args)
        {
            Dictionary<string, string> parameters = args.Select(arg => arg.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => pair[1]);
            if (parameters.Count == 0)
            {
                Console.WriteLine("usage: mono SamplePlugin.exe key=address [key=address ...]");
                return 1;
            }

            NetworkManager manager = new NetworkManager();
            ManualResetEvent idle = new ManualResetEvent(false);
            manager.Idle += (sender, e) => idle.Set();

            DownloadPlugin plugin = new DownloadPlugin();
            foreach (PropertyInfo property in plugin.GetType().GetProperties())
            {
                ImportSingleAttribute import = (ImportSingleAttribute)Attribute.GetCustomAttribute(property, typeof(ImportSingleAttribute), true);
                if (import != null && import.Contract == typeof(NetworkManagerContract).FullName)
                {
                    property.SetValue(plugin, manager);
                }
            }

            plugin.Initialize();
            plugin.Activate(parameters);
            idle.WaitOne();
            return 0;
        }
    }
}
