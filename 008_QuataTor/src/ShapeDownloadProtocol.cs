/*
 * Serves URLs of a custom scheme to a browser control as a COM pluggable protocol. Start asks the
 * registered handlers for a stream and MIME type, then buffers the whole stream in memory. It
 * reports synthetic HTTP 200 headers through the sink's IHttpNegotiate service and signals first
 * data. The browser then pulls bytes through Read until S_FALSE. A null stream, including when no
 * handler is registered, is reported as not found. CombineUrl resolves relative links so they come
 * back through this scheme, and Terminate empties the buffer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser.ProtocolHandler.Native;
using IServiceProvider = Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser.ProtocolHandler.Native.IServiceProvider;

[ClassInterface(ClassInterfaceType.None), Guid("956cd1e5-a337-43ca-812f-c2154ac2b7f5"), ComVisible(true)]
sealed class ShapeDownloadProtocol : IInternetProtocol, IInternetProtocolInfo, IInternetProtocolRoot
{
    /// <summary>
    /// Whole response body, filled by Start and drained by Read; its position tracks how much has
    /// been delivered.
    /// </summary>
    MemoryStream m_bytes = new MemoryStream(1024 * 32);

    /// <summary>
    /// Sink from the latest Start; Read reports progress and completion to it, so Read depends on
    /// Start having run.
    /// </summary>
    IInternetProtocolSink m_protocolSink;
    EventHandler<ShapeDataEventArgs> m_requestHandler;
    string m_scheme;

    public ShapeDownloadProtocol(string scheme)
    {
        SetScheme(scheme);
    }

    /// <summary>
    /// Lock-free add: combine with the current delegate and retry if another thread swapped it in
    /// between; RemoveRequestHandler mirrors this with Delegate.Remove.
    /// </summary>
    public void AddRequestHandler(EventHandler<ShapeDataEventArgs> e)
    {
        EventHandler<ShapeDataEventArgs> handler = this.m_requestHandler;
        EventHandler<ShapeDataEventArgs> assumed;
        do
        {
            assumed = handler;
            EventHandler<ShapeDataEventArgs> value = (EventHandler<ShapeDataEventArgs>)Delegate.Combine(assumed, e);
            handler = System.Threading.Interlocked.CompareExchange(ref this.m_requestHandler, value, assumed);
        } while (handler != assumed);
    }

    public void RemoveRequestHandler(EventHandler<ShapeDataEventArgs> e)
    {
        EventHandler<ShapeDataEventArgs> handler = this.m_requestHandler;
        EventHandler<ShapeDataEventArgs> assumed;
        do
        {
            assumed = handler;
            EventHandler<ShapeDataEventArgs> value = (EventHandler<ShapeDataEventArgs>)Delegate.Remove(assumed, e);
            handler = System.Threading.Interlocked.CompareExchange(ref this.m_requestHandler, value, assumed);
        } while (handler != assumed);
    }

    public string GetScheme()
    {
        return m_scheme;
    }

    void SetScheme(string value)
    {
        m_scheme = value;
    }

    #region DEFAULT BEHAVIOR METHODS

    public void Resume() { }

    /// <summary>
    /// Empties the buffer when the request ends; the MemoryStream keeps its capacity for the next
    /// request.
    /// </summary>
    public void Terminate(UInt32 dwOptions)
    {
        m_bytes.SetLength(0);
    }

    /// <summary>
    /// Seeking is not supported; the new position is always reported as 0.
    /// </summary>
    public void Seek(long dlibMove, uint dwOrigin, out ulong plibNewPosition)
    { plibNewPosition = 0; }

    public void LockRequest(uint dwOptions) { }

    public void UnlockRequest() { }

    public void Abort(int hrReason, uint dwOptions) { }

    public void Suspend() { }

    public void Continue(ref PROTOCOLDATA pProtocolData) { }

    #endregion

    #region IInternetProtocol Members

    /// <summary>
    /// Copies at most 32 KB per call. E.g. a 50 KB body read with cb of 64 KB first returns 32 KB
    /// with S_OK and intermediate progress. The next call returns the last 18 KB with S_FALSE after
    /// reporting last data and the final S_OK result.
    /// </summary>
    public uint Read(IntPtr pv, uint cb, out uint pcbRead)
    {
        byte[] buffer = new byte[32 * 1024];
        pcbRead = (uint)Math.Min(cb, buffer.Length);
        pcbRead = (uint)m_bytes.Read(buffer, 0, (int)pcbRead);

        // Nothing left, or an empty body: S_FALSE without reporting any data.
        if (pcbRead == 0)
        {
            return HRESULT.S_FALSE;
        }

        Marshal.Copy(buffer, 0, pv, (int)pcbRead);

        // The last chunk is flagged as both last and fully available, and ReportResult with S_OK
        // ends the binding.
        if (m_bytes.Position >= m_bytes.Length)
        {
            m_protocolSink.ReportData(BSCF.BSCF_LASTDATANOTIFICATION | BSCF.BSCF_DATAFULLYAVAILABLE, (uint)m_bytes.Length, (uint)m_bytes.Length);
            m_protocolSink.ReportResult(HRESULT.S_OK, 0, null);
            return HRESULT.S_FALSE;
        }
        else
        {
            m_protocolSink.ReportData(BSCF.BSCF_INTERMEDIATEDATANOTIFICATION, (uint)m_bytes.Position, (uint)m_bytes.Length);

            return HRESULT.S_OK;
        }
    }

    public void Start(string szUrl, IInternetProtocolSink pOIProtSink, IInternetBindInfo pOIBindInfo,
        UInt32 grfPI, UInt32 dwReserved)
    {
        m_protocolSink = pOIProtSink;

        // Throws when the sink offers no IServiceProvider, so a request cannot start without HTTP
        // negotiation.
        IHttpNegotiate http = GetHttpNegotiate(pOIProtSink);

        string additionalHeaders;
        // BeginningTransaction lets the host supply extra request headers, which are handed back
        // in OnResponse.
        http.BeginningTransaction(szUrl, String.Empty, 0, out additionalHeaders);

        string mimeType;
        using (Stream content = RequestStream(szUrl, out mimeType))
        {
            if (content != null)
            {
                // Rewind before and after the copy so Read starts at byte 0.
                m_bytes.Seek(0, SeekOrigin.Begin);
                Utils.CopyStream(content, m_bytes, 32 * 1024, null);
                m_bytes.Seek(0, SeekOrigin.Begin);

                // Synthetic status line and headers: Content-Type appears only when a MIME type is
                // known, and Content-Length is the buffered size.
                string headers = "HTTP/1.0 200 OK\r\n" +
                                 (!String.IsNullOrEmpty(mimeType) ? $"Content-Type: {mimeType}\r\n" : String.Empty) +
                                 $"Content-Length: {m_bytes.Length}\r\n\r\n";

                string responseHeaders;
                http.OnResponse(200, headers, additionalHeaders, out responseHeaders);

                if (!String.IsNullOrEmpty(mimeType))
                {
                    pOIProtSink.ReportProgress((uint)BINDSTATUS.BINDSTATUS_VERIFIEDMIMETYPEAVAILABLE, mimeType);
                }

                // The first-data notification tells the browser to start calling Read.
                pOIProtSink.ReportData(BSCF.BSCF_FIRSTDATANOTIFICATION, 0, (uint)m_bytes.Length);
            }
            else
            {
                // A null stream becomes a 404 not-found result and no data is reported.
                pOIProtSink.ReportResult(HRESULT.INET_E_OBJECT_NOT_FOUND, 404, "Resource not found");
            }
        }
    }

    /// <summary>
    /// Raises the handlers synchronously with fresh args for the URL, then returns the args' label
    /// as MIME type and its data as the stream; with no handlers it returns null and an empty type.
    /// </summary>
    protected Stream RequestStream(string szUrl, out string mimeType)
    {
        if (m_requestHandler != null)
        {
            ShapeDataEventArgs args = new ShapeDataEventArgs(szUrl);
            m_requestHandler(this, args);
            mimeType = args.GetLabel();
            return args.GetData();
        }

        mimeType = string.Empty;
        return null;
    }

    public uint ParseUrl(string pwzUrl, PARSEACTION ParseAction, uint dwParseFlags,
        IntPtr pwzResult, uint cchResult, out uint pcchResult, uint dwReserved)
    {
        // Parsing is left to the default handler.
        pcchResult = 0;
        return HRESULT.INET_E_DEFAULT_ACTION;
    }

    public uint CombineUrl(string pwzBaseUrl, string pwzRelativeUrl, uint dwCombineFlags, IntPtr pwzResult,
        uint cchResult, out uint pcchResult, uint dwReserved)
    {
        // This method is called when hyperlinks are embedded inside the html/document being loaded
        // this function should find the absolute url using the basee url and the relative url and
        // but is passed back to pluggable protocol which retrieves the new url and is rendered using
        // this protocol

        // pwzResult is a buffer which has cchResult which determines how much space is allocated
        string combinedUrl = CreateUrl(pwzBaseUrl, pwzRelativeUrl);

        // cchResult counts characters including the terminator. A string that exactly fills the
        // buffer fails this check because the terminator still needs room.
        if (combinedUrl.Length >= cchResult)
        {
            pcchResult = 0;
            return HRESULT.S_FALSE;
        }

        // Copies the characters, then writes a 16-bit zero after them at a byte offset of two per
        // UTF-16 character; e.g. a 10-character URL fills 22 bytes and reports 11 characters.
        Marshal.Copy(combinedUrl.ToCharArray(), 0, pwzResult, combinedUrl.Length);
        Marshal.WriteInt16(pwzResult, combinedUrl.Length * 2, 0);

        pcchResult = (uint)(combinedUrl.Length + 1);

        return HRESULT.S_OK;
    }

    public uint CompareUrl(string pwzUrl1, string pwzUrl2, uint dwCompareFlags)
    {
        // Result of culture-sensitive CompareTo cast to uint, where 0 means equal.
        return (uint)pwzUrl1.CompareTo(pwzUrl2);
    }

    public uint QueryInfo(string pwzUrl, QUERYOPTION QueryOption, uint dwQueryFlags, IntPtr pBuffer,
        uint cbBuffer, ref uint pcbBuf, uint dwReserved)
    {
        return HRESULT.INET_E_DEFAULT_ACTION;
    }

    /// <summary>
    /// Looks up IHttpNegotiate through the sink's service provider, using its interface GUID as
    /// both the service ID and the interface ID.
    /// </summary>
    private static IHttpNegotiate GetHttpNegotiate(IInternetProtocolSink sink)
    {
        IServiceProvider serviceProvider = sink as IServiceProvider;
        if (serviceProvider == null) throw new Exception("Protocol sink must implement IServiceProvider.");

        object http;
        Guid httpNegotiateId = typeof(IHttpNegotiate).GUID;
        serviceProvider.QueryService(ref httpNegotiateId, ref httpNegotiateId, out http);
        return (IHttpNegotiate)http;
    }

    private string CreateUrl(string baseUrl, string relativeUrl)
    {
        string result;

        // if the relative url is fully qualified then use it
        if (relativeUrl.IndexOf("://") > 0)
        {
            result = relativeUrl;
        }
        else
        {
            // if it is a path based on root (ie starts with "/" then remove it and prepend the url to the tailend of the baseurl)
            if (relativeUrl.StartsWith("/"))
            {
                result = GetScheme() + "://" + relativeUrl.Substring(1);
            }
            else if (relativeUrl.StartsWith("?"))
            {
                // split the base url and ignore any querystring values
                int queryIndex = baseUrl.IndexOf("?");
                result = (queryIndex >= 0 ? baseUrl.Substring(0, queryIndex) : baseUrl) + relativeUrl;
            }
            else
            {
                // if it isn't fully qualified and it doesn't contain root then prepend the scheme
                if (!baseUrl.Contains("/"))
                {
                    result = GetScheme() + "://" + relativeUrl;
                }
                else
                {
                    // remove the filename from the end of the base url
                    int lastSlashIndex = baseUrl.LastIndexOf("/");
                    result = baseUrl.Substring(0, lastSlashIndex + 1) + relativeUrl;
                }
            }
        }

        int insertIndex;
        while ((insertIndex = result.IndexOf("/../")) > 0)
        {
            // remove relative parts of url
            int previousFolderIndex = result.LastIndexOf('/', insertIndex - 1);
            // With no earlier slash only the '/..' is removed, e.g. 'a/../b' becomes 'a/b'.
            if (previousFolderIndex <= 0)
                previousFolderIndex = insertIndex;

            result = result.Substring(0, previousFolderIndex) + result.Substring(insertIndex + 3);

        }

        return result;
    }

    #endregion
}
