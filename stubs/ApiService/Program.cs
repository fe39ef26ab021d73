using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;

namespace ApiService
{
    /// <summary>
    /// Stand-in for the launcher API service, not the service itself: it listens on 127.0.0.1 at
    /// the port given as its argument, prints each form POST with action=log on one line (loCode,
    /// then loP0, loP1, … URL-decoded, line breaks shown as \n) and answers 200.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8765") + "/");
            listener.Start();
            Console.WriteLine("listening on {0}", string.Join(" ", listener.Prefixes));

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    body = reader.ReadToEnd();

                NameValueCollection form = HttpUtility.ParseQueryString(body);
                if (context.Request.HttpMethod == "POST" && form["action"] == "log")
                {
                    string line = form["loCode"];
                    for (int i = 0; form["loP" + i] != null; i++)
                        line += " | " + form["loP" + i];
                    Console.WriteLine(line.Replace("\r", "").Replace("\n", "\\n"));
                }

                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
