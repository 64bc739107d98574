// Stand-in for UnityEngine.SystemInfo: the device's identity, read from this machine.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static partial class SystemInfo
	{
		/// <summary>A hash of the machine and user names: the same on every run on this machine.</summary>
		public static string deviceUniqueIdentifier
		{
			get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
		}

		public static string deviceName { get { return Environment.MachineName; } }

		public static string deviceModel { get { return RuntimeInformation.OSDescription + " " + RuntimeInformation.OSArchitecture; } }
	}
}
