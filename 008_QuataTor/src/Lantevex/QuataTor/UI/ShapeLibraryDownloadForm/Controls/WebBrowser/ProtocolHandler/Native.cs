/*
 * Declares the urlmon COM interfaces, structures, status codes and the session entry point that
 * let the shape library browser serve pages under its own URL scheme. Registration first calls
 * CoInternetGetSession, then hands the session an IClassFactory together with the scheme name
 * through RegisterNameSpace. From then on urlmon asks that factory for a protocol object and
 * drives it through the IInternetProtocol methods, and the protocol object reports back through
 * IInternetProtocolSink.
 */
using System;
using System.Runtime.InteropServices;

// The urlmon declarations of a pluggable protocol (urlmon.h, servprov.h, unknwn.h). Windows only.
namespace Lantevex.QuataTor.UI.ShapeLibraryDownloadForm.Controls.WebBrowser.ProtocolHandler.Native
{
    /// <summary>
    /// Typed as uint so they can be returned directly from the PreserveSig methods below, which are
    /// declared to return uint.
    /// </summary>
    public static class HRESULT
    {
        public const uint S_OK = 0;
        public const uint S_FALSE = 1;
        public const uint INET_E_OBJECT_NOT_FOUND = 0x800C0006;
        public const uint INET_E_DEFAULT_ACTION = 0x800C0011;
    }

    /// <summary>
    /// Flags lets the values combine bitwise; for example, first and last notification together
    /// give 0x05, which describes data delivered in a single piece.
    /// </summary>
    [Flags]
    public enum BSCF : uint
    {
        BSCF_FIRSTDATANOTIFICATION = 0x01,
        BSCF_INTERMEDIATEDATANOTIFICATION = 0x02,
        BSCF_LASTDATANOTIFICATION = 0x04,
        BSCF_DATAFULLYAVAILABLE = 0x08
    }

    /// <summary>
    /// Holds only the one status that needs a name here, the report of a verified MIME type.
    /// </summary>
    public enum BINDSTATUS : uint
    {
        BINDSTATUS_VERIFIEDMIMETYPEAVAILABLE = 22
    }

    // Passed through as urlmon sends them; no value is read here.
    public enum PARSEACTION : uint { }

    public enum QUERYOPTION : uint { }

    /// <summary>
    /// Sequential layout keeps the field order of the native structure, which Continue and Switch
    /// pass by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROTOCOLDATA
    {
        public uint grfFlags;
        public uint dwState;
        public IntPtr pData;
        public uint cbData;
    }

    /// <summary>
    /// With InterfaceIsIUnknown the declared method order is the native vtable order, so reordering
    /// or removing a method makes calls land on the wrong entry.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9E3-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetProtocolRoot
    {
        void Start([MarshalAs(UnmanagedType.LPWStr)] string szUrl, IInternetProtocolSink pOIProtSink, IInternetBindInfo pOIBindInfo, uint grfPI, uint dwReserved);
        void Continue(ref PROTOCOLDATA pProtocolData);
        void Abort(int hrReason, uint dwOptions);
        void Terminate(uint dwOptions);
        void Suspend();
        void Resume();
    }

    /// <summary>
    /// Repeats the IInternetProtocolRoot methods first, because a ComImport interface does not
    /// inherit vtable slots from another ComImport interface.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9E4-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetProtocol
    {
        void Start([MarshalAs(UnmanagedType.LPWStr)] string szUrl, IInternetProtocolSink pOIProtSink, IInternetBindInfo pOIBindInfo, uint grfPI, uint dwReserved);
        void Continue(ref PROTOCOLDATA pProtocolData);
        void Abort(int hrReason, uint dwOptions);
        void Terminate(uint dwOptions);
        void Suspend();
        void Resume();
        /// <summary>
        /// PreserveSig makes Read return its code as a value, so a success code such as S_FALSE
        /// still reaches the caller instead of being discarded.
        /// </summary>
        [PreserveSig] uint Read(IntPtr pv, uint cb, out uint pcbRead);
        void Seek(long dlibMove, uint dwOrigin, out ulong plibNewPosition);
        void LockRequest(uint dwOptions);
        void UnlockRequest();
    }

