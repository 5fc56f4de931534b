/*
 * Accepts TCP clients asynchronously and wraps each one in a client socket of the type chosen when
 * calling Listen, reporting it or any error through delegates. Each accept callback queues the
 * next accept. Accepting continues until CloseSafe stops the listener and sets it to null.
 */
using System;
using System.Net.Sockets;

namespace TaldaRio {
	public class NetSocketListen : NetSocket {
		public delegate void OnClientConnectedDelegate(NetSocketListen socket, NetSocketClient clientSocket);

		public TcpListener Listener;
		public OnErrorDelegate OnListenError;
		public OnClientConnectedDelegate OnClientConnected;

		public NetSocketListen(TcpListener listener, string name) : base(name) { 
			Listener = listener;
		}

		public bool Listen<T>(int maxPendingClients) where T : NetSocketClient {
			try{
				StartListener<T>(maxPendingClients);
				return true;
			} catch(Exception e) {
				if(OnListenError != null)
					OnListenError(this, e);
			}
			// Reached only when starting fails, after the error is reported.
			return false;
		}
		protected override void CloseSafe() {
			if(Listener != null) {
				Listener.Stop();
				Listener = null;
			}
		}
		protected override void CleanupDelegates() {
			base.CleanupDelegates();
			OnClientConnected = null;
			OnListenError = null;
		}

		void StartListener<T>(int pendingClients) where T : NetSocketClient {
			Listener.Start(pendingClients);
			Listener.BeginAcceptTcpClient(AcceptClientCallBack<T>, this);
		}

		void AcceptClientCallBack<T>(IAsyncResult result) where T : NetSocketClient {
			NetSocketListen state = (NetSocketListen)result.AsyncState;
			// After CloseSafe, a pending callback does nothing and does not queue another accept.
			if (state.Listener != null) {
				try {
					TcpClient client = Listener.EndAcceptTcpClient(result);
					try {
						// T needs a constructor taking a TcpClient and a string. Otherwise this
						// throws, and the inner catch reports it.
						T socket = (T)Activator.CreateInstance(typeof(T), client, state.Name);
						socket.OpenStreams();
						if(OnClientConnected != null)
							OnClientConnected(state, socket);
					} catch(Exception e) {
						if(OnListenError != null && state.Listener != null)
							OnListenError(state, e);
					}

					// Queued even when setting up the client failed, so one bad client does not
					// stop accepting.
					Listener.BeginAcceptTcpClient(AcceptClientCallBack<T>, this);
				} catch(Exception e) {
					if(OnListenError != null && state.Listener != null)
						OnListenError(state, e);
				}
			}
		}
	}
}
