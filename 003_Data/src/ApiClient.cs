using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal enum HttpMethod
{
    GET,
    POST,
    PUT,
    DELETE
}

/// <summary>
/// Gives each request run a client of its own.
/// </summary>
internal interface RequestOptions
{
    ApiClient CreateClient();
}

/// <summary>
/// Client of the web API: one HttpApiRequest per call, bodies and replies as JSON (Newtonsoft, nulls left out),
/// Basic authentication when a user name is given. A multipart call sends the entity's JSON as the form field
/// "entity" beside the file parts (url-encoded when there are none). A reply outside 2xx throws WebApiServerException when its body is
/// {"Error": "&lt;WebApiServerError name&gt;", "Message": "..."}, else WebApiException; a failed connection throws
/// WebApiConnectionException, and an aborted call WebApiRequestException.
/// </summary>
internal abstract class ApiClient
{
    private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

    private readonly object syncRoot = new object();

    private HttpApiRequest request;

    private EventHandler<ProgressEventArgs> uploadProgress;

    private EventHandler<ProgressEventArgs> responseProgress;

    private EventHandler<ProgressEventArgs> downloadProgress;

    /// <summary>Progress of sending the request body.</summary>
    public void AddUploadProgressHandler(EventHandler<ProgressEventArgs> handler)
    {
        this.uploadProgress += handler;
    }

    /// <summary>Progress while waiting for the reply.</summary>
    public void AddResponseProgressHandler(EventHandler<ProgressEventArgs> handler)
    {
        this.responseProgress += handler;
    }

    /// <summary>Progress of reading the reply body.</summary>
    public void AddDownloadProgressHandler(EventHandler<ProgressEventArgs> handler)
    {
        this.downloadProgress += handler;
    }

    public void Abort()
    {
        lock (this.syncRoot)
        {
            if (this.request != null)
            {
                this.request.Abort();
            }
        }
    }

    /// <summary>
    /// T = MemoryStream gives the reply's bytes as they are.
    /// </summary>
    public T Get<T>(Uri url, string username, string password)
    {
        return this.Read<T>(this.Send(HttpMethod.GET, url, null, null, username, password));
    }

    public T Post<T>(Uri url, object entity, string username, string password)
    {
        return this.Read<T>(this.Send(HttpMethod.POST, url, entity, null, username, password));
    }

    public T PostMultipart<T>(Uri url, object entity, List<MultipartFile> files, string username, string password)
    {
        return this.Read<T>(this.Send(HttpMethod.POST, url, entity, files, username, password));
    }

    public void Put(Uri url, object entity, string username, string password)
    {
        this.Send(HttpMethod.PUT, url, entity, null, username, password).Close();
    }

    public void PutMultipart(Uri url, object entity, List<MultipartFile> files, string username, string password)
    {
        this.Send(HttpMethod.PUT, url, entity, files, username, password).Close();
    }

    public void Delete(Uri url, string username, string password)
    {
        this.Send(HttpMethod.DELETE, url, null, null, username, password).Close();
    }

    /// <summary>
    /// Adds what the client sends with every request.
    /// </summary>
    protected abstract void Prepare(HttpApiRequest request);

    private HttpWebResponse Send(HttpMethod method, Uri url, object entity, List<MultipartFile> files, string username, string password)
    {
        HttpApiRequest request = new HttpApiRequest();
        request.Url = url;
        request.RequestProgress += this.uploadProgress;
        request.ResponseProgress += this.responseProgress;
        if (!string.IsNullOrEmpty(username))
        {
            request.SetBasicAuthentication(username, password);
        }
        this.Prepare(request);
        string json = entity != null ? JsonConvert.SerializeObject(entity, JsonSettings) : null;
        if (files != null)
        {
            request.AddFormField("entity", json ?? string.Empty);
            foreach (MultipartFile file in files)
            {
                request.AddFilePart(file.Name, file.Name, file.Stream, file.MediaType);
            }
        }
        else if (json != null)
        {
            request.RequestBodyString = json;
            request.RequestBodyContentType = "application/json; charset=utf-8";
        }
        lock (this.syncRoot)
        {
            this.request = request;
        }
        HttpWebResponse response;
        try
        {
            response = request.Request(method);
        }
        catch (WebException ex)
        {
            throw Wrap(ex);
        }
        int status = (int)response.StatusCode;
        if (status < 200 || status > 299)
        {
            using (response)
            {
                throw ServerError(response);
            }
        }
        return response;
    }

    private T Read<T>(HttpWebResponse response)
    {
        MemoryStream body = new MemoryStream();
        using (response)
        {
            try
            {
                using (Stream stream = response.GetResponseStream())
                {
                    long length = response.ContentLength;
                    long read = 0L;
                    Utils.CopyStream(stream, body, 32768, delegate(int count)
                    {
                        read += count;
                        if (length > 0L)
                        {
                            this.OnDownloadProgress((double)read / length);
                        }
                    });
                }
            }
            catch (WebException ex)
            {
                throw Wrap(ex);
            }
            catch (IOException ex)
            {
                throw new WebApiConnectionException(ex);
            }
        }
        this.OnDownloadProgress(1.0);
        body.Seek(0L, SeekOrigin.Begin);
        if (typeof(T) == typeof(MemoryStream))
        {
            return (T)(object)body;
        }
        return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(body.ToArray()));
    }

    private void OnDownloadProgress(double progress)
    {
        EventHandler<ProgressEventArgs> handler = this.downloadProgress;
        if (handler != null)
        {
            handler(this, new ProgressEventArgs(progress));
        }
    }

    /// <summary>
    /// Abort cancels the request, which then ends as aborted rather than as failed.
    /// </summary>
    private static Exception Wrap(WebException ex)
    {
        if (ex.Status == WebExceptionStatus.RequestCanceled)
        {
            return new WebApiRequestException(ex);
        }
        return new WebApiConnectionException(ex);
    }

    private static WebApiException ServerError(HttpWebResponse response)
    {
        string message = string.Format("{0} {1}", (int)response.StatusCode, response.StatusDescription);
        try
        {
            JObject error;
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                error = JObject.Parse(reader.ReadToEnd());
            }
            return new WebApiServerException((string)error["Message"] ?? message, WebApiServerErrorParser.Parse((string)error["Error"]));
        }
        catch (Exception ex)
        {
            // The body names no error this client knows.
            return new WebApiException(message, ex);
        }
    }
}
