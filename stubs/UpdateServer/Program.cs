// Stand-in for the maker's update server, which cannot be had. It answers the launcher's update
// check from what it is asked: "1 <download page>" when the version in the request's query differs
// from the latest version it is given at start, "0" otherwise. It listens on 127.0.0.1 only.
//
//     mono UpdateServer.exe <port> <latest version> <download page>
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Answering update checks on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on a thread of its own until the listener is stopped.
        /// </summary>
        public static HttpListener Start(int port, string latestVersion, string downloadPage)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var reply = context.Request.QueryString["version"] == latestVersion ? "0" : "1 " + downloadPage;
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
