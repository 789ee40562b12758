/*
 * Base class for plugins: each instance gets its own PluginToken at construction, and Initialize
 * and Activate are empty hooks subclasses may override.
 */
using System.Collections.Generic;

namespace Microsoft.Maps.Plugins
{
    public abstract class Plugin
    {
        PluginToken _pluginToken = new PluginToken();
        public PluginToken Token
        {
            get
            {
                return _pluginToken;
            }
        }

        public virtual void Initialize()
        {

        }

        public virtual void Activate(IDictionary<string, string> activationParameters)
        {

        }
    }
}
