using System;
using System.Net;

namespace SupportTests
{
    internal static class StandInServer
    {
        /// <summary>Answers every request at the prefix with answer until the listener is closed.</summary>
        internal static HttpListener Serve(string prefix, Action<HttpListenerContext> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            AsyncCallback next = null;
            next = ar =>
            {
                HttpListenerContext context;
                try { context = listener.EndGetContext(ar); } catch (Exception) { return; }
                listener.BeginGetContext(next, null);
                answer(context);
            };
            listener.BeginGetContext(next, null);
            return listener;
        }
    }
}
