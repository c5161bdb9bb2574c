// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): folder collections,
// folders and their item collections, held in memory. Indexes start at 1 as in Outlook.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class Folders
    {
        private readonly List<MAPIFolder> list = new List<MAPIFolder>();
        private readonly MAPIFolder owner;

        internal Folders(MAPIFolder owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return list.Count; }
        }

        // A 1-based index or a folder name.
        public MAPIFolder this[object index]
        {
            get
            {
                if (index is string)
                {
                    MAPIFolder named = list.Find(f => f.Name == (string)index);
                    if (named == null)
                        throw new ArgumentException("No folder named " + index);
                    return named;
                }
                return list[Convert.ToInt32(index) - 1];
            }
        }

        /// <summary>
        /// The type must be given here, whereas Outlook leaves it optional and then uses the parent
        /// folder's item type.
        /// </summary>
        public MAPIFolder Add(string name, object type)
        {
            if (list.Exists(f => f.Name == name))
                throw new InvalidOperationException("A folder named " + name + " already exists.");
            OlItemType itemType = OlItemType.olMailItem;
            switch ((OlDefaultFolders)type)
            {
                case OlDefaultFolders.olFolderCalendar: itemType = OlItemType.olAppointmentItem; break;
                case OlDefaultFolders.olFolderContacts: itemType = OlItemType.olContactItem; break;
                case OlDefaultFolders.olFolderTasks: itemType = OlItemType.olTaskItem; break;
                case OlDefaultFolders.olFolderJournal: itemType = OlItemType.olJournalItem; break;
                case OlDefaultFolders.olFolderNotes: itemType = OlItemType.olNoteItem; break;
                case OlDefaultFolders.olPublicFoldersAllPublicFolders: itemType = OlItemType.olPostItem; break;
            }
            MAPIFolder folder = new MAPIFolder(name, owner, owner.StoreID, itemType);
            list.Add(folder);
            return folder;
        }

        internal bool Contains(MAPIFolder folder)
        {
            return list.Contains(folder);
        }

        internal void Append(MAPIFolder folder)
        {
            list.Add(folder);
        }

        internal bool Remove(MAPIFolder folder)
        {
            return list.Remove(folder);
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder(string name, object parent, string storeID, OlItemType defaultItemType)
        {
            Name = name;
            Parent = parent;
            StoreID = storeID;
            DefaultItemType = defaultItemType;
            Folders = new Folders(this);
            Items = new Items(this);
        }

        public string Name { get; set; }
        // The parent folder, or the NameSpace for the top folder of a store.
        public object Parent { get; private set; }
        public string StoreID { get; private set; }
        public OlItemType DefaultItemType { get; private set; }
        public Folders Folders { get; private set; }
        public Items Items { get; private set; }

        // The item with this entry id in this folder or below it.
        internal object Find(string entryID)
        {
            for (int i = 1; i <= Items.Count; i++)
            {
                if (((OutlookItem)Items[i]).EntryID == entryID)
                    return Items[i];
            }
            for (int i = 1; i <= Folders.Count; i++)
            {
                object item = Folders[i].Find(entryID);
                if (item != null)
                    return item;
            }
            return null;
        }
    }

    public class Items
    {
        private readonly List<OutlookItem> list = new List<OutlookItem>();
        private readonly MAPIFolder folder;

        internal Items(MAPIFolder folder)
        {
            this.folder = folder;
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Only numeric indexes work here, whereas Outlook also accepts a string matched against
        /// the item's default property, such as Subject.
        /// </summary>
        public object this[object index]
        {
            get { return list[Convert.ToInt32(index) - 1]; }
        }

        // A new item of the given OlItemType (as a number) for this folder; it is in the folder once saved.
        public object Add(object type)
        {
            // A missing type converts to 0 and gives a mail item, whereas Outlook then uses the
            // folder's default item type.
            OutlookItem item;
            switch ((OlItemType)Convert.ToInt32(type))
            {
                case OlItemType.olAppointmentItem: item = new AppointmentItem(); break;
                case OlItemType.olContactItem: item = new ContactItem(); break;
                case OlItemType.olDistributionListItem: item = new DistListItem(); break;
                case OlItemType.olJournalItem: item = new JournalItem(); break;
                case OlItemType.olNoteItem: item = new NoteItem(); break;
                case OlItemType.olPostItem: item = new PostItem(); break;
                case OlItemType.olTaskItem: item = new TaskItem(); break;
                default: item = new MailItem(); break;
            }
            item.Parent = folder;
            return item;
        }

        internal bool Contains(OutlookItem item)
        {
            return list.Contains(item);
        }

        internal void Append(OutlookItem item)
        {
            list.Add(item);
        }

        internal void Remove(OutlookItem item)
        {
            list.Remove(item);
        }
    }
}
