using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Saves objects as JSON {"versionInfo":{"version":n},"saveObject":{public fields}} in the data
	/// folder, AES-encrypted on disk once UseEncryption is on; LoadObject hands the saveObject back
	/// to the object. Texts read or written are kept until FlushCache.
	/// </summary>
	public class PersistenceManager
	{
		public interface IPersistentDataObject
		{
			void OnLoadPersistentData(object data, int version);
		}

		public class OldVersionException : Exception
		{
			public OldVersionException(float found, float expected)
				: base("Saved data version " + found + " where " + expected + " is expected")
			{
			}
		}

		public const int VERSION = 1;

		private static PersistenceManager s_instance;
		private static byte[] s_key;
		private Dictionary<string, string> m_cache = new Dictionary<string, string>();

		public static PersistenceManager Instance
		{
			get { return s_instance; }
		}

		public static PersistenceManager Create()
		{
			if (s_instance == null)
			{
				s_instance = new PersistenceManager();
			}
			return s_instance;
		}

		/// <summary>
		/// The key is derived from key and salt; compress is not supported (the game passes false).
		/// </summary>
		public static void UseEncryption(bool encrypt, bool compress, string key, string salt)
		{
			s_key = encrypt ? Rfc2898DeriveBytes.Pbkdf2(key, Encoding.UTF8.GetBytes(salt), 1000, HashAlgorithmName.SHA256, 32) : null;
		}

		public void Initialize()
		{
			Directory.CreateDirectory(GetPath());
		}

		public string GetPath()
		{
			return Application.persistentDataPath + "/";
		}

		/// <summary>
		/// Returns the plain JSON bytes, whatever is written to disk.
		/// </summary>
		public byte[] SaveObject(string path, object saveObject)
		{
			Dictionary<string, object> versionInfo = new Dictionary<string, object>();
			versionInfo["version"] = VERSION;
			Dictionary<string, object> root = new Dictionary<string, object>();
			root["versionInfo"] = versionInfo;
			root["saveObject"] = saveObject;
			StringBuilder json = new StringBuilder();
			new JsonWriter(json).Write(root);
			byte[] bytes = Encoding.UTF8.GetBytes(json.ToString());
			File.WriteAllBytes(path, s_key != null ? Encrypt(bytes) : bytes);
			m_cache[path] = json.ToString();
			return bytes;
		}

		/// <summary>
		/// False when the file is missing or unreadable; what OnLoadPersistentData throws (such as
		/// OldVersionException) goes to the caller.
		/// </summary>
		public bool LoadObject(string path, IPersistentDataObject loadObject)
		{
			if (!File.Exists(path))
			{
				return false;
			}
			string json;
			Dictionary<string, object> root;
			try
			{
				if (!m_cache.TryGetValue(path, out json))
				{
					byte[] bytes = File.ReadAllBytes(path);
					json = Encoding.UTF8.GetString(s_key != null ? Decrypt(bytes) : bytes);
				}
				root = new JsonReader(json).Deserialize() as Dictionary<string, object>;
			}
			catch (Exception e)
			{
				Debug.LogError("Could not read " + path + ": " + e.Message);
				return false;
			}
			if (root == null || !root.ContainsKey("saveObject") || !(root["versionInfo"] is Dictionary<string, object>))
			{
				return false;
			}
			m_cache[path] = json;
			loadObject.OnLoadPersistentData(root["saveObject"], Convert.ToInt32(((Dictionary<string, object>)root["versionInfo"])["version"]));
			return true;
		}

		public void FlushCache()
		{
			m_cache.Clear();
		}

		private static byte[] Encrypt(byte[] plain)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = s_key;
				byte[] cipher = aes.EncryptCbc(plain, aes.IV);
				byte[] result = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(result, 0);
				cipher.CopyTo(result, aes.IV.Length);
				return result;
			}
		}

		private static byte[] Decrypt(byte[] data)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = s_key;
				return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
			}
		}
	}
}
