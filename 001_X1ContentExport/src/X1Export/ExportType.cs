namespace X1Export
{
    /// <summary>
    /// ITEMS: a server export (cmd=export); CLOUD_ITEMS: an export of the metadata DALLATIX wrote (cmd=clientexport).
    /// </summary>
    public enum ExportType
    {
        ITEMS,
        CLOUD_ITEMS
    }
}
