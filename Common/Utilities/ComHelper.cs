using System.Runtime.InteropServices;

// Releases a COM object: Marshal.ReleaseComObject throws for objects that are not COM objects (the
// stand-ins' objects, under Mono), so those are left alone. Global namespace, so that every caller reaches it unchanged.
public static class ComHelper
{
    public static int ReleaseComObject(object o)
    {
        return Marshal.IsComObject(o) ? Marshal.ReleaseComObject(o) : 0;
    }
}
