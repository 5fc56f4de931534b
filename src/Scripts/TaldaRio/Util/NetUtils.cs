using TaldaRio.Jobs;
using System;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;

namespace TaldaRio
{
    public static class NetUtils
    {
        private static IPAddress publicIp;
        private static IPAddress privateIp;

        public static IPAddress GetLoopBack()
        {
            return ToIp("127.0.0.1", null);
        }

        public static IPAddress GetPublicIp()
        {
            try
            {
                if (publicIp == null)
                {
                    var wc = new System.Net.WebClient();
                    // If the downloaded text is not an address, ToIp yields null, so nothing is
                    // cached and the next call downloads again.
                    publicIp = ToIp(wc.DownloadString("https://api.ipify.org"));
                }
                return publicIp;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(string.Format("Failed to get private IP: {0}", e));
                return ToIp("0.0.0.0");
            }
        }
        public static IPAddress GetPrivateIp()
        {
            if (privateIp == null)
            {
                // Connecting a UDP socket sends nothing; it only makes the OS choose a route, and
                // the local end point of that route is the address of the outgoing interface.
                // Exceptions from Connect are not caught here.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
                {
                    socket.Connect(ProjectSettings.GetInstance().GameSettings.AdminMenuSettings.PrivateIpProbeHost, 65530);
                    var endPoint = socket.LocalEndPoint as IPEndPoint;
                    if (endPoint != null)
                    {
                        privateIp = endPoint.Address;
                    }
                }
            }
            return privateIp == null ? ToIp("0.0.0.0") : privateIp;
        }
        public static IPAddress GetIpFromHostName(string hostName)
        {
            IPHostEntry hostEntry;
            // Dns.GetHostEntry throws if the name cannot be resolved; only the first IPv4 address
            // in the list is returned.
            hostEntry = Dns.GetHostEntry(hostName);
            foreach (var ip in hostEntry.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return ToIp("0.0.0.0");
        }

        public static IPAddress ToIp(this string s, IPAddress defaultIp = null)
        {
            IPAddress ip;
            if (IPAddress.TryParse(s, out ip))
            {
                return ip;
            }
            return defaultIp;
        }

        public static string ToIPv6(this string ip)
        {
            // Hack to connect from clients who only accept ipv6.
            // IPV6 is a superset of IPV4, so the connection should just work as usual.
            string[] groups = ip.Split('.');
            if (groups != null && groups.Length == 4)
            {
                return string.Format("0:0:0:0:0:ffff:{0}{1}:{2}{3}",
                    string.Format("{0:X2}", Convert.ToInt32(groups[0])), string.Format("{0:X2}", Convert.ToInt32(groups[1])),
                    string.Format("{0:X2}", Convert.ToInt32(groups[2])), string.Format("{0:X2}", Convert.ToInt32(groups[3])));
            }
            return ip;
        }

        public static bool SendMail(string from, string to, string subject, string body,
            string smtp, string user, string pass, bool async = false, SendCompletedEventHandler sendCompletedCallback = null)
        {
            try
            {
                var message = new MailMessage();
                message.From = new MailAddress(from);
                message.To.Add(to);
                message.Subject = subject;
                message.Body = body;
                var client = new SmtpClient(smtp);
                // Port 587 with EnableSsl upgrades the connection to TLS before the credentials
                // are sent.
                client.Port = 587;
                client.Credentials = new NetworkCredential(user, pass);
                client.EnableSsl = true;
                if (async)
                {
                    if (sendCompletedCallback != null)
                    {
                        client.SendCompleted += new SendCompletedEventHandler(sendCompletedCallback);
                    }
                    // In async mode, true only means the send was queued; the outcome reaches the
                    // optional callback with "LogMail" as its user state.
                    client.SendAsync(message, "LogMail");
                }
                else
                {
                    client.Send(message);
                }
                return true;
            }
            catch
            {
                // Any failure while building or sending, including an invalid address, is reported
                // only as false.
                return false;
            }

        }
    }
}
