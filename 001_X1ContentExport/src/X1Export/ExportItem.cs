using System.Linq;

namespace X1Export
{
    /// <summary>
    /// One row of a results file: the item an exporter copies, and, once it fails, where it stood
    /// in the list and why. Two rows are equal when they are of the same kind and hold the same
    /// values, so a row repeated in a results file is exported once.
    /// </summary>
    public class ExportItem
    {
        private readonly string row;

        protected ExportItem(string schema, string type, string uri, string name, string path, string connectorTypeUid,
            params string[] otherValues)
        {
            Schema = schema;
            Type = type;
            Uri = uri;
            Name = name;
            Path = path;
            row = string.Join(", ", new string[] { "Schema=" + schema, "Type=" + type, "Uri=" + uri, "Name=" + name,
                "Path=" + path, "ConnectorTypeUid=" + connectorTypeUid }.Concat(otherValues));
        }

        public string Schema { get; private set; }
        public string Type { get; private set; }
        public string Uri { get; private set; }
        public string Name { get; set; }
        public string Path { get; private set; }

        /// <summary>
        /// Set for the failed-operations log: the results file, the 1-based position in it and the cause.
        /// </summary>
        public string MetadataFile { get; set; }
        public int Position { get; set; }
        public string FailureDesc { get; set; }

        /// <summary>
        /// The row as read from the results file, for the log.
        /// </summary>
        public override string ToString()
        {
            return row;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && row == ((ExportItem)obj).row;
        }

        public override int GetHashCode()
        {
            return row.GetHashCode();
        }
    }
}
