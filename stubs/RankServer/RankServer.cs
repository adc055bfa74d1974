// Stand-in of the game's rank server: listens on 127.0.0.1 at the port of its first argument,
// answers POST /regist (score, name) and POST /write_rank (score) with a new session id as the
// whole body, keeps what was posted and prints each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class RankServer {
	public static List<string> posted = new List<string>();

	public static void Main(string[] args) {
		Start(int.Parse(args[0]));
		Thread.Sleep(Timeout.Infinite);
	}

	public static void Start(int port) {
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() => { while (listener.IsListening) Answer(listener.GetContext()); }) { IsBackground = true }.Start();
	}

	static void Answer(HttpListenerContext context) {
		HttpListenerRequest request = context.Request;
		string body = new StreamReader(request.InputStream).ReadToEnd();
		Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " " + body);
		if (request.HttpMethod == "POST" && (request.Url.AbsolutePath == "/regist" || request.Url.AbsolutePath == "/write_rank")) {
			lock (posted) posted.Add(request.Url.AbsolutePath + " " + body);
			context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N")));
		} else {
			context.Response.StatusCode = 404;
		}
		context.Response.Close();
	}
}
