using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public static class IgCryptography
{
	/// <summary>
	/// Compared byte for byte with the 15 bytes that follow the outer sequence header.
	/// </summary>
	private static byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

	/// <summary>
	/// Bad base64 or a malformed key gives an empty RSAParameters with a null Modulus instead of
	/// throwing, so callers must check the result.
	/// </summary>
	public static RSAParameters RSAParametersFromPublicKeyInfo(string keyString)
	{
		try
		{
			var data = System.Convert.FromBase64String(keyString);
			return RSAParametersFromPublicKeyInfo(data);
		}
		catch(Exception)
		{
			return new RSAParameters();
		}
	}

	/// <summary>
	/// Reads the CSP blob format that ExportPublicKeyBlob writes.
	/// </summary>
	public static RSAParameters RSAParametersFromPublicKeyBlob(string keyString)
	{
		try
		{
			var data = System.Convert.FromBase64String(keyString);
			using(var rsa = new RSACryptoServiceProvider())
			{
				rsa.ImportCspBlob(data);
				return rsa.ExportParameters(false);
			}
		}
		catch(Exception)
		{
			return new RSAParameters();
		}
	}

	public static RSAParameters RSAParametersFromPrivateKeyInfo(string keyString)
	{
		try
		{
			var data = System.Convert.FromBase64String(keyString);
			return RSAParametersFromPrivateKeyInfo(data);
		}
		catch(Exception)
		{
			return new RSAParameters();
		}
	}

	public static bool VerifyFileSign(string path, string signature, RSAParameters rsaPrivateKey)
	{
		try
		{
			return VerifyDataSign(File.ReadAllBytes(path), signature, rsaPrivateKey);
		}
		catch(Exception)
		{
			return false;
		}
	}

	// RSA signature verification
	public static bool VerifyDataSign(byte[] data, string signature, RSAParameters rsaPrivateKey)
	{
		try
		{
			// null or empty string is not a valid signature
			if(string.IsNullOrEmpty(signature))
				return false;

			var signBase64 = System.Convert.FromBase64String(signature);
			using(var csp = new RSACryptoServiceProvider())
			{
				csp.ImportParameters(rsaPrivateKey);
				// SHA1 must match the hash used by CreateDataSign, or every signature fails.
				var hashAlgorithm = HashAlgorithm.Create("SHA1");
				if (hashAlgorithm == null)
					return false;
				return csp.VerifyData(data, hashAlgorithm, signBase64);
			}
		}
		catch(Exception)
		{
			return false;
		}
	}

	public static string CreateFileSign(string path, RSAParameters rsaPublicKey)
	{
		try
		{
			var data = File.ReadAllBytes(path);
			return CreateDataSign(data, rsaPublicKey);
		}
		catch(Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Signing needs the private parameters; public-only parameters make SignData throw, which
	/// returns null.
	/// </summary>
	public static string CreateDataSign(byte[] data, RSAParameters rsaPublicKey)
	{
		try
		{
			using(var csp = new RSACryptoServiceProvider())
			{
				csp.ImportParameters(rsaPublicKey);
				var hashAlgorithm = HashAlgorithm.Create("SHA1");
				if (hashAlgorithm == null)
					return null;
				var signature = csp.SignData(data, hashAlgorithm);
				return System.Convert.ToBase64String(signature);
			}
		}
		catch(Exception)
		{
			return null;
		}
	}

	private static bool CompareByteArrays(byte[] a, byte[] b)
	{
		// Checking lengths first keeps b[i] in range. ReadBytes returns fewer bytes on truncated
		// input, so a short read fails here.
		if (a.Length != b.Length)
		{
			return false;
		}
		int i = 0;
		foreach (byte c in a)
		{
			if (c != b[i])
			{
				return false;
			}
			i++;
		}
		return true;
	}

	/// <summary>
	/// Parses one fixed SubjectPublicKeyInfo layout and accepts only the 0x81 and 0x82 long-form
	/// lengths. Because reads are little-endian, 0x8130 is the byte pair 30 81.
	/// </summary>
	private static RSAParameters RSAParametersFromPublicKeyInfo(byte[] x509key)
	{
		RSAParameters parameters = new RSAParameters();
		byte[] seqOid = new byte[15];
		if (x509key == null || x509key.Length == 0)
		{
			return parameters;
		}
		// Truncated input throws from the reader. Only finally runs here; the base64 wrapper
		// catches the exception.
		MemoryStream ms = new MemoryStream(x509key);
		BinaryReader reader = new BinaryReader(ms);
		byte bt = 0;
		ushort twobytes = 0;
		try
		{
			twobytes = reader.ReadUInt16();
			if (twobytes == 0x8130)
				reader.ReadByte();
			else if (twobytes == 0x8230)
				reader.ReadInt16();
			else
				return parameters;

			seqOid = reader.ReadBytes(15);
			if (!CompareByteArrays(seqOid, SeqOID)) //make sure Sequence for OID is correct
				return parameters;

			twobytes = reader.ReadUInt16();
			if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
				reader.ReadByte();
			else if (twobytes == 0x8203)
				reader.ReadInt16();
			else
				return parameters;

			bt = reader.ReadByte();
			if (bt != 0x00) //expect null byte next
				return parameters;

			twobytes = reader.ReadUInt16();
			if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
				reader.ReadByte();
			else if (twobytes == 0x8230)
				reader.ReadInt16();
			else
				return parameters;

			twobytes = reader.ReadUInt16();
			byte lowbyte = 0x00;
			byte highbyte = 0x00;

			if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
				lowbyte = reader.ReadByte(); // read next bytes which is bytes in modulus
			else if (twobytes == 0x8202)
			{
				highbyte = reader.ReadByte(); //advance 2 bytes
				lowbyte = reader.ReadByte();
			}
			else
				return parameters;
			// Length bytes 01 01 give 257. In the 0x81 form highbyte stays 0, so a single length
			// byte is used.
			byte[] modint = { lowbyte, highbyte, 0x00, 0x00 }; //reverse byte order since asn.1 key uses big endian order
			int modsize = BitConverter.ToInt32(modint, 0);

			int firstbyte = reader.PeekChar();
			// DER prefixes a zero when the modulus' top bit is set, so 257 encoded bytes hold a
			// 256-byte modulus.
			if (firstbyte == 0x00)
			{   //if first byte (highest byte) of modulus is null, reduce modulus size
				reader.ReadByte(); //skip this null byte
				modsize -= 1;   //reduce modulus buffer size by 1
			}

			byte[] modulus = reader.ReadBytes(modsize); //read the modulus bytes

			if (reader.ReadByte() != 0x02) //expect an Integer for the exponent data
				return parameters;
			// The exponent length is taken from a single short-form byte.
			int expbytes = (int)reader.ReadByte();		// should only need one byte for actual exponent data (for all useful values)
			byte[] exponent = reader.ReadBytes(expbytes);

			parameters.Modulus = modulus;
			parameters.Exponent = exponent;

			return parameters;
		}
		finally
		{
			reader.Close();
		}
	}

	/// <summary>
	/// Leaves the reader at the first non-zero value byte. It returns 0, after consuming the tag,
	/// when the tag is not an integer. Example: 02 81 81 00 … gives 129, then 128.
	/// </summary>
	private static int GetIntegerSize(BinaryReader binr)
	{
		byte bt = 0;
		byte lowbyte = 0x00;
		byte highbyte = 0x00;
		int count = 0;
		bt = binr.ReadByte();
		if (bt != 0x02)          //expect integer
			return 0;
		bt = binr.ReadByte();

		if (bt == 0x81)
			count = binr.ReadByte(); // data size in next byte
		else
			if (bt == 0x82)
			{
				highbyte = binr.ReadByte(); // data size in next 2 bytes
				lowbyte = binr.ReadByte();
				byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
				count = BitConverter.ToInt32(modint, 0);
			}
			else
			{
				// Short form: a length below 0x80 is stored in this byte itself.
				count = bt;     // we already have the data size
			}

		while (binr.ReadByte() == 0x00)
		{	//remove high order zeros in data
			count -= 1;
		}
		binr.BaseStream.Seek(-1, SeekOrigin.Current);       //last ReadByte wasn't a removed zero, so back up a byte
		return count;
	}

	/// <summary>
	/// PKCS#1 layout: a sequence, version bytes 02 01 00, then eight integers. Assignment order
	/// must follow that encoding order.
	/// </summary>
	private static RSAParameters RSAParametersFromPrivateKeyInfo(byte[] privkey)
	{
		RSAParameters parameters = new RSAParameters();

		MemoryStream mem = new MemoryStream(privkey);
		BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
		byte bt = 0;
		ushort twobytes = 0;
		int elems = 0;
		try
		{
			twobytes = binr.ReadUInt16();
			if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
				binr.ReadByte();    //advance 1 byte
			else if (twobytes == 0x8230)
				binr.ReadInt16();   //advance 2 bytes
			else
				return parameters;

			twobytes = binr.ReadUInt16();
			if (twobytes != 0x0102) //version number
				return parameters;

			bt = binr.ReadByte();
			if (bt != 0x00)
				return parameters;


			//------  all private key components are Integer sequences ----
			elems = GetIntegerSize(binr);
			parameters.Modulus = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.Exponent = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.D = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.P = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.Q = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.DP = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.DQ = binr.ReadBytes(elems);

			elems = GetIntegerSize(binr);
			parameters.InverseQ = binr.ReadBytes(elems);
			return parameters;
		}
		catch(Exception)
		{
			// Unlike the public-key parser, truncated input is caught here as well and returns
			// empty parameters.
			return new RSAParameters();
		}
		finally
		{
			binr.Close();
		}
	}

	public static string ExportPublicKeyBlob(RSAParameters rsaPrivateKey)
	{
		try
		{
			using(var csp = new RSACryptoServiceProvider())
			{
				csp.ImportParameters(rsaPrivateKey);
				// false leaves the private parameters out of the blob.
				var blob = csp.ExportCspBlob(false);
				return System.Convert.ToBase64String(blob);
			}
		}
		catch(Exception)
		{
			return null;
		}
	}
}
