using System.ServiceModel.Channels;

namespace Microsoft.Maps.Network
{
    /// <summary>
    /// Builds its channels through WCF's HTTP transport, so a CustomBinding with a message encoding
    /// and this element calls an HTTP service.
    /// </summary>
    internal sealed class NetworkHttpTransportBindingElement : PrioritizedHttpTransportBindingElement
    {
        readonly HttpTransportBindingElement _http;

        internal NetworkHttpTransportBindingElement()
        {
            _http = new HttpTransportBindingElement();
        }

        // WCF clones binding elements while it builds a binding, so a clone keeps both settings.
        NetworkHttpTransportBindingElement(NetworkHttpTransportBindingElement other)
        {
            _http = (HttpTransportBindingElement)other._http.Clone();
            Priority = other.Priority;
            HttpStack = other.HttpStack;
        }

        public override NetworkPriority Priority { get; set; }

        public override HttpStack HttpStack { get; set; }

        public override string Scheme
        {
            get
            {
                return "http";
            }
        }

        public override BindingElement Clone()
        {
            return new NetworkHttpTransportBindingElement(this);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return _http.CanBuildChannelFactory<TChannel>(context);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            return _http.BuildChannelFactory<TChannel>(context);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return _http.GetProperty<T>(context);
        }
    }
}
