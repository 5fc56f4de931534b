/*
 * Adds an asynchronous outgoing connect to NetSocketClient. Connect starts TcpClient.BeginConnect;
 * the completion callback ends it, opens the streams and raises OnConnected, or routes any
 * exception to OnConnectedError.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace TaldaRio {
	public class NetSocketConnect : NetSocketClient {
		public delegate void OnConnectedDelegate(NetSocketConnect socket);

		public OnErrorDelegate OnConnectedError;
		public OnConnectedDelegate OnConnected;

		public NetSocketConnect(TcpClient client, string name) : base(client, name) { }

		/// <summary>
		/// Returns true once the attempt has started, and false when Client is null or BeginConnect
		/// threw.
		/// </summary>
		public bool Connect(IPAddress ip, int port) {
			try{
				if(Client != null) {
					Client.BeginConnect(ip, port, OnConnectinFinished, this);
					return true;
				} else {
					return false;
				}
			} catch(Exception e) {
				if(OnConnectedError != null)
					OnConnectedError(this, e);
			}
			return false;
		}
		void OnConnectinFinished(IAsyncResult result) {
			Log("Finishing connection attempt");
			try {
				Client.EndConnect(result);
				OpenStreams();
				if(OnConnected != null)
					OnConnected(this);
			} catch(Exception e) {
				if(OnConnectedError != null)
					OnConnectedError(this, e);
			}
		}

		protected override void CleanupDelegates() {
			base.CleanupDelegates();
			OnConnectedError = null;
			OnConnected = null;
		}
	}
}
