/*
 * Tests the manager's clients and binding element against an HttpListener on a free loopback port.
 * xUnit builds a new instance of the class for each test and disposes of it afterwards, so every
 * test gets its own server and NetworkManager. The server records each request it sees. Tests wait
 * on BlockingCollections of completion events. "/hold" requests keep a manager slot busy until the
 * test releases the semaphore, so a test can fill both running slots and queue more behind them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using Microsoft.Maps.Network;
using Xunit;

namespace Microsoft.Maps.Tests
{
    public class NetworkTests : IDisposable
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// Bound for every wait, so a lost event fails the test instead of hanging it.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// One entry per request, "METHOD path body X-Test", in the order the requests reach the
        /// server.
        /// </summary>
        readonly List<string> _seen = new List<string>();
        /// <summary>
        /// Starts at zero, so each "/hold" request blocks in Answer until the test calls Release.
        /// </summary>
        readonly SemaphoreSlim _held = new SemaphoreSlim(0);
        readonly NetworkManager _manager = new NetworkManager();
        readonly Uri _address;

        // Answers GET with Latin-1 text and echoes any other method's body; "/hold" waits for the
        // test to release it, and "/missing" is a 404.
        public NetworkTests()
        {
            // Port 0 lets the system choose a free port; the port is read, then freed so that
            // HttpListener can take it.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _address = new Uri("http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/");
            port.Stop();
            _listener.Prefixes.Add(_address.ToString());
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener, which ends this thread.
                    return;
                }

                // Answered on the pool, so a held request doesn't stop the loop from taking the
                // next one.
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            // ContentLength64 is -1 when the request gives no length, hence the floor at zero. An
            // empty body leaves two spaces in the entry, as in "GET /text  sent".
            byte[] body = new BinaryReader(request.InputStream).ReadBytes((int)Math.Max(0, request.ContentLength64));
            lock (_seen)
            {
                _seen.Add(request.HttpMethod + " " + request.Url.AbsolutePath + " " + Latin1.GetString(body) + " " + request.Headers["X-Test"]);
            }

            if (request.Url.AbsolutePath == "/hold")
            {
                _held.Wait();
            }

            context.Response.StatusCode = request.Url.AbsolutePath == "/missing" ? 404 : 200;
            // Echoing the body with its content type lets the binding test read back the very
            // message it sent.
            context.Response.ContentType = request.HttpMethod == "GET" ? "text/plain" : request.ContentType;
            // The GET reply is in Latin-1 bytes, so only a client whose Encoding is Latin-1 reads
            // "Grüße" back.
            byte[] reply = request.HttpMethod == "GET" ? Latin1.GetBytes("Grüße") : body;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            // Lets go of any handler still held, such as those of requests the cancel test
            // cancelled, before the listener closes.
            _held.Release(10);
            _listener.Close();
        }

        Uri At(string path)
        {
            return new Uri(_address, path);
        }

        string[] Seen()
        {
            lock (_seen)
            {
                return _seen.ToArray();
            }
        }

        [Fact]
        public void ClientRequestsReachTheServerAndComeBack()
        {
            PrioritizedWebClient client = _manager.CreatePrioritizedWebClient();
            // Set before any call, since each request copies Encoding and Headers when it is
            // queued; every entry in the final assertion carries the header.
            client.Encoding = Latin1;
            client.Headers["X-Test"] = "sent";
            BlockingCollection<object> completed = new BlockingCollection<object>();
            client.DownloadStringCompleted += (sender, e) => completed.Add(e);
            client.UploadStringCompleted += (sender, e) => completed.Add(e);
            client.OpenReadCompleted += (sender, e) => completed.Add(e);

            // Each call waits for its completion before the next one starts, so the server's list
            // comes out in call order.
            client.DownloadStringAsync(At("text"), "token");
            PrioritizedDownloadStringCompletedEventArgs text = (PrioritizedDownloadStringCompletedEventArgs)Wait(completed);
            Assert.Equal("Grüße", text.Result);
            Assert.Equal("token", text.UserState);

            client.UploadStringAsync(At("upload"), "PUT", "data");
            Assert.Equal("data", ((PrioritizedUploadStringCompletedEventArgs)Wait(completed)).Result);

            client.OpenReadAsync(At("stream"));
            using (StreamReader reader = new StreamReader(((PrioritizedOpenReadCompletedEventArgs)Wait(completed)).Result, Latin1))
            {
                Assert.Equal("Grüße", reader.ReadToEnd());
            }

            // The 404 ends as an Error, and Result stays null because the client passes Result
            // only on success.
            client.DownloadStringAsync(At("missing"));
            PrioritizedDownloadStringCompletedEventArgs missing = (PrioritizedDownloadStringCompletedEventArgs)Wait(completed);
            Assert.NotNull(missing.Error);
            Assert.Null(missing.Result);

            Assert.Equal(new[] { "GET /text  sent", "PUT /upload data sent", "GET /stream  sent", "GET /missing  sent" }, Seen());
        }

        [Fact]
        public void WaitingRequestsStartHighestPriorityFirstAndIdleFollowsTheLast()
        {
            PrioritizedWebClient held = _manager.CreatePrioritizedWebClient();
            PrioritizedWebClient client = _manager.CreatePrioritizedWebClient();
            BlockingCollection<object> completed = new BlockingCollection<object>();
            held.DownloadStringCompleted += (sender, e) => completed.Add(e);
            client.DownloadStringCompleted += (sender, e) => completed.Add(e);
            _manager.Idle += (sender, e) => completed.Add("idle");

            // Two held requests fill both running slots, so the next three wait in the queue, each
            // with the Priority set just before its call.
            held.DownloadStringAsync(At("hold"));
            held.DownloadStringAsync(At("hold"));
            foreach (NetworkPriority priority in new[] { NetworkPriority.Low, NetworkPriority.High, NetworkPriority.Normal })
            {
                client.Priority = priority;
                client.DownloadStringAsync(At(priority.ToString()));
            }

            // Freeing one hold lets each completion hand its slot to the highest waiting request:
            // High, then Normal, then Low. With the hold's own completion, that makes four events.
            // The other hold keeps the manager from going idle.
            _held.Release();
            List<object> events = Enumerable.Range(0, 4).Select(i => Wait(completed)).ToList();
            // The last hold completes with nothing waiting or running, so Idle is raised once,
            // after its completion event.
            _held.Release();
            events.Add(Wait(completed));
            events.Add(Wait(completed));

            Assert.Equal(new[] { "/High", "/Normal", "/Low" }, Seen().Select(seen => seen.Split(' ')[1]).Where(path => path != "/hold"));
            Assert.Equal(new object[] { "idle" }, events.Where(e => e is string));
            Assert.Equal("idle", events.Last());
        }

        [Fact]
        public void CancelAsyncEndsOnlyThatClientsRequests()
        {
            PrioritizedWebClient held = _manager.CreatePrioritizedWebClient();
            PrioritizedWebClient waiting = _manager.CreatePrioritizedWebClient();
            PrioritizedWebClient other = _manager.CreatePrioritizedWebClient();
            BlockingCollection<PrioritizedDownloadStringCompletedEventArgs> completed = new BlockingCollection<PrioritizedDownloadStringCompletedEventArgs>();
            foreach (PrioritizedWebClient client in new[] { held, waiting, other })
            {
                client.DownloadStringCompleted += (sender, e) => completed.Add(e);
            }

            held.DownloadStringAsync(At("hold"), "held");
            held.DownloadStringAsync(At("hold"), "held");
            // Waits until both held requests are really running at the server, so that the later
            // ones must queue.
            Assert.True(SpinWait.SpinUntil(() => Seen().Length == 2, Timeout));
            waiting.DownloadStringAsync(At("cancelled"), "waiting");
            waiting.DownloadStringAsync(At("cancelled"), "waiting");
            other.DownloadStringAsync(At("other"), "other");

            // Takes both waiting requests out of the queue; they complete as cancelled and never
            // reach the server, as the last assertion checks.
            waiting.CancelAsync();
            // Cancels the two running WebClients; their completions free the slots, and the first
            // one starts "other", the only request left waiting.
            held.CancelAsync();
            List<PrioritizedDownloadStringCompletedEventArgs> cancelled = Enumerable.Range(0, 4).Select(i => Wait(completed)).ToList();
            PrioritizedDownloadStringCompletedEventArgs done = Wait(completed);

            Assert.All(cancelled, e => Assert.True(e.Cancelled));
            // Sorted, because the cancelled completions arrive from different threads in no fixed
            // order.
            Assert.Equal(new object[] { "held", "held", "waiting", "waiting" }, cancelled.Select(e => e.UserState).OrderBy(token => token));
            Assert.Equal("other", done.UserState);
            Assert.Null(done.Error);
            Assert.DoesNotContain(Seen(), seen => seen.Contains("/cancelled"));
        }

        [Fact]
        public void BindingElementCallsAnHttpServiceAndClonesItsSettings()
        {
            PrioritizedHttpTransportBindingElement element = _manager.CreatePrioritizedHttpTransportBindingElement();
            // SOAP 1.1 text over the element's HTTP transport. The server echoes the POST, so the
            // reply is the request's own message.
            CustomBinding binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8), element);
            IChannelFactory<IRequestChannel> factory = binding.BuildChannelFactory<IRequestChannel>();
            factory.Open();
            IRequestChannel channel = factory.CreateChannel(new EndpointAddress(At("service")));
            channel.Open();
            Message reply = channel.Request(Message.CreateMessage(MessageVersion.Soap11, "urn:echo", "ping"));
            Assert.Equal("ping", reply.GetBody<string>());
            factory.Close();

            element.Priority = NetworkPriority.High;
            element.HttpStack = HttpStack.Client;
            // Clone goes through the copy constructor; the assertions check that both settings
            // come along.
            PrioritizedHttpTransportBindingElement clone = (PrioritizedHttpTransportBindingElement)element.Clone();
            Assert.Equal(NetworkPriority.High, clone.Priority);
            Assert.Equal(HttpStack.Client, clone.HttpStack);
        }

        static T Wait<T>(BlockingCollection<T> completed)
        {
            T item;
            Assert.True(completed.TryTake(out item, Timeout));
            return item;
        }
    }
}
