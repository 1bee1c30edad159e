using System;
using System.Collections.Generic;

namespace EvveRix.Registry
{
	/// <summary>
	/// Handle-based access to the registry. A handle names a hive and a key; every call opens the
	/// key afresh and closes it again, so a handle stays valid while other handles of the same key
	/// are opened and closed.
	/// </summary>
	public class Registry
	{
		private Dictionary<uint, string[]> myHandles = new Dictionary<uint, string[]>();
		private uint uiNextHandle = 1;

		private static Microsoft.Win32.RegistryKey Hive(string stHive)
		{
			if (stHive == "HKLM")
			{
				return Microsoft.Win32.Registry.LocalMachine;
			}
			if (stHive == "HKCR")
			{
				return Microsoft.Win32.Registry.ClassesRoot;
			}
			throw new ArgumentException("Unknown hive: " + stHive);
		}

		private Microsoft.Win32.RegistryKey Open(uint hKey, bool boWritable)
		{
			string[] stKey = myHandles[hKey];
			return Hive(stKey[0]).OpenSubKey(stKey[1], boWritable);
		}

		public uint OpenKey(string stHive, string stKey)
		{
			stKey = stKey.TrimStart('\\');
			Microsoft.Win32.RegistryKey myKey = Hive(stHive).OpenSubKey(stKey);
			if (myKey == null)
			{
				return 0;
			}
			myKey.Close();

			myHandles[uiNextHandle] = new string[] {stHive, stKey};
			return uiNextHandle++;
		}

		public void CreateKey(string stHive, string stKey)
		{
			Hive(stHive).CreateSubKey(stKey.TrimStart('\\')).Close();
		}

		public void CloseKey(uint hKey)
		{
			myHandles.Remove(hKey);
		}

		private object Read(uint hKey, string stName)
		{
			using (Microsoft.Win32.RegistryKey myKey = Open(hKey, false))
			{
				return myKey.GetValue(stName);
			}
		}

		public string ReadString(uint hKey, string stName)
		{
			object oValue = Read(hKey, stName);
			return oValue == null ? "" : oValue.ToString();
		}

		public int ReadDWord(uint hKey, string stName)
		{
			object oValue = Read(hKey, stName);
			return oValue == null ? 0 : Convert.ToInt32(oValue);
		}

		/// <summary>
		/// Writes a REG_SZ value, or a REG_DWORD value given as one character whose code is the value.
		/// </summary>
		public void WriteString(uint hKey, string stName, string stType, string stData)
		{
			using (Microsoft.Win32.RegistryKey myKey = Open(hKey, true))
			{
				if (stType == "REG_DWORD")
				{
					myKey.SetValue(stName, (int) stData[0], Microsoft.Win32.RegistryValueKind.DWord);
				}
				else
				{
					myKey.SetValue(stName, stData, Microsoft.Win32.RegistryValueKind.String);
				}
			}
		}
	}
}
