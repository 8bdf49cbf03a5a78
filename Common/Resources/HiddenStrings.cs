// Stand-in for the hidden-string tables (PLAN.md §4): every lookup returns a placeholder made from the number alone,
// "high.low" (the two 16-bit halves, invariant culture). It reads no table and carries no text. The classes are in the
// global namespace, where every part's callers name them.
using System.Globalization;

public static class StringTable
{
    public static string Get(int id)
    {
        return ((uint)id >> 16).ToString(CultureInfo.InvariantCulture) + "." + ((uint)id & 0xFFFF).ToString(CultureInfo.InvariantCulture);
    }

    public static string GetString(int id) => Get(id);

    public static string ni(int id) => Get(id);

    public static string cbq(int id) => Get(id);

    public static string sc(int id) => Get(id);
}

public static class StringResolver
{
    public static string ResolveString(int id) => StringTable.Get(id);
}

public static class ResourceStrings
{
    public static string ResolveString(int id) => StringTable.Get(id);

    public static string Get(int id) => StringTable.Get(id);

    public static string sn(int id) => StringTable.Get(id);
}
