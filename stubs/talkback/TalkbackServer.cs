// Stand-in of the talkback server that src/Assets/scripts/Talkback.cs posts to: listens on localhost at the port
// given on its command line, answers the game's form posts and prints each record it receives.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public static class TalkbackServer {
	// Every record received, as printed
	public static List<string> records = new List<string>();

	public static void Main(string[] args){
		start(int.Parse(args[0]));
		Console.WriteLine("Talkback server on http://localhost:" + args[0]);
		Thread.Sleep(Timeout.Infinite);
	}

	public static void start(int port){
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + port + "/");
		listener.Start();
		new Thread(() => {
			while(true)
				answer(listener.GetContext());
		}) { IsBackground = true }.Start();
	}

	// /talkback/1: system info, answered with the player key (a new one when p is empty); /talkbackRT/1: runtime info; /talkbackErr/0: errors
	static void answer(HttpListenerContext context){
		NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
		string path = context.Request.Url.AbsolutePath, record = path, reply = "";
		foreach(string field in form)
			record += " " + field + "=" + form[field];
		Console.WriteLine(record);
		lock(records)
			records.Add(record);
		if(path == "/talkback/1")
			reply = string.IsNullOrEmpty(form["p"]) ? Guid.NewGuid().ToString("N").Substring(0, 16) : form["p"];
		else if(path != "/talkbackRT/1" && path != "/talkbackErr/0")
			context.Response.StatusCode = 404;
		byte[] bytes = Encoding.UTF8.GetBytes(reply);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}
}
