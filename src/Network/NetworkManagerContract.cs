using System;
using System.ServiceModel.Channels;
using System.Windows.Controls;

namespace Microsoft.Maps.Network
{
    public abstract class NetworkManagerContract
    {
        /// <summary>
        /// The internal constructor means only this assembly can derive from the manager; plug-ins
        /// receive an instance instead of making one.
        /// </summary>
        internal NetworkManagerContract()
        {
        }

        /// <summary>
        /// Creates a Prioritized Web Client
        /// </summary>
        /// <returns></returns>
        public abstract PrioritizedWebClient CreatePrioritizedWebClient();

        /// <summary>
        /// Creates an initialized PrioritizedTransport BindingElement
        /// </summary>
        /// <returns></returns>
        public abstract PrioritizedHttpTransportBindingElement CreatePrioritizedHttpTransportBindingElement();

        /// <summary>
        /// The AsynchronousOnNetworkIdle load policy is described in terms of the network being
        /// idle, which this event reports.
        /// </summary>
        public abstract event EventHandler Idle;
    }

    /// <summary>
    /// A WCF transport element, so a service binding can carry Priority and HttpStack along with
    /// its other binding elements.
    /// </summary>
    public abstract class PrioritizedHttpTransportBindingElement : TransportBindingElement
    {
        /// <summary>
        /// Represents the prioritization level
        /// </summary>
        public abstract NetworkPriority Priority { get; set; }

        /// <summary>
        /// Represents the underlying PrioritizedClient used to make web requests
        /// </summary>
        public abstract HttpStack HttpStack { get; set; }
    }

    /// <summary>
    /// The constructor is internal, so only this assembly creates these arguments. Result holds the
    /// downloaded text. Read Error and Cancelled first, because the base class reports those
    /// outcomes.
    /// </summary>
    public sealed class PrioritizedDownloadStringCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        internal PrioritizedDownloadStringCompletedEventArgs(Exception error, bool cancelled, object userState, string result) : base(error, cancelled, userState)
        {
            this.Result = result;
            
        }
        public string Result
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Result holds the server's response to the upload, not the data that was sent.
    /// </summary>
    public sealed class PrioritizedUploadStringCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        internal PrioritizedUploadStringCompletedEventArgs(Exception error, bool cancelled, object userState, string result) : base(error, cancelled, userState)
        {
            this.Result = result;

        }
        public string Result
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Result is the response stream. The receiving handler is responsible for reading and closing
    /// it.
    /// </summary>
    public sealed class PrioritizedOpenReadCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        internal PrioritizedOpenReadCompletedEventArgs(Exception error, bool cancelled, object userState, System.IO.Stream result) : base(error, cancelled, userState)
        {
            this.Result = result;

        }
        public System.IO.Stream Result
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Result is a decoded bitmap, so a handler can assign it straight to an image source.
    /// </summary>
    public sealed class PrioritizedDownloadImageCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        internal PrioritizedDownloadImageCompletedEventArgs(Exception error, bool cancelled, object userState, System.Windows.Media.Imaging.BitmapSource result) : base(error, cancelled, userState)
        {
            this.Result = result;

        }
        public System.Windows.Media.Imaging.BitmapSource Result
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Derived classes start requests and raise completion through the protected On...Completed
    /// methods; the events themselves can only be raised from this class.
    /// </summary>
    public abstract class PrioritizedWebClient
    {
        /// <summary>
        /// Represents the encoding used in requests and responses of this webclient
        /// </summary>
        public abstract System.Text.Encoding Encoding { get; set; }

        /// <summary>
        /// Represents the prioritization level of all requests made by this client
        /// </summary>
        public abstract NetworkPriority Priority { get; set; }

        /// <summary>
        /// Represents the underlying PrioritizedClient used to make web requests
        /// </summary>
        public abstract HttpStack HttpStack { get; set; }

