// Stand-in for UnityEngine.WWW (Unity engine): there is no network. A file:// URL is read from disk (a bundle, being art, loads blank even without its file); any other URL ends with an error. The request is done at once; coroutines that yield it go on the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		string requestUrl;
		byte[] data = new byte[0];
		string requestError;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		AssetBundle bundle;

		public WWW(string url)
		{
			Fetch(url);
		}

		public WWW(string url, WWWForm form)
		{
			Fetch(url);
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Fetch(url);
		}

		void Fetch(string url)
		{
			requestUrl = url ?? "";
			if(!requestUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				requestError = "Couldn't resolve host name";
				return;
			}
			string path = Uri.UnescapeDataString(requestUrl.Substring("file://".Length));
			try
			{
				data = File.ReadAllBytes(path);
				headers["STATUS"] = "HTTP/1.1 200 OK";
			}
			catch(Exception e)
			{
				requestError = "Couldn't open file " + path + ": " + e.Message;
			}
		}

		// Bundles are art, never shipped: a local bundle loads as a blank placeholder whether its file is there or not
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW www = new WWW(url);
			if(www.requestUrl.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				www.requestError = null;
			return www;
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}

		public string error
		{
			get { return requestError; }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get
			{
				string result = Encoding.UTF8.GetString(data);
				return result.Length > 0 && result[0] == '\uFEFF' ? result.Substring(1) : result;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return headers; }
		}

		// A bundle that holds nothing when the file was read; none on an error
		public AssetBundle assetBundle
		{
			get
			{
				if(requestError != null)
					return null;
				if(bundle == null)
					bundle = new AssetBundle();
				return bundle;
			}
		}

		public void Dispose()
		{
		}
	}
}
