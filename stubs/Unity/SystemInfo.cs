// Stand-in for the Unity engine API (UnityEngine.SystemInfo).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		static string s_DeviceUniqueIdentifier;

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		// stable for this machine: a hash of its machine id (or name and user)
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceUniqueIdentifier == null)
				{
					string seed = null;
					try
					{
						if (File.Exists("/etc/machine-id"))
							seed = File.ReadAllText("/etc/machine-id").Trim();
					}
					catch (Exception)
					{
					}
					if (string.IsNullOrEmpty(seed))
						seed = Environment.MachineName + "/" + Environment.UserName;
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(seed));
					s_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_DeviceUniqueIdentifier;
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string processorType
		{
			get { return RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int systemMemorySize
		{
			// This is the memory the GC sees as available, which can be less than the physical
			// memory Unity reports.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return ""; }
		}
	}
}
