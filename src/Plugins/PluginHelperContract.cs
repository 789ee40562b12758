using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Maps.Plugins
{
    /// <summary>
    /// Every query is keyed by a PluginToken, the object from Plugin.Token.
    /// </summary>
    public abstract class PluginHelperContract
    {
        /// <summary>
        /// On a background thread, loads the Xap associated with the specified contract. onLoadCompleted will be called on the UI Thread.
        /// </summary>
        /// <param name="contractName"></param>
        /// <param name="onLoadCompleted"></param>
        public abstract void LoadContractForAsyncImport(string contractName, Action<bool> onLoadCompleted);

        /// <summary>
        /// Gets the collection of apps associated with the specified plugin
        /// </summary>
        /// <param name="pluginToken"></param>
        /// <returns></returns>
        public abstract Collection<int> GetAssociatedAppIds(PluginToken pluginToken);

        /// <summary>
        /// Gets the collection of activation parameters set for the specified plugin
        /// </summary>
        /// <param name="pluginToken"></param>
        /// <returns></returns>
        public abstract IDictionary<string, string> GetActivationParameters(PluginToken pluginToken);

        /// <summary>
        /// Gets the collection of activation parameters associated with the plugin and a specific host app
        /// </summary>
        /// <param name="pluginToken"></param>
        /// <param name="appId"></param>
        /// <returns></returns>
        public abstract IDictionary<string, string> GetActivationParameters(PluginToken pluginToken, int appId);
    }
}
