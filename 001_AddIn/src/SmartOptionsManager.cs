/*
 * Shows a per-window options panel for a selected PowerPoint shape whose stored, RSA-signed script
 * is compiled into an ISmartOptions implementation and run in its own AppDomain. TryShowOptions
 * calls GetSmartOptions, which reads and verifies the shape's text through GetSelectedText, hashes
 * it, and then either reuses a cached LoadedDomain or compiles, loads and caches a new one.
 * GetForm then supplies the form for the active window. Loaded domains and forms each live in a
 * dictionary plus a most-recent-first linked list, capped at 50 and 10 entries, and are evicted by
 * DeleteAppDomain and DeleteForm. Dispose unloads every domain and disposes every form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Lantevex.QuataTor.Common.Utilities;
using Lantevex.QuataTor.Common.Utilities.Logging;
using Lantevex.QuataTor.SmartExtension.Interface;
using Lantevex.QuataTor.UI.Common.Utilities;
using Lantevex.QuataTor.UI.SmartExtension.SmartOptions;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

/// <summary>
/// Owns the domains, compiled assembly files and forms it creates, so callers must call Dispose to
/// unload and delete them.
/// </summary>
internal sealed class SmartOptionsManager : IDisposable
{
    #region Private Types

    /// <summary>
    /// Result of one compilation: the output assembly path and the formatted non-warning error
    /// lines, which are empty when compilation succeeded.
    /// </summary>
    private sealed class CompiledScript
    {
        public CompiledScript(string path, IEnumerable<string> errors)
        {
            SetPath(path);
            SetErrors(errors);
        }

        public string Path()
        {
            return _path;
        }

        private void SetPath(string path)
        {
            _path = path;
        }

        public IEnumerable<string> Errors()
        {
            return _errors;
        }

        private void SetErrors(IEnumerable<string> errors)
        {
            _errors = errors;
        }

        private string _path;
        private IEnumerable<string> _errors;
    }

    /// <summary>
    /// One cached compilation: the SHA-256 hash of the script used as cache key, the assembly file,
    /// the AppDomain it is loaded into and the ISmartOptions instance created there;
    /// DeleteAppDomain uses all four to remove and unload the entry.
    /// </summary>
    private sealed class LoadedDomain
    {
        public LoadedDomain(string hash, string path,
            AppDomain domain, ISmartOptions options)
        {
            SetHash(hash);
            SetPath(path);
            SetDomain(domain);
            SetOptions(options);
        }

        public string Hash()
        {
            return _hash;
        }

        private void SetHash(string hash)
        {
            _hash = hash;
        }

        public string Path()
        {
            return _path;
        }

        private void SetPath(string path)
        {
            _path = path;
        }

        public AppDomain Domain()
        {
            return _domain;
        }

        private void SetDomain(AppDomain domain)
        {
            _domain = domain;
        }

        public ISmartOptions Options()
        {
            return _options;
        }

        private void SetOptions(ISmartOptions options)
        {
            _options = options;
        }

        private string _hash;
        private string _path;
        private AppDomain _domain;
        private ISmartOptions _options;
    }

    #endregion Private Types

    #region Public Methods

    /// <summary>
    /// The given EventBridge is wrapped in a SmartExtensionApp that this manager owns and disposes
    /// in Dispose; it is passed to every ISmartOptions.Init call.
    /// </summary>
    public SmartOptionsManager(EventBridge context, ShapeItemCache shapeItemCache)
    {
        if (shapeItemCache == null)
        {
            throw new ArgumentNullException(
                StringResolver.ResolveString(-1104245370));
        }

        _context = new SmartExtensionApp(context);
        _shapeItemCache = shapeItemCache;
    }

    /// <summary>
    /// Returns true when a form is shown for the shape range, either freshly initialized or already
    /// visible for the same shape and script; any other outcome, including an exception, hides the
    /// active window's form and returns false.
    /// </summary>
    public bool TryShowOptions(ShapeRange shapeRange)
    {
        try
        {
            // Captured before GetSmartOptions overwrites _selectedTextCodeHash, so a changed
            // script on the same shape is detected by comparing the two.
            string selectedTextBefore = _selectedTextCodeHash;

            ISmartOptions smartOptions = GetSmartOptions(shapeRange);
            if (smartOptions != null)
            {
                SmartOptionsForm form = GetForm();
                // Rebuild only when the form is hidden, a different shape is selected or the
                // script changed; otherwise the visible form already shows these options.
                if (!form.Visible || _selectedShapeId != shapeRange.Id ||
                    _selectedTextCodeHash != selectedTextBefore)
                {
                    _selectedShapeId = shapeRange.Id;

                    // Hidden and with layout suspended while Init adds controls through the proxy,
                    // so the form appears only once populated; ResumeLayout runs in finally even
                    // if Init throws.
                    form.Visible = false;
                    form.SuspendLayout();
                    try
                    {
                        form.ClearControls();
                        // If Init returns false, control falls through to HideOptions and false is
                        // returned, with _selectedShapeId already set to the new id.
                        if (smartOptions.Init(form.Proxy, _context))
                        {
                            // Owned by the PowerPoint window so it stays in front of that window.
                            form.Show(new WindowWrapper(PowerPointHelper.GetWindowHandle()));
                            form.Update();
                            return true;
                        }
                    }
                    finally
                    {
                        form.ResumeLayout();
                    }
                }
                else
                {
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            // Fallback name for the log, since reading Name on the COM shape range can itself
            // throw; that exception is swallowed.
            string shapeName = StringResolver.ResolveString(-1104245347);
            try
            {
                shapeName = shapeRange.Name;
            }
            catch
            {
            }
            Logger.Warn(StringResolver.ResolveString(-1104235925), e,
                shapeName);
        }

        HideOptions();
        return false;
    }

    /// <summary>
    /// Hides only the form of the active PowerPoint window; forms of other windows are left as they
    /// are.
    /// </summary>
    public void HideOptions()
    {
        SmartOptionsForm form = null;
        _smartOptionsFormsByWindow.TryGetValue(PowerPointHelper.GetWindowHandle(),
            out form);
        if (form != null && form.Visible)
        {
            form.Hide();
        }
    }

    /// <summary>
    /// Returns the verified, decompressed script of the single selected shape, or an empty string
    /// when nothing or more than one shape is selected or the signature fails; the selection COM
    /// object is released in finally.
    /// </summary>
    public string ReadSelectedTag()
    {
        string result = string.Empty;
        ShapeRange shapeRange = PowerPointHelper.GetSelectedShapes();
        if (shapeRange != null)
        {
            try
            {
                result = GetSelectedText(shapeRange, _shapeItemCache);
            }
            finally
            {
                ComHelper.ReleaseComObject(shapeRange);
            }
        }
        return result;
    }

    /// <summary>
    /// Each Delete call removes the first entry from its dictionary, so these loops end once every
    /// domain is unloaded and every form disposed.
    /// </summary>
    public void Dispose()
    {
        while (_appDomainsByHash.Count > 0)
        {
            LoadedDomain domainInfo = _appDomainsByHash.First().Value;
            DeleteAppDomain(domainInfo);
        }

        while (_smartOptionsFormsByWindow.Count > 0)
        {
            SmartOptionsForm form =
                _smartOptionsFormsByWindow.First().Value;
            DeleteForm(form);
        }

        if (_context != null)
        {
            _context.Dispose();
            _context = null;
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Works only on a range of exactly one shape; COM collections are 1-based, hence index 1. The
    /// stored key holds the compressed script and the value its Base64 signature, and the text is
    /// decompressed only after the signature over the key checks out; otherwise the result stays
    /// empty and an info message is logged.
    /// </summary>
    private static string GetSelectedText(ShapeRange shapeRange,
        ShapeItemCache shapeItemCache)
    {
        string result = string.Empty;
        if (shapeRange != null && shapeRange.Count == 1)
        {
            Shape shape = shapeRange[1];
            try
            {
                ShapeDataStore shapeData = shapeItemCache.GetOrCreateItem(shape);
                if (shapeData != null && !string.IsNullOrEmpty(
                    shapeData.GetValue()))
                {
                    if (VerifyCodeSignature(shapeData.GetKey(),
                        shapeData.GetValue()))
                    {
                        result = Utils.DecompressText(shapeData.GetKey());
                    }
                    else
                    {
                        Logger.Info(StringResolver.ResolveString(-1104235938));
                    }
                }
            }
            finally
            {
                ComHelper.ReleaseComObject(shape);
            }
        }
        return result;
    }

    /// <summary>
    /// The signature covers the UTF-8 bytes of the stored key string as-is, before decompression. A
    /// value that is not valid Base64 makes Convert.FromBase64String throw FormatException, which
    /// propagates to the caller.
    /// </summary>
    private static bool VerifyCodeSignature(string sectionDataHash,
        string signature)
    {
        byte[] textToVerify = Encoding.UTF8.GetBytes(sectionDataHash);
        byte[] signatureBytes = Convert.FromBase64String(signature);
        return Utils.RsaVerifyData(textToVerify, signatureBytes,
            StringResolver.ResolveString(-1104236027));
    }

    /// <summary>
    /// The source text is compiled straight from memory. Warnings
    /// are dropped; only real errors are formatted and returned. The output assembly path is
    /// returned even when errors exist, so callers must check Errors first.
    /// </summary>
    private static CompiledScript CompileAssemblyFromSource(
        string source)
    {
        System.CodeDom.Compiler.CodeDomProvider provider =
            System.CodeDom.Compiler.CodeDomProvider.CreateProvider(
                StringResolver.ResolveString(-1104236433));

        System.CodeDom.Compiler.CompilerParameters parameters =
            new System.CodeDom.Compiler.CompilerParameters();
        // The script is compiled against the assemblies defining ISmartOptions, the Office core
        // types and the PowerPoint interop, taken from where this process loaded them, plus two
        // more references given by name.
        string iSmartOptionsAssemblyLocation =
            typeof(ISmartOptions).Assembly.Location;
        parameters.ReferencedAssemblies.Add(iSmartOptionsAssemblyLocation);
        string officeCoreAssemblyLocation =
            typeof(MsoTriState).Assembly.Location;
        parameters.ReferencedAssemblies.Add(
            officeCoreAssemblyLocation);
        string shapeAssemblyLocation = typeof(Shape).Assembly.Location;
        parameters.ReferencedAssemblies.Add(shapeAssemblyLocation);
        parameters.ReferencedAssemblies.Add(
            StringResolver.ResolveString(-1104236428));
        parameters.ReferencedAssemblies.Add(
            StringResolver.ResolveString(-1104236467));
        System.CodeDom.Compiler.CompilerResults compilerResult =
            provider.CompileAssemblyFromSource(parameters,
            new string[] {source});

        List<string> errors = new List<string>();
        // Warnings also appear in Errors, but HasErrors counts only real errors, so a
        // warnings-only compile yields an empty list. Invariant culture keeps line and column
        // numbers formatted the same on any locale.
        if (compilerResult.Errors.HasErrors)
        {
            foreach (System.CodeDom.Compiler.CompilerError error in
                compilerResult.Errors)
            {
                if (!error.IsWarning)
                {
                    errors.Add(string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        StringResolver.ResolveString(-1104236500),
                        error.Line, error.Column, error.ErrorText));
                }
            }
        }

        return new CompiledScript(compilerResult.PathToAssembly, errors);
    }

    /// <summary>
    /// Gives the new domain the add-in's ApplicationBase so it can resolve the same assemblies,
    /// such as the one defining ISmartOptions, that the script was compiled against.
    /// </summary>
    private static AppDomain CreateNewDomain()
    {
        AppDomainSetup setup = new AppDomainSetup();
        setup.ApplicationBase = AppDomain.CurrentDomain
            .SetupInformation.ApplicationBase;
        AppDomain domain = AppDomain.CreateDomain(
            StringResolver.ResolveString(-1104236538), null, setup);
        return domain;
    }

    /// <summary>
    /// Loads the compiled assembly inside the given domain and creates the named type there; the
    /// caller gets a cross-domain reference, and a load failure or a type that is not ISmartOptions
    /// throws.
    /// </summary>
    private static ISmartOptions CreateSmartOptionsInstanceInAppDomain(
        AppDomain domain, string assemblyLocation)
    {
        return (ISmartOptions)domain.CreateInstanceFromAndUnwrap(
            assemblyLocation,
            StringResolver.ResolveString(-1104236318));
    }

    /// <summary>
    /// Gets a new or cached instance of ISmartOptions interface compiled
    /// from the code stored with the selected shape.
    /// </summary>
    /// <returns>A new or cached instance of ISmartOptions interface, or
    /// null if there is none</returns>
    private ISmartOptions GetSmartOptions(ShapeRange shapeRange)
    {
        // Empty text covers no single shape, no stored script and a failed signature; in those
        // cases _selectedTextCodeHash keeps its previous value.
        string selectedText = GetSelectedText(shapeRange, _shapeItemCache);
        if (string.IsNullOrEmpty(selectedText))
        {
            return null;
        }

        // The SHA-256 of the decompressed script is the cache key, so shapes carrying identical
        // code share one domain and instance.
        string codeHash = Utils.ComputeSha256Hash(selectedText);
        _selectedTextCodeHash = codeHash;

        LoadedDomain domainInfo;
        if (_appDomainsByHash.TryGetValue(codeHash, out domainInfo))
        {
            // Cache hit: moving the entry to the front of the LRU list makes it the last to be
            // evicted.
            _appDomainsLruList.Remove(domainInfo);
            _appDomainsLruList.AddFirst(domainInfo);
        }
        else
        {
            CompiledScript compileResult =
                CompileAssemblyFromSource(selectedText);
            // Compile errors are logged with the shape name and nothing is cached, so the same
            // script is compiled again on the next selection.
            if (compileResult.Errors().Count() > 0)
            {
                StringBuilder log = new StringBuilder();
                log.AppendLine(string.Format(
                    StringResolver.ResolveString(-1104236352),
                    shapeRange.Name));
                foreach (string outputLine in compileResult.Errors())
                {
                    log.AppendLine(outputLine);
                }
                Logger.Warn(log.ToString());
                return null;
            }

            // No errors were reported, but the assembly file must still exist before it can be
            // loaded into a new domain.
            if (!File.Exists(compileResult.Path()))
            {
                Logger.Error(StringResolver.ResolveString(-1104236191),
                    compileResult.Path(), shapeRange.Name);
                return null;
            }

            AppDomain domain = CreateNewDomain();

            ISmartOptions smartOptions = null;
            try
            {
                smartOptions =
                    CreateSmartOptionsInstanceInAppDomain(domain,
                    compileResult.Path());
            }
            catch (Exception e)
            {
                Logger.Warn(StringResolver.ResolveString(-1104236248), e,
                    shapeRange.Name);
                // Instance creation failed, so the fresh domain is unloaded and its assembly
                // deleted straight away instead of being cached.
                UnloadDomain(domain, compileResult.Path());
                return null;
            }

            domainInfo = new LoadedDomain(codeHash, compileResult.Path(),
                domain, smartOptions);
            _appDomainsByHash.Add(codeHash, domainInfo);
            _appDomainsLruList.AddFirst(domainInfo);
            // With 50 entries cached, adding a new script makes the count 51, and the tail (least
            // recently used) is evicted, bringing it back to 50 and unloading that domain and
            // deleting its file.
            if (_appDomainsLruList.Count > 50)
            {
                LoadedDomain last = _appDomainsLruList.Last.Value;
                DeleteAppDomain(last);
            }
        }

        if (domainInfo == null)
        {
            return null;
        }
        return domainInfo.Options();
    }

    /// <summary>
    /// Keeps one form per PowerPoint window handle, so each window gets its own panel; a cache hit
    /// moves the form to the LRU front.
    /// </summary>
    private SmartOptionsForm GetForm()
    {
        SmartOptionsForm form = null;

        int activeWindowHandle = PowerPointHelper.GetWindowHandle();
        if (_smartOptionsFormsByWindow.TryGetValue(activeWindowHandle, out form))
        {
            _smartOptionsLruList.Remove(form);
            _smartOptionsLruList.AddFirst(form);
        }
        else
        {
            form = new SmartOptionsForm();
            // Answers the form's request for the selection: ShapeId is filled only when exactly
            // one shape is selected, and ShapeBounds with the selection's screen rectangle padded
            // outward. Failures are logged and leave the event args as they were, and the
            // selection COM object is released in finally.
            EventHandler<ShapeSelectionRequestedEventArgs> handler =
                (sender, e) =>
                {
                    try
                    {
                        ShapeRange selectedShapeRange = PowerPointHelper.GetSelectedShapes();
                        if (selectedShapeRange != null)
                        {
                            try
                            {
                                try
                                {
                                    if (selectedShapeRange.Count == 1)
                                    {
                                        e.ShapeId = selectedShapeRange.Id;
                                    }
                                }
                                catch (COMException)
                                {
                                }

                                try
                                {
                                    e.ShapeBounds = PowerPointHelper.GetShapeRangeScreenBounds(selectedShapeRange);
                                    if (!e.ShapeBounds.IsEmpty)
                                    {
                                        // Groups get a wider margin than other selections. Bounds
                                        // (100, 200, 50, 40) become (92, 191, 66, 58) for a group
                                        // and (99, 199, 52, 42) otherwise; width and height grow
                                        // by twice the offset, so the rectangle stays centered.
                                        if (selectedShapeRange.Type == MsoShapeType.msoGroup)
                                        {
                                            e.ShapeBounds = new Rectangle(e.ShapeBounds.X - 8, e.ShapeBounds.Y - 9,
                                                e.ShapeBounds.Width + 16, e.ShapeBounds.Height + 18);
                                        }
                                        else
                                        {
                                            e.ShapeBounds = new Rectangle(e.ShapeBounds.X - 1, e.ShapeBounds.Y - 1,
                                                e.ShapeBounds.Width + 2, e.ShapeBounds.Height + 2);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Verbose(StringResolver.ResolveString(-1104234957), ex);
                                }
                            }
                            finally
                            {
                                ComHelper.ReleaseComObject(selectedShapeRange);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(StringResolver.ResolveString(-1104234984), ex);
                    }
                };

            form.ShapeSelectionRequested += handler;

            _smartOptionsFormsByWindow.Add(activeWindowHandle, form);
            _smartOptionsLruList.AddFirst(form);
            // With 10 forms cached, the eleventh evicts and disposes the least recently used form
            // even if its window is still open; a later GetForm for that window creates a new one.
            if (_smartOptionsLruList.Count > 10)
            {
                SmartOptionsForm last = _smartOptionsLruList.Last.Value;
                DeleteForm(last);
            }
        }

        return form;
    }

    /// <summary>
    /// Does nothing unless the hash is still in the dictionary, so a second call for the same entry
    /// has no effect. The instance is disposed before its domain is unloaded; a failure there,
    /// including an instance that is not IDisposable, is logged and the unload still proceeds.
    /// </summary>
    private void DeleteAppDomain(LoadedDomain domainInfo)
    {
        string codeHash = domainInfo.Hash();
        if (_appDomainsByHash.Remove(codeHash))
        {
            Logger.Verbose(StringResolver.ResolveString(-1104236054),
                domainInfo.Path());
            _appDomainsLruList.Remove(domainInfo);
            try
            {
                ((IDisposable)domainInfo.Options()).Dispose();
            }
            catch (Exception e)
            {
                Logger.Warn(StringResolver.ResolveString(-1104236084), e);
            }
            UnloadDomain(domainInfo.Domain(), domainInfo.Path());
        }
    }

    /// <summary>
    /// Unloads the domain and then deletes its compiled assembly, each in its own try block.
    /// </summary>
    private static void UnloadDomain(AppDomain domain, string path)
    {
        // Unloading comes first because the assembly file stays in use while loaded in the domain;
        // a failed unload is logged and deletion is still attempted.
        try
        {
            AppDomain.Unload(domain);
        }
        catch (Exception e)
        {
            Logger.Warn(StringResolver.ResolveString(-1104236097), e);
        }

        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            Logger.Warn(StringResolver.ResolveString(-1104234886), e,
                path);
        }
    }

    /// <summary>
    /// Looks the form up by value; when it is not registered, FirstOrDefault yields a pair with a
    /// null Value and nothing happens. Otherwise the form leaves both collections before it is
    /// disposed.
    /// </summary>
    private void DeleteForm(SmartOptionsForm form)
    {
        KeyValuePair<int, SmartOptionsForm> current =
            _smartOptionsFormsByWindow.FirstOrDefault(pair => pair.Value == form);
        if (current.Value != null)
        {
            _smartOptionsLruList.Remove(current.Value);
            _smartOptionsFormsByWindow.Remove(current.Key);
            current.Value.Dispose();
        }
    }

    #endregion Private Methods

    #region Private Fields

    private SmartExtensionApp _context;
    private ShapeItemCache _shapeItemCache;
    /// <summary>
    /// Loaded scripts keyed by SHA-256 script hash; every add and remove is paired with
    /// _appDomainsLruList, which orders the same entries most recent first.
    /// </summary>
    private Dictionary<string, LoadedDomain> _appDomainsByHash =
        new Dictionary<string, LoadedDomain>();
    /// <summary>
    /// Forms keyed by PowerPoint window handle, kept in step with _smartOptionsLruList in the same
    /// way.
    /// </summary>
    private Dictionary<int, SmartOptionsForm> _smartOptionsFormsByWindow =
        new Dictionary<int, SmartOptionsForm>();
    private LinkedList<LoadedDomain> _appDomainsLruList =
        new LinkedList<LoadedDomain>();
    private LinkedList<SmartOptionsForm> _smartOptionsLruList =
        new LinkedList<SmartOptionsForm>();
    /// <summary>
    /// Shape id and script hash behind the form last built, compared in TryShowOptions to decide
    /// whether to rebuild; -1 and the empty string mean nothing has been shown yet.
    /// </summary>
    private int _selectedShapeId = -1;
    private string _selectedTextCodeHash = string.Empty;

    #endregion Private Fields
}
