/*
 * Base for socket wrappers, holding the callback delegates that owners assign and fixing the
 * teardown order. Disconnect first clears the data and error callbacks, then closes through the
 * subclass's CloseSafe. In finally it closes again and fires OnDisconnect before clearing it, so
 * OnDisconnect still runs if closing threw and cannot fire a second time.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

namespace TaldaRio {
	public abstract class NetSocket {
		public const byte NULL_TERMINATOR = 0;

		public delegate void OnDisconnectDelegate(NetSocket socket);
		public delegate void OnErrorDelegate(NetSocket socket, Exception exception);
		public delegate void OnReceiveDataDelegate(NetSocket socket, byte[] data);
		public delegate void OnSendDataDelegate(NetSocket socket, int bytesSend);

		public OnDisconnectDelegate OnDisconnect;
		public OnReceiveDataDelegate OnReceiveData;
		public OnSendDataDelegate OnSendData;
		public OnErrorDelegate OnReveiceError;
		public OnErrorDelegate OnSendError;

		public NetSocket(string name) {
			Name = name;
		}
		public string Name { get; private set; }


		public virtual void Disconnect() {
			try {
				CleanupDelegates();
				CloseSafe();
			} catch (Exception e) {
				Warn("Failed to disconnect socket: " + e);
			} finally {
				CleanupDisconnect();
			}
		}
		void CleanupDisconnect() {
			CloseSafe();
			if(OnDisconnect != null)
				OnDisconnect(this);
			OnDisconnect = null;
		}


		/// <summary>
		/// Implementations must tolerate a second call, since CleanupDisconnect calls this again
		/// after Disconnect.
		/// </summary>
		protected abstract void CloseSafe();

		protected virtual void CleanupDelegates() {
			OnReceiveData = null;
			OnSendData = null;
			OnReveiceError = null;
			OnSendError = null;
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
}
