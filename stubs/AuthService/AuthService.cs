// Stand-in for the real sign-in service, which can't be had here.
// A POST with its x-api-key and a JSON name:password it holds gets 200 and a token; else 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public class AuthService
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args.Skip(2).ToArray());
            Console.WriteLine("Sign-in stand-in listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string apiKey, string[] accounts)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() => Serve(listener, apiKey, accounts));
            return listener;
        }

        private static void Serve(HttpListener listener, string apiKey, string[] accounts)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                response.StatusCode = 401;
                if (context.Request.HttpMethod == "POST" && context.Request.Headers["x-api-key"] == apiKey)
                {
                    try
                    {
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        var credentials = JsonSerializer.Deserialize<Dictionary<string, string>>(body);
                        string name = credentials?.GetValueOrDefault("Username");
                        string password = credentials?.GetValueOrDefault("Password");
                        if (accounts.Any(a => a.Split(':', 2) is [var n, var p] && n == name && p == password))
                        {
                            response.StatusCode = 200;
                            byte[] token = Encoding.UTF8.GetBytes(Guid.NewGuid().ToString("N"));
                            response.OutputStream.Write(token, 0, token.Length);
                        }
                    }
                    catch (JsonException)
                    {
                    }
                }
                response.Close();
            }
        }
    }
}
