/*
 * Sends and receives typed messages over a TCP connection. Each message is an Int32 type, and a
 * Frame adds an Int32 length and that many bytes. OpenStreams must run before BeginReceive.
 * BeginReceive starts a thread that reads messages and sends an empty keep-alive frame once the
 * timeout passes. Data and errors go out through the base class's events.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using TaldaRio.Jobs;

namespace TaldaRio {
	public class NetSocketClient : NetSocket {
		public enum NetMessageType {
			Disconnect = 1,
			Frame = 2,
		}

		// The longest frame taken from a peer: a length beyond it is not allocated, the peer is dropped.
		public const int MAX_FRAME_LENGTH = 16 * 1024 * 1024;

		NetworkStream	stream;
		BinaryReader	reader;
		BinaryWriter	writer;
		public Hashtable ClientData;
		Thread receiveThread;

		/// <summary>
		/// Milliseconds of the last keep-alive; only KeepAlife and BeginReceive set it, so frames
		/// sent through Send do not delay the next keep-alive.
		/// </summary>
		long keepAlifeTimeStamp;

		public NetSocketClient(TcpClient client, string name) : base(name) {
			Client		= client;
			ClientData	= new Hashtable();
		}
		public TcpClient Client { get; private set; }

		public virtual void OpenStreams() {
			CacheStream();
			reader = new BinaryReader(stream);
			writer = new BinaryWriter(stream);
		}
		
		/// <summary>
		/// The fields are nulled before closing so the receive loop's condition fails on its next
		/// check.
		/// </summary>
		protected virtual void CloseStreams() {
			BinaryReader r		= reader;
			BinaryWriter w		= writer;
			NetworkStream s     = stream;
			reader			= null;
			writer			= null;
			stream			= null;
			r.Close();
			w.Close();
			s.Close();
		}

		void CacheStream() {
			if(stream == null)
				stream = Client.GetStream();
		}

		/// <summary>
		/// Does nothing once the stream is gone; the TcpClient is still closed if closing the
		/// streams throws.
		/// </summary>
		protected override void CloseSafe() {
			if(stream != null) {
				try {
					CloseStreams();
				} catch(Exception e) {
					Warn("Failed to shutdown client streams: " + e);
				} finally {
					try {
						TcpClient oldClient = Client;
						Client = null;
						oldClient.Close();
					} catch(Exception e) {
						Warn("Failed to shutdown client: " + e);
					}
				}
			}
		}

		/// <summary>
		/// Without OpenStreams first, the loop condition is false at once and the thread ends. A
		/// call while a thread exists does nothing.
		/// </summary>
		public void BeginReceive(float timeout) {
			if(receiveThread == null) {
				receiveThread = new Thread(()=>{
					while(reader != null && stream != null && writer != null) {
						Receive();
						KeepAlife(timeout);
					}
					lock(receiveThread) {
						receiveThread = null;
					}
				});
				keepAlifeTimeStamp = TimeUtils.CurrentTimeMillis();
				receiveThread.Start();
			}
		}
		void KeepAlife(float timeout) {
			long time = TimeUtils.CurrentTimeMillis();
			// With a timeout of 5, an empty frame goes out once more than 5000 ms have passed.
			if(time - keepAlifeTimeStamp > timeout * 1000) {
				Log("Keep Alife");
				Send(new byte[0], NetMessageType.Frame);
				keepAlifeTimeStamp = time;
			}
		}

		void Receive() {
			try {
				// Nothing is read until bytes are waiting, so the loop keeps polling.
				if(stream.DataAvailable) {
					NetMessageType type = (NetMessageType)reader.ReadInt32();
					switch(type) {
					case NetMessageType.Disconnect:
						// A Disconnect reaches listeners only as an error through OnReveiceError.
						throw new Exception("Client wants to disconnect.");
					case NetMessageType.Frame:
						int length = reader.ReadInt32();
						if(length < 0 || length > MAX_FRAME_LENGTH)
							throw new Exception("Frame length out of range: " + length);
						byte[] data = reader.ReadBytes(length);
						// Empty frames, such as keep-alives, are not passed on.
						if(data != null && data.Length > 0)
							OnReceiveData(this, data);
						break;
					}
				}
			} catch (Exception e) {
				if(OnReveiceError != null)
					OnReveiceError(this, e);
			}
		}


		public void Send(byte[] buffer, NetMessageType type = NetMessageType.Frame) {
			if(writer != null) {
				try{
					// A 10-byte frame counts 4 + 4 + 10 = 18 bytes; a Disconnect counts only its 4
					// type bytes.
					int bytesSend = 4;
					writer.Write(Convert.ToInt32(type));
					switch(type) {
					case NetMessageType.Frame:
						writer.Write(buffer.Length);
						writer.Write(buffer);
						bytesSend+=buffer.Length + 4;
						break;
					}
					writer.Flush();
					OnSendData(this, bytesSend);
				} catch (Exception e) {
					if(OnSendError != null)
						OnSendError(this, e);
				}
			}
		}

		public void Send(INetMessage message) {
			Send(message.Serialize(), NetMessageType.Frame);
		}
	}
}