        /// <summary>
        /// Represents headers used in HTTP web requests
        /// </summary>
        public abstract System.Net.WebHeaderCollection Headers { get; set; }

        /// <summary>
        /// This method attempts to retrieve an image specified by the URI and use it as the source of an image control.
        /// </summary>
        /// <param name="address">a Uri object that contains the URI of the image to retrieve.</param>
        /// <param name="userToken">a user defined token used to manage the cancellation of the image download</param>
        public abstract void DownloadImageAsync(Uri address, object userToken);

        /// <summary>
        /// This method attempts to retrieve data specified as a string at the URI given.
        /// </summary>
        /// <param name="address">a Uri object that contains the URI of the string to retrieve.</param>
        /// <param name="userToken"> a user defined token used to manage the cancellation of the image download</param>
        public abstract void DownloadStringAsync(Uri address, object userToken);

        // Summary:
        //     Opens a readable stream for the data downloaded from a resource with the specified
        //     URI.
        //
        // Parameters:
        //   address:
        //     An instance of System.Uri.
        public abstract void OpenReadAsync(Uri address, object userToken);

        /// <summary>
        /// A null token means cancellation cannot target this request by token.
        /// </summary>
        public void DownloadImageAsync(Uri address)
        {
            DownloadImageAsync(address, null);
        }

        public void DownloadStringAsync(Uri address)
        {
            DownloadStringAsync(address, null);
        }

        public void OpenReadAsync(Uri address)
        {
            OpenReadAsync(address, null);
        }

        //
        // Summary:
        //     Uploads a string to the specified URI, using the POST method. This method does
        //     not block the calling thread.
        //
        // Parameters:
        //   address:
        //     An instance of System.Uri.
        //
        //   data:
        //     The data to upload to the address parameter resource.
        public void UploadStringAsync(Uri address, string data)
        {
            // POST is the default method, and no user token is passed.
            UploadStringAsync(address, "POST", data, null);
        }
        //
        // Summary:
        //     Uploads a string to the specified URI with the specified method. This method
        //     does not block the calling thread.
        //
        // Parameters:
        //   address:
        //     An instance of System.Uri.
        //
        //   method:
        //     The HTTP method used to send the string to the resource.
        //
        //   data:
        //     The data to upload to the address parameter resource.
        public void UploadStringAsync(Uri address, string method, string data)
        {
            UploadStringAsync(address, method, data, null);
        }

        public abstract void UploadStringAsync(Uri address, string method, string data, object userToken);

        /// <summary>
        /// Takes no token, so it applies to the client as a whole and not to one request.
        /// </summary>
        public abstract void CancelAsync();
        public event EventHandler<PrioritizedDownloadImageCompletedEventArgs> DownloadImageCompleted;
        public event EventHandler<PrioritizedDownloadStringCompletedEventArgs> DownloadStringCompleted;
        public event EventHandler<PrioritizedOpenReadCompletedEventArgs> OpenReadCompleted;
        public event EventHandler<PrioritizedUploadStringCompletedEventArgs> UploadStringCompleted;

        protected virtual void OnDownloadImageCompleted(PrioritizedDownloadImageCompletedEventArgs e)
        {
            // Copied to a local first, so a handler detaching between the null check and the call
            // cannot cause a NullReferenceException.
            EventHandler<PrioritizedDownloadImageCompletedEventArgs> handler = DownloadImageCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnDownloadStringCompleted(PrioritizedDownloadStringCompletedEventArgs e)
        {
            EventHandler<PrioritizedDownloadStringCompletedEventArgs> handler = DownloadStringCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnOpenReadCompleted(PrioritizedOpenReadCompletedEventArgs e)
        {
            EventHandler<PrioritizedOpenReadCompletedEventArgs> handler = OpenReadCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnUploadStringCompleted(PrioritizedUploadStringCompletedEventArgs e)
        {
            EventHandler<PrioritizedUploadStringCompletedEventArgs> handler = UploadStringCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
