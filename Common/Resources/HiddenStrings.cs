// Stand-in for the hidden-string tables: every lookup returns a placeholder made from the number alone,
// "s" + "high.low" (the two 16-bit halves, invariant culture). It reads no table and carries no text. The leading
// letter lets the code use the answer as an XML element or attribute name and as an XPath name test, as it does in its
// files. The two ids that the code parses as version numbers (new Version(...) in AccountRepository,
// CategoryConfigSerializer, ShapeConfigSerializer and ShapeLibraryConfigRepository) answer without the letter.
// The classes are in the global namespace, where every part's callers name them.
using System.Globalization;

public static class StringTable
{
    public static string Get(int id)
    {
        string number = ((uint)id >> 16).ToString(CultureInfo.InvariantCulture) + "." + ((uint)id & 0xFFFF).ToString(CultureInfo.InvariantCulture);
        return id == 1128347481 || id == 1128348167 ? number : "s" + number;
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
