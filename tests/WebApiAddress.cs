using System;
using System.Net;
using System.Net.Sockets;
using Lantevex.QuataTor.Common;
using Microsoft.Win32;

namespace Lantevex.QuataTor.Tests
{
    /// <summary>
    /// A free port of 127.0.0.1, named by the registry value WebApiUrl (with <c>path</c> after it) until disposed, when
    /// the value it replaced is put back.
    /// </summary>
    internal sealed class WebApiAddress : IDisposable
    {
        private readonly object previousUrl;

        public WebApiAddress(string path)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
            {
                previousUrl = key.GetValue("WebApiUrl");
                key.SetValue("WebApiUrl", "http://127.0.0.1:" + Port + path);
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Consts.AppRegistrySubKey))
            {
                if (previousUrl == null)
                    key.DeleteValue("WebApiUrl", false);
                else
                    key.SetValue("WebApiUrl", previousUrl);
            }
        }
    }
}
