using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BrimerelValvovia.UIComponents.Classes
{
	/// <summary>
	/// Access state of the open library. The state is held in static members; an instance is only
	/// the payload of DataBaseSecurityEvent.
	/// </summary>
	public class DatabaseSecurity
	{
		/// <summary>
		/// The encrypted user-access string stored in the library.
		/// </summary>
		public static string Password { get; set; }
		public static bool IsPasswordProtected { get; set; }
		public static bool IsDBLocked { get; set; }
		public static bool ReadOnly { get; set; }
		public static bool IsPartialEdit { get; set; }
		public static bool IsBuildTabOpen { get; set; }
		public static string DatabaseSelected { get; private set; }
		public static int DatabaseVersion { get; private set; }

		/// <summary>
		/// Takes the state of a library just opened; a library with a user-access string starts locked.
		/// </summary>
		public static void SetValues(string dbPath, int version, string userAccess, bool readOnly)
		{
			DatabaseSelected = dbPath;
			DatabaseVersion = version;
			Password = userAccess;
			IsPasswordProtected = !string.IsNullOrEmpty(userAccess);
			IsDBLocked = IsPasswordProtected;
			ReadOnly = readOnly;
		}

		public static void ClearProperties()
		{
			Password = null;
			IsPasswordProtected = false;
			IsDBLocked = false;
			ReadOnly = false;
			IsPartialEdit = false;
			DatabaseSelected = null;
			DatabaseVersion = 0;
		}

		/// <summary>
		/// AES with a key made from the given text; the random IV leads the base64 result.
		/// </summary>
		public static string Encrypt(string plain, string key)
		{
			using (Aes aes = CreateAes(key))
			using (MemoryStream stream = new MemoryStream())
			{
				stream.Write(aes.IV, 0, aes.IV.Length);
				using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					byte[] data = Encoding.UTF8.GetBytes(plain);
					crypto.Write(data, 0, data.Length);
				}
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		public static string Decrypt(string cipher, string key)
		{
			byte[] data = Convert.FromBase64String(cipher);
			using (Aes aes = CreateAes(key))
			{
				byte[] iv = new byte[aes.IV.Length];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}

		private static Aes CreateAes(string key)
		{
			Aes aes = Aes.Create();
			using (SHA256 sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
			}
			return aes;
		}
	}
}
