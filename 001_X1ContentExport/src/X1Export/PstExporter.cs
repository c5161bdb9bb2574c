/*
 * Exports a list of items into PST files through the Outlook COM object model. One lazily created
 * instance starts Outlook, logs on to its MAPI namespace once, and keeps both in static fields
 * until Destroy releases them. Export first records the store IDs already open. Then, for each
 * item, it either hands a .msg file to FilesExporter or opens the source and target PSTs as
 * stores, finds their root folders, finds or creates the destination folder, copies the item and
 * moves the copy there, and removes the stores again. A failure is recorded in exportResult
 * against that item, the loop goes on, and progress is reported after each item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using X1ContentExport;

namespace X1Export
{
    /// <summary>
    /// A singleton exporter: callers get it through GetInstance and must call Destroy to quit
    /// Outlook and let a later GetInstance start over.
    /// </summary>
    class PstExporter : Exporter
    {
        /// <summary>
        /// Outlook process object held in a static field; created in the constructor, quit and
        /// released in Destroy.
        /// </summary>
        static private Application m_outlookApp;
        /// <summary>
        /// MAPI namespace logged on in the constructor. Export uses it to open, find and remove PST
        /// stores and to fetch items by entry ID, so Export can only run between construction and
        /// Destroy.
        /// </summary>
        static private NameSpace m_outlookNS;

        /// <summary>
        /// Builds the instance on the first call with double-checked locking. The outer test avoids
        /// taking the lock once _instance is set. The inner test stops a second thread, which
        /// passed the outer test while the first was still constructing, from starting another
        /// Outlook session.
        /// </summary>
        public static Exporter GetInstance()
        {
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {                        
                        _instance = new PstExporter();
                    }
                }
            }
            return _instance;            
        }

        /// <summary>
        /// Starts Outlook and logs on to its MAPI namespace, retrying on failure. Each failed
        /// attempt is logged and followed by a five-second sleep, and the sixth consecutive failure
        /// throws. The worst case is therefore six attempts and about thirty seconds of sleeping
        /// before the caller sees the error.
        /// </summary>
        private PstExporter()
        {
            int recoveryAttempts = 0;
            bool initedSucc = false;

            while (!initedSucc)
            {
                try
                {
                    recoveryAttempts++;

                    m_outlookApp = new Microsoft.Office.Interop.Outlook.Application();
                    m_outlookNS = m_outlookApp.GetNamespace("MAPI");
                    // Logs on with an empty profile name and password, lets Outlook show its
                    // profile dialog if it needs one, and does not force a new session.
                    m_outlookNS.Logon("", "", true, false);
                }
                catch (System.Exception ex)
                {
                    Logger.Info("PstExporter : Failed instantiating new Outlook Application object. Attempt #" + recoveryAttempts.ToString());
                    // The sleep comes before the attempt check, so even the sixth failing attempt
                    // waits five seconds before throwing.
                    System.Threading.Thread.Sleep(5000); // give some time for windows to recover from whatever problem that happened.                    
                    if (recoveryAttempts > 5)
                    {
                        // Only the message of the last failure is carried into the new exception;
                        // its original type and stack trace are not kept.
                        throw new System.Exception("Failed instantiating PstExporter even after 5 times of recovery tries: " + ex.Message);
                    }
                    else
                    {
                        continue;
                    }
                }
                // Reached only when all three calls above returned, because the catch either
                // continues the loop or throws.
                initedSucc = true;
            }
        }

        public override void Export(string name, string path, string uri, string eid, string targetDir)
        {
        }

        /// <summary>
        /// Exports every entry of exportItems into a PST tree under targetDir, reports progress
        /// through progressContext and records per-item failures in exportResult. The foreach casts
        /// each element to ExportItemPst, so the list must hold only that type; a failed cast
        /// happens outside the per-item try and ends the whole export. An exception inside the
        /// per-item try does not stop the loop: the stores opened for that item are removed and the
        /// error is stored with the item's position.
        /// </summary>
        public override void Export(IProgressContext progressContext, List<ExportItem> exportItems, string targetDir, ref ExportResult exportResult)
        {
            // Store IDs of the stores open before the export starts. A top-level folder whose
            // StoreID is not in this list is treated as a store added by this export. Stores in
            // the list are not removed by the export.
            ArrayList existingStoreIds = new ArrayList();
            
            // save existing store ids for future work
            Folders folders = m_outlookNS.Folders;
            MAPIFolder folder = null;
            MAPIFolder destFolderPaneRootFolder = null;
            MAPIFolder destFolderPaneAccessedFolder = null;
            try
            {
                // Outlook collections are indexed from 1 to Count.
                for (int i = 1; i <= folders.Count; ++i)
                {
                    folder = folders[i];
                    existingStoreIds.Add(folder.StoreID);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Failed enumerating existing folders in outlook: " + ex.Message);
            }
            // The collection and the folder reference left from the loop are released; folder is
            // then cleared, because it is reused below to hold the source store's root.
            Marshal.ReleaseComObject(folders);
            Marshal.ReleaseComObject(folder);
            folder = null;

            // pos is the 1-based index of the item being exported. It drives the progress reports
            // and the Position recorded on failure.
            int pos = 0;
            ExportItemPst exportItem = null;
            int totalSize = exportItems.Count;
            foreach (ExportItemPst item in exportItems)
            {
                // A shutdown request is honoured only between items. The method then returns
                // without reporting "Completed.", and the results already added to exportResult
                // stay there.
                if (Shutdown.m_shutdown == true)
                {
                    destFolderPaneAccessedFolder = null;
                    folder = null;
                    destFolderPaneRootFolder = null;
                    folders = null;
                    return;
                }
                exportItem = item;
                ++pos;
                
                // These flags record which stores were added for this item, so the catch block
                // removes only those, and never a source store that was open before the export.
                bool srcStoreAdded = false, destStoreAdded = false;

                try
                {
                    // Drops the first two characters of Path and turns slashes into backslashes,
                    // giving the directory to mirror under targetDir. For example, a Path of
                    // "C:/mail/" gives \mail\. A Path shorter than two characters throws, and the
                    // item is recorded as failed.
                    string relativeDir = exportItem.Path.Remove(0, 2);
                    relativeDir = relativeDir.Replace('/', '\\');
                    // Path and Name are joined with no separator, so Path is expected to end with
                    // one.
                    string sourcePath = exportItem.Path + exportItem.Name;

                    // Lowercases the whole path and looks for ".msg" anywhere in it. A match sends
                    // the item to the file copier instead of through Outlook stores.
                    if (sourcePath.ToLower().IndexOf(".msg") != -1)
                    {
                        // When the named file is missing, the name is rebuilt from Uri: the text
                        // between the last '/' before Name's position in Uri and Name itself is
                        // prefixed to Name. For example, with Name "note.msg" and a Uri ending in
                        // "x/12_note.msg", the prefix is "12_" and Name becomes "12_note.msg". The
                        // item fails if Name does not occur in Uri or if it sits right after a
                        // '/', which leaves no prefix.
                        if (!File.Exists(sourcePath))
                        {
                            int iName = exportItem.Uri.IndexOf(exportItem.Name);
                            if (iName == -1)
                            {
                                throw new System.Exception("Outlook Msg File: " + sourcePath + " doesn't exists!");
                            }
                            int iStart = exportItem.Uri.LastIndexOf('/', iName);
                            if (iName - iStart <= 1)
                            {
                                throw new System.Exception("Outlook Msg File: " + sourcePath + " doesn't exists!");
                            }
                            // Name is changed on the export item itself, so the rebuilt name is
                            // what the later code and exportResult see.
                            exportItem.Name = exportItem.Uri.Substring(iStart + 1, iName - iStart - 1) + exportItem.Name;
                            if (!File.Exists(exportItem.Path + exportItem.Name))
                            {
                                throw new System.Exception("Outlook Msg File: " + exportItem.Path + exportItem.Name + " doesn't exists!");
                            }
                        }
                        ExportMsg(exportItem.Path, exportItem.Name, ref targetDir);
                        // Progress is updated here because the continue below skips the shared
                        // progress update at the end of the loop body.
                        progressContext.UpdateProgress(pos);
                        double percent = ((double)pos / (double)totalSize) * 100;
                        progressContext.UpdateStatus(((int)percent).ToString() + "% Complete.");
                        continue;
                    }

                    // Opens the source PST in the current profile. If the PST was already open
                    // before the export, no new top-level folder appears, and the search below
                    // falls back to matching by file path.
                    m_outlookNS.AddStore(sourcePath);
                    // Set only after AddStore returns, so a failing AddStore leaves nothing for
                    // the catch block to remove.
                    srcStoreAdded = true;

                    folders = m_outlookNS.Folders;
                    bool foundSourceStore = false;
                    // Scans the top-level folders from last to first. The first folder whose store
                    // was not open before the export is taken as the one just added. A folder
                    // whose store was already open is taken only if its decoded file path equals
                    // sourcePath.
                    for (int i = folders.Count; i >= 1; --i)
                    {
                        folder = folders[i];
                        if (StoreIdInList(folder.StoreID, existingStoreIds))
                        {
                            // Decodes a path from the store ID in the first layout and, if no file
                            // exists there, in the second. If neither names an existing file, an
                            // error is logged and the second result is still compared.
                            string storePath = GetStorePath(folder.StoreID, true);
                            if (!StorePathExists(storePath))
                            {
                                storePath = GetStorePath(folder.StoreID, false);
                                if (!StorePathExists(storePath))
                                {
                                    Logger.Error("GetStorePath could not resolve a valid store path for store with storeId = " + folder.StoreID + " and name=" + folder.Name);
                                }
                            }
                            // The path must match sourcePath, with forward slashes read as
                            // backslashes, exactly including case, for the store to be used.
                            if (storePath != sourcePath.Replace('/', '\\'))
                            {
                                continue;
                            }
                            else
                            {
                                foundSourceStore = true;
                                break;
                            }
                        }
                        else
                        {
                            foundSourceStore = true;
                            break;
                        }
                    }
                    // When a match was found, folder now holds the root of the source store. It
                    // must stay live, because its StoreID and Name are read and it is passed to
                    // RemoveStore later.
                    Marshal.ReleaseComObject(folders);

                    if (!foundSourceStore)
                    {
                        Marshal.ReleaseComObject(folder);
                        throw new System.Exception("Could not find the source PST store I've just added: " + folder.StoreID);
                    }

                    // Opens or creates the target PST at targetDir, then the mirrored directory,
                    // then the source file name. Items that come from the same source PST
                    // therefore go into the same target file. AddStore creates the file if it does
                    // not exist.
                    m_outlookNS.AddStore(targetDir + "\\" + relativeDir + exportItem.Name); // MS Outlook seems NOT to like forward slashes...
                    destStoreAdded = true;
                    folders = m_outlookNS.Folders;
                    bool foundDestStore = false;
                    // Same last-to-first search as for the source, except that an already-open
                    // store is matched only by its decoded path in the first layout, compared
                    // exactly with the target path as built above.
                    for (int i = folders.Count; i >= 1; --i)
                    {
                        destFolderPaneRootFolder = folders[i];
                        if (StoreIdInList(destFolderPaneRootFolder.StoreID, existingStoreIds))
                        {
                            string storePath = GetStorePath(destFolderPaneRootFolder.StoreID, true);
                            if (storePath != targetDir + "\\" + relativeDir + exportItem.Name)
                            {
                                continue;
                            }
                            else
                            {
                                foundDestStore = true;
                                break;
                            }
                        }
                        else
                        {
                            foundDestStore = true;
                            break;
                        }
                    }
                    Marshal.ReleaseComObject(folders);
                    if (!foundDestStore)
                    {
                        Marshal.ReleaseComObject(destFolderPaneRootFolder);
                        throw new System.Exception("could not find the destination PST store I've just added.");
                    }
                    // rename the local pst to the name we found in the exported pst
                    destFolderPaneRootFolder.Name = folder.Name;

                    // An item whose folder name is "Top of Personal Folders" goes straight into
                    // the target store's root. Otherwise its folder is looked up by name and path
                    // and created when missing.
                    if (exportItem.ExchFolderName == "Top of Personal Folders")
                    {
                        destFolderPaneAccessedFolder = destFolderPaneRootFolder;
                    }
                    else
                    {
                        MAPIFolder existingFolder = null;
                        // LookupFolder returns the first folder under the root whose name equals
                        // ExchFolderName and whose '/'-joined path from the root equals
                        // ExchFolderPath.
                        existingFolder = LookupFolder(ref destFolderPaneRootFolder, "", ref exportItem);

                        if (existingFolder == null)
                        {
                            // CreateFullSubFolderPath reuses the folders that already exist along
                            // ExchFolderPath, adds the missing ones and returns the deepest.
                            destFolderPaneAccessedFolder = CreateFullSubFolderPath(destFolderPaneRootFolder, exportItem.ExchFolderPath, exportItem.ExchSource, exportItem.Schema);
                        }
                        else
                        {
                            destFolderPaneAccessedFolder = existingFolder;
                        }
                    }

                    
                    // The item is opened from the source store by its entry ID; the StoreID of the
                    // matched source root tells Outlook which store to search.
                    object sourceItem = m_outlookNS.GetItemFromID(exportItem.Eid, folder.StoreID);
                    
                    if (sourceItem is MailItem) // see http://www.developer.com/net/net/article.php/3523586 for getting the type of an object either in .NET or in C#
                    {                        
                        MailItem mailItem = (MailItem)sourceItem;

                        // The duplicate test runs only for attachment exports, which are
                        // identified by either the schema string or the source string. Other mail
                        // items are copied even if an equal item is already in the destination.
                        if ((exportItem.Schema == "ExchAttachments.4") || (exportItem.ExchSource == "Pst Attachments"))
                        {
                            // here we need to check if the item has already been exported: 
                            if (ItemExistsInDestPstFolder(mailItem, destFolderPaneAccessedFolder))
                            {
                                // This early exit removes the stores and releases the folders
                                // itself, because continue skips the cleanup at the end of the try
                                // block and also the progress update after it.
                                Marshal.ReleaseComObject(mailItem);
                                // remove pst
                                if (!StoreIdInList(folder.StoreID, existingStoreIds))
                                {
                                    m_outlookNS.RemoveStore(folder);
                                }
                                m_outlookNS.RemoveStore(destFolderPaneRootFolder);
                                if (destFolderPaneAccessedFolder != destFolderPaneRootFolder)
                                {
                                    Marshal.ReleaseComObject(destFolderPaneAccessedFolder);
                                }
                                Marshal.ReleaseComObject(destFolderPaneRootFolder);
                                Marshal.ReleaseComObject(folder);
                                continue;
                            }
                        }

                        // A source item flagged complete is unflagged before Copy and flagged
                        // complete again afterwards. The moved copy is also set to complete, so
                        // both items end with the original status.
                        bool changeFlagToFlaggedAfterExport = false;
                        if (mailItem.FlagStatus == OlFlagStatus.olFlagComplete)
                        {
                            mailItem.FlagStatus = OlFlagStatus.olNoFlag;
                            changeFlagToFlaggedAfterExport = true;
                        }

                        // Copy makes a duplicate in the source folder, and Move takes that
                        // duplicate into the destination folder; the source item itself stays
                        // where it was.
                        MailItem mailItemCopy = (MailItem)mailItem.Copy();
                        MailItem movedMailItem = null;
                        try
                        {
                            OlItemType defaultFolderItemType = destFolderPaneAccessedFolder.DefaultItemType;
                            movedMailItem = (MailItem)mailItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            // If Move fails, the duplicate is deleted so the source PST is not
                            // left with an extra item, and the error goes on to the per-item
                            // catch.
                            mailItemCopy.Delete();
                            throw;
                        }

                        if (changeFlagToFlaggedAfterExport)
                        {
                            mailItem.FlagStatus = OlFlagStatus.olFlagComplete;
                            // A sent item is flagged through the moved reference directly.
                            // Otherwise the item is reopened by its EntryID from the destination
                            // store, and the flag is set on that fresh reference.
                            if (movedMailItem.Sent)
                            {
                                movedMailItem.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                            else
                            {
                                movedMailItem = (MailItem)m_outlookNS.GetItemFromID(movedMailItem.EntryID, destFolderPaneRootFolder.StoreID);
                                movedMailItem.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                        }

                        // Saves the moved item, including any flag change made above.
                        movedMailItem.Save();
                        
                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(mailItem);
                            Marshal.ReleaseComObject(mailItemCopy);
                            Marshal.ReleaseComObject(movedMailItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            // Release errors are logged and swallowed so that an item that was
                            // exported is not recorded as failed. An error on one release skips
                            // the releases after it.
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                                            
                    }
                    else if (sourceItem is MeetingItem)
                    {
                        // Meeting items are copied and moved like mail, but with no duplicate test
                        // and no flag handling.
                        Logger.Info("An object returned from GetItemFromId is MeetingItem");
                        Logger.Info("Exporting MeetingItem");

                        MeetingItem meetingItem = (MeetingItem)sourceItem;                        
                        MeetingItem meetingItemCopy = (MeetingItem)meetingItem.Copy();
                        MeetingItem movedMeetingItem = null;
                        try
                        {
                            movedMeetingItem = (MeetingItem)meetingItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            meetingItemCopy.Delete();
                            throw;
                        }
                        movedMeetingItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(meetingItem);
                            Marshal.ReleaseComObject(meetingItemCopy);
                            Marshal.ReleaseComObject(movedMeetingItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else if (sourceItem is AppointmentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is AppointmentItem.");
                        Logger.Info("Exporting AppointmentItem");

                        AppointmentItem appointmentItem = (AppointmentItem)sourceItem;
                        // Same attachment-export duplicate test as for mail, using the overload
                        // that takes any item as object.
                        if ((exportItem.Schema == "ExchAttachments.4") || (exportItem.ExchSource == "Pst Attachments"))
                        {
                            // here we need to check if the item has already been exported: 
                            if (ItemExistsInDestPstFolder(sourceItem, destFolderPaneAccessedFolder))
                            {

                                // Same early cleanup as in the mail branch, because continue
                                // bypasses the shared cleanup and the progress update.
                                Marshal.ReleaseComObject(sourceItem);
                                // remove pst
                                if (!StoreIdInList(folder.StoreID, existingStoreIds))
                                {
                                    m_outlookNS.RemoveStore(folder);
                                }
                                m_outlookNS.RemoveStore(destFolderPaneRootFolder);
                                if (destFolderPaneAccessedFolder != destFolderPaneRootFolder)
                                {
                                    Marshal.ReleaseComObject(destFolderPaneAccessedFolder);
                                }
                                Marshal.ReleaseComObject(destFolderPaneRootFolder);
                                Marshal.ReleaseComObject(folder);
                                continue;
                            }
                        }
                        
                        AppointmentItem appointmentItemCopy = null;
                        AppointmentItem movedAppointmentItem = null;
                        
                        MailItem mailItemCopy = null;
                        MailItem movedMailItem = null;
                        
                        // The type of the copy is checked rather than assumed: it is handled as
                        // either an AppointmentItem or a MailItem, and any other type ends the
                        // item with an error.
                        object copiedItem = appointmentItem.Copy();
                        
                        if (copiedItem is AppointmentItem)
                        {
                            appointmentItemCopy = (AppointmentItem)copiedItem;
                            try
                            {
                                movedAppointmentItem = (AppointmentItem)appointmentItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                appointmentItemCopy.Delete();
                                throw;
                            }
                            movedAppointmentItem.Save();
                            // Released directly. Unlike in the mail branch, an exception raised
                            // here reaches the per-item catch.
                            Marshal.ReleaseComObject(appointmentItemCopy);
                            Marshal.ReleaseComObject(movedAppointmentItem);
                        }
                        else if (copiedItem is MailItem)
                        {
                            mailItemCopy = (MailItem)copiedItem;
                            try
                            {
                                movedMailItem = (MailItem)mailItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                mailItemCopy.Delete();
                                throw;
                            }
                            movedMailItem.Save();
                            Marshal.ReleaseComObject(mailItemCopy);
                            Marshal.ReleaseComObject(movedMailItem);
                        }
                        else
                        {
                            throw new System.Exception("A copy of AppointmentItem is of different unrecognized outlook item type");
                        }

                        // The source appointment is released only after its copy has been moved
                        // and saved.
                        Marshal.ReleaseComObject(appointmentItem);
                    }
                    else if (sourceItem is ContactItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is ContactItem");
                        Logger.Info("Exporting ContactItem");

                        // Contacts follow the appointment pattern without the duplicate test: the
                        // copy may come back as a ContactItem or a MailItem.
                        ContactItem contactItem = (ContactItem)sourceItem;                        
                        
                        ContactItem contactItemCopy = null;
                        ContactItem movedContactItem = null;

                        MailItem mailItemCopy = null;
                        MailItem movedMailItem = null;

                        object copiedItem = contactItem.Copy();

                        if (copiedItem is ContactItem)
                        {
                            contactItemCopy = (ContactItem)copiedItem;
                            try
                            {
                                movedContactItem = (ContactItem)contactItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                contactItemCopy.Delete();
                                throw;
                            }
                            movedContactItem.Save();
                            Marshal.ReleaseComObject(contactItemCopy);
                            Marshal.ReleaseComObject(movedContactItem);
                        }
                        else if (copiedItem is MailItem)
                        {
                            mailItemCopy = (MailItem)copiedItem;
                            try
                            {
                                movedMailItem = (MailItem)mailItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                mailItemCopy.Delete();
                                throw;
                            }
                            movedMailItem.Save();
                            Marshal.ReleaseComObject(mailItemCopy);
                            Marshal.ReleaseComObject(movedMailItem);
                        }
                        else
                        {
                            throw new System.Exception("A copy of ContactItem is of different unrecognized outlook item type");
                        }

                        Marshal.ReleaseComObject(contactItem);
                    }
                    else if (sourceItem is TaskItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is TaskItem");
                        Logger.Info("Exporting TaskItem");

                        // Tasks follow the same pattern as contacts, accepting a TaskItem or a
                        // MailItem copy.
                        TaskItem taskItem = (TaskItem)sourceItem;                        
                        
                        TaskItem taskItemCopy = null;
                        TaskItem movedTaskItem = null;

                        MailItem mailItemCopy = null;
                        MailItem movedMailItem = null;

                        object copiedItem = taskItem.Copy();

                        if (copiedItem is TaskItem)
                        {
                            taskItemCopy = (TaskItem)copiedItem;
                            try
                            {
                                movedTaskItem = (TaskItem)taskItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                taskItemCopy.Delete();
                                throw;
                            }
                            movedTaskItem.Save();
                            Marshal.ReleaseComObject(taskItemCopy);
                            Marshal.ReleaseComObject(movedTaskItem);
                        }
                        else if (copiedItem is MailItem)
                        {
                            mailItemCopy = (MailItem)copiedItem;
                            try
                            {
                                movedMailItem = (MailItem)mailItemCopy.Move(destFolderPaneAccessedFolder);
                            }
                            catch (System.Exception)
                            {
                                mailItemCopy.Delete();
                                throw;
                            }
                            movedMailItem.Save();
                            Marshal.ReleaseComObject(mailItemCopy);
                            Marshal.ReleaseComObject(movedMailItem);
                        }
                        else
                        {
                            throw new System.Exception("A copy of TaskItem is of different unrecognized outlook item type");
                        }

                        Marshal.ReleaseComObject(taskItem);
                    }
                    else if (sourceItem is DistListItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DistListItem");
                        Logger.Info("Exporting DistListItem");

                        // Distribution lists, documents, journal entries, notes and posts use the
                        // plain sequence of the meeting branch: copy, move, save, then a guarded
                        // release. A copy of another type fails the cast and the item is recorded
                        // as failed.
                        DistListItem distListItem = (DistListItem)sourceItem;
                        DistListItem distListItemCopy = (DistListItem)distListItem.Copy();
                        DistListItem movedDistListItem = null;
                        try
                        {
                            movedDistListItem = (DistListItem)distListItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            distListItemCopy.Delete();
                            throw;
                        }
                        movedDistListItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(distListItem);
                            Marshal.ReleaseComObject(distListItemCopy);
                            Marshal.ReleaseComObject(movedDistListItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else if (sourceItem is DocumentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DocumentItem");
                        Logger.Info("Exporting DocumentItem");

                        DocumentItem documentItem = (DocumentItem)sourceItem;
                        DocumentItem documentItemCopy = (DocumentItem)documentItem.Copy();
                        DocumentItem movedDocumentItem = null;
                        try
                        {
                            movedDocumentItem = (DocumentItem)documentItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            documentItemCopy.Delete();
                            throw;
                        }
                        movedDocumentItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(documentItem);
                            Marshal.ReleaseComObject(documentItemCopy);
                            Marshal.ReleaseComObject(movedDocumentItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else if (sourceItem is JournalItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is JournalItem");
                        Logger.Info("Exporting JournalItem");

                        JournalItem journalItem = (JournalItem)sourceItem;
                        JournalItem journalItemCopy = (JournalItem)journalItem.Copy();
                        JournalItem movedJournalItem = null;
                        try
                        {
                            movedJournalItem = (JournalItem)journalItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            journalItemCopy.Delete();
                            throw;
                        }
                        movedJournalItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(journalItem);
                            Marshal.ReleaseComObject(journalItemCopy);
                            Marshal.ReleaseComObject(movedJournalItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else if (sourceItem is NoteItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is NoteItem");
                        Logger.Info("Exporting NoteItem");

                        NoteItem noteItem = (NoteItem)sourceItem;
                        NoteItem noteItemCopy = (NoteItem)noteItem.Copy();
                        NoteItem movedNoteItem = null;
                        try
                        {
                            movedNoteItem = (NoteItem)noteItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            noteItemCopy.Delete();
                            throw;
                        }
                        movedNoteItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(noteItem);
                            Marshal.ReleaseComObject(noteItemCopy);
                            Marshal.ReleaseComObject(movedNoteItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else if (sourceItem is PostItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is PostItem");
                        Logger.Info("Exporting PostItem");

                        PostItem postItem = (PostItem)sourceItem;
                        PostItem postItemCopy = (PostItem)postItem.Copy();
                        PostItem movedPostItem = null;
                        try
                        {
                            movedPostItem = (PostItem)postItemCopy.Move(destFolderPaneAccessedFolder);
                        }
                        catch (System.Exception)
                        {
                            postItemCopy.Delete();
                            throw;
                        }
                        movedPostItem.Save();

                        // release unmanaged resources
                        try
                        {
                            Marshal.ReleaseComObject(postItem);
                            Marshal.ReleaseComObject(postItemCopy);
                            Marshal.ReleaseComObject(movedPostItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException ex)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + ex.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException ex)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + ex.Message);
                        }
                    }
                    else
                    {
                        // Any item type not listed ends this item with an error. The stores are
                        // then removed in the catch block.
                        throw new System.Exception("An object returned from GetItemFromId is of unhandled type = " + sourceItem.GetType());
                    }

                    // The target store, and the source store unless it was open before the
                    // export, are removed from the profile for every item.
                    if (!StoreIdInList(folder.StoreID, existingStoreIds))
                    {
                        m_outlookNS.RemoveStore(folder);
                    }
                    m_outlookNS.RemoveStore(destFolderPaneRootFolder);
                    // When the item went into the root, both variables refer to the same object,
                    // so it is released only once.
                    if (destFolderPaneAccessedFolder != destFolderPaneRootFolder)
                    {
                        Marshal.ReleaseComObject(destFolderPaneAccessedFolder);
                    }
                    Marshal.ReleaseComObject(destFolderPaneRootFolder);
                    Marshal.ReleaseComObject(folder);
                }
                catch (System.Exception ex)
                {
                    try
                    {
                        // The flags ensure that only stores added for this item are removed, and a
                        // source store that was open before the export is kept. Errors while
                        // removing are ignored so that the failure can still be recorded.
                        if (srcStoreAdded && !StoreIdInList(folder.StoreID, existingStoreIds))
                        {
                            m_outlookNS.RemoveStore(folder);
                        }
                        if (destStoreAdded)
                        {
                            m_outlookNS.RemoveStore(destFolderPaneRootFolder);
                        }
                    }
                    catch (System.Exception)
                    {
                        // here we swallow any exception thrown..
                    }

                    // Position marks which item failed. When there is an inner exception, its
                    // message is appended after " : ".
                    exportItem.Position = pos;
                    if ( ex.InnerException != null )
                    {
                        exportResult.Add(exportItem, ex.Message + " : " + ex.InnerException.Message);
                    }
                    else
                    {
                        exportResult.Add(exportItem, ex.Message);
                    }
                    
                    try
                    {
                        // Releases are attempted with only the null test on the accessed folder,
                        // and any error is ignored.
                        if( destFolderPaneAccessedFolder!=null)
                            Marshal.ReleaseComObject(destFolderPaneAccessedFolder);
                        Marshal.ReleaseComObject(folder);
                        Marshal.ReleaseComObject(destFolderPaneRootFolder);
                    }
                    catch (System.Exception)
                    {
                        // here we swallow any exception thrown..
                    }
                }
                                
                // The percentage is truncated, not rounded: item 2 of 3 gives 66.67, which is
                // reported as "66% Complete.".
                progressContext.UpdateProgress(pos);
                double percent1 = ((double)pos / (double)totalSize) * 100;
                progressContext.UpdateStatus(((int)percent1).ToString() + "% Complete.");
            }
                        
            // References are dropped, and "Completed." is reported only when the loop runs to its
            // end.
            destFolderPaneAccessedFolder = null;
            folder = null;
            destFolderPaneRootFolder = null;
            folders = null;
            progressContext.UpdateStatus("Completed.");
        }

        /// <summary>
        /// Copies a .msg file through a new FilesExporter, passing the item's name and directory
        /// with no URI or entry ID. targetDir is passed by reference but is not changed here.
        /// </summary>
        private void ExportMsg(string sourcePath, string sourceName, ref string targetDir)
        {
            FilesExporter fileExporter = new FilesExporter();
            fileExporter.Export(sourceName, sourcePath, null, null, targetDir);
            return;
        }

        /// <summary>
        /// Returns true when some mail item in the folder has the same subject and attachment set.
        /// An empty folder, or one with no such mail item, gives false.
        /// </summary>
        private bool ItemExistsInDestPstFolder(MailItem item, MAPIFolder destFolder)
        {
            Items items = destFolder.Items;
            if (items.Count <= 0)
            {
                return false;
            }

            // Compares the source with each mail item in the folder: first the subject, then the
            // attachment count, then each attachment's FileName and PathName.
            for (int itemIt = 1; itemIt <= items.Count; ++itemIt)
            {
                // Items in the folder that are not mail are skipped.
                if (items[itemIt] is MailItem && item != null)
                {
                    MailItem destItem = (MailItem)items[itemIt];

                    if (item.Subject != destItem.Subject)
                    {
                        continue;
                    }

                    if (destItem.Attachments.Count != item.Attachments.Count)
                    {
                        continue;
                    }

                    // Starts as true, so two items with the same subject and no attachments count
                    // as a match without entering the inner loop.
                    bool attachFoundInDest = true;
                    for (int attachItSrc = 1; attachItSrc <= item.Attachments.Count; ++attachItSrc)
                    {
                        attachFoundInDest = false;
                        for (int attachItDst = 1; attachItDst <= destItem.Attachments.Count; ++attachItDst)
                        {
                            if ((item.Attachments[attachItDst].FileName == destItem.Attachments[attachItSrc].FileName) &&
                                (item.Attachments[attachItDst].PathName == destItem.Attachments[attachItSrc].PathName))
                            {
                                attachFoundInDest = true;
                                break;
                            }
                        }
                        // One attachment without a match rejects this candidate, and the search
                        // moves on to the next folder item.
                        if (attachFoundInDest == false)
                        {
                            break;
                        }
                    }
                    if (attachFoundInDest)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same test as the mail overload, for appointments, meetings, contacts and tasks. A folder
        /// item is compared only when it is the same one of these four types as obj; for any other
        /// type the method returns false.
        /// </summary>
        private bool ItemExistsInDestPstFolder(object obj, MAPIFolder destFolder)
        {
            Items items = destFolder.Items;
            if (items.Count <= 0)
            {
                return false;
            }

            for (int itemIt = 1; itemIt <= items.Count; ++itemIt)
            {
                // Within each type block, a subject or count mismatch ends with continue, which
                // also skips the later type checks for this folder item.
                if (items[itemIt] is AppointmentItem && obj is AppointmentItem)
                {
                    AppointmentItem destItem = (AppointmentItem)items[itemIt];
                    AppointmentItem item = (AppointmentItem)obj;

                    if (item.Subject != destItem.Subject)
                    {
                        continue;
                    }

                    if (destItem.Attachments.Count != item.Attachments.Count)
                    {
                        continue;
                    }

                    bool attachFoundInDest = true;
                    for (int attachItSrc = 1; attachItSrc <= item.Attachments.Count; ++attachItSrc)
                    {
                        attachFoundInDest = false;
                        for (int attachItDst = 1; attachItDst <= destItem.Attachments.Count; ++attachItDst)
                        {
                            if ((item.Attachments[attachItDst].FileName == destItem.Attachments[attachItSrc].FileName) &&
                                (item.Attachments[attachItDst].PathName == destItem.Attachments[attachItSrc].PathName))
                            {
                                attachFoundInDest = true;
                                break;
                            }
                        }
                        if (attachFoundInDest == false)
                        {
                            break;
                        }
                    }
                    if (attachFoundInDest)
                    {
                        return true;
                    }
                }
                if (items[itemIt] is MeetingItem && obj is MeetingItem)
                {
                    MeetingItem destItem = (MeetingItem)items[itemIt];
                    MeetingItem item = (MeetingItem)obj;

                    if (item.Subject != destItem.Subject)
                    {
                        continue;
                    }

                    if (destItem.Attachments.Count != item.Attachments.Count)
                    {
                        continue;
                    }

                    bool attachFoundInDest = true;
                    for (int attachItSrc = 1; attachItSrc <= item.Attachments.Count; ++attachItSrc)
                    {
                        attachFoundInDest = false;
                        for (int attachItDst = 1; attachItDst <= destItem.Attachments.Count; ++attachItDst)
                        {
                            if ((item.Attachments[attachItDst].FileName == destItem.Attachments[attachItSrc].FileName) &&
                                (item.Attachments[attachItDst].PathName == destItem.Attachments[attachItSrc].PathName))
                            {
                                attachFoundInDest = true;
                                break;
                            }
                        }
                        if (attachFoundInDest == false)
                        {
                            break;
                        }
                    }
                    if (attachFoundInDest)
                    {
                        return true;
                    }
                }
                if (items[itemIt] is ContactItem && obj is ContactItem)
                {
                    ContactItem destItem = (ContactItem)items[itemIt];
                    ContactItem item = (ContactItem)obj;

                    if (item.Subject != destItem.Subject)
                    {
                        continue;
                    }

                    if (destItem.Attachments.Count != item.Attachments.Count)
                    {
                        continue;
                    }

                    bool attachFoundInDest = true;
                    for (int attachItSrc = 1; attachItSrc <= item.Attachments.Count; ++attachItSrc)
                    {
                        attachFoundInDest = false;
                        for (int attachItDst = 1; attachItDst <= destItem.Attachments.Count; ++attachItDst)
                        {
                            if ((item.Attachments[attachItDst].FileName == destItem.Attachments[attachItSrc].FileName) &&
                                (item.Attachments[attachItDst].PathName == destItem.Attachments[attachItSrc].PathName))
                            {
                                attachFoundInDest = true;
                                break;
                            }
                        }
                        if (attachFoundInDest == false)
                        {
                            break;
                        }
                    }
                    if (attachFoundInDest)
                    {
                        return true;
                    }
                }
                if (items[itemIt] is TaskItem && obj is TaskItem)
                {
                    TaskItem destItem = (TaskItem)items[itemIt];
                    TaskItem item = (TaskItem)obj;

                    if (item.Subject != destItem.Subject)
                    {
                        continue;
                    }

                    if (destItem.Attachments.Count != item.Attachments.Count)
                    {
                        continue;
                    }

                    bool attachFoundInDest = true;
                    for (int attachItSrc = 1; attachItSrc <= item.Attachments.Count; ++attachItSrc)
                    {
                        attachFoundInDest = false;
                        for (int attachItDst = 1; attachItDst <= destItem.Attachments.Count; ++attachItDst)
                        {
                            if ((item.Attachments[attachItDst].FileName == destItem.Attachments[attachItSrc].FileName) &&
                                (item.Attachments[attachItDst].PathName == destItem.Attachments[attachItSrc].PathName))
                            {
                                attachFoundInDest = true;
                                break;
                            }
                        }
                        if (attachFoundInDest == false)
                        {
                            break;
                        }
                    }
                    if (attachFoundInDest)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks exchFolderPath one '/'-separated segment at a time from parentFolder, reuses a
        /// child with exactly that name or adds one, and returns the last folder reached. For
        /// example, "Projects/Alpha" under an empty root adds "Projects" and then "Alpha" inside
        /// it.
        /// </summary>
        private MAPIFolder CreateFullSubFolderPath(MAPIFolder parentFolder, string exchFolderPath, string exchSource, string schema)
        {
            char[] charSeparators = new char[] { '/' };
            string[] arrFolders = exchFolderPath.Split(charSeparators);
            MAPIFolder currentFolder = null;
            for (int i = 0; i < arrFolders.Length; ++i)
            {
                // FindFolder compares names exactly, so a segment that differs only in case does
                // not reuse the existing folder.
                currentFolder = FindFolder(parentFolder.Folders, arrFolders[i]);
                if (currentFolder == null)
                {
                    // The type of a new folder depends on the whole path, not on the segment. Only
                    // a path that is exactly one of these names picks the type here, so
                    // "Archive/Calendar" falls through to the source and schema tests below.
                    if (exchFolderPath == "Inbox")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderInbox);
                    }
                    else if (exchFolderPath == "Sent Items")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderInbox);
                    }
                    else if (exchFolderPath == "Deleted Items")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderDeletedItems);
                    }
                    else if (exchFolderPath == "Tasks")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderTasks);
                    }
                    else if (exchFolderPath == "Calendar")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderCalendar);
                    }
                    else if (exchFolderPath == "Contacts")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderContacts);
                    }
                    else if (exchSource == "Pst Contacts" || schema == "ExchContacts.3")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderContacts);
                    }
                    else if (exchSource == "Pst Calendars" || schema == "ExchCalendar.6")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderCalendar);
                    }
                    else if (exchSource == "Pst Tasks" || schema == "ExchTasks.7")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderTasks);
                    }
                    else if (exchSource == "Pst Journals")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderJournal);
                    }
                    else if (exchSource == "Pst Notes")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderNotes);
                    }
                    else if (exchSource == "Pst Public Folders")
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderInbox);
                    }
                    else
                    {
                        currentFolder = parentFolder.Folders.Add(arrFolders[i], OlDefaultFolders.olFolderInbox);
                    }
                }
                // The folder found or added becomes the parent for the next segment.
                parentFolder = currentFolder;
            }
            if (currentFolder == null) // this should never happen.
            {
                return parentFolder;
            }
            return currentFolder;
        }

        /// <summary>
        /// Returns the first folder in the collection whose Name equals folderName exactly, case
        /// included, or null. Each index access fetches a new COM reference.
        /// </summary>
        private MAPIFolder FindFolder(Folders folders, string folderName)
        {
            for (int i = 1; i <= folders.Count; ++i)
            {
                if (folders[i].Name == folderName)
                {
                    return folders[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Looks for the item whose entry ID equals Eid. For the "Top of Personal Folders" case it
        /// searches rootFolder's own items; otherwise it searches the folder that LookupFolder
        /// finds. It returns null when no folder is found or when the loop ends without a match.
        /// </summary>
        public MailItem FindItem(ref MAPIFolder rootFolder, ExportItemPst exportItem)
        {
            Items folderItems = null;
            MailItem outlookItem = null;
            ContactItem contactItem = null;
            if (exportItem.ExchFolderName == "Top of Personal Folders")
            {
                folderItems = rootFolder.Items;
                for (int it = 1; it <= folderItems.Count; ++it)
                {
                    object obj = folderItems[it];
                    if (obj is MailItem)
                    {
                        outlookItem = (MailItem)obj;
                        if (outlookItem.EntryID == exportItem.Eid)
                        {
                            return outlookItem;
                        }
                    }
                    else if (obj is ContactItem)
                    {
                        contactItem = (ContactItem)obj;
                        if (contactItem.EntryID == exportItem.Eid)
                        {
                            return outlookItem;
                        }
                    }
                    else
                    {
                        // Items that are neither mail nor contacts are logged as errors and
                        // skipped.
                        Logger.Error("object obj is not MailItem");
                    }
                }
                return null;
            }

            MAPIFolder destFolderPaneParentFolder = null;
            
            destFolderPaneParentFolder = LookupFolder(ref rootFolder, "", ref exportItem);

            if (destFolderPaneParentFolder == null)
            {
                return null;
            }

            folderItems = destFolderPaneParentFolder.Items;
            for (int it = 1; it <= folderItems.Count; ++it)
            {
                object obj = folderItems[it];
                if (obj is MailItem)
                {
                    outlookItem = (MailItem)obj;
                    if (outlookItem.EntryID == exportItem.Eid)
                    {
                        return outlookItem;
                    }
                }
                else if (obj is ContactItem)
                {
                    contactItem = (ContactItem)obj;
                    if (contactItem.EntryID == exportItem.Eid)
                    {
                        return outlookItem;
                    }
                }
                else
                {
                    Logger.Error("object obj is not MailItem");
                }
            }

            return null;
        }

        /// <summary>
        /// Depth-first search under currentFolder for a folder named ExchFolderName whose
        /// '/'-joined path from the search root equals ExchFolderPath. parentFolderName carries the
        /// path built so far and is empty at the top call. For example, with path "Inbox/Work" and
        /// name "Work", the root child "Inbox" does not match the name, so its children are
        /// searched with "Inbox" as the parent. There "Work" gives "Inbox/Work", which matches, and
        /// that folder is returned.
        /// </summary>
        public MAPIFolder LookupFolder(ref MAPIFolder currentFolder, string parentFolderName, ref ExportItemPst exportItem)
        {
            Folders folders = currentFolder.Folders;
            MAPIFolder subFolder = null;
            for (int it = 1; it <= folders.Count; ++it)
            {
                subFolder = folders[it];
                if (subFolder.Name == exportItem.ExchFolderName)
                {
                    string parentName = "";
                    if (parentFolderName != "")
                    {
                        parentName = parentFolderName + "/";
                    }
                    // A folder with the right name but a different path is not the answer, but its
                    // children are still searched.
                    if (parentName + subFolder.Name == exportItem.ExchFolderPath)
                    {
                        return subFolder;
                    }
                    else
                    {
                        string currFolder = "";
                        if (parentFolderName == "")
                        {
                            currFolder = subFolder.Name;
                        }
                        else
                        {
                            currFolder = parentFolderName + "/" + subFolder.Name;
                        }
                        subFolder = LookupFolder(ref subFolder, currFolder, ref exportItem);
                        if (subFolder != null)
                        {
                            return subFolder;
                        }
                    }
                }
                else
                {
                    string currFolder = "";
                    if (parentFolderName == "")
                    {
                        currFolder = subFolder.Name;
                    }
                    else
                    {
                        currFolder = parentFolderName + "/" + subFolder.Name;
                    }
                    subFolder = LookupFolder(ref subFolder, currFolder, ref exportItem);
                    if (subFolder != null)
                    {
                        return subFolder;
                    }
                }
            }
            // Null when nothing in this subtree matches.
            return null;
        }

        /// <summary>
        /// True only when a file exists at the given path. The fixed texts that GetStorePath
        /// returns for other providers do not pass this test.
        /// </summary>
        public bool StorePathExists(string storeIdPath)
        {
            if (File.Exists(storeIdPath))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan using exact, case-sensitive string equality.
        /// </summary>
        public bool StoreIdInList(string storeId, ArrayList storeIdList)
        {
            foreach (string it in storeIdList)
            {		        
                if (storeId == it)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the store ID as a hex string. The provider name runs from just after the first
        /// "0000" found at or after index 9 up to the next "00"; it is decoded two hex digits per
        /// character, trimmed and lowercased. For the two PST provider names, the path follows the
        /// last "00000000". With ol2003 it starts 8 characters later and is decoded four digits per
        /// character; otherwise it starts 36 characters later and is decoded two digits per
        /// character. Other providers give a fixed text instead of a path.
        /// </summary>
        public string GetStorePath(string storeId, bool ol2003)
        {
            int index = storeId.IndexOf("0000", 9) + 4;
            int length = storeId.IndexOf("00", index) - index;
            string provider = storeId.Substring(index, length);
            provider = Hex2ToString(provider).Trim();
            provider = provider.ToLower();
            string storePath = "";
            if (provider == "mspst.dll" || provider == "pstprx.dll")
            {
                if (ol2003)
                {
                    index = storeId.LastIndexOf("00000000") + 8;
                    storePath = storeId.Substring(index);
                    storePath = Hex4ToString(storePath).Trim();
                }
                else
                {
                    index = storeId.LastIndexOf("00000000") + 36;
                    storePath = storeId.Substring(index);
                    storePath = Hex2ToString(storePath).Trim();					
                }
            }
            else if (provider == "msncon.dll")
            {
                index = storeId.LastIndexOf("00", storeId.Length - 2) + 2;
                storePath = storeId.Substring(index);
                storePath = Hex4ToString(storePath).Trim();
            }
            else if (provider == "emsmdb.dll")
            {
                storePath = "Exchange Store";
            }
            else if (provider == "")
            {
                // An empty provider name is logged. Like the other fixed texts, the text returned
                // here names no file, so it never matches a PST path in Export.
                Logger.Error("Cannot determine store provider from storeId=" + storeId);
                storePath = "Cannot determine store provider";
            }
            else
            {
                storePath = "Unknown store path";
            }
            return storePath;
        }

        /// <summary>
        /// Turns each pair of hex digits into one character and drops NUL characters: "41004200"
        /// gives "AB". The input length must be even, or the final Substring throws.
        /// </summary>
        private string Hex2ToString(string Data)
        {
            string Text; 
            string TempStr = "";
            int Int = 0;

            for (;Data.Length > 0; Data = Data.Substring(2, Data.Length - 2))
            {
                Text = Data.Substring(0, 2);
                Int = System.Convert.ToInt16(Text, 16);
                Text = System.Convert.ToChar(Int).ToString();
                if (Text != "\0")
                {
                    TempStr = TempStr + Text;
                }
            }

            return TempStr;
        }

        /// <summary>
        /// Reads the input in groups of four digits but decodes only the first two digits of each
        /// group, dropping NUL characters: "41004200" gives "AB". An input whose length is a
        /// multiple of four is decoded group by group.
        /// </summary>
        private string Hex4ToString(string Data)
        {
            string Text; 
            string TempStr = "";
            int Int = 0;

            for (;Data.Length > 0;Data = Data.Substring(4, Data.Length - 4))
            {
                Text = Data.Substring(0, 2);
                Int = System.Convert.ToInt16(Text, 16);
                Text = System.Convert.ToChar(Int).ToString();
                if (Text != "\0")
                {
                    TempStr = TempStr + Text;
                }
                if (Data.Length < 4)
                {
                    return TempStr + Data;
                }
            }

            return TempStr;
        }
        
        private string Hex2String(string msg)
        {
            string Temp1;
            int Int;
            string TempStr = "";
            
            if (msg.Length % 2 != 0)
            {
                Logger.Info("String bad length, It is not divided by 2 : " + msg);
                Logger.Info("Cannot determine store provider");
                return msg;
            }

            while (msg.Length > 0)
            {
                Temp1 = msg.Substring(0, 2);
                Int = System.Convert.ToInt16(Temp1, 16);
                TempStr = TempStr + (char)Int;
                msg = msg.Substring(msg.Length - (msg.Length - 2));
            }
            return TempStr;
        }

        private string Hex4String(string msg)
        {
            string Temp1, Temp2,Temp3;
            int Int;
            string TempStr = "";
            
            if (msg.Length % 4 != 0)
            {
                Logger.Info("String bad length, It is not divided by 4 : " + msg);
                Logger.Info("Cannot determine path of pst file");
                return msg;
            }
            
            while (msg.Length > 0)
            {
                Temp3 = msg.Substring(0, 4);
                
                Temp1 = Temp3.Substring(2, 2);
                Temp2 = Temp3.Substring(0, 2);
                
                Temp3 = Temp1 + Temp2;
                
                Int = System.Convert.ToInt16(Temp3, 16);
                if (Int != 0)
                {
                    TempStr = TempStr + (char)Int;
                }
                msg = msg.Substring(msg.Length - (msg.Length - 4));
            }
            return TempStr;
        }

        /// <summary>
        /// Identifies this exporter as the PST kind.
        /// </summary>
        public override Exporter.Type GetExporterType()
        {
            return Exporter.Type.PST;
        }

        /// <summary>
        /// Logs off, quits Outlook and releases both COM objects, then clears the static fields and
        /// _instance so that the next GetInstance starts a new Outlook session. The forced
        /// collection and the wait for pending finalizers let any remaining runtime-callable
        /// wrappers release their COM references now rather than later.
        /// </summary>
        public override void Destroy()
        {
            if (m_outlookNS != null)
            {
                m_outlookNS.Logoff();
                Marshal.ReleaseComObject(m_outlookNS);
            }

            if (m_outlookApp != null)
            {
                m_outlookApp.Quit();
                Marshal.ReleaseComObject(m_outlookApp);
            }

            m_outlookNS = null;
            m_outlookApp = null;            
            _instance = null;

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();    
        }
        
        private enum OLItemType
        {
            MailItem = 0,
            AppointmentItem = 1,
            ContactItem = 2,
            DistListItem = 3,
            DocumentItem = 4,
            JournalItem = 5,
            MeetingItem = 6,
            NoteItem = 7,
            PostItem = 8,
            TaskItem = 9,
            Unknown = 10
        }
    }
}
