/*
 * Runs an admin endpoint on top of NetActorServer. Init subscribes HandleMessage to received
 * messages, then listens with NetAdminMessage as the message type and NetSocketAdmin as the
 * accepted socket type. Each call to HandleMessage sends one reply: RemoteLog and Command_Exec are
 * dispatched, any other type is answered with UnkownMessage, the request Id is copied into the
 * reply, and Error with Id -1 is sent when the message or socket has the wrong type. Remote log
 * lines go to PSLog; commands are forwarded to the GameClient singleton and acknowledged as
 * Pending.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using TaldaRio.Jobs;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NetAdminServer : NetActorServer {
		public enum AdminServerMessageType {
			Success,
			Error,
			Pending,
			UnkownMessage,
			RemoteLog,
			RemoteLog_Subscribe,
			RemoreLog_Unsubscribe,
			Command_Exec,
			Command_Exec_NoCommand,
			Command_Response,
		}

		/// <summary>
		/// On the wire this is a hash with keys "type" (enum as int), "data" (the Data hash) and
		/// "id".
		/// </summary>
		public class NetAdminMessage : INetMessage {
			public const int INVALID_MESSAGE_ID = -1;
			public Hashtable Data;
			public AdminServerMessageType MessageType;
			public int Id = INVALID_MESSAGE_ID;

			public NetAdminMessage() {
				Data = new Hashtable();
				MessageType = AdminServerMessageType.UnkownMessage;
			}
			public NetAdminMessage(AdminServerMessageType type) {
				Data = new Hashtable();
				this.MessageType = type;
			}
			public NetAdminMessage(AdminServerMessageType type, Hashtable data) {
				this.Data = data;
				this.MessageType = type;
			}
			public NetAdminMessage(int id, AdminServerMessageType type) {
				Data = new Hashtable();
				this.MessageType = type;
				this.Id = id;
			}
			public NetAdminMessage(int id, AdminServerMessageType type, Hashtable data) {
				this.Data = data;
				this.MessageType = type;
				this.Id = id;
			}
			/// <summary>
			/// A missing "id" gives 0, not INVALID_MESSAGE_ID. On an exception the error is logged
			/// and fields assigned before the throw keep their new values.
			/// </summary>
			public void Deserialize(byte[] bytes) {
				try {
					var data = bytes.FromJSONByteArray();
					Data = data.GetHash("data", new Hashtable());
					MessageType = data.GetEnum("type", AdminServerMessageType.UnkownMessage);
					Id = data.Get<int>("id", 0);
				} catch(Exception e) {
					Debug.LogException(e);
				}
			}

			/// <summary>
			/// On failure this returns an empty array, which NetSocketClient sends as a zero-length
			/// frame that receivers drop.
			/// </summary>
			public byte[] Serialize() {
				try {
					Hashtable data = new Hashtable();
					data.Add("type", Convert.ToInt32(MessageType));
					data.Add("data", Data);
					data.Add("id", Id);
					return data.ToJSONByteArray();
				} catch(Exception e) {
					Debug.LogException(e);
					return new byte[0];
				}
			}
		}
		public const int ADMIN_SERVER_PORT = 5050;

		public const int LOG_CACHE_THESHOLD = 1;
		public bool EnableRemoteLog = true;
		List<Logger.LogItem> logCache = new List<Logger.LogItem>();

		public NetAdminServer(string name) : base(name) {}

		public void Init() {
			// HandleMessage is subscribed before Listen so that no client message can arrive
			// without a handler.
			this.OnClientReceiveData += HandleMessage;
			this.Listen<NetSocketAdmin, NetAdminMessage>(ADMIN_SERVER_PORT, NetUtils.GetPrivateIp());
		}
			
		void HandleMessage(NetSocketClient client, INetMessage message) {
			NetAdminMessage adminMessage = message as NetAdminMessage;
			NetSocketAdmin admin = client as NetSocketAdmin;
			NetAdminMessage response = null;
			if(adminMessage != null && admin != null) {
				switch(adminMessage.MessageType) {
				case AdminServerMessageType.RemoteLog:
					response = HandleRemoteLogMessage(admin, adminMessage);
					break;
				case AdminServerMessageType.Command_Exec:
					response = HandleCommandMessage(admin, adminMessage);
					break;
				default:
					response = new NetAdminMessage(AdminServerMessageType.UnkownMessage);
					break;
				}
			}

			// The Id is echoed only when the request was a NetAdminMessage. The fallback Error
			// reply always carries -1.
			if(response != null && adminMessage != null) {
				response.Id = adminMessage.Id;
			}
			
			Send(client, response ?? new NetAdminMessage(-1, AdminServerMessageType.Error));
		}

		NetAdminMessage HandleRemoteLogMessage(NetSocketAdmin client, NetAdminMessage adminMessage) {
			// Example: a "type" of 2 is LogType.Warning and selects PSLog.W; a missing type
			// defaults to Error and selects PSLog.E.
			LogType type = (LogType)adminMessage.Data.Get<int>("type", (int)LogType.Error);
			PSLog.DebugLogger logger = GetLoggerForType(type);
			string message = adminMessage.Data.Get<string>("message", string.Empty);
			logger(message);

			return new NetAdminMessage(AdminServerMessageType.Success);
		}

		/// <summary>
		/// Log maps to L and Warning to W; every other LogType, including Assert and Exception,
		/// falls to E.
		/// </summary>
		PSLog.DebugLogger GetLoggerForType(LogType type) {
			if(type == LogType.Log) {
				return PSLog.L(CommonLogCategories.RemoteLog, true);
			} else if(type == LogType.Warning) {
				return PSLog.W(CommonLogCategories.RemoteLog, true);
			} else {
				return PSLog.E(CommonLogCategories.RemoteLog, true);
			}
		}
			
		/// <summary>
		/// Replies Command_Exec_NoCommand when Data is null or the parsed command type is
		/// UnkownCommand, and Pending once the command has been handed to GameClient. The request
		/// Id is copied onto the command.
		/// </summary>
		NetAdminMessage HandleCommandMessage(NetSocketAdmin client, NetAdminMessage message) {
			var type = AdminServerMessageType.Command_Exec_NoCommand;
			if(message.Data != null) {
				var command = GameClient.AdminCommand.FromHash(message.Data, client);
				command.Id = message.Id;

				Log(string.Format("Admin Command received: {0}", command.Type));
				if(command.Type != GameClient.AdminCommandType.UnkownCommand) {
					PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.SendAdminCommand(command);
					type = AdminServerMessageType.Pending;
				}
			}
			return new NetAdminMessage(type);
		}
	}
}
