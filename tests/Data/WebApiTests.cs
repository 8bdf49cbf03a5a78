/*
 * Runs the shape library repository against a local HttpListener that answers one request per
 * test. Serve starts the listener on the port of the WebApiAddress field. On the listener's thread
 * it records the method, path, content type, headers and body into the test's fields. Each test
 * then calls Execute on a repository request and checks both what came back or was thrown and what
 * the server saw.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.WebApi.Exceptions;
using Microsoft.Win32;
using Xunit;

namespace Lantevex.QuataTor.Tests.Data
{
    /// <summary>
    /// The shape library repository, as the factory makes it, against a server on 127.0.0.1 whose address is the
    /// registry value WebApiUrl.
    /// </summary>
    [Collection("Registry")]
    public class WebApiTests : IDisposable
    {
        /// <summary>
        /// Basic authentication is expected to carry these credentials as the UTF-8 text
        /// "user:password" in Base64.
        /// </summary>
        private static readonly AccountCredentials Ann = new AccountCredentials("ann@example.com", "secret");

        private readonly WebApiAddress address = new WebApiAddress("/api");
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// These are written by the listener callback and read by the test after the request ends.
        /// The abort test polls method to learn that the request reached the server.
        /// </summary>
        private string method, pathAndQuery, contentType, body;
        private NameValueCollection headers;

        public void Dispose()
        {
            // The listener is only running if the test called Serve, so it is closed only then.
            if (listener.IsListening)
                listener.Close();
            address.Dispose();
        }

        private static IShapeLibraryRepository Repository()
        {
            // The client id given here comes back to the server as the X-Client-Id header.
            return new ShapeLibraryRepositoryFactory().CreateShapeLibraryRepository("client-1");
        }

        /// <summary>Answers one request with <paramref name="status"/> and <paramref name="reply"/>, after <paramref name="hold"/> is set.</summary>
        private void Serve(int status, string reply, WaitHandle hold = null)
        {
            // Nothing listens until a test calls Serve, and the unreachable-server test relies on
            // that.
            listener.Prefixes.Add("http://127.0.0.1:" + address.Port + "/");
            listener.Start();
            // Only one BeginGetContext is issued, so a second request in the same test would get
            // no answer.
            listener.BeginGetContext(ar =>
            {
                try
                {
                    HttpListenerContext context = listener.EndGetContext(ar);
                    method = context.Request.HttpMethod;
                    pathAndQuery = context.Request.Url.PathAndQuery;
                    contentType = context.Request.ContentType;
                    headers = context.Request.Headers;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    // The request has been read before this wait, so the test can abort while the
                    // client waits for a reply. WaitOne gives up after five seconds if the handle
                    // is never set.
                    hold?.WaitOne(5000);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away (abort) or the listener was closed.
                }
            }, null);
        }

        [Fact]
        public void ShapeLibraryIsReadFromTheConfiguredAddressWithBasicAuthentication()
        {
            Serve(200, "{\"Id\":\"lib1\",\"Name\":\"Arrows\",\"Revision\":7,\"AccessRights\":\"ReadOnly\",\"Categories\":{}}");

            var library = Repository().GetShapeLibrary("lib1", 5, GetShapeLibraryIncludeOptions.All, Ann).Execute();

            Assert.Equal("Arrows", library.Name);
            Assert.Equal(7, library.Revision);
            Assert.Equal("ReadOnly", library.AccessRights);
            Assert.Empty(library.Categories);
            Assert.Equal("GET", method);
            // The library id goes in the path, and the include option and the starting revision go
            // in the query.
            Assert.Equal("/api/shape-libraries/lib1?include=All&fromRevision=5", pathAndQuery);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("ann@example.com:secret")), headers["Authorization"]);
            Assert.Equal("client-1", headers["X-Client-Id"]);
        }

        [Fact]
        public void ShapeGoesOutAsMultipartWithTheEntityAndItsData()
        {
            Serve(200, "{\"Id\":\"shape9\"}");
            var shape = new AddOrUpdateShapeEntity { Name = "Arrow", DataFormat = "pptx", Data = new MemoryStream(Encoding.UTF8.GetBytes("DATA")) };

            string id = Repository().AddShape("lib1", "root1", new[] { "sub1" }, shape, Ann).Execute();

            Assert.Equal("shape9", id);
            Assert.Equal("POST", method);
            // The root category id and each subcategory id from the array are nested into the
            // path, with one categories segment per level.
            Assert.Equal("/api/shape-libraries/lib1/categories/root1/categories/sub1/shapes", pathAndQuery);
            Assert.StartsWith("multipart/form-data; boundary=", contentType);
            // Each part delimiter is the header's boundary prefixed with two dashes, and the
            // closing delimiter adds two more dashes after it.
            string boundary = "--" + contentType.Substring("multipart/form-data; boundary=".Length);
            // The entity part holds JSON with DataFormat and Name only. The Data stream follows as
            // a separate zip part named data.
            Assert.Equal(
                boundary + "\r\nContent-Disposition: form-data; name=\"entity\"\r\n\r\n{\"DataFormat\":\"pptx\",\"Name\":\"Arrow\"}\r\n"
                + boundary + "\r\nContent-Disposition: form-data; name=\"data\"; filename=\"data\"\r\nContent-Type: application/zip\r\n\r\nDATA\r\n"
                + boundary + "--",
                body);
        }

        [Fact]
        public void ServerErrorNamedInTheReplyBecomesWebApiServerException()
        {
            Serve(401, "{\"Error\":\"notAuthorized\",\"Message\":\"Wrong password\"}");

            var e = Assert.Throws<WebApiServerException>(() => Repository().DeleteShapeLibrary("lib1", Ann).Execute());

            // The Error name in the JSON reply selects the enum value, and Message becomes the
            // exception message.
            Assert.Equal(WebApiServerError.NotAuthorized, e.Error);
            Assert.Equal("Wrong password", e.Message);
            Assert.Equal("DELETE", method);
        }

        [Fact]
        public void ServerErrorWithoutAKnownNameBecomesWebApiException()
        {
            Serve(500, "oops");

            var e = Assert.Throws<WebApiException>(() => Repository().DeleteShapeLibrary("lib1", Ann).Execute());

            // A body that is not the error JSON still fails, with the status code at the start of
            // the message.
            Assert.StartsWith("500", e.Message);
        }

        [Fact]
        public void UnreachableServerBecomesWebApiConnectionException()
        {
            Assert.Throws<WebApiConnectionException>(() => Repository().DeleteShapeLibrary("lib1", Ann).Execute());
        }

        [Fact]
        public void AbortWhileWaitingForTheServerEndsTheRequestAsAborted()
        {
            using (var hold = new ManualResetEvent(false))
            {
                Serve(200, "{}", hold);
                IRequest request = Repository().DeleteShapeLibrary("lib1", Ann);
                Exception error = null;
                // Execute runs on its own thread so that the test thread is free to abort it.
                // Record.Exception keeps whatever Execute throws.
                var run = new Thread(() => error = Record.Exception(() => request.Execute()));
                run.Start();
                // Method is set as soon as the server takes the request, so the abort happens
                // while the client is waiting.
                SpinWait.SpinUntil(() => method != null, 5000);

                request.Abort(true);
                run.Join(5000);
                // The listener callback is released only after the client has given up. Its late
                // reply then fails and is caught in the callback.
                hold.Set();

                Assert.IsType<RequestAbortedException>(error);
            }
        }
    }
}
