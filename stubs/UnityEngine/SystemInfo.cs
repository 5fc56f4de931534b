// Stand-in for UnityEngine (Unity engine, run headless): SystemInfo read from the machine the game runs on.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string uniqueId;

		// A stable id of this machine: /etc/machine-id where present, else its name and user, hashed like Unity's 40-hex id.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueId == null)
				{
					string seed = ReadFirstLine("/etc/machine-id") ?? Environment.MachineName + "/" + Environment.UserName;
					uniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
				}
				return uniqueId;
			}
		}

		public static string deviceModel => ReadFirstLine("/sys/devices/virtual/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture.ToString();
		public static string deviceName => Environment.MachineName;
		/// <summary>
		/// Always Desktop in this stub; Unity reports the kind of device the game runs on.
		/// </summary>
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static int processorCount => Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		/// <summary>
		/// Always 0 in this stub; Unity reports the graphics memory in megabytes.
		/// </summary>
		public static int graphicsMemorySize => 0;

		public static string processorType
		{
			get
			{
				var model = File.Exists("/proc/cpuinfo")
					? File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))
					: null;
				return model != null ? model.Substring(model.IndexOf(':') + 1).Trim() : RuntimeInformation.ProcessArchitecture.ToString();
			}
		}

		static string ReadFirstLine(string path)
		{
			try
			{
				var line = File.Exists(path) ? File.ReadLines(path).FirstOrDefault()?.Trim() : null;
				return string.IsNullOrEmpty(line) ? null : line;
			}
			catch (IOException) { return null; }
			catch (UnauthorizedAccessException) { return null; }
		}
	}
}
