using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// The game's encryption: AES-256 (CBC, PKCS7) with the key made from a pass phrase by SHA-256.
// Without an explicit IV a random one is made and written before the cipher text.
// Texts are base64, marked with the prefix when encrypted.
// The local data (profile, stats, saved mission) is encrypted with a key of this installation,
// kept in the player prefs; the cloud carries that key along with the data.
public static class IgEncrypt
{
	static readonly string prefix = "IGENC1:";

	static readonly string keyPrefsName = "IgEncryptionKey";
	const int ivLength = 16;

	public static string encryptionKey
	{
		get
		{
			string key = PlayerPrefs.GetString(keyPrefsName, string.Empty);
			if (string.IsNullOrEmpty(key))
			{
				key = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(keyPrefsName, key);
			}
			return key;
		}
	}

	public static byte[] MakeKeyArray(string passPhrase)
	{
		using (SHA256 sha = SHA256.Create())
		{
			return sha.ComputeHash(Encoding.UTF8.GetBytes(passPhrase ?? string.Empty));
		}
	}

	public static byte[] EncryptBytes(byte[] data, byte[] key, byte[] iv = null)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			if (iv != null)
				return aes.EncryptCbc(data, iv);

			byte[] newIv = aes.IV;
			byte[] body = aes.EncryptCbc(data, newIv);
			byte[] result = new byte[newIv.Length + body.Length];
			Buffer.BlockCopy(newIv, 0, result, 0, newIv.Length);
			Buffer.BlockCopy(body, 0, result, newIv.Length, body.Length);
			return result;
		}
	}

	public static byte[] DecryptBytes(byte[] data, byte[] key, byte[] iv = null)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			if (iv != null)
				return aes.DecryptCbc(data, iv);

			if (data.Length < ivLength)
				throw new CryptographicException("Encrypted data is too short");

			byte[] dataIv = new byte[ivLength];
			Buffer.BlockCopy(data, 0, dataIv, 0, ivLength);
			return aes.DecryptCbc(new ReadOnlySpan<byte>(data, ivLength, data.Length - ivLength), dataIv);
		}
	}

	public static bool IsEncrypted(string text)
	{
		return text != null && text.StartsWith(prefix, StringComparison.Ordinal);
	}

	public static string RemovePrefix(string text)
	{
		return IsEncrypted(text) ? text.Substring(prefix.Length) : text;
	}

	#region Data of the store (bytes of the serializer)

	public static string EncryptWithPrefix(byte[] data)
	{
		return prefix + Convert.ToBase64String(EncryptBytes(data, MakeKeyArray(encryptionKey)));
	}

	// Data stored before the encryption is plain base64
	public static byte[] DecryptIfNeed(string text, out bool encrypted)
	{
		encrypted = IsEncrypted(text);
		return DecryptData(text, encryptionKey);
	}

	// Stored text (encrypted with fromKey, or plain) to bytes encrypted with toKey, without the prefix
	public static byte[] ReEncrypt(string text, string fromKey, string toKey)
	{
		if (string.IsNullOrEmpty(text))
			return new byte[0];

		return EncryptBytes(DecryptData(text, fromKey), MakeKeyArray(toKey));
	}

	// Bytes encrypted with fromKey to a stored text of this installation
	public static string ReEncryptWithPrefix(byte[] data, string fromKey)
	{
		if (data == null || data.Length == 0)
			return string.Empty;

		return EncryptWithPrefix(DecryptBytes(data, MakeKeyArray(fromKey)));
	}

	static byte[] DecryptData(string text, string key)
	{
		byte[] bytes = Convert.FromBase64String(RemovePrefix(text));
		return IsEncrypted(text) ? DecryptBytes(bytes, MakeKeyArray(key)) : bytes;
	}

	#endregion

	#region Texts (build data, DLC data, saved levels)

	public static string EncryptString(string text, string key)
	{
		return prefix + Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(text), MakeKeyArray(key)));
	}

	// Null when the text can not be decrypted with the key
	public static string DecryptString(string text, string key)
	{
		try
		{
			return DecryptText(text, key);
		}
		catch (FormatException)
		{
		}
		catch (CryptographicException)
		{
		}
		catch (ArgumentException)
		{
		}
		return null;
	}

	static string DecryptText(string text, string key)
	{
		return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(RemovePrefix(text)), MakeKeyArray(key)));
	}

	// Hooks of the level serializer: the saved level is kept encrypted with the key of this installation
	public static string EncryptedLevelStore(string level)
	{
		return EncryptString(level, encryptionKey);
	}

	public static string EncryptedLevelRestore(string level)
	{
		return IsEncrypted(level) ? DecryptText(level, encryptionKey) : level;
	}

	// A saved level (encrypted with fromKey, or plain) encrypted with toKey
	public static string ReEncryptLevel(string level, string fromKey, string toKey)
	{
		if (string.IsNullOrEmpty(level))
			return level;

		return EncryptString(IsEncrypted(level) ? DecryptText(level, fromKey) : level, toKey);
	}

	#endregion
}
