/*
 * Builds and sends one HTTP request through HttpWebRequest: callers fill case-insensitive header,
 * form-field and file dictionaries, set Url and body properties, then call Request or a verb
 * shortcut. Request creates the underlying request, applying headers first and then method,
 * timeouts and decompression. For POST and PUT it computes the body length up front and streams
 * the body (multipart if files exist, url-encoded if only fields exist, otherwise
 * RequestBodyString) while raising upload progress. It then waits for the response, raising a
 * time-based estimate of download progress from a timer. _request is kept once created, so a
 * second Request on the same instance throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Collections.Generic;
using Lantevex.QuataTor.Common.Utilities;


internal sealed class HttpApiRequest
{
    #region Private Fields

    /// <summary>
    /// Static, so every instance shares one GUID; it serves as the multipart boundary and as the
    /// ConnectionGroupName of every request.
    /// </summary>
    private static string _uniqueId = System.Guid.NewGuid().ToString();

    /// <summary>
    /// Added to ContentLength to split progress between upload and response; with a 3072-byte body
    /// the upload share is 3072 / 6144 = 0.5.
    /// </summary>
    private const long ResponseBytes = 3072L;

    /// <summary>
    /// Set by CreateHttpRequest; while non-null, Request refuses to start again, and Abort cancels
    /// this request.
    /// </summary>
    private HttpWebRequest _request;

    /// <summary>
    /// Keys compare case-insensitively, so adding "accept" after "Accept" replaces the earlier
    /// value instead of adding a second entry.
    /// </summary>
    private Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, FilePart> _files = new Dictionary<string, FilePart>(StringComparer.OrdinalIgnoreCase);


    #endregion

    #region Private Classes

    /// <summary>
    /// Holds one upload part; GetPostLength reads Stream.Length to size the body, so the stream
    /// must support Length.
    /// </summary>
    private sealed class FilePart
    {
        private string _name;
        public string GetName()
        {
            return this._name;
        }

        public void SetName(string value)
        {
            this._name = value;
        }

        private Stream _stream;
        public Stream GetStream()
        {
            return this._stream;
        }

        public void SetStream(Stream value)
        {
            this._stream = value;
        }

        /// <summary>
        /// When null, GetFileHeader leaves out the part's Content-Type line.
        /// </summary>
        public string ContentType { get; private set; }

        public FilePart(string name, Stream stream, string contentType)
        {
            this.SetName(name);
            this.SetStream(stream);
            this.ContentType = contentType;
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Timeout and read/write timeout are in milliseconds and are copied onto the request in
    /// CreateHttpRequest.
    /// </summary>
    public HttpApiRequest()
    {
        this.Timeout = 100000;
        this.SetReadWriteTimeout(300000);
    }

    #endregion

    #region WebApiClientBase Members

    #region Public Properties

    private Uri _url;
    public Uri Url
    {
        get { return this._url; }
        set { this._url = value; }
    }

    private int _timeout;
    public int Timeout
    {
        get { return this._timeout; }
        set { this._timeout = value; }
    }

    private int _readWriteTimeout;
    public int GetReadWriteTimeout()
    {
        return this._readWriteTimeout;
    }

    public void SetReadWriteTimeout(int value)
    {
        this._readWriteTimeout = value;
    }

    private string _userAgentName;
    /// <summary>
    /// Applied after the header dictionary, so a non-empty value replaces any User-Agent header.
    /// </summary>
    public string UserAgentName
    {
        get { return this._userAgentName; }
        set { this._userAgentName = value; }
    }

    private string _requestBodyString;
    /// <summary>
    /// Sent only when there are no files or fields; Request overwrites it with the url-encoded
    /// fields, or empties it after a multipart send.
    /// </summary>
    public string RequestBodyString
    {
        get { return this._requestBodyString; }
        set { this._requestBodyString = value; }
    }

    private string _requestBodyContentType;
    /// <summary>
    /// Used only when RequestBodyString is the body source.
    /// </summary>
    public string RequestBodyContentType
    {
        get { return this._requestBodyContentType; }
        set { this._requestBodyContentType = value; }
    }


    #endregion

    #region Public Events

    private EventHandler<ProgressEventArgs> _RequestProgress;
    /// <summary>
    /// Lock-free subscribe: it retries CompareExchange until no other thread changed the delegate
    /// between the read and the swap.
    /// </summary>
    public event EventHandler<ProgressEventArgs> RequestProgress
    {
        add
        {
            EventHandler<ProgressEventArgs> @delegate = this._RequestProgress;
            EventHandler<ProgressEventArgs> eventHandler;
            do
            {
                eventHandler = @delegate;
                EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Combine(eventHandler, value);
                @delegate = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._RequestProgress, value2, eventHandler);
            }
            while (@delegate != eventHandler);
        }
        remove
        {
            EventHandler<ProgressEventArgs> @delegate = this._RequestProgress;
            EventHandler<ProgressEventArgs> eventHandler;
            do
            {
                eventHandler = @delegate;
                EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Remove(eventHandler, value);
                @delegate = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._RequestProgress, value2, eventHandler);
            }
            while (@delegate != eventHandler);
        }
    }

    private EventHandler<ProgressEventArgs> _ResponseProgress;
    /// <summary>
    /// Raised from the System.Timers.Timer in PrepareResponse, so handlers run on a thread-pool
    /// thread, not the caller's.
    /// </summary>
    public event EventHandler<ProgressEventArgs> ResponseProgress
    {
        add
        {
            EventHandler<ProgressEventArgs> @delegate = this._ResponseProgress;
            EventHandler<ProgressEventArgs> eventHandler;
            do
            {
                eventHandler = @delegate;
                EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Combine(eventHandler, value);
                @delegate = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._ResponseProgress, value2, eventHandler);
            }
            while (@delegate != eventHandler);
        }
        remove
        {
            EventHandler<ProgressEventArgs> @delegate = this._ResponseProgress;
            EventHandler<ProgressEventArgs> eventHandler;
            do
            {
                eventHandler = @delegate;
                EventHandler<ProgressEventArgs> value2 = (EventHandler<ProgressEventArgs>)Delegate.Remove(eventHandler, value);
                @delegate = Interlocked.CompareExchange<EventHandler<ProgressEventArgs>>(ref this._ResponseProgress, value2, eventHandler);
            }
            while (@delegate != eventHandler);
        }
    }
    #endregion

    #region Public Methods

    public void AddFormField(string name, string value)
    {
        this._parameters[name] = value;
    }

    /// <summary>
    /// name is the form field name; filename goes into the part's filename attribute.
    /// </summary>
    public void AddFilePart(string name, string filename, Stream stream, string contentType = null)
    {
        this._files[name] = new FilePart(filename, stream, contentType);
    }

    public void AddHeader(string name, string value)
    {
        this._headers[name] = value;
    }

    /// <summary>
    /// Base64 of UTF-8 "user:pass"; for "a" and "b", "a:b" encodes to "YTpi", giving "Basic YTpi".
    /// Replaces any Authorization header already added.
    /// </summary>
    public void SetBasicAuthentication(string username, string password)
    {
        string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(String.Format("{0}:{1}", username, password)));
        string authHeader = String.Format("Basic {0}", auth);

        this._headers["Authorization"] = authHeader;
    }

    public HttpWebResponse Post()
    {
        return Request(HttpMethod.POST);
    }

    public HttpWebResponse Get()
    {
        return Request(HttpMethod.GET);
    }

    public HttpWebResponse Put()
    {
        return Request(HttpMethod.PUT);
    }

    public HttpWebResponse Delete()
    {
        return Request(HttpMethod.DELETE);
    }

    /// <summary>
    /// Only POST and PUT write a body; every verb then waits for the response.
    /// </summary>
    public HttpWebResponse Request(HttpMethod httpVerb)
    {
        if (this._request != null)
        {
            throw new InvalidOperationException("A request is currently in process with this HttpClient instance.");
        }

        this.CreateHttpRequest(httpVerb, this.Url);

        if (httpVerb == HttpMethod.POST || httpVerb == HttpMethod.PUT)
        {
            //progress data
            float uploadToDownloadRatio = float.MinValue;
            long bytesWritten = 0L;
            double progress = 0.0;
            this.RaiseUploadProgress(progress);
            // Called once per write with that write's byte count, which is summed into
            // bytesWritten.
            this.PrepareRequestBody(this._request, (int curBytesWritten) => 
            {
                bytesWritten += curBytesWritten;
                // Computed on the first callback, after PrepareRequestBody has set ContentLength,
                // and clamped to 0.5–0.99; for 9216 bytes it is 9216 / 12288 = 0.75.
                if (uploadToDownloadRatio == float.MinValue)
                {
                    uploadToDownloadRatio = Math.Max(Math.Min((float)this._request.ContentLength / (float)(this._request.ContentLength + ResponseBytes), 0.99f), 0.5f);
                }
                // Upload progress starts at 1 - ratio and reaches 1 when every byte is written;
                // with ratio 0.75 and half the bytes written it is 0.25 + 0.5 * 0.75 = 0.625.
                float newProgress = 1 - uploadToDownloadRatio + ((float)bytesWritten / (float)this._request.ContentLength) * uploadToDownloadRatio;
                const float progressIncrement = 0.0005f;
                // Raising only on gains above 0.0005 keeps the event count to at most about two
                // thousand.
                if (newProgress - progress > progressIncrement)
                {
                    progress = newProgress;
                    this.RaiseUploadProgress(progress);
                }
            });
            // Makes sure 1.0 is raised even when the last step fell under the increment or no body
            // was written.
            if (progress != 1.0)
            {
                progress = 1.0;
                this.RaiseUploadProgress(progress);
            }
        }

        return this.PrepareResponse(this._request);
    }

    /// <summary>
    /// Does nothing before Request has created the underlying request.
    /// </summary>
    public void Abort()
    {
        if (this._request != null)
        {
            this._request.Abort();
        }
    }

    #endregion


    #region Protected Methods

    protected void RaiseUploadProgress(double percentage)
    {
        var handler = this._RequestProgress;
        if (handler != null)
        {
            handler(this, new ProgressEventArgs(percentage));
        }
    }

    protected void RaiseDownloadProgress(double percentage)
    {
        var handler = this._ResponseProgress;
        if (handler != null)
        {
            handler(this, new ProgressEventArgs(percentage));
        }
    }

    #endregion

    #region Private Methods

    private static string GetBoundary()
    {
        // The id is the boundary; the part delimiters below are "--" and the id.
        return String.Format("multipart/form-data; boundary={0}", HttpApiRequest._uniqueId);
    }

    /// <summary>
    /// Part header for a file. With name "f", file "a.txt" and no content type it gives "--id", the
    /// Content-Disposition line, then an empty line ending the headers.
    /// </summary>
    private static string GetFileHeader(string name, FilePart file)
    {
        return String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\n{3}\r\n", HttpApiRequest._uniqueId, name, file.GetName(), file.ContentType != null ? "Content-Type: " + file.ContentType + "\r\n" : string.Empty);
    }

    /// <summary>
    /// The value is followed by CRLF, which comes before the next part's delimiter.
    /// </summary>
    private static string GetStringPostData(KeyValuePair<string, string> kvp)
    {
        return String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", HttpApiRequest._uniqueId, kvp.Key, kvp.Value);
    }

    /// <summary>
    /// Closing delimiter with no trailing CRLF; GetPostLength counts exactly these bytes.
    /// </summary>
    private static string GetFileFooter()
    {
        return String.Format("--{0}--", HttpApiRequest._uniqueId);
    }

    /// <summary>
    /// Write a string to a stream, and run an operation callback with the number of bytes written
    /// </summary>
    /// <param name="stream">Stream to be writing to</param>
    /// <param name="data">String to write to stream</param>
    /// <param name="operation">Callback with each call to Write method with bytes passed</param>
    private static void CountWrite(Stream stream, string data, Action<int> operation)
    {
        var buffer = Encoding.UTF8.GetBytes(data);
        stream.Write(buffer, 0, buffer.Length);
        operation(buffer.Length);
    }

    /// <summary>
    /// Only the first "bytes=" range found in the value is used, and values that do not match are
    /// ignored. "bytes=-" has two empty groups, so Convert.ToInt32 fails with FormatException.
    /// </summary>
    private static void RegexAddRange(HttpWebRequest request, string headerValue)
    {
        var match = Regex.Match(headerValue, @"bytes=(\d*)-(\d*)");
        if (!match.Success)
        {
            return;
        }

        // An empty start, as in "bytes=-500", asks for the last bytes. An empty end, as in
        // "bytes=500-", asks for everything from the start. Values above int range throw an
        // OverflowException.
        if (match.Groups[1].Value.Length == 0)
        {
            request.AddRange(-Convert.ToInt32(match.Groups[2].Value));
            return;
        }
        var start = Convert.ToInt32(match.Groups[1].Value);
        if (match.Groups[2].Value.Length == 0)
        {
            request.AddRange(start);
            return;
        }
        var end = Convert.ToInt32(match.Groups[2].Value);
        request.AddRange(start, end);
    }

    /// <summary>
    /// Estimates progress from elapsed time as 1 - 3^(-t/8000): 0 at start, about 0.667 at 8 s and
    /// about 0.889 at 16 s. It approaches but never reaches 1.
    /// </summary>
    private static double ProgressFunction(long milliseconds)
    {
        return 1.0 - Math.Pow(3, -milliseconds / 8000f);
    }

    /// <summary>
    /// Must count the same bytes, in the same order, that WritePostData writes. ContentLength is
    /// set from it before streaming with write buffering off, and a mismatch makes HttpWebRequest
    /// raise an error.
    /// </summary>
    private long GetPostLength()
    {
        long length = 0L;
        foreach (var kvp in this._parameters)
        {
            length += Encoding.UTF8.GetByteCount(HttpApiRequest.GetStringPostData(kvp));
        }
        foreach (var kvp in this._files)
        {
            length += Encoding.UTF8.GetByteCount(HttpApiRequest.GetFileHeader(kvp.Key, kvp.Value));
            length += kvp.Value.GetStream().Length;
            length += Encoding.UTF8.GetByteCount("\r\n");
        }
        length += Encoding.UTF8.GetByteCount(HttpApiRequest.GetFileFooter());
        return length;
    }

    /// <summary>
    /// Writes all fields, then each file as header, content and CRLF, then the closing delimiter,
    /// and reports every write through countBytes.
    /// </summary>
    private void WritePostData(Stream stream, System.Action<int> countBytes)
    {
        foreach (var kvp in this._parameters)
        {
            HttpApiRequest.CountWrite(stream, HttpApiRequest.GetStringPostData(kvp), countBytes);
        }
        foreach (var kvp in this._files)
        {
            HttpApiRequest.CountWrite(stream, HttpApiRequest.GetFileHeader(kvp.Key, kvp.Value), countBytes);
            // countBytes is passed on so file content also counts toward upload progress.
            Utils.CopyStream(kvp.Value.GetStream(), stream, 4096, countBytes);
            HttpApiRequest.CountWrite(stream, "\r\n", countBytes);
        }
        HttpApiRequest.CountWrite(stream, HttpApiRequest.GetFileFooter(), countBytes);
    }

    /// <summary>
    /// Joins percent-escaped pairs with '&amp;'; for example {"a b": "c", "d": "e"} gives
    /// "a%20b=c&amp;d=e".
    /// </summary>
    private string GetEncodedPostString()
    {
        var encodedData = new StringBuilder();
        foreach (var kvp in this._parameters)
        {
            if (encodedData.Length > 1)
                encodedData.Append('&');
            encodedData.AppendFormat("{0}={1}", Uri.EscapeDataString(kvp.Key), Uri.EscapeDataString(kvp.Value));
        }
        return encodedData.ToString();
    }

    /// <summary>
    /// Uses the same source order as PrepareRequestBody (files, then fields, then
    /// RequestBodyString) and returns 0 when none is set.
    /// </summary>
    private long GetRequestBodyLength()
    {
        long length = 0L;
        if (this._files.Count > 0)
        {
            length += GetPostLength();
        }
        else if (this._parameters.Count > 0)
        {
            length += Encoding.UTF8.GetByteCount(this.GetEncodedPostString());
        }
        else if (!string.IsNullOrEmpty(this.RequestBodyString))
        {
            length += Encoding.UTF8.GetByteCount(this.RequestBodyString);
        }
        return length;
    }

    private void PrepareRequestBody(HttpWebRequest request, System.Action<int> countBytes)
    {
        // Set before GetRequestStream because write buffering is off and the length cannot change
        // once streaming starts.
        request.ContentLength = this.GetRequestBodyLength();

        if (this._files.Count > 0)
        {
            // Sets the whole Content-Type value, including the boundary, and replaces any
            // Content-Type header.
            request.ContentType = HttpApiRequest.GetBoundary();
            using (Stream ms = request.GetRequestStream())
            {
                this.WritePostData(ms, countBytes);
            }
            // The multipart body is not kept, so RequestBodyString is emptied afterwards.
            this.RequestBodyString = string.Empty;
        }
        else if (this._parameters.Count > 0 || !string.IsNullOrEmpty(this.RequestBodyString))
        {
            if (this._parameters.Count > 0)
            {
                request.ContentType = "application/x-www-form-urlencoded";
                // The encoded fields replace RequestBodyString, so after the call the property
                // holds the body that was sent.
                this.RequestBodyString = this.GetEncodedPostString();
            }
            else if (!string.IsNullOrEmpty(this.RequestBodyString))
            {
                request.ContentType = this.RequestBodyContentType;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(this.RequestBodyString);
            using (Stream stream = request.GetRequestStream())
            {
                // A zero-byte report first lets the upload ratio and first progress value be set
                // before the blocking write.
                countBytes(0);
                stream.Write(bytes, 0, bytes.Length);
                countBytes(bytes.Length);
            }
        }
    }

    /// <summary>
    /// Runs a 250 ms timer that raises time-based progress while GetResponse blocks; the timer is
    /// stopped in every outcome, and no final 1.0 is raised here.
    /// </summary>
    private HttpWebResponse PrepareResponse(HttpWebRequest request)
    {
        Stopwatch transferTimer = Stopwatch.StartNew();
        double transferTimerProgress = 0.0;
        HttpWebResponse webResponse;

        var transferTimerTimer = new System.Timers.Timer(250);
        transferTimerTimer.AutoReset = true;
        transferTimerTimer.Elapsed += delegate(object o, System.Timers.ElapsedEventArgs args)
        {
            double newProgress = HttpApiRequest.ProgressFunction(transferTimer.ElapsedMilliseconds);
            const double progressIncrement = 0.0005;
            if (newProgress - transferTimerProgress > progressIncrement)
            {
                transferTimerProgress = newProgress;
                this.RaiseDownloadProgress(transferTimerProgress);
            }
        };
        transferTimerTimer.Start();

        try
        {
            webResponse = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            //If exception is an http web exception, return the response
            if (e.Response is HttpWebResponse)
            {
                webResponse = e.Response as HttpWebResponse;
            }
            else
            {
                throw;
            }
        }
        finally
        {
            transferTimerTimer.Stop();
        }

        return webResponse;
    }

    /// <summary>
    /// Headers that HttpWebRequest restricts must go through its properties, because Headers.Add
    /// throws for them; Date and Host are dropped.
    /// </summary>
    private void ProcessHeaders(HttpWebRequest request)
    {
        // process headers first, so that the user cannot override content-type or content-length
        foreach (var kvp in this._headers)
        {
            switch (kvp.Key.ToLower())
            {
                case "accept":
                    request.Accept = kvp.Value;
                    break;
                case "content-type":
                    request.ContentType = kvp.Value;
                    break;
                case "date":
                    break;
                case "host":
                    break;
                case "connection":
                    request.Connection = kvp.Value;
                    break;
                case "content-length":
                    // Convert.ToInt64 throws FormatException on a non-numeric value.
                    request.ContentLength = Convert.ToInt64(kvp.Value);
                    break;
                case "expect":
                    request.Expect = kvp.Value;
                    break;
                case "if-modified-since":
                    // Convert.ToDateTime parses with the current culture.
                    request.IfModifiedSince = Convert.ToDateTime(kvp.Value);
                    break;
                case "range":
                    RegexAddRange(request, kvp.Value);
                    break;
                case "referer":
                    request.Referer = kvp.Value;
                    break;
                case "transfer-encoding":
                    request.TransferEncoding = kvp.Value;
                    // A Transfer-Encoding value is only accepted when SendChunked is true, so both
                    // are set together.
                    request.SendChunked = true;
                    break;
                case "user-agent":
                    request.UserAgent = kvp.Value;
                    break;
                default:
                    request.Headers.Add(kvp.Key, kvp.Value);
                    break;
            }
        }
    }

    private void CreateHttpRequest(HttpMethod httpVerb, Uri url)
    {
        this._request = (HttpWebRequest)HttpWebRequest.Create(url);
        // ServicePoint settings are shared by the requests to the same host, so this affects them
        // too.
        this._request.ServicePoint.Expect100Continue = false;
        // With buffering off the body is streamed as written, which is why ContentLength must be
        // known before GetRequestStream.
        this._request.AllowWriteStreamBuffering = false;
        this.ProcessHeaders(this._request);
        // The enum name becomes the verb, for example HttpMethod.PUT gives "PUT".
        this._request.Method = httpVerb.ToString();

        // Without files or a Content-Length header, the request sends an explicit zero length;
        // PrepareRequestBody later sets the real length for POST and PUT.
        if (this._files.Count == 0 && this._request.ContentLength == -1)
        {
            this._request.ContentLength = 0;
        }

        this._request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

        if (!string.IsNullOrEmpty(this.UserAgentName))
        {
            this._request.UserAgent = this.UserAgentName;
        }
        this._request.Timeout = this.Timeout;
        this._request.ReadWriteTimeout = this.GetReadWriteTimeout();

        // Every instance uses the shared static id, so all of them share one connection group.
        this._request.ConnectionGroupName = HttpApiRequest._uniqueId;
    }

    #endregion

    #endregion

}
