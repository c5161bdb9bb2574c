// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the item kinds
// (mail, meeting, appointment, contact, task, distribution list, document, journal, note, post),
// their attachments and address entries, held in memory.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    // What every item kind does: copy, move, delete and save within the in-memory folders.
    public abstract class OutlookItem
    {
        public string EntryID { get; private set; } = Guid.NewGuid().ToString("N").ToUpperInvariant();
        public object Parent { get; internal set; }

        // A copy in the same folder, with its own entry id.
        public object Copy()
        {
            OutlookItem copy = (OutlookItem)MemberwiseClone();
            copy.EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            copy.Save();
            return copy;
        }

        public object Move(MAPIFolder destFolder)
        {
            Delete();
            Parent = destFolder;
            Save();
            return this;
        }

        public void Delete()
        {
            MAPIFolder folder = Parent as MAPIFolder;
            if (folder != null)
                folder.Items.Remove(this);
        }

        // Puts a new item into its folder; a saved item is already there.
        public void Save()
        {
            MAPIFolder folder = Parent as MAPIFolder;
            if (folder != null && !folder.Items.Contains(this))
                folder.Items.Append(this);
        }
    }

    public abstract class OutlookItemWithAttachments : OutlookItem
    {
        public string Subject { get; set; }
        public Attachments Attachments { get; } = new Attachments();
    }

    public class MailItem : OutlookItemWithAttachments
    {
        public OlFlagStatus FlagStatus { get; set; }
        public bool Sent { get; set; }
    }

    public class MeetingItem : OutlookItemWithAttachments { }

    public class AppointmentItem : OutlookItemWithAttachments { }

    public class ContactItem : OutlookItemWithAttachments
    {
        public string BusinessAddress { get; set; }
        public string NickName { get; set; }
    }

    public class TaskItem : OutlookItemWithAttachments { }

    public class DistListItem : OutlookItem { }

    public class DocumentItem : OutlookItem { }

    public class JournalItem : OutlookItem { }

    public class NoteItem : OutlookItem { }

    public class PostItem : OutlookItem
    {
        public string MessageClass { get; set; } = "IPM.Post";
    }

    public class Attachments
    {
        private readonly List<Attachment> list = new List<Attachment>();

        public int Count
        {
            get { return list.Count; }
        }

        public Attachment this[object index]
        {
            get { return list[Convert.ToInt32(index) - 1]; }
        }
    }

    public class Attachment
    {
        public string FileName { get; set; }
        public string PathName { get; set; }
    }

    public class AddressEntry
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }
}
