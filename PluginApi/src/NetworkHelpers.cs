namespace Zalbevan
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Local port and URL checks for the web-socket server and the package tools.
    /// </summary>
    public static class NetworkHelpers
    {
        /// <summary>
        /// Asks the system for a free TCP port on the loopback interface by listening on port 0,
        /// then releases it. Another process may take the port before the caller binds it. 0 means
        /// no port could be had.
        /// </summary>
        public static Int32 GetFreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            try
            {
                listener.Start();
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "GetFreeTcpPort: cannot get a free TCP port");
                return 0;
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// True for an absolute http:// or https:// URL.
        /// </summary>
        public static Boolean IsValidHttpUrl(String url)
            => Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
