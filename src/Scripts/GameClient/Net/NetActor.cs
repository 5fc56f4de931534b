/*
 * Wraps TCP sockets for both ends of a connection. NetActor creates NetSocket instances by
 * reflection, wires their callbacks to its own handlers, and turns received bytes into INetMessage
 * objects of the type fixed when the socket was created. Each handler that reaches user code
 * passes the public Action to TaskRunner.QueueOnMainThread instead of calling it on the socket's
 * thread. NetActorClient drives one outgoing NetSocketConnect, and NetActorServer owns a
 * NetSocketListen plus a locked list of accepted NetSocketClient instances. Close is guarded by
 * closeLock and a state flag, so the nested Close calls that disconnect callbacks trigger do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using TaldaRio.Jobs;

namespace TaldaRio {
	// Base class for the server and client implementations
	public abstract class NetActor {
		/// <summary>
		/// Shared by the subclasses' Close overrides. C# locks are re-entrant, so a Close reached
		/// from a disconnect callback on the same thread does not deadlock.
		/// </summary>
		protected object closeLock = new object();
		public NetActor(string name) {
			Name = name;
		}
		public string Name { get; private set; }

		public Action<bool> OnSendData;
		public Action<INetMessage> OnReceiveData;
		public Action<NetSocket> OnDisconnected;
		public Action<Exception> OnSendError;
		public Action<Exception> OnReceiveError;
		public Action OnClosed;
		/// <summary>
		/// This is set by the last CreateClientSocket or CreateListenSocket call, and
		/// CreateNetMessage instantiates it. It must therefore be an INetMessage with a
		/// parameterless constructor.
		/// </summary>
		public Type NetMessage;

		/// <summary>
		/// OnClosed is invoked directly on the caller's thread, not queued like the other
		/// callbacks.
		/// </summary>
		public virtual void Close() {
			if(OnClosed != null)
				OnClosed();
		}

		protected T CreateClientSocket<T, T2>() where T : NetSocket where T2 : INetMessage {
			return CreateClientSocket<T, T2>(new TcpClient());
		}
		protected T CreateClientSocket<T, T2>(TcpClient client) where T : NetSocket where T2 : INetMessage {
			// Activator needs T to have a public (TcpClient, string) constructor, as
			// NetSocketConnect and NetSocketAdmin do. Without one, this throws.
			T socket		= (T)Activator.CreateInstance(typeof(T), client, Name);
			NetMessage		= typeof(T2);
			socket.OnSendData = OnSocketSendData;
			socket.OnReceiveData = OnSocketReceiveData;
			socket.OnSendError = OnSocketSendError;
			socket.OnReveiceError = OnSocketReceiveError;
			socket.OnDisconnect = OnSocketDisconnect;
			
			return socket;
		}
		protected T CreateListenSocket<T, T2>(IPAddress ip, int port) where T : NetSocket where T2 : INetMessage {
			return CreateListenSocket<T, T2>(new TcpListener(ip, port));
		}
		protected T CreateListenSocket<T, T2>(TcpListener listener) where T : NetSocket where T2 : INetMessage {
			// Here T needs a (TcpListener, string) constructor instead.
			T socket		= (T)Activator.CreateInstance(typeof(T), listener, Name);
			NetMessage		= typeof(T2);
			socket.OnSendData = OnSocketSendData;
			socket.OnReceiveData = OnSocketReceiveData;
			socket.OnSendError = OnSocketSendError;
			socket.OnReveiceError = OnSocketReceiveError;
			socket.OnDisconnect = OnSocketDisconnect;
			return socket;
		}

		/// <summary>
		/// Null or empty data yields a default-constructed message, with no Deserialize call.
		/// </summary>
		public virtual INetMessage CreateNetMessage(byte[] data) {
			INetMessage msg = Activator.CreateInstance(NetMessage) as INetMessage;
			if(data != null && data.Length > 0) {
				msg.Deserialize(data);
			}
			return msg;
		}

		public virtual void Send(NetSocketClient socket, INetMessage message) {
			socket.Send(message.Serialize(), NetSocketClient.NetMessageType.Frame);
		}

		/// <summary>
		/// The byte count is reduced to a bool. NetSocketClient.Send reports at least 4 bytes when
		/// a write succeeds, so listeners receive true.
		/// </summary>
		protected virtual void OnSocketSendData(NetSocket socket, int bytesSend) {
			if(OnSendData != null)
				TaskRunner.QueueOnMainThread(()=>OnSendData(bytesSend > 0));
		}
		protected virtual void OnSocketReceiveData(NetSocket socket, byte[] data) {
			if(OnReceiveData != null) {
				// The message is built on the socket's thread before queuing, so deserialization
				// cost stays off the main thread and only the callback is deferred.
				INetMessage msg = CreateNetMessage(data);
				TaskRunner.QueueOnMainThread(()=>OnReceiveData(msg));
			}
		}
		protected virtual void OnSocketDisconnect(NetSocket socket) {
			Log("Socket Disconnected");
			// Close runs before OnDisconnected is queued. When this handler was itself reached
			// from Close via Disconnect, the cleared state flag turns this inner Close into a
			// no-op.
			this.Close();
			if(OnDisconnected != null)
				TaskRunner.QueueOnMainThread(()=>OnDisconnected(socket));
		}
		protected virtual void OnSocketSendError(NetSocket socket, Exception exception) {
			Warn("Send error: " + exception);
			if(OnSendError != null)
				TaskRunner.QueueOnMainThread(()=>OnSendError(exception));
		}
		protected virtual void OnSocketReceiveError(NetSocket socket, Exception exception) {
			Warn("Receive error: " + exception);
			if(OnReceiveError != null)
				TaskRunner.QueueOnMainThread(()=>OnReceiveError(exception));
		}


		public void Log(string message) {
			Debug.Log(string.Format("[{0}:{1}] {2}", this.GetType(), Name, message));
		}
		public void Warn(string message) {
			Debug.LogWarning(string.Format("[{0}:{1}] {2}", this.GetType(), Name, message));
		}
		public void Error(string message) {
			Debug.LogError(string.Format("[{0}:{1}] {2}", this.GetType(), Name, message));
		}
	}

	public class NetActorClient : NetActor {
		NetSocketConnect server;
		public Action OnConnected;
		public Action<Exception> OnConnectionError;
		int timeout;

		public NetActorClient(string name) : base(name) {}

		public bool IsConnected { get; private set; }

		/// <summary>
		/// Returns true once the asynchronous connect has started, not when it succeeds; the
		/// outcome arrives later through OnConnected or OnConnectionError. It returns false if a
		/// server socket already exists or setup threw. timeout is in seconds and becomes the
		/// receive thread's keepalive interval.
		/// </summary>
		public bool Connect<T>(IPAddress ip, int port, int timeout = 30) where T : INetMessage {
			if(server == null) {
				IsConnected = false;
				Log("Connecting to " + ip + ":" + port);
				try {
					this.timeout = timeout;
					server = CreateClientSocket<NetSocketConnect, T>();
					server.OnConnectedError = OnConnectedError;
					server.OnConnected = OnSocketConnected;

					// Removing each handler before adding it stops repeated Connect calls from
					// stacking duplicate subscriptions. With the handler attached, any send or
					// receive error closes the client.
					OnSendError -= OnConnectionLostError;
					OnSendError += OnConnectionLostError;
					OnReceiveError -= OnConnectionLostError;
					OnReceiveError += OnConnectionLostError;

					// IsConnected is set before the connection completes, so a Close during the
					// pending attempt (for example from OnConnectedError) still tears the socket
					// down.
					IsConnected = true;
					server.Connect(ip, port);
					return true;
				} catch(Exception e) {
					Warn("Exception when attempting to connect to (" + ip + ":" + port + "): " + e);
				}
			} else {
				Warn("Can not connect because we are already connected");
			}
			return false;
		}

		/// <summary>
		/// Needs a prior Connect. Before that, or after Close, server is null and this call throws.
		/// </summary>
		public virtual void Send(INetMessage message) {
			server.Send(message);
		}

		public override void Close() {
			lock (closeLock) {
				// IsConnected is cleared first, so the nested path server.Disconnect →
				// OnSocketDisconnect → Close finds it false and returns.
				if (IsConnected) {
					IsConnected = false;
					Log("Closing Client");
					if (server != null) {
						// The Disconnect message goes out before the streams close, so the peer's
						// Receive reads it and treats it as an error-driven disconnect.
						server.Send(null, NetSocketClient.NetMessageType.Disconnect);
						server.Disconnect();
						server = null;
					}
					Log("Closing Client - Done");
					base.Close();
				}
			}
		}
		protected virtual void OnSocketConnected(NetSocketConnect socket) {
			Log("Connected to server");
			// Runs on the connect completion thread and starts the receive thread, which also
			// sends keepalives every timeout seconds.
			socket.BeginReceive(timeout);
			IsConnected = true;
			if(OnConnected != null)
				TaskRunner.QueueOnMainThread(OnConnected);
		}

		protected virtual void OnConnectedError(NetSocket socket, Exception exception) {
			Warn("Connect error: " + exception);
			this.Close();
			if(OnConnectionError != null)
				TaskRunner.QueueOnMainThread(()=>{if(OnConnectionError != null)OnConnectionError(exception);});
		}

		/// <summary>
		/// Reached through the OnSendError and OnReceiveError subscriptions made in Connect. It
		/// runs on the main thread because the base handlers queue those Actions. A Disconnect
		/// message from the server surfaces here as a receive error.
		/// </summary>
		protected virtual void OnConnectionLostError(Exception exception) {
			Warn("Connection error: " + exception);
			this.Close();
			if(OnConnectionError != null)
				TaskRunner.QueueOnMainThread(()=>{if(OnConnectionError != null)OnConnectionError(exception);});
		}
	}

	public class NetActorServer : NetActor {
		public delegate bool CheckClientSocketDelegate(NetSocketClient client);

		NetSocketListen socket;
		public Action<NetSocketClient> OnClientConnected;
		public Action<NetSocketClient> OnClientDisconnected;
		public Action<NetSocketClient, bool> OnClientSendData;
		public Action<NetSocketClient, INetMessage> OnClientReceiveData;
		public Action<Exception> OnListenError;
		public Action<Exception> OnClientSendError;
		public Action<Exception> OnClientReceiveError;
		List<NetSocketClient> clients = new List<NetSocketClient>();

		int connectedClients;
		int timeout;

		public NetActorServer(string name) : base(name) { }

		/// <summary>
		/// Returns a copy taken under the lock, so callers can iterate it while sockets are added
		/// or removed.
		/// </summary>
		public NetSocketClient[] Clients { get {
				lock(clients) {
					return clients.ToArray();
				}
			} }
		public bool IsListening { get; private set; }
		/// <summary>
		/// The setter clamps at zero, so a decrement at 0 leaves 0.
		/// </summary>
		public int ConnectedClients { get { return connectedClients; } private set { connectedClients = Mathf.Max(0, value); } }

		/// <summary>
		/// T is the accepted-socket type passed on to socket.Listen. The method returns true only
		/// if Listen returned without throwing, and false if a listen socket already exists.
		/// </summary>
		public bool Listen<T, T2>(int port, IPAddress listenIp, int backlog = 10, int timeout = 30) where T : NetSocketClient where T2 : INetMessage {
			if(socket == null) {
				IsListening = false;
				try {
					this.timeout = timeout;
					socket = CreateListenSocket<NetSocketListen, T2>(listenIp, port);
					socket.OnListenError = OnSocketListenError;
					socket.OnClientConnected = OnSocketClientConnected;
					socket.OnDisconnect = OnSocketDisconnect;
					socket.Listen<T>(backlog);
					IsListening = true;
					return true;
				} catch(Exception e) {
					Warn("Exception when attempting to host (" + port + "): " + e);
				}
			} else {
				Warn("Can not listen because we are already listening");
			}
			return false;
		}

		public virtual void Broadcast(INetMessage data, CheckClientSocketDelegate checkIfSuitable = null, NetSocketClient.NetMessageType type = NetSocketClient.NetMessageType.Frame) {
			Broadcast(data.Serialize(), checkIfSuitable, type);
		}
		public virtual void Broadcast(byte[] data, CheckClientSocketDelegate checkIfSuitable = null, NetSocketClient.NetMessageType type = NetSocketClient.NetMessageType.Frame) {
			lock(clients) {
				// Iterates a copy because a failing client.Send runs OnClientSocketSendError on
				// this same thread. That handler removes the client from clients under this
				// re-entrant lock, which would break a foreach over the live list.
				List<NetSocketClient> stale = new List<NetSocketClient>(clients);
				foreach (var client in stale) {
					if(checkIfSuitable == null || checkIfSuitable(client))
						client.Send(data, type);
				}
			}
		}

		public override void Close() {
			lock (closeLock) {
				if (IsListening) {
					IsListening = false;
					Log("Closing Server");
					lock (clients) {
						// A copy is needed because client.Disconnect fires
						// OnClientSocketDisconnect, which removes that client from clients.
						List<NetSocketClient> stale = new List<NetSocketClient>(clients);
						foreach (var client in stale) {
							client.Send(null, NetSocketClient.NetMessageType.Disconnect);
							client.Disconnect();
						}
						clients.Clear();
					}
					// Reset after the loop, because each client's disconnect callback has already
					// decremented the counter.
					ConnectedClients = 0;
					if (socket != null) {
						// This fires OnSocketDisconnect, which re-enters Close and returns because
						// IsListening is false, then queues OnDisconnected.
						socket.Disconnect();
						socket = null;
					}
					Log("Closing Server - Done");
					base.Close();
				}
			}
		}

		/// <summary>
		/// Rewires the accepted socket's callbacks to the server's client handlers so events carry
		/// the client. The socket joins clients before BeginReceive, so any error from its receive
		/// thread finds it in the list to remove.
		/// </summary>
		void OnSocketClientConnected(NetSocketListen socket, NetSocketClient clientSocket) {
			Log("Client connected");
			ConnectedClients++;
			clientSocket.OnReceiveData = OnClientSocketReceiveData;
			clientSocket.OnSendData = OnClientSocketSendData;
			clientSocket.OnReveiceError = OnClientSocketReceiveError;
			clientSocket.OnSendError = OnClientSocketSendError;
			clientSocket.OnDisconnect = OnClientSocketDisconnect;
			if(OnClientConnected != null)
				TaskRunner.QueueOnMainThread(()=>OnClientConnected(clientSocket));
			lock(clients) {
				clients.Add(clientSocket);
			}
			clientSocket.BeginReceive(timeout);
		}

		protected virtual void OnClientSocketSendData(NetSocket socket, int bytesSend) {
			if(OnClientSendData != null) {
				var clientSocket = socket as NetSocketClient;
				TaskRunner.QueueOnMainThread(()=>OnClientSendData(clientSocket, bytesSend > 0));
			}
		}

		protected virtual void OnClientSocketReceiveData(NetSocket socket, byte[] data) {
			if(OnClientReceiveData != null) {
				var clientSocket = socket as NetSocketClient;
				INetMessage message = CreateNetMessage(data);
				TaskRunner.QueueOnMainThread(()=>OnClientReceiveData(clientSocket, message));
			}
		}
		
		void OnSocketListenError(NetSocket socket, Exception exception) {
			Warn("Listen error: " + exception);
			this.Close();
			if(OnListenError != null)
				TaskRunner.QueueOnMainThread(()=>OnListenError(exception));
		}

		/// <summary>
		/// socket.Disconnect clears this socket's data and error delegates and fires its
		/// OnDisconnect, that is OnClientSocketDisconnect. As a result, OnClientDisconnected is
		/// queued as well as OnClientReceiveError.
		/// </summary>
		protected virtual void OnClientSocketReceiveError(NetSocket socket, Exception exception) {
			Log("Client disconnected: " + exception);
			var clientSocket = socket as NetSocketClient;
			lock(clients) {
				socket.Disconnect();
				clients.Remove(clientSocket);
			}
			ConnectedClients--;
			if(OnClientReceiveError != null)
				TaskRunner.QueueOnMainThread(()=>OnClientReceiveError(exception));
		}

		protected virtual void OnClientSocketSendError(NetSocket socket, Exception exception) {
			Log("Client disconnected: " + exception);
			var clientSocket = socket as NetSocketClient;
			lock(clients) {
				socket.Disconnect();
				clients.Remove(clientSocket);
			}
			ConnectedClients--;
			if(OnClientSendError != null)
				TaskRunner.QueueOnMainThread(()=>OnClientSendError(exception));
		}

		protected virtual void OnClientSocketDisconnect(NetSocket socket) {
			Log("Client disconnected");
			var clientSocket = socket as NetSocketClient;
			lock(clients) {
				clients.Remove(clientSocket);
			}
			ConnectedClients--;
			if(OnClientDisconnected != null)
				TaskRunner.QueueOnMainThread(()=>OnClientDisconnected(clientSocket));
		}
	}
}
