/*
 * Accepts incoming TCP connections and turns each into a client socket object whose type is chosen
 * when listening starts. Listen records the bound address and port, starts the listener and arms
 * the first asynchronous accept. OnAccepted builds the client, opens its streams, reports it
 * through OnClientConnected and arms the next accept. The Listener property is the shared state:
 * CloseSafe clears it before stopping, and OnAccepted only re-arms while it is non-null, so
 * closing ends the accept loop. Failures are passed to OnListenError rather than thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace TaldaRio
{
    public class NetSocketListen : NetSocket
    {

        public delegate void OnClientConnectedDelegate(NetSocketListen socket, NetSocketClient clientSocket);

        public OnErrorDelegate OnListenError;
        public OnClientConnectedDelegate OnClientConnected;

        public TcpListener Listener { get; private set; }
        public IPAddress DefaultHostIP
        {
            get
            {
                // Resolved once per instance on first read, then reused.
                if (defaultHostIp == null)
                {
                    defaultHostIp = NetUtils.GetPrivateIp();
                }
                return defaultHostIp;
            }
        }
        public IPAddress ListenIP { get; private set; }
        public int Port { get; private set; }

        /// <summary>
        /// Set by Listen from its type argument; OnAccepted creates an instance of this type for
        /// every accepted connection.
        /// </summary>
        private Type socketType;
        /// <summary>
        /// Counter for client names; Listen resets it and each accept pre-increments it, so names
        /// run Client_1, Client_2 and so on.
        /// </summary>
        private uint clientId;
        private IPAddress defaultHostIp;

        public NetSocketListen(TcpListener listener, string name)
            : base(name)
        {
            Listener = listener;
        }

        /// <summary>
        /// Returns true once accepting has started, and false if there is no listener or if Start
        /// or the first accept throws. T must have a constructor taking the accepted TcpClient and
        /// a name string, because OnAccepted creates it by reflection.
        /// </summary>
        public bool Listen<T>(int backlog = 10) where T : NetSocketClient
        {
            try
            {
                if (Listener != null)
                {
                    ListenIP = ((IPEndPoint)Listener.LocalEndpoint).Address;
                    Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
                    clientId = 0;
                    Log("Listening on " + ListenIP + ":" + Port);
                    socketType = typeof(T);
                    Listener.Start(backlog);
                    Listener.BeginAcceptTcpClient(OnAccepted, Listener);
                    return true;
                }
            }
            catch (Exception e)
            {
                if (OnListenError != null)
                {
                    OnListenError.Invoke(this, e);
                }
            }
            return false;
        }

        private void OnAccepted(IAsyncResult result)
        {
            if (Listener != null)
            {
                TcpListener listener = (TcpListener)result.AsyncState;
                try
                {
                    NetSocketClient clientSocket = Activator.CreateInstance(socketType, listener.EndAcceptTcpClient(result), "Client_" + (++clientId)) as NetSocketClient;
                    clientSocket.OpenStreams();

                    if (OnClientConnected != null)
                    {
                        OnClientConnected.Invoke(this, clientSocket);
                    }
                }
                catch (Exception e)
                {
                    Warn("Exception when accepting incoming connection: " + e);
                    if (OnListenError != null)
                    {
                        OnListenError.Invoke(this, e);
                    }
                }
                // The accept is re-armed whether or not this connection succeeded, so one failed
                // client does not stop the listener.
                try
                {
                    listener.BeginAcceptTcpClient(OnAccepted, Listener);
                }
                catch (Exception e)
                {
                    if (OnListenError != null)
                    {
                        OnListenError.Invoke(this, e);
                    }
                }
            }
        }

        protected override void CloseSafe()
        {
            if (Listener != null)
            {
                try
                {
                    // The property is cleared before Stop so that an accept callback running
                    // afterwards sees null and does not re-arm.
                    TcpListener listener = Listener;
                    Listener = null;
                    listener.Stop();
                }
                catch (Exception e)
                {
                    Warn("Failed to shutdown listen socket: " + e);
                }
                finally
                {
                    Listener = null;
                }
            }
        }

        protected override void CleanupDelegates()
        {
            base.CleanupDelegates();
            OnListenError = null;
            OnClientConnected = null;
        }
    }
}
