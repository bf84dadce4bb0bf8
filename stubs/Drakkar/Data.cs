// Replacement for the studio's framework (Drakkar): text tables, the encrypted XML save and bit arrays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Drakkar
{
	public static class DrakkarText
	{
		/// <summary>
		/// Tables[name]: the rows of Tables/name.txt beside the program (UTF-8, tab-separated, first line the keys,
		/// a written \n is a newline), read once.
		/// </summary>
		public static readonly TableSet Tables = new TableSet();

		public class TableSet
		{
			readonly Dictionary<string, Dictionary<string, string>[]> loaded = new Dictionary<string, Dictionary<string, string>[]>();

			public string Folder = Path.Combine(AppContext.BaseDirectory, "Tables");

			public Dictionary<string, string>[] this[string name]
			{
				get
				{
					Dictionary<string, string>[] rows;
					if (!loaded.TryGetValue(name, out rows))
						loaded[name] = rows = Read(Path.Combine(Folder, name + ".txt"));
					return rows;
				}
			}

			static Dictionary<string, string>[] Read(string path)
			{
				if (!File.Exists(path))
					throw new KeyNotFoundException("Drakkar: no text table " + path);
				List<string> lines = new List<string>();
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
					if (line.Trim().Length > 0)
						lines.Add(line.TrimEnd('\r'));
				if (lines.Count == 0)
					return new Dictionary<string, string>[0];
				string[] keys = lines[0].Split('\t');
				Dictionary<string, string>[] rows = new Dictionary<string, string>[lines.Count - 1];
				for (int r = 1; r < lines.Count; r++)
				{
					string[] cells = lines[r].Split('\t');
					Dictionary<string, string> row = new Dictionary<string, string>();
					for (int k = 0; k < keys.Length; k++)
						row[keys[k].Trim()] = k < cells.Length ? cells[k].Replace("\\n", "\n") : string.Empty;
					rows[r - 1] = row;
				}
				return rows;
			}
		}
	}

	/// <summary>XmlSerializer text encrypted with AES (key from SHA-256 of the key string, random IV first), as base64.</summary>
	public static class DrakkarXml
	{
		public static string CryptedSerialize<T>(T obj, string key)
		{
			StringBuilder xml = new StringBuilder();
			using (StringWriter w = new StringWriter(xml))
				new XmlSerializer(typeof(T)).Serialize(w, obj);
			using (Aes aes = Make(key))
			{
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(xml.ToString());
				byte[] sealedBytes = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
				byte[] all = new byte[aes.IV.Length + sealedBytes.Length];
				aes.IV.CopyTo(all, 0);
				sealedBytes.CopyTo(all, aes.IV.Length);
				return Convert.ToBase64String(all);
			}
		}

		/// <summary>Throws a CryptographicException for text not sealed with this key.</summary>
		public static T CryptedDeserialize<T>(string text, string key)
		{
			byte[] all = Convert.FromBase64String(text);
			using (Aes aes = Make(key))
			{
				int iv = aes.BlockSize / 8;
				if (all.Length <= iv)
					throw new CryptographicException("Drakkar: crypted text too short");
				byte[] ivBytes = new byte[iv];
				Array.Copy(all, ivBytes, iv);
				aes.IV = ivBytes;
				byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, iv, all.Length - iv);
				using (StringReader r = new StringReader(Encoding.UTF8.GetString(plain)))
					return (T)new XmlSerializer(typeof(T)).Deserialize(r);
			}
		}

		static Aes Make(string key)
		{
			Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			return aes;
		}
	}

	/// <summary>A fixed row of bits; ToString gives '0'/'1' characters that FromString reads back.</summary>
	public class BitArray
	{
		bool[] bits;

		public BitArray(int count)
		{
			bits = new bool[count];
		}


		public bool this[int i]
		{
			get { return i >= 0 && i < bits.Length && bits[i]; }
			set { if (i >= 0 && i < bits.Length) bits[i] = value; }
		}

		public void Reset(bool value)
		{
			for (int i = 0; i < bits.Length; i++)
				bits[i] = value;
		}

		public override string ToString()
		{
			char[] c = new char[bits.Length];
			for (int i = 0; i < bits.Length; i++)
				c[i] = bits[i] ? '1' : '0';
			return new string(c);
		}

		/// <summary>Reads what ToString wrote; bits past the text's end are cleared.</summary>
		public void FromString(string text)
		{
			text = text ?? string.Empty;
			for (int i = 0; i < bits.Length; i++)
				bits[i] = i < text.Length && text[i] == '1';
		}
	}

	public class D_TextFiles
	{
	}
}
