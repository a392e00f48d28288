using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using library.io;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
	/* a server on 127.0.0.1 that answers every request with the reply it is given */
	public class ReplyServer : IDisposable
	{
		private HttpListener listener = new HttpListener();
		public string url;
		public string reply;
		public List<string> requests = new List<string>();

		public ReplyServer(string reply)
		{
			this.reply = reply;
			url = "http://127.0.0.1:" + freePort() + "/";
			listener.Prefixes.Add(url);
			listener.Start();
			listener.BeginGetContext(answer, null);
		}

		private void answer(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(result);
			}
			catch (Exception)
			{
				return;
			}
			requests.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
			listener.BeginGetContext(answer, null);
		}

		public static int freePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/* the JSON and its hash, as the server signs a reply */
		public static string sign(string json)
		{
			byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(json + "<SALT>"));
			return json + Convert.ToHexString(hash).ToLower();
		}

		public void Dispose()
		{
			listener.Close();
		}
	}

	public static class Wait
	{
		/* polls until the condition holds, at most ten seconds */
		public static bool until(Func<bool> condition)
		{
			for (int i = 0; i < 1000 && !condition(); i++)
			{
				Thread.Sleep(10);
			}
			return condition();
		}

		public static string data(string path)
		{
			return Path.Combine(AppContext.BaseDirectory, "data", path);
		}
	}

	public static class Culture
	{
		/* runs the action with the named culture as the current one, then puts the old one back */
		public static void run(string name, Action action)
		{
			CultureInfo old = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo(name);
			try
			{
				action();
			}
			finally
			{
				CultureInfo.CurrentCulture = old;
			}
		}
	}
}
