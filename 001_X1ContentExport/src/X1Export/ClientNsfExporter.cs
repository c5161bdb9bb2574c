/*
 * Copies Notes documents into local database files through a client Notes session that needs the
 * user's password. The constructor reads the key file name from notes.ini, asks for the password
 * through a dialog that RunningExport shows on the UI thread, and retries Initialize until the
 * password works or the user cancels. Export opens each item's source database from the
 * "server!path" in ProfilePst. It creates or reuses a copy with the same file name in targetDir,
 * copies the document and files it into a folder. Failures are recorded per item, and progress is
 * reported after every item. Destroy releases the COM handles and clears the shared singleton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.IO;

using X1ContentExport;
namespace X1Export
{
    class ClientNsfExporter : Exporter
    {
        Domino.NotesSession m_lotusNotesSession;
        Domino.NotesDatabase m_sourceDatabase = null;
        Domino.NotesDatabase m_destinationDatabase = null;
        /// <summary>
        /// Static because GetInstance stores it before the private constructor runs, and the
        /// constructor uses it to show the password dialog.
        /// </summary>
        private static RunningExport m_runningExport;

        /// <summary>
        /// Double-checked locking: runningExport is used only when the instance is first created,
        /// and later calls ignore it and return the stored instance.
        /// </summary>
        public static Exporter GetInstance( ref RunningExport runningExport )
        {
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        m_runningExport = runningExport;
                        _instance = new ClientNsfExporter();
                    }
                }
            }
            return _instance;
        }

        string m_lotusClientPassword = "";
        private ClientNsfExporter()
        {
            m_lotusNotesSession = new Domino.NotesSessionClass();

            // get keyFileName from notes.ini
            string appdata = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // notes.ini is looked for only under LocalApplicationData\Lotus\Notes\Data.
            appdata = Path.Combine(appdata, "Lotus\\Notes\\Data");
            string keyFileName = "";
            if (System.IO.File.Exists(appdata + Path.DirectorySeparatorChar + "notes.ini"))
            {
                // The file is read only when notes.ini exists; if it is absent, the key file
                // name stays empty.
                using (StreamReader reader = new StreamReader(appdata + Path.DirectorySeparatorChar + "notes.ini"))
                {
                    string content;
                    while ((content = reader.ReadLine()) != null) 
                    {
                        // The first line with this case-sensitive prefix wins; for example
                        // "KeyFilename=a.id" gives keyFileName "a.id".
                        if (content.StartsWith("KeyFilename="))
                        {
                            keyFileName = content.Substring(content.IndexOf('=') + 1);
                            break;
                        }
                    }
                }
            }

            // Dispatcher.Invoke blocks until the dialog returns, so the static LnPassword read
            // next already holds whatever the user entered.
            if (RunningExport.LnPassword == null || RunningExport.LnPassword == "")
            {
                // show password dialog
                m_runningExport.Dispatcher.Invoke(DispatcherPriority.Normal, new RunningExport.LNPasswordDialogDelegate(m_runningExport.ShowLNPasswordDialog), keyFileName);
            }
            m_lotusClientPassword = RunningExport.LnPassword;

            if (m_lotusClientPassword == null || m_lotusClientPassword == "")
            {
                // An empty password after the dialog is treated as a cancelled prompt, and no
                // session is created.
                throw new Exception("The prompt for password was aborted by user");
            }

            // Retries Initialize until it succeeds. Only an error whose text contains "Notes
            // error: Wrong Password" re-prompts, with WrongPassword set for the dialog. Any other
            // error is rethrown from the constructor.
            while (true)
            {
                try
                {
                    m_lotusNotesSession.Initialize(m_lotusClientPassword);
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("Notes error: Wrong Password"))
                    {
                        RunningExport.WrongPassword = true;
                        m_runningExport.Dispatcher.Invoke(DispatcherPriority.Normal, new RunningExport.LNPasswordDialogDelegate(m_runningExport.ShowLNPasswordDialog), keyFileName);

                        m_lotusClientPassword = RunningExport.LnPassword;
                        if (m_lotusClientPassword == null || m_lotusClientPassword == "")
                        {
                            throw new Exception("The prompt for password was aborted by user");
                        }
                    }
                    else
                    {
                        throw;
                    }
                    // Loops back to try Initialize again with the newly entered password.
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// This overload does nothing for this exporter; all work happens in the list-based Export.
        /// </summary>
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

            // The foreach casts every element to ExportItemNsf, so the list must contain only that
            // subtype.
            foreach (ExportItemNsf exportItem in exportItems)
            {
                // Checked before each item; returning here skips the final "Completed." status.
                if (Shutdown.m_shutdown)
                {
                    return;
                }

                count++;

                string unid = exportItem.Unid;

                // ./mail/abc.nsf
                string uriPath = exportItem.ProfilePst.Substring(exportItem.ProfilePst.IndexOf('!') + 1);

                string serverName = exportItem.ProfilePst.Substring(0, exportItem.ProfilePst.IndexOf('!'));

                try
                {
                    m_sourceDatabase = m_lotusNotesSession.GetDatabase(serverName, uriPath, false);

                    string notesFullPath = targetDir.EndsWith("\\") ? targetDir : targetDir + Path.DirectorySeparatorChar;
                    // Only the file name after the last slash or backslash is kept. For example,
                    // targetDir "C:\out" with "mail/abc.nsf" gives "C:\out\abc.nsf", so sources
                    // with the same file name end up in one local file.
                    notesFullPath += uriPath.Substring(uriPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);

                    if (!File.Exists(notesFullPath))
                    {
                        // The empty server name makes the copy local; this happens only for the
                        // first item that targets this file.
                        m_destinationDatabase = m_sourceDatabase.CreateCopy("", notesFullPath, 2);
                    }
                    else
                    {
                        // Later items whose source has the same file name are added to the
                        // existing local copy.
                        m_destinationDatabase = m_lotusNotesSession.GetDatabase("", notesFullPath, false );
                    }

                    sourceDocument = m_sourceDatabase.GetDocumentByUNID(unid);
                    if (sourceDocument == null)
                        throw new Exception("Failed to retrieve NotesDocument based on its Unid = " + unid);

                    // get the view name of file folders or user-created mail folders
                    Domino.NotesView parentView = sourceDocument.ParentView;
                    string folderName = "";
                    if (parentView != null && parentView.IsFolder)
                    {
                        folderName = parentView.Name;
                    }

                    Domino.NotesDocument destinationDocument = sourceDocument.CopyToDatabase(m_destinationDatabase);


                    // A non-empty FolderPath on the item overrides the source's folder. "People",
                    // "Sent" and "Drafts" are never put in a folder. "JunkMail" and "Inbox" become
                    // "($JunkMail)" and "($Inbox)" with createonfail false, and any other name is
                    // created if missing.
                    if (exportItem.FolderPath != "")
                    {
                        if( exportItem.FolderPath != "People" && exportItem.FolderPath != "Sent" && exportItem.FolderPath != "Drafts")
                        {
                           if (exportItem.FolderPath == "JunkMail" || exportItem.FolderPath == "Inbox")
                            {
                                string folderPath = "($" + exportItem.FolderPath + ")";
                                destinationDocument.PutInFolder(folderPath, false);
                            }
                           else
                               destinationDocument.PutInFolder(exportItem.FolderPath, true);
                        }
                    }
                    else if (folderName != null && folderName != "")
                    {
                        // Used only when the item carries no FolderPath and the source document's
                        // parent view is a folder.
                        destinationDocument.PutInFolder(folderName, true);
                    }

                }
                catch (Exception ex)
                {
                    // Position records the 1-based index of the failed item, so the result can
                    // point back to it; processing continues with the next item.
                    exportItem.Position = count;
                    exportResult.Add(exportItem, ex.Message);
                }

                progressContext.UpdateProgress(count);

                // Integer truncation: item 3 of 8 gives 37.5, shown as "37% Complete.".
                double percentComplete = count / (double)exportItemsCount * 100;

                progressContext.UpdateStatus((int)percentComplete + "% Complete.");

                // Released on every iteration, including after a failure, and then nulled so
                // Destroy does not release the same handles again.
                if (m_sourceDatabase != null)
                {
                    // Attempt to close lotus notes handle
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_sourceDatabase);
                }
                if (m_destinationDatabase != null)
                {
                    // Attempt to close lotus notes handle
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_destinationDatabase);
                }

                m_sourceDatabase = null;
                m_destinationDatabase = null;
            }

            progressContext.UpdateStatus("Completed.");
        }

        public override Type GetExporterType() { return Type.NOTES; }

        /// <summary>
        /// Must run before a new ClientNsfExporter can be built, because it clears the shared
        /// _instance. Forcing a collection and waiting for finalizers lets the released COM
        /// wrappers go away before the call returns.
        /// </summary>
        public override void Destroy()
        {
            if (m_sourceDatabase != null)
            {
                // Attempt to close lotus notes handle
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_sourceDatabase);
            }

            if ( m_destinationDatabase != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_destinationDatabase);
            }


            if (m_lotusNotesSession != null)
            {
                // Release lotus api
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_lotusNotesSession);
            }

            m_sourceDatabase = null;
            m_destinationDatabase = null;
            m_lotusNotesSession = null;
            _instance = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
}
