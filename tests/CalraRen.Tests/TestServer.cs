// A user's account as another phone that logged in holds it: its id, and the secret that signs its calls.
global using Account = (string Id, string Secret);
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using CalraRen.Server;
using Microsoft.AspNetCore.Builder;

namespace CalraRen.Tests
{
    // The server stand-in started in the test process on a free loopback port, with an empty store.
    sealed class TestServer : IDisposable
    {
        static readonly HttpClient http = new HttpClient();

        readonly WebApplication app;

        public TestServer(params string[] options)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var args = new string[options.Length + 2];
            args[0] = "--urls";
            args[1] = "http://127.0.0.1:" + port;
            options.CopyTo(args, 2);
            app = ServerApp.Build(args);
            app.StartAsync().GetAwaiter().GetResult();
            Url = "http://127.0.0.1:" + port + "/appserver?";
        }

        // What the app's CALRAREN_SERVER takes: the base every request is appended to.
        public string Url { get; }

        // A call as a phone makes it, with a JSON body; returns the server's answer.
        public JsonObject Call(string query, string json = "{}") =>
            JsonNode.Parse(http.PostAsync(Url + query, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result).AsObject();

        // Another person's phone as the server sees it: a user signed up and logged in.
        public Account User(string email, string passwd = "secret123")
        {
            Call("qr=createuser", "{\"Email\":\"" + email + "\",\"Passwd\":\"" + passwd + "\",\"dob\":\"1990-01-01\"}");
            var login = Call("qr=loginuser", "{\"email\":\"" + email + "\",\"passwd\":\"" + passwd + "\"}");
            return (login["encUserGUID"].ToString(), login["GuidSecret"].ToString());
        }

        // A call signed by the user, as the app signs its own.
        public JsonObject Signed(Account user, string query, string json = "{}")
        {
            query += "&ts=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&huid=" + user.Id;
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(user.Secret));
            return Call(query + "&hmac=" + Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(query))).ToLowerInvariant(), json);
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
