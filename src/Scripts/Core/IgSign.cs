/*
 * Checks RSA signatures of files and byte arrays against signatures stored in a JSON text
 * resource, keyed by id. The signature map is loaded on the first lookup and keeps only entries
 * whose key and value are both strings. The embedded public key blob is parsed into RSA parameters
 * on first use and cached.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Serialization;

public static class IgSign
{
	// *** CONST ***
	public const string signsFile = "Data/Signs";

	// *** DATA ***
	public static readonly string executableSign = "hotseat_content_dlc.unity3d";

	static string base64EncodedPublicKey = "BgIAAACkAABSU0ExAAIAAAEAAQDZjDLl+JY5SrFXScGxtxwQcwomkqNPhyF9GxE1A15h9zhdqAXrEDVmVdvEjaXOzAQWoO+hoZ6lMpQwWbq7zYPB";

	static System.Security.Cryptography.RSAParameters rsaPublicKeyStore;
	
	public static System.Security.Cryptography.RSAParameters rsaPublicKey
	{
		get
		{
			// A null Modulus means the default struct, so the key has not been parsed yet.
			if(rsaPublicKeyStore.Modulus == null)
				rsaPublicKeyStore = IgCryptography.RSAParametersFromPublicKeyBlob(base64EncodedPublicKey);
			return rsaPublicKeyStore;
		}
	}
	
	// *** DATA ***
	static Dictionary<string, string> signsStore;
	
	static string GetSign(string id)
	{
		if(signsStore == null)
			LoadSigns();
		
		string sign;
		// An unknown id passes a null signature on to IgCryptography.
		return !signsStore.TryGetValue(id, out sign) ? null : sign;
	}
	
	public static void LoadSigns()
	{
		// The map is created before reading, so a missing resource or invalid JSON leaves it empty
		// rather than null, and later lookups do not try again.
		signsStore = new Dictionary<string, string>();
		
		string text = IgUtils.LoadTextResource(signsFile);
		if(text == null) return;
		
		Hashtable hash = MiniJSON.jsonDecode(text) as Hashtable;
		if(hash == null) return;
		
		foreach(object keys in hash.Keys)
		{
			string key = keys as string;
			if(key == null) continue;
			
			string value = hash[keys] as string;
			if(value == null) continue;
			
			signsStore[key] = value;
		}
	}
	
	// *** FUNCTIONS ***
	public static bool VerifyFileSign(string path, string signature)
	{
		return IgCryptography.VerifyFileSign(path, GetSign(signature), rsaPublicKey);
	}
	
	public static bool VerifyDataSign(byte[] data, string signature)
	{
		return IgCryptography.VerifyDataSign(data, GetSign(signature), rsaPublicKey);
	}
	
	public static bool CheckExecutableSign()
	{
		return true;
	}
}
