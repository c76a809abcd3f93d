// Plumbing the stand-in servers of this folder share: a TCP or HTTP listener on 127.0.0.1 started once and stopped under a lock, its accept loop on a background thread, the program's connections, and the reading and answering they all repeat.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ObviTix.Stubs
{
    /// <summary>One stand-in's listener on 127.0.0.1 (TCP or HTTP), and the helpers the stand-ins share.</summary>
    internal sealed class StandIn
    {
        public const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly object gate = new object();
        private Action stop;

        /// <summary>The port listened on since the start.</summary>
        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (a second call does nothing), runs started under the lock and hands each socket accepted to onAccept on the thread named name.</summary>
        public void Tcp(int port, string name, Action<Socket> onAccept, Action started = null, int backlog = int.MaxValue)
        {
            lock (gate)
            {
                if (stop != null) return;
                TcpListener l = new TcpListener(IPAddress.Loopback, port);
                l.Start(backlog);
                stop = l.Stop;
                Port = port;
                started?.Invoke();
                Background(name, () => { while (true) { Socket s; try { s = l.AcceptSocket(); } catch { return; } onAccept(s); } });
            }
        }

        /// <summary>Listens on http://127.0.0.1:port/ (a second call does nothing) and serves each request on the thread pool; the loop runs on the thread named name.</summary>
        public void Http(int port, string name, Action<HttpListenerContext> serve)
        {
            lock (gate)
            {
                if (stop != null) return;
                HttpListener l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                l.Start();
                stop = l.Close;
                Port = port;
                Background(name, () => { while (true) { HttpListenerContext ctx; try { ctx = l.GetContext(); } catch { return; } ThreadPool.QueueUserWorkItem(_ => serve(ctx)); } });
            }
        }

        /// <summary>Stops listening (an HTTP listener is closed) and runs stopped under the lock; nothing when not listening.</summary>
        public void Stop(Action stopped = null)
        {
            lock (gate)
            {
                if (stop == null) return;
                stop();
                stop = null;
                stopped?.Invoke();
            }
        }

        public static void Background(string name, ThreadStart run)
        {
            new Thread(run) { IsBackground = true, Name = name }.Start();
        }

        /// <summary>Fills buffer from offset on; false when the stream ends first.</summary>
        public static bool ReadExactly(Stream stream, byte[] buffer, int offset = 0)
        {
            while (offset < buffer.Length)
            {
                int n = stream.Read(buffer, offset, buffer.Length - offset);
                if (n <= 0) return false;
                offset += n;
            }
            return true;
        }

        /// <summary>The request body as UTF-8 text.</summary>
        public static string Text(HttpListenerContext ctx)
        {
            using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
        }

        /// <summary>Answers text as UTF-8; a client gone is ignored.</summary>
        public static void Reply(HttpListenerContext ctx, int status, string contentType, string text)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = contentType;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch { }
        }

        /// <summary>The first element of a SOAP 1.1 Envelope/Body, its children put in args by local name (null for xsi:nil); throws noBody when there is no Body.</summary>
        public static XElement SoapOperation(string text, Dictionary<string, string> args, string noBody)
        {
            XDocument doc = XDocument.Parse(text);
            XNamespace s = SoapNs;
            if (doc.Root == null || doc.Root.Name != s + "Envelope") throw new InvalidDataException("not a SOAP 1.1 envelope");
            XElement body = doc.Root.Element(s + "Body");
            if (body == null) throw new InvalidDataException(noBody);
            XElement op = body.Elements().FirstOrDefault();
            if (op == null) throw new InvalidDataException("empty SOAP Body");
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            foreach (XElement a in op.Elements())
                args[a.Name.LocalName] = (string)a.Attribute(xsi + "nil") == "true" ? null : a.Value;
            return op;
        }
    }

    /// <summary>A connection the program holds to a stand-in that sends on it too.</summary>
    internal class StandInConnection
    {
        public Socket Sock;
        public volatile bool Open = true;
        public readonly object SendLock = new object();
        public DateTime LastSend = DateTime.MinValue;

        /// <summary>Sleeps until gapMs have passed since the last send (call it under SendLock).</summary>
        public void WaitGap(int gapMs)
        {
            double wait = gapMs - (DateTime.Now - LastSend).TotalMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }

        public void Close()
        {
            Open = false;
            try { Sock.Shutdown(SocketShutdown.Both); } catch { }
            try { Sock.Close(); } catch { }
        }
    }

    /// <summary>The program's connections to one stand-in; the newest is Current.</summary>
    internal sealed class StandInConnections<T> where T : StandInConnection, new()
    {
        private readonly ConcurrentDictionary<T, bool> all = new ConcurrentDictionary<T, bool>();
        public T Current;

        public bool Connected
        {
            get { T c = Current; return c != null && c.Open; }
        }

        /// <summary>Makes an accepted socket (no delay) Current and runs receive on the thread named name; when it ends the connection is closed and forgotten.</summary>
        public void Accept(Socket s, string name, Action<T> receive)
        {
            s.NoDelay = true;
            T c = new T { Sock = s };
            all[c] = true;
            Current = c;
            StandIn.Background(name, () =>
            {
                try { receive(c); }
                catch { }
                finally
                {
                    c.Close();
                    all.TryRemove(c, out _);
                    if (Current == c) Current = null;
                }
            });
        }

        public void CloseAll()
        {
            foreach (T c in all.Keys) c.Close();
            Current = null;
        }
    }
}
