/*
 * Waits for one HTTP request on a loopback port and answers it with a fixed HTML page. Process is
 * a coroutine. It starts the listener and calls onStartListening. It then yields each frame until
 * a connection is pending or stillProcessing returns false. The accepted client goes to a worker
 * thread, and the coroutine yields until that thread ends. The worker stores the request headers
 * in result.request and writes the response. If the port cannot be bound, the coroutine ends
 * without calling onStartListening.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;

public static class IgPortListener
{
	public class Result
	{
		public string request = null;
	}
	
	private class Parameters
	{
		public TcpClient client = null;
		public string resultPage;
		public Result result = null;
	}
	
	private class Client
	{
		public Client(Parameters parameters)
		{
			string data = string.Empty;
			Byte[] bytes = new Byte[1024];
			int length;
			// Reads until the blank line that ends the headers, which is cut off, or until more
			// than 4096 characters arrive; a request body is never read.
			while ((length = parameters.client.GetStream().Read(bytes, 0, bytes.Length)) > 0)
			{
				data += Encoding.ASCII.GetString(bytes, 0, length);
				int pos = data.IndexOf("\r\n\r\n");
				if (pos >= 0)
				{
					data = data.Substring(0, pos);
					break;
				}
				if (data.Length > 1024 * 4)
				{
					break;
				}
			}
			
			parameters.result.request = data;
			
			string page = "HTTP/1.1 200 OK\n" +
					"Content-Type: text/html\n" +
					"Content-Length: " + parameters.resultPage.Length + "\n\n" +
					parameters.resultPage;
			byte[] pageBytes = Encoding.ASCII.GetBytes(page);
			
			parameters.client.GetStream().Write(pageBytes, 0, pageBytes.Length);
			parameters.client.Close();
		}
	}
	
	public static IEnumerator Process(int port, string resultPage, Action onStartListening, Func<bool> stillProcessing, Result result)
	{
		TcpListener listener;
		try
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
		}
		catch (SocketException e)
		{
			// Error if we're already listening on this port.
			yield break;
		}
		
		onStartListening();
		
		// Is there a request pending already?
		while(!listener.Pending() && stillProcessing())
		{
			yield return null;
		}
		
		if(stillProcessing())
		{
			// Yes, let's pass it to our thread
			Thread thread = new Thread(new ParameterizedThreadStart(ClientThread));
			thread.Start(new Parameters
			{
				client = listener.AcceptTcpClient(),
				resultPage = resultPage,
				result = result
			});
	
			while(thread.IsAlive)
			{
				yield return null;
			}
	
			thread.Join();
		}
		
		try
		{
			listener.Stop();
		}
		catch (SocketException e)
		{
		}
	}
	
	private static void ClientThread(object stateInfo)
	{
		// Construct our good friend the handler
		new Client(stateInfo as Parameters);
	}
};
