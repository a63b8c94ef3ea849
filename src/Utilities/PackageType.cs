namespace DorreRel.Utilities
{
    /// <summary>
    /// Kind of package a bundle or a detected related bundle holds.
    /// </summary>
    public enum PackageType
    {
        Unknown,
        Product,
        Patch
    }
}
