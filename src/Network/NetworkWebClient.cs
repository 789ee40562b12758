/*
 * Runs each download or upload as a request queued with the manager. A call builds a fresh
 * WebClient carrying this client's Encoding and Headers, and hands the manager an action to start
 * it and one to cancel it. Once started, the WebClient joins the running list and sends. On
 * completion, Complete drops it from the list, raises this client's own event and gives the slot
 * back. Image downloads read a stream and decode it into a frozen bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Media.Imaging;

namespace Microsoft.Maps.Network
{
    /// <summary>
    /// Each call queues one request with the manager at the Priority of that moment. A request runs
    /// on a WebClient of its own, since one of those can't run two requests at once. There is no
    /// browser here, so both HttpStack values send through System.Net.
    /// </summary>
    internal sealed class NetworkWebClient : PrioritizedWebClient
    {
        readonly NetworkManager _manager;
        /// <summary>
        /// WebClients whose request has started and not yet completed, so CancelAsync can reach
        /// them; every access locks the list itself.
        /// </summary>
        readonly List<WebClient> _running = new List<WebClient>();

        internal NetworkWebClient(NetworkManager manager)
        {
            _manager = manager;
            // UTF-8 unless the caller sets another. Queue copies Encoding and Headers into each
            // request at the moment of the call, so later changes reach only later calls.
            Encoding = Encoding.UTF8;
            Headers = new WebHeaderCollection();
        }

        public override Encoding Encoding { get; set; }

        public override NetworkPriority Priority { get; set; }

        public override HttpStack HttpStack { get; set; }

        public override WebHeaderCollection Headers { get; set; }

        public override void DownloadImageAsync(Uri address, object userToken)
        {
            // The second action raises a cancelled result with no error and no image, for a
            // request the manager drops before it starts.
            Queue(client =>
            {
                client.OpenReadCompleted += (sender, e) => Complete(client, () => RaiseDownloadImageCompleted(e, userToken));
                client.OpenReadAsync(address, userToken);
            }, () => OnDownloadImageCompleted(new PrioritizedDownloadImageCompletedEventArgs(null, true, userToken, null)));
        }

        public override void DownloadStringAsync(Uri address, object userToken)
        {
            Queue(client =>
            {
                // Result is passed only on success, since reading it otherwise throws; a 404, for
                // one, arrives as Error with a null Result.
                client.DownloadStringCompleted += (sender, e) => Complete(client, () => OnDownloadStringCompleted(new PrioritizedDownloadStringCompletedEventArgs(e.Error, e.Cancelled, userToken, Succeeded(e) ? e.Result : null)));
                client.DownloadStringAsync(address, userToken);
            }, () => OnDownloadStringCompleted(new PrioritizedDownloadStringCompletedEventArgs(null, true, userToken, null)));
        }

        public override void OpenReadAsync(Uri address, object userToken)
        {
            Queue(client =>
            {
                client.OpenReadCompleted += (sender, e) => Complete(client, () => OnOpenReadCompleted(new PrioritizedOpenReadCompletedEventArgs(e.Error, e.Cancelled, userToken, Succeeded(e) ? e.Result : null)));
                client.OpenReadAsync(address, userToken);
            }, () => OnOpenReadCompleted(new PrioritizedOpenReadCompletedEventArgs(null, true, userToken, null)));
        }

        public override void UploadStringAsync(Uri address, string method, string data, object userToken)
        {
            Queue(client =>
            {
                client.UploadStringCompleted += (sender, e) => Complete(client, () => OnUploadStringCompleted(new PrioritizedUploadStringCompletedEventArgs(e.Error, e.Cancelled, userToken, Succeeded(e) ? e.Result : null)));
                client.UploadStringAsync(address, method, data, userToken);
            }, () => OnUploadStringCompleted(new PrioritizedUploadStringCompletedEventArgs(null, true, userToken, null)));
        }

        /// <summary>
        /// Cancels every request of this client, waiting or running; other clients' go on.
        /// </summary>
        public override void CancelAsync()
        {
            // Waiting requests go first, because cancelling the running ones frees slots, and
            // Release would otherwise start this client's own waiting requests in them.
            _manager.Cancel(this);
            WebClient[] running;
            lock (_running)
            {
                // A copy, because Complete removes clients from the list as their cancellations
                // complete.
                running = _running.ToArray();
            }

            foreach (WebClient client in running)
            {
                client.CancelAsync();
            }
        }

        void Queue(Action<WebClient> start, Action cancel)
        {
            WebClient request = new WebClient();
            request.Encoding = Encoding;
            request.Headers.Add(Headers);
            _manager.Enqueue(new NetworkRequest(this, Priority, () =>
            {
                // Added only when the manager starts the request, so a request still waiting is
                // reached by the manager's Cancel and not by WebClient.CancelAsync.
                lock (_running)
                {
                    _running.Add(request);
                }

                start(request);
            }, cancel));
        }

        void Complete(WebClient client, Action raise)
        {
            // Removed before the event is raised, so a CancelAsync made from the handler skips a
            // client that has already finished.
            lock (_running)
            {
                _running.Remove(client);
            }

            try
            {
                raise();
            }
            finally
            {
                // In finally so that a throwing handler still frees the slot; since the event is
                // raised first, it comes before any Idle this release causes.
                _manager.Release();
            }
        }

        // System.Net's Result throws once there is an Error or the request was cancelled.
        static bool Succeeded(AsyncCompletedEventArgs e)
        {
            return e.Error == null && !e.Cancelled;
        }

        // The only lines that need WPF, kept here so the rest of the client runs without it.
        void RaiseDownloadImageCompleted(OpenReadCompletedEventArgs e, object userToken)
        {
            // A network error or cancellation passes through with a null image; a decode failure
            // takes the place of the null error.
            Exception error = e.Error;
            BitmapSource image = null;
            if (Succeeded(e))
            {
                try
                {
                    using (Stream stream = e.Result)
                    {
                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so the using block may
                        // dispose of it afterwards; Freeze lets handlers on other threads use the
                        // bitmap.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.StreamSource = stream;
                        bitmap.EndInit();
                        bitmap.Freeze();
                        image = bitmap;
                    }
                }
                catch (Exception decodeError)
                {
                    error = decodeError;
                }
            }

            OnDownloadImageCompleted(new PrioritizedDownloadImageCompletedEventArgs(error, e.Cancelled, userToken, image));
        }
    }
}
