using System;
using System.Net;
using System.Text;

namespace X1ContentExport
{
    /// <summary>
    /// The local HTTP listener that DALLATIX sends its export requests to.
    /// </summary>
    public class HttpListenerWrapper
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Listens on the given prefixes. Requests are answered from memory: every path under the
        /// prefixes is the one virtual directory, and no file of physicalDir is served.
        /// </summary>
        public void Configure(string[] prefixes, string virtualDir, string physicalDir)
        {
            foreach (string prefix in prefixes)
            {
                listener.Prefixes.Add(prefix);
            }
        }

        public void Start()
        {
            listener.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Waits for the next request, answers it at once with 200 and the status text, and
        /// returns its values. Throws once the listener is stopped.
        /// </summary>
        public RequestQuery ProcessRequest(string status)
        {
            HttpListenerContext context = listener.GetContext();
            string rawUrl = context.Request.RawUrl;
            int q = rawUrl.IndexOf('?');
            RequestQuery requestQuery = new RequestQuery(q < 0 ? "" : rawUrl.Substring(q + 1));

            byte[] body = Encoding.UTF8.GetBytes(status);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return requestQuery;
        }
    }
}
