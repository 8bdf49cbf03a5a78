namespace Lantevex.QuataTor.Common.Model.ShapeLibrary
{
    /// <summary>What the user may do with a shape library; ordered, each right includes the ones before it.</summary>
    public enum ShapeLibraryAccessRights
    {
        ReadOnly,
        Write,
        Administer
    }
}
