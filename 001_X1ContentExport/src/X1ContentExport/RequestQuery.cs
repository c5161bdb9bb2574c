using System.Net;

namespace X1ContentExport
{
    /// <summary>
    /// The values of one request to the listener, read from its query string
    /// ("cmd=export&amp;x1server=...&amp;metadata_path=..."). A value that is not given is empty.
    /// </summary>
    public class RequestQuery
    {
        public RequestQuery(string query)
        {
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                {
                    continue;
                }
                string key = pair.Substring(0, eq);
                string value = pair.Substring(eq + 1);
                switch (key)
                {
                    case "cmd": Cmd = WebUtility.UrlDecode(value); break;
                    case "x1server": X1Server = WebUtility.UrlDecode(value); break;
                    case "search": Search = WebUtility.UrlDecode(value); break;
                    // The term comes already encoded piece by piece and goes into the server URL
                    // as it is, so it is kept encoded.
                    case "term": Term = value; break;
                    case "metadata_path": MetadataPath = WebUtility.UrlDecode(value); break;
                    case "export_path": ExportPath = WebUtility.UrlDecode(value); break;
                    case "user": User = WebUtility.UrlDecode(value); break;
                    case "password": Password = WebUtility.UrlDecode(value); break;
                    case "domain": Domain = WebUtility.UrlDecode(value); break;
                    case "connectorUID": ConnectorUID = WebUtility.UrlDecode(value); break;
                    case "schema": Schema = WebUtility.UrlDecode(value); break;
                }
            }
        }

        public string Cmd { get; private set; } = "";
        public string X1Server { get; private set; } = "";
        public string Search { get; private set; } = "";
        public string Term { get; private set; } = "";
        public string MetadataPath { get; private set; } = "";
        public string ExportPath { get; private set; } = "";
        public string User { get; private set; } = "";
        public string Password { get; private set; } = "";
        public string Domain { get; private set; } = "";
        public string ConnectorUID { get; private set; } = "";
        public string Schema { get; private set; } = "";

        /// <summary>
        /// The connector as a number; 0 when connectorUID is not one number (e.g. a list "1,111313").
        /// </summary>
        public int ConnectorUIDInt
        {
            get
            {
                int uid;
                return int.TryParse(ConnectorUID, out uid) ? uid : 0;
            }
        }
    }
}
