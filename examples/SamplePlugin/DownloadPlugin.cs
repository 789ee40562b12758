using System;
using System.Collections.Generic;
using Microsoft.Maps.Network;
using Microsoft.Maps.Plugins;

namespace SamplePlugin
{
    /// <summary>
    /// Downloads the address in each activation parameter through the network manager that the
    /// host hands in, and prints the parameter's key with the text or the error.
    /// </summary>
    public class DownloadPlugin : Plugin
    {
        [ImportSingle("Microsoft.Maps.Network.NetworkManagerContract", ImportLoadPolicy.Synchronous)]
        public NetworkManagerContract NetworkManager { get; set; }

        public override void Activate(IDictionary<string, string> activationParameters)
        {
            PrioritizedWebClient client = NetworkManager.CreatePrioritizedWebClient();
            client.DownloadStringCompleted += (sender, e) => Console.WriteLine("{0}: {1}", e.UserState, e.Error == null ? e.Result : e.Error.Message);
            foreach (KeyValuePair<string, string> parameter in activationParameters)
            {
                client.DownloadStringAsync(new Uri(parameter.Value), parameter.Key);
            }
        }
    }
}
