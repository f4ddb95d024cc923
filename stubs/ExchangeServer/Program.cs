// Stand-in for the exchange server behind WebUdveksling.asmx, which can't be had here: a small host
// that serves the ASP.NET web service WebUdveksling.asmx on 127.0.0.1 through HttpListener and ApplicationHost.
// Usage: mono ExchangeServer.exe PORT DATAFOLDER
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ExchangeServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", AppDomain.CurrentDomain.BaseDirectory);
            host.Listen(int.Parse(args[0]), Path.GetFullPath(args[1]));
            Console.WriteLine("Exchange server on http://127.0.0.1:" + args[0] + "/WebUdveksling.asmx, data in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Lives in the web application's domain and hands each request to HttpRuntime.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        private HttpListener FListener;

        public override object InitializeLifetimeService() { return null; }

        public void Listen(int pPort, string pDataFolder)
        {
            AppDomain.CurrentDomain.SetData(WebUdveksling.CN_DATA, pDataFolder);
            FListener = new HttpListener();
            FListener.Prefixes.Add("http://127.0.0.1:" + pPort + "/");
            FListener.Start();
            new Thread(() =>
            {
                while (FListener.IsListening)
                {
                    HttpListenerContext context = FListener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)));
                }
            }) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// An HttpWorkerRequest over one HttpListenerContext: request headers and body in, status, headers and body out.
    /// </summary>
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext FContext;
        private readonly byte[] FBody;
        private readonly MemoryStream FOutput = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext pContext)
            : base(pContext.Request.Url.AbsolutePath.TrimStart('/'), pContext.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            FContext = pContext;
            using (var body = new MemoryStream())
            {
                pContext.Request.InputStream.CopyTo(body);
                FBody = body.ToArray();
            }
        }

        public override string GetHttpVerbName() { return FContext.Request.HttpMethod; }
        public override string GetKnownRequestHeader(int index) { return FContext.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return FContext.Request.Headers[name]; }
        public override byte[] GetPreloadedEntityBody() { return FBody; }
        public override int GetPreloadedEntityBodyLength() { return FBody.Length; }
        public override int GetTotalEntityBodyLength() { return FBody.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override string GetRemoteAddress() { return FContext.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return FContext.Request.LocalEndPoint.Port; }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new System.Collections.Generic.List<string[]>();
            foreach (string name in FContext.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new[] { name, FContext.Request.Headers[name] });
            return headers.ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription) { FContext.Response.StatusCode = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) FContext.Response.ContentType = value;
            else if (!string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase) && !string.Equals(name, "Server", StringComparison.OrdinalIgnoreCase))
                FContext.Response.AddHeader(name, value);
        }

        public override void SendResponseFromMemory(byte[] data, int length) { FOutput.Write(data, 0, length); }

        public override void FlushResponse(bool finalFlush)
        {
            if (!finalFlush) return;
            FContext.Response.ContentLength64 = FOutput.Length;
            FOutput.WriteTo(FContext.Response.OutputStream);
        }

        public override void EndOfRequest() { FContext.Response.Close(); }
    }
}
