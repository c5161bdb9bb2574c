namespace X1Export
{
    /// <summary>
    /// A Notes document row: from a Domino server database (NsfExporter, found by Uri and Path) or
    /// from a Notes client (ClientNsfExporter, found by Unid in the "server!database" ProfilePst).
    /// </summary>
    public class ExportItemNsf : ExportItem
    {
        public ExportItemNsf(string schema, string type, string profilePst, string folderName, string folderPath,
            string nsfLnUin, string connectorTypeUid)
            : base(schema, type, "", "", "", connectorTypeUid, "ProfilePst=" + profilePst,
                "FolderName=" + folderName, "FolderPath=" + folderPath, "Unid=" + nsfLnUin)
        {
            ProfilePst = profilePst;
            FolderPath = folderPath;
            Unid = nsfLnUin;
        }

        public ExportItemNsf(string schema, string type, string extension, string uri, string name, string path,
            string nsfLnUin, string connectorTypeUid)
            : base(schema, type, uri, name, path, connectorTypeUid, "Extension=" + extension, "Unid=" + nsfLnUin)
        {
            ProfilePst = "";
            FolderPath = "";
            Unid = nsfLnUin;
        }

        public string ProfilePst { get; private set; }
        public string FolderPath { get; private set; }
        public string Unid { get; private set; }
    }
}
