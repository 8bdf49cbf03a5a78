// Stand-in for the maker's web API, which cannot be had: a console program on http://127.0.0.1:PORT/
// that answers the routes and bodies 003_Data's client builds and reads (ServiceEndpoints, ShapeLibraryUrlBuilder,
// ShapeLibraryArchiveRoutes), with errors as ApiClient maps them. Accounts and online shape libraries live in memory,
// made from what clients send; the download catalogue is read from a folder of category archives.
// Usage: WebApi.exe PORT [CATALOGUE-FOLDER]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Lantevex.QuataTor.Data.ShapeLibrary.Local;
using Lantevex.QuataTor.Data.ShapeLibrary.Local.Config;
using Lantevex.QuataTor.Data.ShapeLibrary.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public sealed class WebApiServer : IDisposable
{
    private static readonly string[] Rights = { "ReadOnly", "Write", "Administer" };
    private static readonly string[] RootFiles = { "icon", "screenshot", "archive" }, ShapeFiles = { "icon", "preview", "data" };

    private readonly HttpListener listener = new HttpListener();
    private readonly string catalogueFolder;
    private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Node> libraries = new Dictionary<string, Node>();
    private Node catalogue;
    private string catalogueState;

    public WebApiServer(int port, string catalogueFolder)
    {
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        this.catalogueFolder = catalogueFolder == null ? null : Path.GetFullPath(catalogueFolder);
    }

    public static void Main(string[] args)
    {
        using (var server = new WebApiServer(int.Parse(args[0]), args.Length > 1 ? args[1] : null))
        {
            server.Start();
            Console.WriteLine("Web API stand-in on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>Answers requests one at a time on a background thread until disposed.</summary>
    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Close();

    private void Answer(HttpListenerContext context)
    {
        object reply;
        try
        {
            string[] path = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            reply = Route(context.Request, path, body.ToArray());
        }
        catch (ApiError e)
        {
            context.Response.StatusCode = e.Status;
            reply = new JObject { ["Error"] = e.Error, ["Message"] = e.Message };
        }
        catch (Exception e)
        {
            context.Response.StatusCode = 500;
            reply = new JObject { ["Error"] = "ApplicationError", ["Message"] = e.Message };
        }
        byte[] bytes = reply as byte[] ?? Encoding.UTF8.GetBytes(reply == null ? string.Empty : ((JToken)reply).ToString(Formatting.None));
        context.Response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        try
        {
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch (Exception)
        {
            // The client went away.
        }
    }

    private object Route(HttpListenerRequest request, string[] path, byte[] body)
    {
        string verb = request.HttpMethod, route = verb + " " + string.Join("/", path.Take(2));
        if (route == "POST accounts" && path.Length == 1)
        {
            Parts(request, body, out JObject e);
            return new JObject { ["Id"] = CreateAccount((string)e["EmailAddress"], (string)e["Name"], (string)e["Password"]).Id };
        }
        if (route == "GET accounts/check" && path.Length == 2)
        {
            Account account = Find(request.QueryString["username"]);
            return new JObject { ["Exists"] = account != null, ["PasswordMatch"] = account != null && account.Password == request.QueryString["password"] };
        }
        if (route == "GET account/shape-libraries" && path.Length == 2)
        {
            Account me = Caller(request) ?? throw Denied(null);
            return new JArray(libraries.Values.Where(l => l.Users.ContainsKey(me.Email)).Select(l => new JObject { ["Id"] = l.Id, ["Name"] = l.Fields["Name"] }));
        }
        if (route.StartsWith("GET shape-library-archives/") && path.Length == 3 && Catalogue()?.Id == path[1] && (path[2] == "settings" || path[2] == "categories"))
            return path[2] == "settings" ? Library(catalogue, 0, null, 0) : Children(catalogue.Cats, 1, null);
        if (path.FirstOrDefault() == "shape-libraries")
            return ShapeLibraries(request, verb, path, body);
        throw NotFound();
    }

    private object ShapeLibraries(HttpListenerRequest request, string verb, string[] path, byte[] body)
    {
        Dictionary<string, byte[]> parts = Parts(request, body, out JObject entity);
        if (path.Length == 1 && verb == "POST")
        {
            Account owner = entity["AccountEmailAddress"] != null
                ? CreateAccount((string)entity["AccountEmailAddress"], (string)entity["AccountName"], (string)entity["AccountPassword"])
                : Caller(request) ?? throw Denied(null);
            var created = new Node(null, new string[0]);
            created.Users[owner.Email] = Rights[2];
            libraries[created.Id] = created;
            Update(created, entity, parts);
            return new JObject { ["Id"] = created.Id };
        }
        Account me = Caller(request);
        Node library = Catalogue()?.Id == path[1] ? catalogue : libraries.TryGetValue(path[1], out Node found) ? found : throw NotFound();
        int rank = library.Users.TryGetValue(me?.Email ?? string.Empty, out string rights) ? Array.IndexOf(Rights, rights) : library.Public ? 0 : -1;
        Need(rank, 0, me);
        Node node = library;
        int i = 2;
        for (; i + 1 < path.Length && path[i] == "categories"; i += 2)
            node = Child(node.Cats, path[i + 1]);
        if (i + 1 < path.Length && path[i] == "shapes")
        {
            node = Child(node.Shapes, path[i + 1]);
            i += 2;
        }
        string rest = string.Join("/", path.Skip(i));
        switch (verb + " " + rest)
        {
            case "GET " when node == library:
                Enum.TryParse(request.QueryString["include"], out GetShapeLibraryIncludeOptions include);
                int? from = library == catalogue || request.QueryString["fromRevision"] == null ? (int?)null : int.Parse(request.QueryString["fromRevision"]);
                return Library(library, Math.Min((int)include, 3), from, rank);
            case "GET " when node.Parent == library:
                return Entity(node, 3, null);
            case "PUT ":
                Need(rank, 1, me);
                Update(node, entity, parts);
                return null;
            case "DELETE ":
                Need(rank, node == library ? 2 : 1, me);
                if (node == library)
                    libraries.Remove(library.Id);
                node.Deleted = true;
                Touch(node);
                return null;
            case "PUT users" when node == library:
                Need(rank, 2, me);
                string granted = (string)entity["AccessRights"];
                if (!Rights.Contains(granted))
                    throw new ApiError(400, "ApplicationError", "Unknown access rights: " + granted);
                library.Users[(string)entity["EmailAddress"]] = granted;
                Touch(library);
                return null;
            case "POST categories" when node.Cats != null:
            case "POST shapes" when node.Shapes != null && node != library:
                Need(rank, 1, me);
                var added = new Node(node, rest == "shapes" ? ShapeFiles : node == library ? RootFiles : new string[0]);
                (rest == "shapes" ? node.Shapes : node.Cats)[added.Id] = added;
                Update(added, entity, parts);
                return Entity(added, 3, null);
        }
        if (verb != "GET" || !node.Files.Contains(rest))
            throw NotFound();
        if (rest == "archive" && !node.Data.ContainsKey(rest))
            return Pack(node);
        return node.Data.TryGetValue(rest, out byte[] file) ? file : throw NotFound();
    }

    private Account CreateAccount(string email, string name, string password)
    {
        if (accounts.ContainsKey(email))
            throw new ApiError(409, "ApplicationError", "An account with the e-mail address " + email + " exists already.");
        return accounts[email] = new Account { Id = Guid.NewGuid().ToString("N"), Email = email, Name = name, Password = password };
    }

    private Account Find(string email) => email != null && accounts.TryGetValue(email, out Account account) ? account : null;

    /// <summary>The account of the request's Basic credentials; null when it sends none.</summary>
    private Account Caller(HttpListenerRequest request)
    {
        string header = request.Headers["Authorization"];
        if (header == null || !header.StartsWith("Basic "))
            return null;
        string[] user = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
        Account account = Find(user[0]);
        if (account != null && user[1].Length == 0)
            throw new ApiError(401, "UserPasswordRequiredError", "The password of " + user[0] + " is required.");
        return account != null && account.Password == user[1] ? account : throw new ApiError(401, "NotAuthorized", "Unknown user or wrong password.");
    }

    private static void Need(int rank, int needed, Account me)
    {
        if (rank < needed)
            throw Denied(me);
    }

    private static ApiError Denied(Account me) =>
        new ApiError(me == null ? 401 : 403, "NotAuthorized", me == null ? "Credentials are required." : me.Email + " may not do this.");

    private static ApiError NotFound() => new ApiError(404, "ApplicationError", "Not found.");

    private static Node Child(Dictionary<string, Node> nodes, string id) =>
        nodes != null && nodes.TryGetValue(id, out Node node) && !node.Deleted ? node : throw NotFound();

    /// <summary>The body's entity (JSON, or the form field "entity") and its file parts.</summary>
    private static Dictionary<string, byte[]> Parts(HttpListenerRequest request, byte[] body, out JObject entity)
    {
        var parts = new Dictionary<string, byte[]> { ["entity"] = body };
        string type = request.ContentType ?? string.Empty;
        if (type.StartsWith("application/x-www-form-urlencoded"))
            foreach (string[] field in Encoding.UTF8.GetString(body).Split('&').Select(f => f.Split(new[] { '=' }, 2)))
                parts[Uri.UnescapeDataString(field[0])] = Encoding.UTF8.GetBytes(Uri.UnescapeDataString(field[1]));
        if (type.StartsWith("multipart/form-data; boundary="))
        {
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(30));
            for (int at = IndexOf(body, boundary, 0), next; at >= 0 && (next = IndexOf(body, boundary, at + 1)) >= 0; at = next)
            {
                int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), at) + 4;
                string name = Regex.Match(Encoding.UTF8.GetString(body, at, start - at), "name=\"([^\"]*)\"").Groups[1].Value;
                parts[name] = body.Skip(start).Take(next - 2 - start).ToArray();
            }
        }
        string json = Encoding.UTF8.GetString(parts["entity"]);
        entity = json.Length == 0 ? new JObject() : JObject.Parse(json);
        return parts;
    }

    private static int IndexOf(byte[] data, byte[] pattern, int start)
    {
        for (int i = start; i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j])
                j++;
            if (j == pattern.Length)
                return i;
        }
        return -1;
    }

    /// <summary>Takes the entity's fields (null = unchanged) and its file parts, and bumps the revision.</summary>
    private static void Update(Node node, JObject entity, Dictionary<string, byte[]> parts)
    {
        foreach (JProperty field in entity.Properties().Where(p => p.Name != "Id" && !p.Name.StartsWith("Account") && !p.Name.EndsWith("Password")))
            node.Fields[field.Name] = field.Value;
        foreach (string file in node.Files.Where(parts.ContainsKey))
            node.Data[file] = parts[file];
        Touch(node);
    }

    private static void Touch(Node node)
    {
        Node top = node;
        while (top.Parent != null)
            top = top.Parent;
        int revision = top.Revision + 1;
        for (; node != null; node = node.Parent)
            node.Revision = revision;
    }

    private static JObject Library(Node library, int level, int? from, int rank)
    {
        JObject o = Entity(library, level, from);
        o["Revision"] = library.Revision;
        o["FromRevision"] = from;
        o["IsPublic"] = library.Public;
        o["AccessRights"] = Rights[rank];
        return o;
    }

    /// <summary>
    /// A library, category or shape; level 1 adds the root categories, 2 the sub-categories, 3 the shapes. With a
    /// revision, only what changed after it, and deleted items as null.
    /// </summary>
    private static JObject Entity(Node node, int level, int? from)
    {
        var o = (JObject)node.Fields.DeepClone();
        o["Id"] = node.Id;
        foreach (string file in node.Files.Where(f => f != "archive"))
            o[char.ToUpperInvariant(file[0]) + file.Substring(1) + "Hash"] = node.Data.TryGetValue(file, out byte[] bytes) ? Hash(bytes) : string.Empty;
        if (node.Parent != null && node.Cats != null && o["ShapeCount"] == null)
            o["ShapeCount"] = Count(node);
        if (node.Data.ContainsKey("archive"))
            return o;
        if (node.Cats != null && level > (node.Parent == null ? 0 : 1))
            o["Categories"] = Children(node.Cats, level, from);
        if (node.Shapes != null && node.Parent != null && level > 2)
            o["Shapes"] = Children(node.Shapes, level, from);
        return o;
    }

    private static JObject Children(Dictionary<string, Node> nodes, int level, int? from)
    {
        var o = new JObject();
        foreach (Node node in nodes.Values.Where(n => from == null ? !n.Deleted : n.Revision > from))
            o[node.Id] = node.Deleted ? JValue.CreateNull() : Entity(node, level, from);
        return o;
    }

    private static int Count(Node node) => node.Shapes.Values.Count(s => !s.Deleted) + node.Cats.Values.Where(c => !c.Deleted).Sum(Count);

    private static string Hash(byte[] bytes)
    {
        using (var sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
    }

    /// <summary>A root category as a category archive, written by the project's own archive classes, without a password.</summary>
    private static byte[] Pack(Node root)
    {
        string directory = Path.Combine(Path.GetTempPath(), "WebApi" + Guid.NewGuid().ToString("N"));
        try
        {
            ICategoryArchive archive = new ShapeLibraryCollectionArchive(directory, null, false, "zip").AddShapeLibrary("Library").AddCategory((string)root.Fields["Name"], null);
            Write(archive, root);
            return File.ReadAllBytes(archive.ArchiveFileName);
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    private static void Write(ICategoryArchive archive, Node category)
    {
        archive.SaveCategoryConfig(Entity(category, 0, null).ToObject<CategoryConfig>());
        if (category.Data.TryGetValue("icon", out byte[] icon))
            archive.SaveCategoryIcon(new MemoryStream(icon));
        if (category.Data.TryGetValue("screenshot", out byte[] screenshot))
            archive.SaveCategoryScreenshot(new MemoryStream(screenshot));
        foreach (Node sub in category.Cats.Values.Where(c => !c.Deleted))
            Write(archive.AddSubCategory((string)sub.Fields["Name"]), sub);
        foreach (Node shape in category.Shapes.Values.Where(s => !s.Deleted))
        {
            IShapeArchive written = archive.AddShape((string)shape.Fields["Name"]);
            written.SaveShapeConfig(Entity(shape, 0, null).ToObject<ShapeConfig>());
            if (shape.Data.TryGetValue("icon", out byte[] shapeIcon))
                written.SaveShapeIcon(new MemoryStream(shapeIcon));
            if (shape.Data.TryGetValue("preview", out byte[] preview))
                written.SaveShapePreviewImage(new MemoryStream(preview));
            if (shape.Data.TryGetValue("data", out byte[] data))
                written.SaveShapeData(new MemoryStream(data));
        }
    }

    /// <summary>
    /// The catalogue: a public, read-only library named after the folder, one root category per archive (its id
    /// the file's name), read again whenever the folder changes.
    /// </summary>
    private Node Catalogue()
    {
        if (catalogueFolder == null)
            return null;
        string[] files = Directory.GetFiles(catalogueFolder).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        string state = string.Join("|", files.Select(f => f + File.GetLastWriteTimeUtc(f).Ticks));
        if (state == catalogueState)
            return catalogue;
        var read = new Node(null, new string[0]) { Id = Path.GetFileName(catalogueFolder), Public = true, Revision = (catalogue?.Revision ?? 0) + 1 };
        read.Fields["Name"] = read.Id;
        foreach (string file in files)
        {
            byte[] bytes = File.ReadAllBytes(file);
            ICategoryArchive archive = CategoryArchive.CreateCategoryArchive(new MemoryStream(bytes), null);
            var category = new Node(read, RootFiles) { Id = Path.GetFileNameWithoutExtension(file), Revision = read.Revision };
            try
            {
                category.Fields = JObject.FromObject(archive.LoadCategoryConfig());
            }
            catch (InvalidDataException e)
            {
                Console.Error.WriteLine("{0}: its config cannot be read ({1}); listed without it.", file, e.Message);
            }
            category.Fields["ShapeCount"] = Count(archive);
            category.Data["archive"] = bytes;
            foreach (var image in new[] { Tuple.Create("icon", archive.LoadCategoryIcon()), Tuple.Create("screenshot", archive.LoadCategoryScreenshot()) })
                if (image.Item2 != null)
                    category.Data[image.Item1] = ((MemoryStream)image.Item2).ToArray();
            read.Cats[category.Id] = category;
        }
        catalogueState = state;
        return catalogue = read;
    }

    private static int Count(ICategoryArchive archive) => archive.GetShapes().Count + archive.GetSubCategories().Sum(Count);

    private sealed class Account
    {
        public string Id, Email, Name, Password;
    }

    /// <summary>A library, category or shape; deleted ones stay, marked, so that a partial answer can name them.</summary>
    private sealed class Node
    {
        public Node(Node parent, string[] files)
        {
            Parent = parent;
            Files = files;
            if (files != ShapeFiles)
            {
                Cats = new Dictionary<string, Node>();
                Shapes = new Dictionary<string, Node>();
            }
        }

        public string Id = Guid.NewGuid().ToString("N");
        public readonly Node Parent;
        public readonly string[] Files;
        public readonly Dictionary<string, Node> Cats, Shapes;
        public readonly Dictionary<string, byte[]> Data = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public JObject Fields = new JObject();
        public int Revision;
        public bool Public, Deleted;
    }

    private sealed class ApiError : Exception
    {
        public ApiError(int status, string error, string message) : base(message)
        {
            Status = status;
            Error = error;
        }

        public int Status { get; }

        public string Error { get; }
    }
}
