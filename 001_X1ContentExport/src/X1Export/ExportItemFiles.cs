using System;
using System.Globalization;

namespace X1Export
{
    /// <summary>
    /// A file or folder row, exported by FilesExporter.
    /// </summary>
    public class ExportItemFiles : ExportItem
    {
        public ExportItemFiles(string schema, string type, string extension, string lastModifiedTime, string uri,
            string name, string path, string connectorTypeUid)
            : base(schema, type, uri, name, path, connectorTypeUid,
                "Extension=" + extension, "LastModifiedTime=" + lastModifiedTime)
        {
            Extension = extension;
            // An empty or unreadable time leaves a new export folder at the time it is made.
            DateTime time;
            if (!DateTime.TryParse(lastModifiedTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                time = DateTime.Now;
            }
            LastModifiedTime = time;
        }

        public string Extension { get; private set; }
        public DateTime LastModifiedTime { get; private set; }
    }
}
