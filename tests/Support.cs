/*
 * Provides shared test infrastructure: a local SMTP server that records mail, hosting markers that
 * let System.Web run outside a web server, a one-time database clear-out, and an HttpContextBase
 * carrying a form post with one file. Each static class does its work in a static constructor and
 * exposes an empty Start. Calling Start therefore runs the setup exactly once per AppDomain,
 * however many tests call it. Parallel test runs are turned off for the whole assembly because
 * these classes, HttpContext.Current and the fixed port are shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Site.Tests
{
    /// <summary>An SMTP server on 127.0.0.1:2526 (the App.config's mail settings) that keeps every message.</summary>
    static class SmtpSink
    {
        /// <summary>
        /// Every message received is stored here, guarded by a lock because the listener thread
        /// adds messages while tests read them.
        /// </summary>
        static readonly List<string> received = new List<string>();

        static SmtpSink()
        {
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            // The thread serves one client to the end before accepting the next, and as a
            // background thread it does not keep the test process alive.
            new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                var message = new StringBuilder();
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    // Commands are matched on their first four characters, upper-cased, while
                    // shorter lines are compared whole.
                    string command = line.Length < 4 ? line : line.Substring(0, 4).ToUpperInvariant();
                    if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                    // On DATA, the lines up to a lone "." are appended after the RCPT lines
                    // gathered so far; the result is stored, and the buffer is cleared for the
                    // next message.
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line);
                        lock (received) received.Add(message.ToString());
                        message.Clear();
                    }
                    else if (command == "RCPT") message.AppendLine(line);
                    // Every command except QUIT gets 250, which after DATA acknowledges the end of
                    // the message. Only RCPT lines are kept from the envelope, so a stored message
                    // starts with its first recipient.
                    writer.WriteLine("250 ok");
                }
            }
        }

        /// <summary>The decoded text of each message received for this address.</summary>
        public static List<string> To(string address)
        {
            // Matching on the start of the stored text means a message is found only by its first
            // recipient's address.
            lock (received)
                return received.Where(m => m.StartsWith("RCPT TO:<" + address + ">", StringComparison.OrdinalIgnoreCase)).Select(Text).ToList();
        }

        static string Text(string raw)
        {
            // The body is everything after the first blank line, which is taken as the end of the
            // headers.
            string body = raw.Substring(raw.IndexOf("\n\n") + 2);
            // Base64 bodies are joined into one line and decoded as UTF-8, and any other body is
            // returned as it came.
            return raw.Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body.Replace("\n", ""))) : body;
        }

        public static void Start() { }

        /// <summary>An e-mail address no other test uses.</summary>
        public static string NewAddress() => Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
    }

    /// <summary>
    /// Marks this domain as Mono's hosted ASP.NET application at the tests' folder, so that System.Web
    /// (Membership, Roles, forms authentication) reads Web.config there, a copy of App.config.
    /// </summary>
    static class Hosting
    {
        static Hosting()
        {
            // These entries must be set before System.Web first reads them, which is why tests
            // call Start before opening a request.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            AppDomain.CurrentDomain.SetData(".appPath", dir);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }
        public static void Start() { }
    }

    /// <summary>The AdcEntities database, emptied once per run: the stand-in's members start anew each run.</summary>
    static class Database
    {
        static Database()
        {
            using (var ctx = new BelvaRio.AdcEntities())
            {
                // All rows of the four tables are deleted and committed in a single SaveChanges,
                // with chat messages removed before the chats.
                ctx.tblChatsMensagens.RemoveRange(ctx.tblChatsMensagens);
                ctx.tblChats.RemoveRange(ctx.tblChats);
                ctx.tblNotificacoesLidas.RemoveRange(ctx.tblNotificacoesLidas);
                ctx.tblUsersFoto.RemoveRange(ctx.tblUsersFoto);
                ctx.SaveChanges();
            }
        }

        public static void Start() { }
    }

    /// <summary>A request as the back office's upload form posts it: form fields and one file.</summary>
    class FormRequest : HttpContextBase
    {
        readonly FormRequestBody request;
        /// <summary>
        /// The form and the file bytes are wrapped once, so Request always returns the same object.
        /// </summary>
        public FormRequest(NameValueCollection form, byte[] file) { request = new FormRequestBody { form = form, files = new Files { file = new File { data = file } } }; }
        public override HttpRequestBase Request => request;

        class FormRequestBody : HttpRequestBase
        {
            public NameValueCollection form; public Files files;
            public override NameValueCollection Form => form;
            public override HttpFileCollectionBase Files => files;
        }
        class Files : HttpFileCollectionBase
        {
            public File file;
            public override int Count => 1;
            /// <summary>
            /// The index is ignored, and any index returns the single file.
            /// </summary>
            public override HttpPostedFileBase this[int index] => file;
        }
        class File : HttpPostedFileBase
        {
            public byte[] data;
            /// <summary>
            /// Each read gets a new stream over the bytes starting at position 0, so the file can
            /// be read more than once.
            /// </summary>
            public override Stream InputStream => new MemoryStream(data);
        }
    }
}
