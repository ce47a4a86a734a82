/*
 * Stands in for the machine-translation service (Google Translate), which can't be rebuilt here.
 * Answers GET /translate_a/single?client=gtx&sl=zh-CN&tl=<lang>&dt=t&q=<text> on 127.0.0.1:<port>
 * (first argument, default 5077) in the same JSON shape, with a marked echo of the text:
 * [[["[EN] <text>","<text>",null,null,1]],null,"zh-CN"].
 * Point the app at it with the setting TranslationServiceURL = http://127.0.0.1:<port>.
 */
using System;
using System.Net;
using System.Text;
using System.Text.Json;

const int MaxTextLength = 5000;
int port = args.Length > 0 ? int.Parse(args[0]) : 5077;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Translation stand-in listening on http://127.0.0.1:{port}/");

while (true)
{
	HttpListenerContext context = listener.GetContext();
	try
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		string text = request.QueryString["q"];
		string lang = request.QueryString["tl"];

		if (request.HttpMethod != "GET" || request.Url.AbsolutePath != "/translate_a/single" || text == null || string.IsNullOrEmpty(lang) || text.Length > MaxTextLength)
		{
			response.StatusCode = 400;
			response.Close();
			continue;
		}

		string translated = "[" + lang.ToUpperInvariant() + "] " + text;
		string json = "[[[" + JsonSerializer.Serialize(translated) + "," + JsonSerializer.Serialize(text) + ",null,null,1]],null,\"zh-CN\"]";
		byte[] body = Encoding.UTF8.GetBytes(json);

		response.ContentType = "application/json; charset=utf-8";
		response.ContentLength64 = body.Length;
		response.OutputStream.Write(body, 0, body.Length);
		response.Close();
	}
	catch (Exception e)
	{
		Console.WriteLine("Request failed: " + e.Message);
		context.Response.Abort();
	}
}
