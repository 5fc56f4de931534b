/*
 * Lets an admin point this client at a remote admin server and stream the local Unity log to it
 * while the server asks for it. Connect reads address and port from the input fields and opens the
 * shared static client with NetAdminServer.NetAdminMessage as its message type. Incoming subscribe
 * and unsubscribe messages flip LoggingRemotely, which hooks or unhooks
 * Application.logMessageReceived. While hooked, every log entry is packed into a Hashtable and
 * sent as a RemoteLog message. Disconnect, also run on application quit, turns logging off before
 * closing the connection.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace TaldaRio {
    public class AdminRemoteClientMenu: AdminMenuCategory<AdminRemoteClientMenu> {
        public const string MENU_TITLE = "Remote admin client";
        public const string MENU_PREFAB = "AdminMenu/Menus/RemoteAdminClientMenu";

        /// <summary>
        /// Static, so one connection is shared by every instance of this menu. It is created lazily
        /// through Client.
        /// </summary>
        private static NetActorClient client;

        public UnityEngine.UI.Button connectButton;
        public UnityEngine.UI.Button disconnectButton;
        public InputField ipInputField;
        public InputField portInputField;  

        private bool loggingRemotely = false;

        public static AdminMenu.Category CreateCategory() {
            AdminMenu.Category category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;

            return category;
        }

        public static NetActorClient Client {
            get {
                if (client == null) {
                    // Created on first access only. Later reads return the same instance, even
                    // after it has been closed.
                    client = new NetActorClient("Remote admin");
                }

                return client;
            }
        }

        public override void OnOpen() {
        }

        protected void OnApplicationQuit() {
            Disconnect();
        }

        public void Connect() {
            string remoteIp = ipInputField.text;
            string remotePort = portInputField.text;

            // Fails fast on blank fields. A port that is not a number still throws later, from
            // int.Parse.
            if (string.IsNullOrEmpty(remoteIp) || string.IsNullOrEmpty(remotePort)) {
                throw new System.ArgumentException("Empty connection parameters provided");
            }
            // HandleMessage must be subscribed before connecting so that a subscribe message
            // arriving right after the connection opens is not missed.
            Client.OnReceiveData += HandleMessage;
            Client.Connect<NetAdminServer.NetAdminMessage>(NetUtils.ToIp(remoteIp, null), int.Parse(remotePort), 30);
        }

        private void HandleMessage(INetMessage message) {
            NetAdminServer.NetAdminMessage adminMessage = message as NetAdminServer.NetAdminMessage;
            // Messages of any other type, and admin messages other than subscribe or unsubscribe,
            // are ignored.
            if (adminMessage != null) {
                if (adminMessage.MessageType == NetAdminServer.AdminServerMessageType.RemoteLog_Subscribe) {
                    LoggingRemotely = true;
                } else if (adminMessage.MessageType == NetAdminServer.AdminServerMessageType.RemoreLog_Unsubscribe) {
                    LoggingRemotely = false;
                }
            } 
        }

        public void Disconnect() {
            // Uses the field and not Client, so calling this before any Connect does not create a
            // client. Logging is switched off first so no log callback sends on a client that is
            // closing.
            if(client!=null && client.IsConnected) {
                LoggingRemotely = false;
                client.Close();
            }
        }

        public bool LoggingRemotely {
            get { return loggingRemotely; }
            set {
                // Guard against setting the same value twice. Without it, a repeated subscribe
                // message would attach SendRemoteMessage to the log event a second time, and every
                // entry would be sent twice.
                if (value == loggingRemotely) {
                    return;
                }
                loggingRemotely = value;

                if (loggingRemotely) {
                    Application.logMessageReceived += SendRemoteMessage;
                } else {
                    Application.logMessageReceived -= SendRemoteMessage;
                }
            }
        }

        private void SendRemoteMessage(string message, string trace, LogType logType) {
            Hashtable messageData = CreateDataForMessage(message, trace, logType);
            // Runs for each Unity log entry while logging is on, so each line becomes one network
            // message.
            client.Send(new NetAdminServer.NetAdminMessage(NetAdminServer.AdminServerMessageType.RemoteLog, messageData));
        }

        private Hashtable CreateDataForMessage(string message, string trace, LogType logType) {
            Hashtable data = new Hashtable();
            data.Add("message", message);
            data.Add("trace", trace);
            // Stored as the numeric LogType value. For example, LogType.Warning is sent as 2.
            data.Add("type", Convert.ToInt32(logType));

            return data;
        }
    }
}
