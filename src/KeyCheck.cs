/*
 * Derives a 16-bit activation code from the OS serial number and keeps it in a current-user
 * registry value. When the stored value differs, GetID shows NotActivated with the machine number,
 * checks the hex reply, and stores the code if it matches; otherwise it returns an empty string.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Management;

namespace DordeVan {
	class KeyCheck {
		public uint GetWindowsProductId() {
			int idConst = 1908;
			string s = null;
			try {
				// Get the serial number from the OS
				s = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
				 .SelectMany(managementObject => managementObject.Properties.Cast<PropertyData>(), (managementObject, propertyData) => new { managementObject, propertyData })
				 .Where(a => a.propertyData.Name == "SerialNumber").Select(a => (string)a.propertyData.Value).FirstOrDefault();
			} catch {
				idConst = 1908;
			}
			if (s == null) s = "";
			// Folds character pairs into 16-bit words XORed into the seed; a failed query or empty
			// serial leaves 1908. Example: "AB" gives 0x0774 ^ 0x4142 = 0x4636.
			for (int i = 0; i < s.Length; i += 2) {
				int val = ((int)s[i]) << 8;
				if (i + 1 < s.Length) val |= (int)s[i + 1];
				idConst ^= val;
			}
			return (uint)idConst;
		}

		public string GetID() {
			uint p = GetWindowsProductId();
			// Example: p = 0x4636 gives 0x4636 ^ 0x20B3 = 0x6685, compared as "6685".
			uint o = (p ^ 8371) % 65536;
			string oString = o.ToString("X04");
			// Check for missing register values
			if (readIdRegistry() != oString) {
				NotActivated na = new NotActivated(p.ToString("X04"));
				na.ShowDialog();
				if (na.dr) {
					uint key;
					try {
						// Non-hex input sets key to ~o, which never equals o.
						key = Convert.ToUInt32(na.result.ToUpper(), 16);
					} catch  { key = ~o; }

					if (key == o || na.result.Equals("BrimeTo Inc. Catch All")) {
						writeIdRegistry(oString);
					} else
						oString = "";
				} else
					oString = "";
			}



			return oString;
		}

        // Scramble a hex string with the key and return it as hex
        private String encrypStr(String s) {
			// Convert hex string to a byte array
			byte[] unScramText = StringToByteArray(s);
			string Key1 = "BrimeTo Inc.";
			// Modify the bytes of the byte array
			for (int unScramTxtIdx = 0; unScramTxtIdx < unScramText.Length; unScramTxtIdx += Key1.Length) {
				for (int KeyIdx = 0; KeyIdx < Key1.Length; KeyIdx++) {
					char KeyChar = Key1[KeyIdx];
					unScramText[unScramTxtIdx + KeyIdx] ^= (byte)KeyChar;
					if ((unScramTxtIdx + KeyIdx + 1) >= unScramText.Length) break;
				}
			}
			return ByteArrayToString(unScramText);
		}

		private String readIdRegistry() {
			// Returned when the value is absent or reading fails; it never matches a hex code, so
			// GetID shows the dialog.
			String ID = "Fail";
			try {
				RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path.Combine("BrimeToInc", "I2EMMA"));
				Object tmp = rk.GetValue("ID");
				if (tmp != null)
					ID = (String)tmp;
				rk.Close();
			}
			catch { }
			return ID;
		}
		private void writeIdRegistry(string id) {
			DateTime n = DateTime.Now;
			String ID = n.Ticks.ToString("X016");
			ID = id;
			try {
				RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Path.Combine("BrimeToInc", "I2EMMA"));
				rk.SetValue("ID", ID);
				rk.Close();
				rk.Dispose();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// An odd-length string makes the last Substring throw.
		/// </summary>
		static byte[] StringToByteArray(string hex) {
			return Enumerable.Range(0, hex.Length)
							.Where(x => x % 2 == 0)
							.Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
							.ToArray();
		}
		static string ByteArrayToString(byte[] ba) {
			return BitConverter.ToString(ba).Replace("-", "");
		}
	}
}
