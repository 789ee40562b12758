/*
 * Abstract contract that returns a string-keyed object dictionary for a given PluginToken.
 */
using System.Windows;
using System.Collections.Generic;

namespace Microsoft.Maps.Plugins
{
    public abstract class ConfigurationContract
    {
        public abstract IDictionary<string, object> GetDictionary(PluginToken token);
    }
}
