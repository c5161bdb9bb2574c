/*
 * Copies Notes documents into local database files through a session initialised with an empty
 * password. Export takes each document's UNID from the last segment of Uri and the database path
 * from Path, and works these out again for attachment items. It copies into targetDir while
 * keeping the source's relative folder. It decides folder placement from the document's parent
 * folder, or from whether the document appears in the $Inbox view. Failures are recorded per item
 * and progress is reported after each one. Destroy releases the session and clears the shared
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using X1ContentExport;
namespace X1Export
{
    class NsfExporter : Exporter
    {
        Domino.NotesSession m_lotusNotesSession;
        Domino.NotesDatabase m_sourceDatabase = null;
        Domino.NotesDatabase m_destinationDatabase = null;

        /// <summary>
        /// Double-checked locking over the _instance field shared by all exporters.
        /// </summary>
        public static Exporter GetInstance()
        {
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new NsfExporter();
                    }
                }
            }
            return _instance;
        }

        string m_lotusClientPassword = "";
        private NsfExporter()
        {
            m_lotusNotesSession = new Domino.NotesSessionClass();
            // Initialised with an empty password, with no prompt or retry, unlike the client
            // exporter.
            m_lotusNotesSession.Initialize(m_lotusClientPassword);
        }

        public override void Export(string name, string path, string uri, string eid, string targetDir)
        {
        }

        /// <summary>
        /// Exports items using Lotus API.
        /// </summary>
        public override void Export(IProgressContext progressContext,
            List<ExportItem> exportItems, string targetDir, ref ExportResult exportResult)
        {
            Domino.NotesDocument sourceDocument = null;
            int exportItemsCount = exportItems.Count;
            int count = 0;

            foreach (ExportItem exportItem in exportItems)
            {
                if (Shutdown.m_shutdown)
                {
                    return;
                }

                count++;

                // Text after the last '/' of Uri; for example
                // ".../abc.nsf/7366fa3544aa0a3b652578cf002d18aa" gives that 32-character UNID.
                string unid = exportItem.Uri.Substring(exportItem.Uri.LastIndexOf('/') + 1);
                string uriPath = exportItem.Path;

                // Workaround for attachment export case. For attachment export case 
                // Connector is returning path with AttachmentName instead of Parent's docuemnt 
                // name following part is to get path Expected: "./mail/abc.nsf/7366fa3544aa0a3b652578cf002d18aa"
                // Got: "0/mail/abc.nsf/7366fa3544aa0a3b652578cf002d18aa/attachment1.txt"
                if (exportItem.Schema == "NsfMemoAttachments.10")
                {
                    // Drops the trailing attachment name, so the segment before it, the parent
                    // document's UNID, becomes unid.
                    string uriWithoutAttachment = exportItem.Uri.Substring(0, exportItem.Uri.LastIndexOf('/'));
                    unid = uriWithoutAttachment.Substring(uriWithoutAttachment.LastIndexOf('/') + 1);
                    // Keeps the part of Path before the UNID, less two more characters. Everything
                    // after its first "//" is then taken as the database path.
                    string headToken = exportItem.Path.Substring(0, exportItem.Path.IndexOf(unid) - 2);
                    // ./mail/abc.nsf
                    uriPath = headToken.Substring(headToken.IndexOf("//")+2);
                    // Forward slashes become backslashes, so the path uses Windows separators
                    // before it is opened and joined to targetDir.
                    uriPath = uriPath.Replace('/', '\\'); // ./mail\abc.nsf
                }               

                try
                {
                    // An empty server name opens the database locally.
                    m_sourceDatabase = m_lotusNotesSession.GetDatabase("", uriPath, false);

                    // Remove(0, 2) strips the leading "./", so the copy keeps the source's
                    // relative folder under targetDir. For example "./mail\abc.nsf" becomes
                    // targetDir + "\mail\abc.nsf", with exactly one separator between them.
                    string notesFullPath = (targetDir.EndsWith("\\") ? targetDir : targetDir + System.IO.Path.DirectorySeparatorChar) + uriPath.Remove(0, 2);
                    if (!System.IO.File.Exists(notesFullPath))
                    {
                        m_destinationDatabase = m_sourceDatabase.CreateCopy("", notesFullPath, 2);
                    }
                    else
                    {
                        // An existing local copy is reused, so several items from one database go
                        // into the same file.
                        m_destinationDatabase = m_lotusNotesSession.GetDatabase("", notesFullPath, false);
                    }

                    sourceDocument = m_sourceDatabase.GetDocumentByUNID(unid);
                    if (sourceDocument == null)
                        throw new Exception("Failed to retrieve NotesDocument based on its Unid = " + unid);

                    // handle items/files in the base folder, the items at the base folder don't have 
                    string inboxFolderName = "";
                    // Walks every document in the $Inbox view and compares UniversalID, so the
                    // cost grows with the size of the inbox. A match sets inboxFolderName, and the
                    // walk continues to the end.
                    Domino.NotesView inbox = m_sourceDatabase.GetView("$Inbox");
                    if (inbox != null)
                    {
                        Domino.NotesDocument doc = inbox.GetFirstDocument();
                        while (doc != null)
                        {
                            Console.WriteLine(doc.UniversalID);
                            if (doc.UniversalID == unid)
                            {
                                inboxFolderName = "$Inbox";
                            }
                            doc = inbox.GetNextDocument(doc);
                        }
                    }
                    // get the view name of file folders or user-created mail folders
                    Domino.NotesView parentView = sourceDocument.ParentView;
                    string folderName = "";
                    if (parentView != null && parentView.IsFolder)
                    {
                        folderName = parentView.Name;                        
                    }

                    Domino.NotesDocument destinationDocument = sourceDocument.CopyToDatabase(m_destinationDatabase);

                    /*
                     * source db: add documents to folders
                     */
                    if ((folderName != null) && (folderName != ""))
                    {
                        destinationDocument.PutInFolder(folderName, true);
                    }
                    else if (inboxFolderName != ""){
                        destinationDocument.PutInFolder(inboxFolderName, true);
                    }

                }
                catch (Exception ex)
                {
                    // Records the 1-based position and the message, then moves on to the next
                    // item.
                    exportItem.Position = count;
                    exportResult.Add(exportItem, ex.Message);
                }

                progressContext.UpdateProgress(count);

                // Truncated to a whole percent; for example 1 of 3 gives "33% Complete.".
                double percentComplete = count / (double)exportItemsCount * 100;

                progressContext.UpdateStatus((int)percentComplete + "% Complete.");
            }

            progressContext.UpdateStatus("Completed.");
        }

        public override Type GetExporterType() { return Type.NOTES; }

        /// <summary>
        /// Releases only the session and resets the shared _instance, so the next GetInstance
        /// builds and initialises a new session.
        /// </summary>
        public override void Destroy()
        {
            // Release lotus api
            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_lotusNotesSession);

            m_lotusNotesSession = null;
            _instance = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
