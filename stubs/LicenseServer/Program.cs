/*
 * Stand-in for the licence server, which can't be had: it listens on this machine, at the default
 * address of the LicenseServerUrl setting or the one given as argument, and refuses every request,
 * giving its reason as the text of a 403 answer.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServer
{
    public static class Program
    {
        public const string Refusal = "Refused: this is a stand-in for the licence server, which refuses every request.";

        /// <summary>
        /// Starts refusing the requests to the address until the listener is stopped
        /// </summary>
        public static HttpListener Start(string address)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(() =>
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
                        break;
                    }
                    byte[] body = Encoding.UTF8.GetBytes(Refusal);
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8735/";
            Start(address);
            Console.WriteLine("Licence server stand-in refusing every request at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
