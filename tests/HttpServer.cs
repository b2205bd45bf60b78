/*
 * A local HTTP server for tests, on a free loopback port, serving canned responses. A background
 * loop answers each request with the next queued status; the last status repeats for all later
 * requests. Requests counts the requests handled, and Dispose stops the listener, which ends the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>A listener on 127.0.0.1 that answers each GET with the next status in turn, the body with 200.</summary>
public sealed class HttpServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly Queue<int> statuses;
    readonly byte[] body;
    public int Requests;
    public readonly string Url;

    public HttpServer(byte[] body, params int[] statuses)
    {
        // Binding a TcpListener to port 0 makes the OS pick a free port, which is read back and
        // then released for HttpListener to claim.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        this.body = body;
        this.statuses = new Queue<int>(statuses);
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // Stopping the listener makes GetContextAsync throw, and the loop then exits.
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            Requests++;
            // The final status is peeked, not dequeued, so it repeats: statuses 500, 200 give 500
            // and then 200 for every later request.
            int status = statuses.Count > 1 ? statuses.Dequeue() : statuses.Peek();
            context.Response.StatusCode = status;
            if (status == 200) await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    public void Dispose() { listener.Stop(); }
}
