namespace X1Export
{
    /// <summary>
    /// An Outlook item row: from a PST on the server (PstExporter) or from an Outlook profile
    /// (ClientPstExporter). Values a results file does not give are empty, never null.
    /// </summary>
    public class ExportItemPst : ExportItem
    {
        /// <summary>
        /// Server PST row. It has no folder path column, so the item's folder is looked up and
        /// made under its folder name.
        /// </summary>
        public ExportItemPst(string schema, string type, string extension, string uri, string name, string path,
            string exchType, string exchSource, string exchEid, string exchFolderName, string connectorTypeUid)
            : this(schema, type, extension, uri, name, path, exchType, exchSource, exchEid, "", exchFolderName,
                exchFolderName, "", connectorTypeUid)
        {
        }

        /// <summary>
        /// Outlook profile row: the item is found by its entry id and store id in profile ProfilePst.
        /// </summary>
        public ExportItemPst(string schema, string type, string extension, string exchType, string exchSource,
            string exchEid, string exchSid, string path, string exchFolderName, string exchFolderPath,
            string profilePst, string connectorTypeUid)
            : this(schema, type, extension, "", "", path, exchType, exchSource, exchEid, exchSid, exchFolderName,
                exchFolderPath, profilePst, connectorTypeUid)
        {
        }

        private ExportItemPst(string schema, string type, string extension, string uri, string name, string path,
            string exchType, string exchSource, string exchEid, string exchSid, string exchFolderName,
            string exchFolderPath, string profilePst, string connectorTypeUid)
            : base(schema, type, uri, name, path, connectorTypeUid, "Extension=" + extension, "ExchType=" + exchType,
                "ExchSource=" + exchSource, "Eid=" + exchEid, "Sid=" + exchSid, "ExchFolderName=" + exchFolderName,
                "ExchFolderPath=" + exchFolderPath, "ProfilePst=" + profilePst)
        {
            ExchType = exchType;
            ExchSource = exchSource;
            Eid = exchEid;
            Sid = exchSid;
            ExchFolderName = exchFolderName;
            ExchFolderPath = exchFolderPath;
            ProfilePst = profilePst;
        }

        public string ExchType { get; private set; }
        public string ExchSource { get; private set; }
        public string Eid { get; private set; }
        public string Sid { get; private set; }
        public string ExchFolderName { get; private set; }
        public string ExchFolderPath { get; private set; }
        public string ProfilePst { get; private set; }
    }
}
