/*
 * Exposes the online shape library's create, read, update and delete operations for shape
 * libraries, their users, root categories, sub categories and shapes as request objects instead of
 * immediate calls. Each method captures its arguments in a lambda. Given a client, that lambda
 * builds the endpoint URI with the shared URL builder and issues a GET, POST, PUT or DELETE with
 * the account's username and password. The lambda, the shared request options and two numbers
 * named weight and step go to DelegateRequest when a result is returned, or to ActionRequest when
 * none is. Adding or updating a root category or shape sends a multipart body that attaches icon,
 * screenshot, preview or data streams only when present, and raises weight from 0.45 to 0.93 when
 * any of them is. Image reads either decode the downloaded MemoryStream into an Image or hand the
 * stream itself to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Lantevex.QuataTor.Common.Model.Account;
using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Requests;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.RootCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibrary;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.SubCategory;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.Shape;
using Lantevex.QuataTor.Data.ShapeLibrary.Online.Entities.ShapeLibraryUser;

namespace Lantevex.QuataTor.Data.ShapeLibrary.Online
{
    /// <summary>
    /// Holds no state besides the two fields fixed by the constructor, and no method here sends
    /// anything itself: each one only builds a request object around a lambda that makes the HTTP
    /// call.
    /// </summary>
    internal sealed class ShapeLibraryRepository: IShapeLibraryRepository
    {
        #region fields

        /// <summary>
        /// Supplies every endpoint address; each lambda wraps a Build... result in new Uri, so a
        /// malformed string throws UriFormatException only when the lambda runs, not when the
        /// method is called.
        /// </summary>
        private ShapeLibraryUrlBuilder _urlBuilder;
        /// <summary>
        /// Passed unchanged as the first constructor argument of every DelegateRequest and
        /// ActionRequest this class creates.
        /// </summary>
        private RequestOptions _requestHelper;

        #endregion

        #region .ctors

        public ShapeLibraryRepository(ShapeLibraryUrlBuilder urlBuilder, RequestOptions requestHelper)
        {
            // Both arguments are checked before either field is assigned, so a repository never
            // exists with a null builder or options; the exception carries the parameter name.
            if(urlBuilder == null)
            {
                throw new ArgumentNullException("urlBuilder");
            }
            if (requestHelper == null)
            {
                throw new ArgumentNullException("requestHelper");
            }

            _urlBuilder = urlBuilder;
            _requestHelper = requestHelper;
        }

        #endregion

        #region IShapeLibraryRepository implementation

        /// <summary>
        /// Creates a root category in the given library and yields only the Id of the
        /// RootCategoryEntity the server returns, not the whole entity.
        /// </summary>
        public IRequest<string> AddRootCategory(string shapeLibraryId, AddOrUpdateRootCategoryEntity rootCategory, AccountCredentials accountCredentials)
        {
            // The weight/step pair depends on whether anything is uploaded: with only an Icon set,
            // weight is 0.93 and step 0.05; with neither Icon nor Screenshot, 0.45 and 0.1.
            // Because rootCategory is read here at call time, a null rootCategory throws
            // immediately rather than when the request runs.
            var weight = (rootCategory.Icon != null || rootCategory.Screenshot != null) ? 0.93f : 0.45f;
            var step = (rootCategory.Icon != null || rootCategory.Screenshot != null) ? 0.05f : 0.1f;

            return new DelegateRequest<string>(
                _requestHelper,
                client =>
                {
                    // Nested using blocks dispose both PNG streams once PostMultipart returns or
                    // throws, so the upload has to consume them inside that call; a using
                    // statement accepts a null stream without error.
                    using (var icon = Utils.GetPngFileStream(rootCategory.Icon))
                    {
                        using (var screenshot = Utils.GetPngFileStream(rootCategory.Screenshot))
                        {
                            // Parts are added icon first, then screenshot; if neither stream
                            // exists the list stays empty and the post still goes out with just
                            // the entity.
                            var files = new List<MultipartFile>();
                            if (icon != null)
                            {
                                files.Add(new MultipartFile(Constants.IconResourceName, Constants.PngMediaType, icon));
                            }
                            if (screenshot != null)
                            {
                                files.Add(new MultipartFile(Constants.ScreenshotResourceName, Constants.PngMediaType, screenshot));
                            }
                            // Credentials are dereferenced inside the lambda, so a null
                            // accountCredentials surfaces only when the request is executed.
                            return client.PostMultipart<RootCategoryEntity>(
                                new Uri(_urlBuilder.BuildAddRootCategoryUrlString(shapeLibraryId)),
                                rootCategory,
                                files,
                                accountCredentials.Username,
                                accountCredentials.Password).Id;
                        }
                    }
                },
                weight,
                step);
        }
        /// <summary>
        /// Plain GET whose response is deserialized into a RootCategoryEntity; the fixed 0.45 and
        /// 0.1 match the other calls that carry no files.
        /// </summary>
        public IRequest<RootCategoryEntity> GetRootCategory(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<RootCategoryEntity>(
                _requestHelper,
                client => client.Get<RootCategoryEntity>(new Uri(_urlBuilder.BuildRootCategoryUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }
        /// <summary>
        /// Downloads the icon and converts it; the MemoryStream is disposed as soon as
        /// Utils.CreateImageFromStream returns, so the caller receives only the Image.
        /// </summary>
        public IRequest<Image> GetRootCategoryIcon(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Image>(
                _requestHelper,
                client =>
                {
                    using (var stream = client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetRootCategoryIconUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password))
                    {
                        return Utils.CreateImageFromStream(stream);
                    }
                },
                0.20f,
                0.1f);
        }
        /// <summary>
        /// Same endpoint as GetRootCategoryIcon, but the MemoryStream is returned without a using
        /// block, so disposing it is left to the caller.
        /// </summary>
        public IRequest<Stream> GetRootCategoryIconFile(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetRootCategoryIconUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password),
                0.20f,
                0.1f);
        }
        /// <summary>
        /// Uses the screenshot endpoint and the smaller pair 0.1 and 0.05, against 0.20 and 0.1 for
        /// the icon reads.
        /// </summary>
        public IRequest<Image> GetRootCategoryScreenshot(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Image>(
                _requestHelper,
                client =>
                {
                    using (var stream = client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetRootCategoryScreenshotUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password))
                    {
                        return Utils.CreateImageFromStream(stream);
                    }
                },
                0.1f,
                0.05f);
        }
        /// <summary>
        /// Raw-stream counterpart of GetRootCategoryScreenshot with the same numbers; the returned
        /// MemoryStream belongs to the caller.
        /// </summary>
        public IRequest<Stream> GetRootCategoryScreenshotFile(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetRootCategoryScreenshotUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password),
                0.1f,
                0.05f);
        }
        /// <summary>
        /// Fetches the root category archive as a MemoryStream; its weight of 0.02 is the smallest
        /// passed anywhere in this class.
        /// </summary>
        public IRequest<Stream> GetRootCategoryArchiveFile(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetRootCategoryArchiveUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password),
                0.02f,
                0.05f);
        }
        /// <summary>
        /// Mirrors AddRootCategory, including the same weight rule and file parts, but PUTs to the
        /// root category URL that GetRootCategory and DeleteRootCategory also use, and yields no
        /// result.
        /// </summary>
        public IRequest UpdateRootCategory(string shapeLibraryId, string id, AddOrUpdateRootCategoryEntity rootCategory, AccountCredentials accountCredentials)
        {
            var weight = (rootCategory.Icon != null || rootCategory.Screenshot != null) ? 0.93f : 0.45f;
            var step = (rootCategory.Icon != null || rootCategory.Screenshot != null) ? 0.05f : 0.1f;

            return new ActionRequest(
                _requestHelper,
                client =>
                {
                    using (var icon = Utils.GetPngFileStream(rootCategory.Icon))
                    {
                        using (var screenshot = Utils.GetPngFileStream(rootCategory.Screenshot))
                        {
                            var files = new List<MultipartFile>();
                            if (icon != null)
                            {
                                files.Add(new MultipartFile(Constants.IconResourceName, Constants.PngMediaType, icon));
                            }
                            if (screenshot != null)
                            {
                                files.Add(new MultipartFile(Constants.ScreenshotResourceName, Constants.PngMediaType, screenshot));
                            }
                            // Any response from PutMultipart is discarded; failures reach the
                            // caller only as exceptions thrown out of the lambda.
                            client.PutMultipart(
                                new Uri(_urlBuilder.BuildRootCategoryUrlString(shapeLibraryId, id)),
                                rootCategory,
                                files,
                                accountCredentials.Username,
                                accountCredentials.Password);
                        }
                    }
                },
                weight,
                step);
        }
        /// <summary>
        /// DELETE on the same root category URL used for reading and updating.
        /// </summary>
        public IRequest DeleteRootCategory(string shapeLibraryId, string id, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Delete(new Uri(_urlBuilder.BuildRootCategoryUrlString(shapeLibraryId, id)), accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }

        /// <summary>
        /// Issues a PUT, not a POST, to the add-user URL; the parameter named shapeLibrary carries
        /// the user entity that is sent as the body.
        /// </summary>
        public IRequest AddShapeLibraryUser(string shapeLibraryId, AddOrUpdateShapeLibraryUserEntity shapeLibrary, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Put(new Uri(_urlBuilder.BuildAddShapeLibraryUserUrlString(shapeLibraryId)), shapeLibrary, accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }
        /// <summary>
        /// Creates a shape under a root category and a sub category path, and yields the Id of the
        /// returned ShapeEntity; weight becomes 0.93 if any of Icon, Preview or Data is set.
        /// </summary>
        public IRequest<string> AddShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateShapeEntity shape, AccountCredentials accountCredentials)
        {
            var weight = (shape.Icon != null || shape.Preview != null || shape.Data != null) ? 0.93f : 0.45f;
            var step = (shape.Icon != null || shape.Preview != null || shape.Data != null) ? 0.05f : 0.1f;

            return new DelegateRequest<string>(
                _requestHelper,
                client =>
                {
                    using (var icon = Utils.GetPngFileStream(shape.Icon))
                    {
                        // The preview is read through the same PNG helper as the icon; only these
                        // two helper streams are disposed by this method.
                        using (var preview = Utils.GetPngFileStream(shape.Preview))
                        {
                            var files = new List<MultipartFile>();
                            if (icon != null)
                            {
                                files.Add(new MultipartFile(Constants.IconResourceName, Constants.PngMediaType, icon));
                            }
                            if (preview != null)
                            {
                                files.Add(new MultipartFile(Constants.PreviewResourceName, Constants.JpegMediaType, preview));
                            }
                            // shape.Data is attached as it stands, without a using block, so this
                            // method never disposes it and the stream stays with whoever owns the
                            // entity.
                            if (shape.Data != null)
                            {
                                files.Add(new MultipartFile(Constants.DataResourceName, Constants.ZipMediaType, shape.Data));
                            }
                            // The resource names decide which part the server reads as icon,
                            // preview or data, so the Constants values and the server's
                            // expectations have to stay in step.
                            return client.PostMultipart<ShapeEntity>(
                                new Uri(_urlBuilder.BuildAddShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds)),
                                shape,
                                files,
                                accountCredentials.Username,
                                accountCredentials.Password).Id;
                        }
                    }
                },
                weight,
                step);
        }
        /// <summary>
        /// The shape endpoints are addressed by library id, root category id, the sub category id
        /// sequence and the shape id, all passed straight to the URL builder.
        /// </summary>
        public IRequest<Image> GetShapeIcon(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Image>(
                _requestHelper,
                client =>
                {
                    using (var stream = client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetShapeIconUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password))
                    {
                        return Utils.CreateImageFromStream(stream);
                    }
                },
                0.20f,
                0.1f);
        }
        /// <summary>
        /// Returns the icon bytes as an undisposed MemoryStream instead of decoding them into an
        /// Image.
        /// </summary>
        public IRequest<Stream> GetShapeIconFile(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetShapeIconUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password),
                0.20f,
                0.1f);
        }
        /// <summary>
        /// Preview image read with 0.1 and 0.05; the stream is disposed once the Image has been
        /// created from it.
        /// </summary>
        public IRequest<Image> GetShapePreview(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Image>(
                _requestHelper,
                client =>
                {
                    using (var stream = client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetShapePreviewUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password))
                    {
                        return Utils.CreateImageFromStream(stream);
                    }
                },
                0.1f,
                0.05f);
        }
        /// <summary>
        /// Raw preview stream; ownership of the MemoryStream passes to the caller.
        /// </summary>
        public IRequest<Stream> GetShapePreviewFile(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetShapePreviewUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password),
                0.1f,
                0.05f);
        }
        /// <summary>
        /// Downloads the shape's data part as a MemoryStream with the same numbers as the preview
        /// reads; nothing here inspects or unpacks its contents.
        /// </summary>
        public IRequest<Stream> GetShapeData(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<Stream>(
                _requestHelper,
                client => client.Get<MemoryStream>(new Uri(_urlBuilder.BuildGetShapeDataUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password),
                0.1f,
                0.05f);
        }
        /// <summary>
        /// PUT counterpart of AddShape with identical file handling and weight rule, aimed at the
        /// shape URL that DeleteShape also uses.
        /// </summary>
        public IRequest UpdateShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AddOrUpdateShapeEntity shape, AccountCredentials accountCredentials)
        {
            var weight = (shape.Icon != null || shape.Preview != null || shape.Data != null) ? 0.93f : 0.45f;
            var step = (shape.Icon != null || shape.Preview != null || shape.Data != null) ? 0.05f : 0.1f;

            return new ActionRequest(
                _requestHelper,
                client =>
                {
                    using (var icon = Utils.GetPngFileStream(shape.Icon))
                    {
                        using (var preview = Utils.GetPngFileStream(shape.Preview))
                        {
                            var files = new List<MultipartFile>();
                            if (icon != null)
                            {
                                files.Add(new MultipartFile(Constants.IconResourceName, Constants.PngMediaType, icon));
                            }
                            if (preview != null)
                            {
                                files.Add(new MultipartFile(Constants.PreviewResourceName, Constants.JpegMediaType, preview));
                            }
                            if (shape.Data != null)
                            {
                                files.Add(new MultipartFile(Constants.DataResourceName, Constants.ZipMediaType, shape.Data));
                            }
                            client.PutMultipart(
                                new Uri(_urlBuilder.BuildShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)),
                                shape,
                                files,
                                accountCredentials.Username,
                                accountCredentials.Password);
                        }
                    }
                },
                weight,
                step);
        }
        /// <summary>
        /// DELETE on the shape URL built from the full library, root category, sub category path
        /// and shape id.
        /// </summary>
        public IRequest DeleteShape(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, string id, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Delete(new Uri(_urlBuilder.BuildShapeUrlString(shapeLibraryId, rootCategoryId, subCategoryIds, id)), accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }

        /// <summary>
        /// Needs no library id because the library does not exist yet; the POST result is returned
        /// whole as a ShapeLibraryAccessDetailsEntity instead of being reduced to an Id.
        /// </summary>
        public IRequest<ShapeLibraryAccessDetailsEntity> AddShapeLibrary(AddOrUpdateShapeLibraryEntity shapeLibrary, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<ShapeLibraryAccessDetailsEntity>(
                _requestHelper,
                client => client.Post<ShapeLibraryAccessDetailsEntity>(new Uri(_urlBuilder.BuildAddShapeLibraryUrlString()), shapeLibrary, accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }
        /// <summary>
        /// The nullable user filter offset and the include option are handed to the URL builder
        /// unchanged; only weight varies with include, while step is always 0.1.
        /// </summary>
        public IRequest<ShapeLibraryEntity> GetShapeLibrary(string id, int? shapeLibraryUserFilterOffset, GetShapeLibraryIncludeOptions include, AccountCredentials accountCredentials)
        {
            double weight;
            // Example: include All gives 0.15, RootCategories gives 0.3, and any other value falls
            // to the default of 0.5; the float literals are widened to the double variable.
            switch(include)
            {
                case GetShapeLibraryIncludeOptions.RootCategories: weight = 0.3f; break;
                case GetShapeLibraryIncludeOptions.All: weight = 0.15f; break;
                default: weight = 0.5f; break;
            }
            return new DelegateRequest<ShapeLibraryEntity>(
                _requestHelper,
                client => client.Get<ShapeLibraryEntity>(new Uri(_urlBuilder.BuildGetShapeLibraryUrlString(id, shapeLibraryUserFilterOffset, include)), accountCredentials.Username, accountCredentials.Password),
                weight,
                0.1f);
        }
        /// <summary>
        /// PUTs the library entity to the library URL that DeleteShapeLibrary also targets; no
        /// result is returned.
        /// </summary>
        public IRequest UpdateShapeLibrary(string id, AddOrUpdateShapeLibraryEntity shapeLibrary, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Put(new Uri(_urlBuilder.BuildShapeLibraryUrlString(id)), shapeLibrary, accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }
        /// <summary>
        /// DELETE on the library URL; like every other call here it carries the account's username
        /// and password.
        /// </summary>
        public IRequest DeleteShapeLibrary(string id, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Delete(new Uri(_urlBuilder.BuildShapeLibraryUrlString(id)), accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }

        /// <summary>
        /// The new sub category's parent is given by rootCategoryId and the subCategoryIds
        /// sequence; the result is the Id of the SubCategoryEntity the server returns.
        /// </summary>
        public IRequest<string> AddSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateSubCategoryEntity subCategory, AccountCredentials accountCredentials)
        {
            return new DelegateRequest<string>(
                _requestHelper,
                client => client.Post<SubCategoryEntity>(new Uri(_urlBuilder.BuildAddSubCategoryUrlString(shapeLibraryId, rootCategoryId, subCategoryIds)), subCategory, accountCredentials.Username, accountCredentials.Password).Id,
                0.45f,
                0.1f);
        }
        /// <summary>
        /// No separate id parameter exists: the target is addressed by the root category id and the
        /// subCategoryIds sequence alone, through the same URL builder call that DeleteSubCategory
        /// uses.
        /// </summary>
        public IRequest UpdateSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AddOrUpdateSubCategoryEntity subCategory, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Put(new Uri(_urlBuilder.BuildSubCategoryUrlString(shapeLibraryId, rootCategoryId, subCategoryIds)), subCategory, accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }
        /// <summary>
        /// DELETE on the sub category URL built exactly as in UpdateSubCategory, with the usual
        /// 0.45 and 0.1.
        /// </summary>
        public IRequest DeleteSubCategory(string shapeLibraryId, string rootCategoryId, IEnumerable<string> subCategoryIds, AccountCredentials accountCredentials)
        {
            return new ActionRequest(
                _requestHelper,
                client => client.Delete(new Uri(_urlBuilder.BuildSubCategoryUrlString(shapeLibraryId, rootCategoryId, subCategoryIds)), accountCredentials.Username, accountCredentials.Password),
                0.45f,
                0.1f);
        }

        #endregion
    }
}
