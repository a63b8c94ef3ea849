namespace DorreRel.Utilities
{
    /// <summary>
    /// Action the wizard performs. Its name is shown in headers, e.g. "Installing".
    /// </summary>
    public enum PackageAction
    {
        Install,
        Uninstall
    }
}
