// A plain stand-in for the licensing server that License.CheckLicense posts to. It always refuses: it knows no key, and never answers VALID.
// It answers POSTs to /_registration-scripts/_check_key.php on port 80: CORRUPTED where var1 (the key) or var2 (the hardware ID) is missing or empty, else UNKNOWN.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace LicensingServer
{
	class Program
	{
		static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://*:80/_registration-scripts/");
			listener.Start();
			Console.WriteLine("Licensing server stand-in listening on port 80");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string answer = "";
				if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/_registration-scripts/_check_key.php")
				{
					context.Response.StatusCode = 404;
				}
				else
				{
					NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
					Console.WriteLine("var1=" + form["var1"] + " var2=" + form["var2"]);
					answer = (string.IsNullOrEmpty(form["var1"]) || string.IsNullOrEmpty(form["var2"])) ? "CORRUPTED" : "UNKNOWN";
				}
				byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
				context.Response.OutputStream.Write(answerBytes, 0, answerBytes.Length);
				context.Response.Close();
			}
		}
	}
}