    /// <summary>
    /// Every method keeps its signature, so an implementation can return a code such as
    /// INET_E_DEFAULT_ACTION without throwing an exception.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9EC-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetProtocolInfo
    {
        [PreserveSig] uint ParseUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzUrl, PARSEACTION ParseAction, uint dwParseFlags, IntPtr pwzResult, uint cchResult, out uint pcchResult, uint dwReserved);
        [PreserveSig] uint CombineUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzBaseUrl, [MarshalAs(UnmanagedType.LPWStr)] string pwzRelativeUrl, uint dwCombineFlags, IntPtr pwzResult, uint cchResult, out uint pcchResult, uint dwReserved);
        [PreserveSig] uint CompareUrl([MarshalAs(UnmanagedType.LPWStr)] string pwzUrl1, [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl2, uint dwCompareFlags);
        [PreserveSig] uint QueryInfo([MarshalAs(UnmanagedType.LPWStr)] string pwzUrl, QUERYOPTION QueryOption, uint dwQueryFlags, IntPtr pBuffer, uint cbBuffer, ref uint pcbBuf, uint dwReserved);
    }

    /// <summary>
    /// urlmon passes this sink to Start, and the protocol object reports data, progress and the
    /// final result through it.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9E5-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetProtocolSink
    {
        void Switch(ref PROTOCOLDATA pProtocolData);
        void ReportProgress(uint ulStatusCode, [MarshalAs(UnmanagedType.LPWStr)] string szStatusText);
        void ReportData(BSCF grfBSCF, uint ulProgress, uint ulProgressMax);
        void ReportResult(uint hrResult, uint dwError, [MarshalAs(UnmanagedType.LPWStr)] string szResult);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9E1-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetBindInfo
    {
        void GetBindInfo(out uint grfBINDF, IntPtr pbindinfo);
        void GetBindString(uint ulStringType, IntPtr ppwzStr, uint cEl, out uint pcElFetched);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9D2-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IHttpNegotiate
    {
        void BeginningTransaction([MarshalAs(UnmanagedType.LPWStr)] string szURL, [MarshalAs(UnmanagedType.LPWStr)] string szHeaders, uint dwReserved, [MarshalAs(UnmanagedType.LPWStr)] out string szAdditionalHeaders);
        void OnResponse(uint dwResponseCode, [MarshalAs(UnmanagedType.LPWStr)] string szResponseHeaders, [MarshalAs(UnmanagedType.LPWStr)] string szRequestHeaders, [MarshalAs(UnmanagedType.LPWStr)] out string szAdditionalRequestHeaders);
    }

    /// <summary>
    /// Inside this namespace this declaration takes precedence over System.IServiceProvider for
    /// unqualified references.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    public interface IServiceProvider
    {
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    /// <summary>
    /// CreateInstance returns the object that urlmon will use for a request, and the riid argument
    /// names the interface it asks for.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000001-0000-0000-C000-000000000046")]
    public interface IClassFactory
    {
        void CreateInstance([MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
        void LockServer(bool fLock);
    }

    // Only the first method of the session's table is declared; the others follow it.
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("79EAC9E7-BAF9-11CE-8C82-00AA004BA90B")]
    public interface IInternetSession
    {
        /// <summary>
        /// Passing zero patterns and a null pattern pointer registers the whole scheme rather than
        /// a set of URL patterns.
        /// </summary>
        void RegisterNameSpace(IClassFactory pCF, ref Guid rclsid, [MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol, uint cPatterns, IntPtr ppwzPatterns, uint dwReserved);
    }

    public static class NativeMethods
    {
        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception; when urlmon.dll is
        /// absent the call throws DllNotFoundException, and the registration code catches it.
        /// </summary>
        [DllImport("urlmon.dll", PreserveSig = false)]
        public static extern void CoInternetGetSession(uint dwSessionMode, out IInternetSession ppIInternetSession, uint dwReserved);
    }
}
