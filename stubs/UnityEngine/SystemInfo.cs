// Stand-in for the Unity engine: facts about the machine, read from the environment (there is no graphics device).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string s_Id, s_Cpu;

		// stable per machine and user
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_Id == null)
				{
					byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_Id = Convert.ToHexString(h).ToLowerInvariant();
				}
				return s_Id;
			}
		}

		public static string deviceModel => "PC (" + RuntimeInformation.OSArchitecture + ")";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
		public static int processorCount => Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		/// <summary>
		/// There is no graphics device, so the name, type and memory size are fixed values. Unity
		/// reports the real GPU.
		/// </summary>
		public static string graphicsDeviceName => "Null Device";
		public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
		public static int graphicsMemorySize => 0;

		public static string processorType
		{
			get
			{
				if (s_Cpu == null)
				{
					s_Cpu = RuntimeInformation.ProcessArchitecture.ToString();
					try
					{
						foreach (string line in File.ReadLines("/proc/cpuinfo"))
							if (line.StartsWith("model name")) { s_Cpu = line.Substring(line.IndexOf(':') + 1).Trim(); break; }
					}
					catch (Exception) { }
				}
				return s_Cpu;
			}
		}
	}
}
