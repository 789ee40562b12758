/*
 * Exposes a subclass-built UIElement, created on first read of Content and cached.
 */
using System.Windows;

namespace Microsoft.Maps.Plugins
{
    public abstract class ContentContract
    {
        protected abstract UIElement CreateContent();
        UIElement _content;

        public UIElement Content
        {
            get
            {
                // A null from CreateContent is not cached, so the next read calls it again.
                if (_content == null)
                {
                    _content = CreateContent();
                }

                return _content;
            }
        }
    }
}
