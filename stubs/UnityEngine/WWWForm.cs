// Stand-in for UnityEngine.WWWForm (Unity engine): form data for a web request, encoded as Unity does (url-encoded fields, or multipart when a file is added); nothing is ever sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		List<string> fieldNames = new List<string>();
		List<byte[]> fieldData = new List<byte[]>();
		List<string> fileNames = new List<string>();
		List<string> types = new List<string>();
		bool containsFiles;
		string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

		public WWWForm()
		{
		}

		public void AddField(string fieldName, string value)
		{
			fieldNames.Add(fieldName);
			// A null value becomes an empty field here, while Unity's AddField hands it to
			// Encoding.GetBytes, which throws.
			fieldData.Add(Encoding.UTF8.GetBytes(value ?? ""));
			fileNames.Add(null);
			types.Add("text/plain; charset=\"utf-8\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			fieldNames.Add(fieldName);
			fieldData.Add(contents ?? new byte[0]);
			fileNames.Add(fileName ?? "file.dat");
			types.Add(mimeType ?? "application/octet-stream");
		}

		public byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				if(containsFiles)
				{
					for(int i = 0; i < fieldNames.Count; i++)
					{
						StringBuilder head = new StringBuilder();
						head.Append("--").Append(boundary).Append("\r\n");
						head.Append("Content-Disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
						if(fileNames[i] != null)
							head.Append("; filename=\"").Append(fileNames[i]).Append('"');
						head.Append("\r\nContent-Type: ").Append(types[i]).Append("\r\n\r\n");
						Write(stream, Encoding.UTF8.GetBytes(head.ToString()));
						Write(stream, fieldData[i]);
						Write(stream, Encoding.UTF8.GetBytes("\r\n"));
					}
					Write(stream, Encoding.UTF8.GetBytes("--" + boundary + "--\r\n"));
				}
				else
				{
					for(int i = 0; i < fieldNames.Count; i++)
					{
						if(i > 0)
							stream.WriteByte((byte)'&');
						Write(stream, Encoding.UTF8.GetBytes(Uri.EscapeDataString(fieldNames[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(fieldData[i]))));
					}
				}
				return stream.ToArray();
			}
		}

		static void Write(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
