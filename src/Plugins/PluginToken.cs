/*
 * Memberless class with an internal constructor; Plugin creates one per instance as its Token.
 */
namespace Microsoft.Maps.Plugins
{
    public class PluginToken
    {
        internal PluginToken()
        {
        }
    }
}
