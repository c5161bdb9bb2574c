// Stand-in for the Lotus Notes / Domino COM classes (namespace Domino) that X1Export's NsfExporter
// and ClientNsfExporter use: a session, databases, views (folders) and documents held in memory.
// A database copy also leaves its file on disk, as the exporters look for that file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Domino
{
    public class NotesSession
    {
        // Databases by "server!file", shared by every session of the process.
        private static readonly Dictionary<string, NotesDatabase> databases = new Dictionary<string, NotesDatabase>(StringComparer.OrdinalIgnoreCase);

        private bool initialized;

        /// <summary>
        /// The password is ignored here and the call always succeeds, whereas Domino's Initialize
        /// uses it to unlock the user ID.
        /// </summary>
        public void Initialize(string password)
        {
            initialized = true;
        }

        public NotesDatabase GetDatabase(string server, string dbfile, object createOnFail)
        {
            if (!initialized)
                throw new InvalidOperationException("Notes error: the session is not initialized");
            return Open(server, dbfile);
        }

        internal static NotesDatabase Open(string server, string dbfile)
        {
            lock (databases)
            {
                NotesDatabase db;
                if (!databases.TryGetValue(server + "!" + dbfile, out db))
                {
                    db = new NotesDatabase();
                    databases.Add(server + "!" + dbfile, db);
                }
                return db;
            }
        }
    }

    public class NotesSessionClass : NotesSession
    {
    }

    public class NotesDatabase
    {
        internal readonly Dictionary<string, NotesDocument> documents = new Dictionary<string, NotesDocument>();
        internal readonly Dictionary<string, NotesView> views = new Dictionary<string, NotesView>();

        // A new database with this one's views and folders but no documents.
        public NotesDatabase CreateCopy(string server, string dbfile, object maxsize)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbfile)));
            File.WriteAllBytes(dbfile, new byte[0]);
            NotesDatabase copy = NotesSession.Open(server, dbfile);
            copy.documents.Clear();
            copy.views.Clear();
            foreach (NotesView view in views.Values)
            {
                copy.views.Add(view.Name, new NotesView(view.Name, view.IsFolder));
            }
            return copy;
        }

        /// <summary>
        /// An unknown id gives null in this stub, whereas Domino raises an error.
        /// </summary>
        public NotesDocument GetDocumentByUNID(string unid)
        {
            NotesDocument doc;
            documents.TryGetValue(unid, out doc);
            return doc;
        }

        public NotesView GetView(string name)
        {
            NotesView view;
            views.TryGetValue(name, out view);
            return view;
        }
    }

    public class NotesView
    {
        internal readonly List<NotesDocument> entries = new List<NotesDocument>();
        internal NotesView(string name, bool isFolder)
        {
            Name = name;
            IsFolder = isFolder;
        }

        public string Name { get; private set; }
        public bool IsFolder { get; private set; }

        public NotesDocument GetFirstDocument()
        {
            return entries.Count > 0 ? entries[0].AccessedFrom(this) : null;
        }

        public NotesDocument GetNextDocument(NotesDocument doc)
        {
            int next = entries.FindIndex(d => d.UniversalID == doc.UniversalID) + 1;
            return next > 0 && next < entries.Count ? entries[next].AccessedFrom(this) : null;
        }
    }

    public class NotesDocument
    {
        private readonly NotesDatabase database;

        internal NotesDocument(NotesDatabase database, string universalID)
        {
            this.database = database;
            UniversalID = universalID;
        }

        public string UniversalID { get; private set; }

        // The view the document was reached through; none when it was fetched by its id.
        public NotesView ParentView { get; private set; }

        internal NotesDocument AccessedFrom(NotesView view)
        {
            NotesDocument doc = new NotesDocument(database, UniversalID);
            doc.ParentView = view;
            return doc;
        }

        public NotesDocument CopyToDatabase(NotesDatabase target)
        {
            NotesDocument copy = new NotesDocument(target, UniversalID);
            target.documents[UniversalID] = copy;
            return copy;
        }

        public void PutInFolder(string name, object createOnFail)
        {
            NotesView folder = database.GetView(name);
            if (folder == null)
            {
                if (!Convert.ToBoolean(createOnFail))
                    throw new ArgumentException("Notes error: Folder " + name + " not found");
                folder = new NotesView(name, true);
                database.views.Add(name, folder);
            }
            if (!folder.entries.Exists(d => d.UniversalID == UniversalID))
                folder.entries.Add(this);
        }
    }
}
