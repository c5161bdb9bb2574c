// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the application,
// its MAPI namespace with logons and stores, and the enums X1Export's PstExporter and
// ClientPstExporter use. Stores live in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlFlagStatus { olNoFlag, olFlagComplete }

    public enum OlStoreType { olStoreUnicode }

    public enum OlDefaultFolders
    {
        olFolderInbox, olFolderCalendar, olFolderContacts, olFolderTasks, olFolderJournal, olFolderNotes,
        olFolderDeletedItems, olFolderDrafts, olFolderOutbox, olPublicFoldersAllPublicFolders
    }

    // Numbered as the numbers callers pass to Items.Add.
    public enum OlItemType
    {
        olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olDistributionListItem = 3,
        olJournalItem = 5, olNoteItem = 7, olPostItem = 8, olTaskItem = 9
    }

    public class Application
    {
        private readonly NameSpace mapi = new NameSpace();

        /// <summary>
        /// The type is not checked here; Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return mapi;
        }

        /// <summary>
        /// Only drops the open stores, whereas Outlook's Quit closes the application.
        /// </summary>
        public void Quit()
        {
            mapi.Logoff();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class NameSpace
    {
        // Store files by full path, so a store removed and added again keeps its folders and items.
        private static readonly Dictionary<string, MAPIFolder> storeFiles = new Dictionary<string, MAPIFolder>(StringComparer.OrdinalIgnoreCase);
        // The stores each profile has open.
        private static readonly Dictionary<string, Folders> profiles = new Dictionary<string, Folders>();

        private Folders stores = new Folders(null);

        public Folders Folders
        {
            get { return stores; }
        }

        /// <summary>
        /// The password and showDialog are ignored here, whereas Outlook can show its profile
        /// dialog.
        /// </summary>
        public void Logon(object profile, object password, object showDialog, object newSession)
        {
            string name = (string)profile ?? "";
            lock (profiles)
            {
                if (!profiles.TryGetValue(name, out stores))
                {
                    stores = new Folders(null);
                    profiles.Add(name, stores);
                }
            }
        }

        public void Logoff()
        {
            stores = new Folders(null);
        }

        /// <summary>
        /// No file is written here, whereas Outlook creates a new .pst at the path when none
        /// exists.
        /// </summary>
        public void AddStore(object store)
        {
            string path = Path.GetFullPath((string)store);
            MAPIFolder root;
            lock (storeFiles)
            {
                if (!storeFiles.TryGetValue(path, out root))
                {
                    root = new MAPIFolder(Path.GetFileNameWithoutExtension(path), this, Guid.NewGuid().ToString("N").ToUpperInvariant(), OlItemType.olMailItem);
                    storeFiles.Add(path, root);
                }
            }
            if (!stores.Contains(root))
                stores.Append(root);
        }

        public void AddStoreEx(object store, OlStoreType type)
        {
            AddStore(store);
        }

        public void RemoveStore(MAPIFolder folder)
        {
            if (!stores.Remove(folder))
                throw new ArgumentException("The folder is not the top folder of an open store.");
        }

        public object GetItemFromID(string entryIDItem, object entryIDStore)
        {
            for (int i = 1; i <= stores.Count; i++)
            {
                MAPIFolder root = stores[i];
                if (entryIDStore != null && (string)entryIDStore != root.StoreID)
                    continue;
                object item = root.Find(entryIDItem);
                if (item != null)
                    return item;
            }
            throw new InvalidOperationException("The item with entry id " + entryIDItem + " was not found.");
        }
    }
}
