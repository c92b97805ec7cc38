// Stand-in for the Mirror networking package (Mirror, Mirror.Discovery): a TCP host and client, and a UDP
// discovery request and answer. Addresses and ports are settings (fields) that default to loopback, so nothing
// leaves this machine; what arrives from the network reaches the scripts on the main thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace Mirror
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }

        /// <summary>The address the host listens on.</summary>
        public string networkAddress = "127.0.0.1";
        public int port = 7777;

        private TcpListener listener;
        private TcpClient client;
        private readonly List<TcpClient> clients = new();

        private void Awake()
        {
            singleton = this;
        }

        /// <summary>Listens for clients on the port; each one that connects is printed.</summary>
        public void StartHost()
        {
            // Unlike Mirror, where StartHost runs a server and a local client through the active
            // transport, this stub only opens a TCP listener and logs each connection. No messages
            // pass between host and clients.
            StopHost();
            listener = new TcpListener(IPAddress.Parse(networkAddress), port);
            listener.Start();
            TcpListener listening = listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient accepted;
                    try
                    {
                        accepted = await listening.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (clients) clients.Add(accepted);
                    Engine.mainThread.Enqueue(() => Debug.Log($"Host: client connected from {accepted.Client.RemoteEndPoint}"));
                }
            });
            Debug.Log($"Host: listening on {networkAddress}:{port}");
        }

        public void StopHost()
        {
            // Unlike Mirror's StopHost, this leaves the client connection open. The client is
            // disposed only by OnDestroy or the next StartClient.
            listener?.Stop();
            listener = null;
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Dispose();
                clients.Clear();
            }
        }

        /// <summary>Connects to the host's address and port that the URI names.</summary>
        public void StartClient(Uri uri)
        {
            client?.Dispose();
            TcpClient connecting = client = new TcpClient();
            connecting.ConnectAsync(uri.Host, uri.Port).ContinueWith(t => Engine.mainThread.Enqueue(() =>
                Debug.Log(t.IsCompletedSuccessfully ? $"Client: connected to {uri}" : $"Client: could not connect to {uri}")));
        }

        private void OnDestroy()
        {
            StopHost();
            client?.Dispose();
        }
    }
}

namespace Mirror.Discovery
{
    public struct ServerResponse
    {
        public long serverId;
        public Uri uri;
        public string serverName;
        public string richPresence;
        public string accessCode;
    }

    [Serializable]
    public class ServerFoundUnityEvent : UnityEvent<ServerResponse>
    {
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        private static readonly long runServerId = System.Random.Shared.NextInt64(1, long.MaxValue);
        private const string Request = "karaoke-discovery?";
        private static readonly byte[] request = Encoding.UTF8.GetBytes(Request);

        /// <summary>Where discovery requests go, and where the host answers them.</summary>
        public string discoveryAddress = "127.0.0.1";
        public int serverBroadcastListenPort = 47777;
        public ServerFoundUnityEvent OnServerFound = new();

        public string ServerName;
        public string ServerAccessCode;
        public string RichPresence;

        private UdpClient server;
        private UdpClient searcher;
        private CancellationTokenSource searching;

        /// <summary>Answers each discovery request with this room as it is at that moment.</summary>
        public void AdvertiseServer()
        {
            server?.Dispose();
            IPEndPoint local = new(IPAddress.Parse(discoveryAddress), serverBroadcastListenPort);
            UdpClient answering = server = new UdpClient(local);
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        UdpReceiveResult received = await answering.ReceiveAsync();
                        if (Encoding.UTF8.GetString(received.Buffer) != Request) continue;
                        ServerResponse answer = new()
                        {
                            serverId = runServerId,
                            uri = new UriBuilder("tcp4", local.Address.ToString(), NetworkManager.singleton.port).Uri,
                            serverName = ServerName,
                            richPresence = RichPresence,
                            accessCode = ServerAccessCode,
                        };
                        byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                        await answering.SendAsync(bytes, bytes.Length, received.RemoteEndPoint);
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (SocketException)
                    {
                    }
                }
            });
        }

        /// <summary>Sends a request about every second until StopDiscovery; each answer raises OnServerFound.</summary>
        public void StartDiscovery()
        {
            StopSearching();
            UdpClient udp = searcher = new UdpClient(new IPEndPoint(IPAddress.Parse(discoveryAddress), 0));
            CancellationTokenSource stop = searching = new CancellationTokenSource();
            // Requests go only to discoveryAddress, whereas Mirror's discovery broadcasts them to
            // the local network.
            IPEndPoint host = new(IPAddress.Parse(discoveryAddress), serverBroadcastListenPort);
            Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    try
                    {
                        await udp.SendAsync(request, request.Length, host);
                        // Mirror repeats the request every ActiveDiscoveryInterval, three seconds
                        // by default. This stub uses one second.
                        await Task.Delay(1000, stop.Token);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
            });
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        UdpReceiveResult received = await udp.ReceiveAsync();
                        ServerResponse found = JsonConvert.DeserializeObject<ServerResponse>(Encoding.UTF8.GetString(received.Buffer));
                        Engine.mainThread.Enqueue(() =>
                        {
                            // Mirror replaces the answer's URI host with the sender's address
                            // before raising OnServerFound. This stub passes on the address the
                            // host reported unchanged.
                            if (searching == stop) OnServerFound.Invoke(found);
                        });
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /// <summary>Stops searching and stops answering.</summary>
        public void StopDiscovery()
        {
            StopSearching();
            server?.Dispose();
            server = null;
        }

        private void StopSearching()
        {
            searching?.Cancel();
            searching = null;
            searcher?.Dispose();
            searcher = null;
        }

        private void OnDestroy() => StopDiscovery();
    }
}
