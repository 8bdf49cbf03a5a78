namespace Lantevex.QuataTor.Common.Model.Account
{
    /// <summary>A shape library the account has access to, as the web API lists it.</summary>
    public class ShapeLibraryItem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
