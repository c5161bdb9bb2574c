/*
 * Copies Outlook items, located by entry ID and store ID, into one PST file per profile under a
 * target directory, and rebuilds the source folder tree inside that file. One Outlook application
 * and one MAPI namespace serve every call. Both are held in static fields, are created by the
 * singleton's constructor and stay alive until Destroy quits Outlook and clears the instance. For
 * each export item the loop logs on when the profile changes, fetches the item, attaches the PST
 * as a store and finds that store's root folder. It then finds or builds the target subfolder,
 * copies the item and moves the copy there, and finally detaches the store again. Failures are
 * recorded per item in the export result and the loop carries on, with progress and a percentage
 * status reported after every item.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using X1ContentExport;
using Exception = System.Exception;

namespace X1Export
{
    /// <summary>
    /// Singleton exporter. Every Outlook operation goes through the two static COM references
    /// below, so the logged-on profile and the attached stores are state that all calls and all
    /// items share.
    /// </summary>
    internal class ClientPstExporter : Exporter
    {
        #region Export to PST methods

        /// <summary>
        /// Outlook application created by the constructor. Destroy calls Quit on it, releases the
        /// COM reference and sets the field to null.
        /// </summary>
        private static Application m_outlookApp;
        /// <summary>
        /// MAPI namespace taken from m_outlookApp. Logon, Logoff, GetItemFromID, AddStore,
        /// RemoveStore and store enumeration all run on it, so whichever profile it is logged on to
        /// carries over from one export item to the next.
        /// </summary>
        private static NameSpace m_outlookNS;

        /// <summary>
        /// Local item-type numbers. Among the shown members, only AddAddrEntryAsContactItem uses
        /// the enum, passing ContactItem to Items.Add.
        /// </summary>
        private enum OLItemType : int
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
            Unknown = 10,
        }

        #region Singleton
        //Singleton Access to the PST exporter
        public static Exporter GetInstance()
        {
            // Double-checked locking. The unlocked test skips the lock once the instance exists.
            // The second test inside the lock stops two threads that both saw null from each
            // constructing an exporter and starting Outlook.
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        // Construction starts Outlook and overwrites both static fields, so any
                        // earlier application or namespace held there would no longer be reachable
                        // through this class.
                        _instance = new ClientPstExporter();
                    }
                }
            }

            // The same instance is returned until Destroy sets _instance back to null.
            return _instance;
        }
        //Private constructor, only initialized once within the singleton's class
        ClientPstExporter()
        {
            // Creating the Outlook application through COM attaches to a running Outlook if there
            // is one, because Outlook runs as a single instance. The namespace fetched next is not
            // logged on until the first export item calls Logon.
            m_outlookApp = new ApplicationClass();
            // "MAPI" is the only namespace type Outlook's GetNamespace accepts.
            m_outlookNS = m_outlookApp.GetNamespace("MAPI");
        }
        #endregion

        /// <summary>
        /// This single-item overload has an empty body, so calling it has no effect; list exports
        /// go through the Export overload that takes an IProgressContext.
        /// </summary>
        public override void Export(string name, string path, string uri, string eid, string targetDir)
        {
            // not implemented
        }

        // OBSOLETE (this method is using ExportItemSelector, which is going to be removed in the future releases)
        public void ExportObsolete(IProgressContext progressContext, List<ExportItem> exportItems, string targetFolder, ref ExportResult exportResult)
        {
            // Profile of the most recent logon. Comparing each item's profile against it lets
            // consecutive items from the same profile reuse the session rather than logging off
            // and on again for every item.
            string currentProfilePst = "";
            string folderPath = "";
            string folderName = "";
            // COM references reused across iterations. They are released inside the loop and only
            // set to null on shutdown or after the loop ends.
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder currentFolder = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder targetSubFolder = null;
            Microsoft.Office.Interop.Outlook.Folders folders = null;

            int progress = 0;
            ExportItemPst item = null;

            // Denominator for the percentage status. An empty list skips the loop entirely, so the
            // division below never runs with a zero total.
            int totalItems = exportItems.Count;

            //foreach source item from exportItemList we move corresponding outlook item to the target pst store
            foreach (ExportItemPst item1 in exportItems)
            {
                //check for shutdown signal
                if (Shutdown.m_shutdown)
                {
                    // Cancellation is checked only between items, so an item already in progress
                    // finishes first. Returning here also skips the final "Completed." status.
                    targetSubFolder = null;
                    folder = null;
                    currentFolder = null;
                    folders = null;
                    return; // user requested export shutdown
                }

                item = item1;
                // progress is the 1-based position of the current item. It feeds the Logoff test,
                // the Position of a recorded error and the percentage.
                progress++;
                // Set to true only once AddStore has succeeded, so the catch block detaches the
                // PST only when this iteration actually attached it.
                bool pstStoreAdded = false;
                object sourceOutlookItemObject = null;

                try
                {
                    // Global Address List entries are rejected before any Outlook call. The
                    // exception goes to the per-item catch and becomes this item's recorded error.
                    if (item.ExchFolderPath == "Global Address List")
                        throw new System.Exception("Export of Global Address List entries is not supported");

                    //log-off and log-in to another profile only when profile is different than in previous interation
                    if (currentProfilePst != item.ProfilePst)
                    {
                        currentProfilePst = item.ProfilePst;
                        // On the first item there is no earlier logon to end, so Logoff is
                        // skipped. A later change of profile logs off before logging on again.
                        if (progress > 1)
                            m_outlookNS.Logoff();
                        // The arguments are the profile name, an empty password, permission to
                        // show a logon dialog, and no new session.
                        m_outlookNS.Logon(currentProfilePst, "", true, false);
                    }

                    try
                    {
                        // Eid is passed as the item's entry ID and Sid as the store ID. The result
                        // is typed object and is dispatched on its runtime COM type further down.
                        sourceOutlookItemObject = m_outlookNS.GetItemFromID(item.Eid, item.Sid);
                    }
                    catch (Exception e)
                    {
                        // Only this exact message text is replaced with a longer explanation. Any
                        // other lookup failure is rethrown unchanged and recorded as it is.
                        if (e.Message == "Your profile is not configured.")
                        {
                            string message =
                                "Unable to locate this e-mail message.\\nIt may have been either deleted, \r\n" +
                                "                            moved, or is located in a profile that is not currently connected.\\n\r\n" +
                                "                            This is usually the case if you are trying to export items from different\\n \r\n" +
                                "                            profile types. e.g. Exchange and pop3 profiles.";
                            throw new Exception(message);
                        }

                        throw;
                    }
                    // folderName and folderPath steer the folder lookup below. folderPath loses a
                    // single leading backslash, so \Inbox\Work becomes Inbox\Work before it is
                    // joined to other path parts.
                    folderName = item.ExchFolderName;

                    //compare the "Root" part of the exchFolderPath(=exchRootFolder) and the path that was used for mail path search - remove
                    //this would have appeared in the resulting sub mail folder structure in target pst folder leading to an extra unwanted top folder!
                    if (item.ExchFolderPath.StartsWith("\\"))
                        folderPath = item.ExchFolderPath.Remove(0, 1); // remove leading "\"
                    else
                        folderPath = item.ExchFolderPath;

                    //Save current list of open pst/exchange stores
                    ArrayList existingStores = new ArrayList();
                    // Snapshot of the StoreIDs already open in the session, taken before AddStore.
                    // Without it, the PST attached next could not be told apart from stores that
                    // were already there.
                    folders = m_outlookNS.Folders;
                    try
                    {
                        // Outlook collections are 1-based, hence x runs from 1 to Count inclusive.
                        for (int x = 1; x <= folders.Count; x++)
                        {
                            folder = folders[x];
                            if (folder.StoreID != null)
                            {
                                existingStores.Add(folder.StoreID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Clean up our reference.
                        if (folders != null)
                        {
                            // On failure both references are released, set to null and the error
                            // is rethrown with a prefix. The per-item catch then records it for
                            // this item.
                            Marshal.ReleaseComObject(folders);
                        }
                        if (folder != null)
                        {
                            Marshal.ReleaseComObject(folder);
                        }
                        folders = null;
                        folder = null;
                        throw new Exception("Failed enumerating existing folders in outlook: " + e.Message);
                    }
                    // Clean up our reference.
                    Marshal.ReleaseComObject(folders);
                    // folder still holds the last store root from the loop. Releasing it drops
                    // that reference before the stores are enumerated a second time.
                    Marshal.ReleaseComObject(folder);
                    folders = null;

                    //Add pst store for our purposes
                    m_outlookNS.AddStore(targetFolder + "\\X1ContentExport-" + currentProfilePst + ".pst");
                    // AddStore opens the file if it exists and creates it otherwise. Items from
                    // one profile therefore accumulate in the same PST, whose name is the fixed
                    // prefix followed by the profile name and ".pst" in targetFolder.
                    pstStoreAdded = true;

                    // Store roots are enumerated again after AddStore and scanned from the last
                    // one backwards. The first root that is either new or already-open with a
                    // matching decoded path is taken as the export PST.
                    folders = m_outlookNS.Folders;
                    bool pstfound = false;
                    for (int x = folders.Count; x >= 1; x--)
                    {
                        currentFolder = folders[x];
                        // A store that was already open counts as the target only when its decoded
                        // file path equals the export file's path.
                        if (StoreIdInList(currentFolder.StoreID, existingStores))
                        {
                            string storePath = GetStorePath(currentFolder.StoreID, true);
                            if (storePath == targetFolder + "\\X1ContentExport-" + currentProfilePst + ".pst")
                            {
                                pstfound = true;
                                break;
                            }
                        }
                        else
                        {
                            // A root whose StoreID was not in the snapshot is taken as the PST
                            // just attached, and currentFolder keeps pointing at it after the
                            // break.
                            pstfound = true;
                            break;
                        }
                    }
                    // Clean up our reference.
                    Marshal.ReleaseComObject(folders);
                    folders = null;
                    // If no root qualifies, currentFolder holds the last root inspected and is
                    // released before throwing. pstStoreAdded is already true at this point, so
                    // the catch block still attempts RemoveStore.
                    if (!pstfound)
                    {
                        // Clean up our reference.
                        Marshal.ReleaseComObject(currentFolder);
                        throw new System.Exception("could not find the destination PST store I've just added.");
                    }

                    // Renames the PST's root folder to the file's base name, so the attached store
                    // shows under that name in the session.
                    currentFolder.Name = "X1ContentExport-" + currentProfilePst;


                    //get target folder according exchange folder path and name
                    Microsoft.Office.Interop.Outlook.MAPIFolder exchangeFolder = null;
                    //check if the target folder exists - if yes, use it, otherwise create new one
                    if (!item.Type.Contains("Local Outlook Attachments"))
                    {
                        // For types other than local attachments, when any folder information is
                        // present, the target is found or built from item.Path followed by
                        // folderPath. The type branches below may still replace targetSubFolder.
                        if ((folderName != "") || (folderPath != ""))
                        {
                            // Example: with Path "Mailbox" and folderPath "Inbox\Work" the result
                            // is "Mailbox\Inbox\Work". LookupFolder matches only a folder named
                            // folderName whose path below the PST root equals this string.
                            string fullPath = item.Path + "\\" + folderPath;
                            exchangeFolder = LookupFolder(ref currentFolder, "", ref folderName, ref fullPath);
                            if (exchangeFolder == null) // Folder doesnt exist - we should create it
                            {
                                // CreateFullSubFolderPath walks the same segments, reusing
                                // existing folders and adding missing ones. Each new folder gets a
                                // type chosen from the path words, item.Type and item.Schema.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, fullPath, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = exchangeFolder;
                        }
                    }

                    // OUTLOOK ITEMS

                    #region MailItem

                    // "IPM.Note" - email standby item (email or phisycal mail message)
                    // "IPM.Note.rpMsg" - email read notification
                    if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        MailItem theMail = (MailItem)sourceOutlookItemObject;

                        MAPIFolder theFolder = null;
                        // Local attachments and items with neither a folder name nor a path are
                        // placed under the source item's top-level folder name, followed by
                        // folderPath.
                        if (item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == "")) // this item is not in exchange folder - it is directly from the PST file or OST file
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theMail);
                            // Example: top folder "Personal Folders" with folderPath "Inbox" gives
                            // "Personal Folders\Inbox". An empty or null top name leaves just
                            // folderPath.
                            if (prefix == null || prefix == "")
                                prefix = folderPath;
                            else if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            // folderName is passed unchanged, so the match still requires a folder
                            // with the Exchange folder name at the prefix path.
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);

                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        bool restoreCompleteFlag = false;
                        // A completed flag is cleared on the source before the copy is made.
                        // restoreCompleteFlag records this so the flag can be put back on the
                        // source and set on the exported copy afterwards.
                        if (theMail.FlagStatus == OlFlagStatus.olFlagComplete)
                        {
                            theMail.FlagStatus = OlFlagStatus.olNoFlag;
                            restoreCompleteFlag = true;
                        }

                        //move email to targetSubFolder in target pst folder that was specified in the request
                        MailItem mailCopy = (MailItem)theMail.Copy();

                        // Move returns the item in its new folder. The copy and the moved item are
                        // separate references, and all three references are released below.
                        MailItem movedMail = (MailItem)mailCopy.Move(targetSubFolder);

                        if (restoreCompleteFlag)
                        {
                            theMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            // Sent mail gets the flag set directly. Unsent mail is fetched again
                            // from the PST by its new EntryID and the PST root's StoreID, and the
                            // flag is set on that fresh reference instead.
                            if (movedMail.Sent)
                            {
                                movedMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                            else
                            {
                                // if item has not been sent (is in drafts folder), setting unreaded status will not affect it because it is not received yet
                                // get item from new location, because after this operation, you cannot set propertie of some item properly (this is bug in Outlook)
                                movedMail = (MailItem)m_outlookNS.GetItemFromID(movedMail.EntryID, currentFolder.StoreID);
                                movedMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                        }

                        // Save writes the moved copy in the PST, including any flag that was
                        // restored.
                        movedMail.Save();

                        //Clean up
                        try
                        {
                            // Only these two COM exception types are caught, and they are logged
                            // rather than recorded, so a release failure does not mark an item
                            // that was already exported as failed.
                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(mailCopy);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }

                    #endregion

                    #region MeetingItem
                    // "IPM.Appointment" - can be parent (organiser's) or child meeting item (attendee's)
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        // MeetingItem represents a single-occurence meeting in the Calendar folder.
                        // AppointmentItem, that we use for exporting calendar items, does not work proper with if item is a meeting.

                        Logger.Info("An object returned from GetItemFromId is MeetingItem");
                        Logger.Info("Exporting MeetingItem");

                        // Meeting items are placed by their top-level folder as well when
                        // item.Type names a local calendar meeting, in addition to the attachment
                        // and no-folder cases.
                        MeetingItem theMItem = (MeetingItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;

                        // item was located by Eid, so there are no information about folder, where it belongs to
                        // We need to make three level hierarchy on the pst profile location, that is stated in request, to be able to correctly locate the item
                        if (item.Type.Contains("Local Outlook Calendar Meeting") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theMItem);
                            if (prefix == null || prefix == "")
                                prefix = folderPath;
                            else if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // The fixed type string passed here equals none of the exchSource
                                // cases in CreateFullSubFolderPath, so the folder type there
                                // depends on the path words and on item.Schema.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, "Local Outlook Calendar Meeting", item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // Copy makes the duplicate; if Move fails, that duplicate is deleted
                        // before the error is rethrown, so no stray copy is left behind by this
                        // item.
                        MeetingItem copyMItem = (MeetingItem)theMItem.Copy();
                        MeetingItem movedMItem = null;
                        try
                        {
                            movedMItem = (MeetingItem)copyMItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyMItem.Delete();
                            throw;
                        }
                        // The moved meeting is saved in the PST before any reference is released.
                        movedMItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theMItem);
                            Marshal.ReleaseComObject(copyMItem);
                            Marshal.ReleaseComObject(movedMItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region Appointment
                    // "IPM.Appointment" - can be parent (organiser's) or child meeting item (attendee's)
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.AppointmentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is AppointmentItem.");
                        Logger.Info("Exporting AppointmentItem");

                        // Appointments use the same placement rule, keyed on the local calendar
                        // appointment type.
                        AppointmentItem theAppointment = (AppointmentItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;

                        // item was located by Eid, so there are no information about folder, where it belongs to
                        // We need to make three level hierarchy on the pst profile location, that is stated in request, to be able to correctly locate the item
                        if (item.Type.Contains("Local Outlook Calendar Appointment") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theAppointment);
                            if (prefix == null || prefix == "")
                                prefix = folderPath;
                            else if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // As with meetings, this type string matches no exchSource case,
                                // so the path words and item.Schema decide whether a calendar
                                // folder is created.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, "Local Outlook Calendar Appointment", item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }


                        AppointmentItem theAppoint = null;
                        AppointmentItem movedAppointment = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // The copy's type is checked at runtime. An AppointmentItem or a MailItem
                        // is moved the same way, and any other type fails this export item.
                        var obj = theAppointment.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.AppointmentItem)
                        {
                            theAppoint = (AppointmentItem)obj;


                            try
                            {
                                movedAppointment = (AppointmentItem)theAppoint.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                // The unmoved copy is deleted so that a failed Move does not leave
                                // a duplicate appointment in the source folder.
                                theAppoint.Delete();
                                throw;
                            }
                            movedAppointment.Save();

                            // Only the copy and moved references are released here. The source
                            // appointment is released after the type dispatch.
                            Marshal.ReleaseComObject(theAppoint);
                            Marshal.ReleaseComObject(movedAppointment);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception("A copy of AppointmentItem is of different unrecognized outlook item type");
                        }

                        // Released only on the success path; if an exception was thrown above,
                        // this reference is never released.
                        Marshal.ReleaseComObject(theAppointment);
                    }
                    #endregion

                    #region ContactItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.ContactItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is ContactItem");
                        Logger.Info("Exporting ContactItem");

                        ContactItem theCItem = (ContactItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Contacts are placed by their top-level folder when the type names local
                        // contacts, as well as in the shared attachment and no-folder cases.
                        if (item.Type.Contains("Local Outlook Contacts") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theCItem);
                            if (prefix == null || prefix == "")
                                prefix = folderPath;
                            else if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // "Local Outlook Contacts" differs from the "Pst Contacts" case in
                                // CreateFullSubFolderPath, so a contacts folder is created only
                                // when the path contains "Contacts" or the schema is "Contacts".
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, "Local Outlook Contacts", item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        ContactItem theContact = null;
                        ContactItem movedContact = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // Like appointments, a contact copy is accepted as a ContactItem or a
                        // MailItem and moved accordingly.
                        var obj = theCItem.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.ContactItem)
                        {
                            theContact = (ContactItem)obj;

                            try
                            {
                                movedContact = (ContactItem)theContact.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theContact.Delete();
                                throw;
                            }
                            movedContact.Save();

                            Marshal.ReleaseComObject(theContact);
                            Marshal.ReleaseComObject(movedContact);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception(
                            "A copy of ContactItem is of different unrecognized outlook item type");
                        }

                        // The source contact reference is released after whichever copy branch
                        // ran.
                        Marshal.ReleaseComObject(theCItem);
                    }
                    #endregion

                    #region TaskItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.TaskItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is TaskItem");
                        Logger.Info("Exporting TaskItem");

                        TaskItem theTaskItem = (TaskItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Tasks are placed by their top-level folder when the type names local
                        // tasks, as well as in the attachment and no-folder cases.
                        if (item.Type.Contains("Local Outlook Tasks") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theTaskItem);
                            if (prefix == null || prefix == "")
                                prefix = folderPath;
                            else if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // The type string matches no exchSource case, so the folder type
                                // comes from a "Tasks" path word or a "Tasks" schema, and falls
                                // back to a mail folder otherwise.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, "Local Outlook Tasks", item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        TaskItem theTask = null;
                        TaskItem movedTask = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // A task copy is accepted as a TaskItem or a MailItem; any other type
                        // fails the item.
                        var obj = theTaskItem.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.TaskItem)
                        {
                            theTask = (TaskItem)obj;

                            try
                            {
                                movedTask = (TaskItem)theTask.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theTask.Delete();
                                throw;
                            }
                            movedTask.Save();

                            Marshal.ReleaseComObject(theTask);
                            Marshal.ReleaseComObject(movedTask);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception(
                            "A copy of TaskItem is of different unrecognized outlook item type");
                        }

                        // Releases the source task after the copy has been moved and saved.
                        Marshal.ReleaseComObject(theTaskItem);
                    }

                    #endregion

                    #region DLItem
                    // Distribution list
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.DistListItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DistListItem");
                        Logger.Info("Exporting DistListItem");

                        DistListItem theDLItem = (DistListItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Distribution lists are placed by their top-level folder when the type
                        // names local distribution lists, as well as in the attachment and
                        // no-folder cases.
                        if (item.Type.Contains("Local Outlook DistList") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theDLItem);
                            // In this branch the prefix is not checked for being empty, so an
                            // empty top name still gets the separator; for example "" with "Inbox"
                            // gives "\Inbox".
                            if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // item.Type is passed through unchanged, so it only selects a
                                // folder type if it equals one of the "Pst ..." source names.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        DistListItem copyDLItem = (DistListItem)theDLItem.Copy();
                        DistListItem movedDLItem = null;
                        try
                        {
                            // The distribution-list copy is moved straight into the chosen folder;
                            // a failed Move deletes the copy before rethrowing.
                            movedDLItem = (DistListItem)copyDLItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyDLItem.Delete();
                            throw;
                        }
                        // Saves the moved distribution list in the PST before the three references
                        // are released.
                        movedDLItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theDLItem);
                            Marshal.ReleaseComObject(copyDLItem);
                            Marshal.ReleaseComObject(movedDLItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region DocumentItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.DocumentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DocumentItem");
                        Logger.Info("Exporting DocumentItem");

                        DocumentItem theDocItem = (DocumentItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Document items follow the same placement rule, keyed on the local
                        // document type.
                        if (item.Type.Contains("Local Outlook Document") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theDocItem);
                            // As in the distribution-list branch, the top name is joined with
                            // folderPath without checking whether it is empty.
                            if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        DocumentItem copyDocItem = (DocumentItem)theDocItem.Copy();
                        DocumentItem movedDocItem = null;
                        try
                        {
                            // The document copy is moved into the target; a failed Move deletes
                            // the copy before the error propagates.
                            movedDocItem = (DocumentItem)copyDocItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyDocItem.Delete();
                            throw;
                        }
                        movedDocItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theDocItem);
                            Marshal.ReleaseComObject(copyDocItem);
                            Marshal.ReleaseComObject(movedDocItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region JournalItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.JournalItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is JournalItem");
                        Logger.Info("Exporting JournalItem");

                        JournalItem theJournalItem = (JournalItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Journal items are placed by their top-level folder for the local journal
                        // type, attachments, or missing folder information.
                        if (item.Type.Contains("Local Outlook Journal") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theJournalItem);
                            if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // A journal folder is created only if item.Type equals "Pst
                                // Journals" or item.Schema is "Journal"; otherwise the path words
                                // decide.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        JournalItem copyJournalItem = (JournalItem)theJournalItem.Copy();
                        JournalItem movedJournalItem = null;
                        try
                        {
                            // The journal copy is moved; a failed Move deletes it before
                            // rethrowing.
                            movedJournalItem = (JournalItem)copyJournalItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyJournalItem.Delete();
                            throw;
                        }
                        movedJournalItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theJournalItem);
                            Marshal.ReleaseComObject(copyJournalItem);
                            Marshal.ReleaseComObject(movedJournalItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region NoteItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.NoteItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is NoteItem");
                        Logger.Info("Exporting NoteItem");

                        NoteItem theNoteItem = (NoteItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Notes are placed by their top-level folder for the local note type,
                        // attachments, or missing folder information.
                        if (item.Type.Contains("Local Outlook Note") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(theNoteItem);
                            if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // "Local Outlook Note" matches no exchSource case, so a notes
                                // folder is created only through a "Notes" schema.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, "Local Outlook Note", item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        NoteItem copyNoteItem = (NoteItem)theNoteItem.Copy();
                        NoteItem movedNoteItem = null;
                        try
                        {
                            // The note copy is moved into the target; a failed Move deletes it
                            // before rethrowing.
                            movedNoteItem = (NoteItem)copyNoteItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyNoteItem.Delete();
                            throw;
                        }
                        movedNoteItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theNoteItem);
                            Marshal.ReleaseComObject(copyNoteItem);
                            Marshal.ReleaseComObject(movedNoteItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region PostItem
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.PostItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is PostItem");
                        Logger.Info("Exporting PostItem");

                        PostItem thePostItem = (PostItem)sourceOutlookItemObject;

                        //check if the target folder exists - if yes, use it, otherwise create new one
                        MAPIFolder theFolder = null;
                        // Posts follow the same placement rule, keyed on the local post type.
                        if (item.Type.Contains("Local Outlook Post") || item.Type.Contains("Local Outlook Attachments") || (folderName == "" && folderPath == ""))
                        {
                            //check if the target folder exists - if yes, use it, otherwise create new one
                            string prefix = GetItemTopFolderName(thePostItem);
                            if (folderPath != "")
                                prefix = prefix + "\\" + folderPath;
                            theFolder = LookupFolder(ref currentFolder, "", ref folderName, ref prefix);
                            if (theFolder == null) // Folder doesnt exist - we should create it
                            {
                                // item.Type is passed unchanged; a "Pst Public Folders" value
                                // would create public-folder-typed folders.
                                targetSubFolder = CreateFullSubFolderPath(currentFolder, prefix, item.Type, item.Schema);
                            }
                            else
                                targetSubFolder = theFolder;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        PostItem copyPostItem = (PostItem)thePostItem.Copy();
                        PostItem movedPostItem = null;
                        try
                        {
                            // The post copy is moved into the target; unlike the other Export
                            // overload, this branch accepts only a PostItem copy and RSS posts are
                            // not rejected.
                            movedPostItem = (PostItem)copyPostItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyPostItem.Delete();
                            throw;
                        }
                        movedPostItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(thePostItem);
                            Marshal.ReleaseComObject(copyPostItem);
                            Marshal.ReleaseComObject(movedPostItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    #endregion

                    #region Unknown outlook object type
                    else
                    {
                        // Any other runtime type fails this export item, and its COM type name is
                        // included in the recorded message.
                        throw new System.Exception("An object returned from GetItemFromId is of unhandled type = " + sourceOutlookItemObject.GetType());
                    }

                    #endregion

                    //remove the PST File from MAPI Session
                    m_outlookNS.RemoveStore(currentFolder);
                    // The PST is detached after every item and attached again by AddStore for the
                    // next one. Both folder references are released and set to null so that the
                    // catch block and the next iteration do not reuse them.
                    Marshal.ReleaseComObject(currentFolder);
                    Marshal.ReleaseComObject(targetSubFolder);
                    currentFolder = null;
                    targetSubFolder = null;
                }
                catch (Exception e)
                {
                    //clean up on error and remember the error
                    try
                    {
                        // The store is detached only if this iteration attached it. Any failure
                        // during this cleanup is swallowed so that the original error is still the
                        // one recorded.
                        if (pstStoreAdded)
                            m_outlookNS.RemoveStore(currentFolder);
                    }
                    catch (Exception ee) { }
                    // Position stores the 1-based index of the failed item within the input list.
                    item.Position = progress;
                    if (e.InnerException != null)
                    {
                        // Example: an outer message "Failed enumerating existing folders in
                        // outlook: x" with an inner "y" is recorded as "Failed enumerating
                        // existing folders in outlook: x : y".
                        exportResult.Add(item, e.Message + " : " + e.InnerException.Message);
                    }
                    else
                    {
                        exportResult.Add(item, e.Message);
                    }
                    try
                    {
                        // Cleanup after an error. The references are released but not set to null
                        // here; the next iteration overwrites them before use.
                        if (targetSubFolder != null) Marshal.ReleaseComObject(targetSubFolder);
                        if (currentFolder != null) Marshal.ReleaseComObject(currentFolder);
                    }
                    catch (Exception ee) { }
                }
                progressContext.UpdateProgress(progress);
                // Example: after 3 of 8 items this is 37.5, which the int cast truncates to "37%
                // Complete.". Failed items count toward progress as well.
                double percent = (((double)progress) / ((double)totalItems)) * 100;
                progressContext.UpdateStatus(((int)percent).ToString() + "% Complete.");
            }

            //cleanup
            targetSubFolder = null;
            // Local references only; dropping them here has no effect on the COM objects, which
            // were already released per item.
            folder = null;
            currentFolder = null;
            folders = null;

            // Reached only when the loop ran to the end without a shutdown request.
            progressContext.UpdateStatus("Completed.");
        }

        //This function export items to pst store. Important: To make this function work properly, Outlook must be closed!
        public override void Export(IProgressContext progressContext, List<ExportItem> exportItems, string targetFolder, ref ExportResult exportResult)
        {
            // Same per-item cycle as ExportObsolete, but the target path comes from the source
            // item's own folder chain rather than from the request's Exchange folder fields. One
            // target folder is resolved for every item type before the type dispatch.
            string currentProfilePst = "";
            MAPIFolder currentFolder = null;
            MAPIFolder parentFolder = null;
            MAPIFolder targetSubFolder = null;
            // Unlike ExportObsolete, currentFolder is used only while taking the store snapshot;
            // the PST root that is found is kept in parentFolder.
            Folders folders = null;

            int progress = 0;
            ExportItemPst item = null;

            int totalItems = exportItems.Count;

            //foreach source item from exportItemList we move corresponding outlook item to the target pst store
            foreach (ExportItemPst item1 in exportItems)
            {
                //somebody wants to cancel the operation
                if (Shutdown.m_shutdown)
                {
                    // Checked before each item. A shutdown returns without the final "Completed."
                    // status, and the store attached for the previous item has already been
                    // detached by then.
                    parentFolder = null;
                    currentFolder = null;
                    folders = null;
                    return;     //Shutdown request from user, exit export
                }

                item = item1;
                progress++;
                bool pstStoreAdded = false;
                object sourceOutlookItemObject = null;

                try
                {
                    //If souce item is in global address last, we cannot export is
                    if (item.ExchFolderPath == "Global Address List")
                        throw new System.Exception("Export of Global Address List entries is not supported");


                    //log-off and log-in to another profile only when profile is different than in previous interation
                    if (currentProfilePst != item.ProfilePst)
                    {
                        currentProfilePst = item.ProfilePst;
                        if (progress > 1)
                        {
                            m_outlookNS.Logoff();
                        }
                        m_outlookNS.Logon(currentProfilePst, "", true, false);
                    }

                    try
                    {
                        // Same lookup as in ExportObsolete: Eid is the entry ID and Sid the store
                        // ID, and the result is dispatched on its runtime type below.
                        sourceOutlookItemObject = m_outlookNS.GetItemFromID(item.Eid, item.Sid);
                    }
                    catch (Exception e)
                    {
                        // This exact error text is turned into a user-facing explanation; every
                        // other failure is rethrown as it is.
                        if (e.Message == "Your profile is not configured.")
                        {
                            string message =
                                "Unable to locate this e-mail message.\\nIt may have been either deleted, \r\n" +
                                "                            moved, or is located in a profile that is not currently connected.\\n\r\n" +
                                "                            This is usually the case if you are trying to export items from different\\n \r\n" +
                                "                            profile types. e.g. Exchange and pop3 profiles.";
                            throw new Exception(message);
                        }

                        throw;
                    }

                    // StoreIDs open before AddStore. The scan after AddStore uses this list to
                    // find the store that is new.
                    ArrayList existingStores = new ArrayList();
                    folders = m_outlookNS.Folders;
                    try
                    {
                        for (int x = 1; x <= folders.Count; x++)
                        {
                            currentFolder = folders[x];
                            if (currentFolder.StoreID != null)
                            {
                                existingStores.Add(currentFolder.StoreID);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Clean up our reference.
                        if (folders != null)
                        {
                            Marshal.ReleaseComObject(folders);
                        }
                        if (currentFolder != null)
                        {
                            Marshal.ReleaseComObject(currentFolder);
                        }
                        folders = null;
                        currentFolder = null;
                        // The enumeration error is wrapped and rethrown to be recorded for this
                        // item; both references have already been released by then.
                        throw new Exception("Failed enumerating existing folders in outlook: " + e.Message);
                    }
                    // Clean up our reference.
                    Marshal.ReleaseComObject(folders);
                    // currentFolder holds the last root enumerated. Releasing it here leaves no
                    // stale reference into the store list.
                    Marshal.ReleaseComObject(currentFolder);
                    folders = null;

                    //Add pst store for our purposes
                    //If we are export item from Offline Vault, the store is added as a Unicode store
                    // it is neccessary to add store this way, othervise items cannot be enumerated properly
                    if (item.ExchType.Contains("Offline Vault Email"))
                        m_outlookNS.AddStoreEx(targetFolder + "\\X1ContentExport-" + currentProfilePst + ".pst", OlStoreType.olStoreUnicode);
                    else
                        m_outlookNS.AddStore(targetFolder + "\\X1ContentExport-" + currentProfilePst + ".pst");

                    // The Unicode store type is chosen only when ExchType contains the Offline
                    // Vault marker. Both calls use the same path, so the matching below does not
                    // depend on which call was made.
                    pstStoreAdded = true;

                    folders = m_outlookNS.Folders;
                    bool pstfound = false;
                    // The scan runs backwards from the last root. Any root missing from the
                    // snapshot is accepted at once; a root that was already open is accepted only
                    // when its decoded path equals the PST path.
                    for (int x = folders.Count; x >= 1; x--)
                    {
                        parentFolder = folders[x];
                        if (StoreIdInList(parentFolder.StoreID, existingStores))
                        {
                            // ol2003 is true, so GetStorePath decodes PST paths in 4-digit units.
                            string storePath = GetStorePath(parentFolder.StoreID, true);
                            if (storePath == targetFolder + "\\X1ContentExport-" + currentProfilePst + ".pst")
                            {
                                pstfound = true;
                                break;
                            }
                        }
                        else
                        {
                            // A new store root is taken as the PST just attached, and parentFolder
                            // keeps it after the break.
                            pstfound = true;
                            break;
                        }
                    }
                    // Clean up our reference.
                    Marshal.ReleaseComObject(folders);
                    folders = null;
                    // No match means AddStore left no recognisable root. The last root inspected
                    // is released and the item fails, which still triggers RemoveStore in the
                    // catch block.
                    if (!pstfound)
                    {
                        // Clean up our reference.
                        Marshal.ReleaseComObject(parentFolder);
                        throw new System.Exception("could not find the destination PST store I've just added.");
                    }

                    // Renames the PST root to the file's base name before the folder tree is built
                    // under it.
                    parentFolder.Name = "X1ContentExport-" + currentProfilePst;

                    //Retrieve all base folders that the item belongs to.
                    List<MAPIFolder> itemFolders = GetItemFoldersHierarchically(sourceOutlookItemObject);
                    // Make path in exportet pst folder according to the source item's folders
                    string prefixPath = "";
                    string searchFolderName = "";
                    for (int i = 0; i < itemFolders.Count; i++)
                    {
                        //Save first folder item to be able to find the first folder according to FolderName in LookupFolder method
                        if (i == 0)
                        {
                            // searchFolderName is the item's immediate folder, the name
                            // LookupFolder must match exactly.
                            searchFolderName = itemFolders[i].Name;
                        }

                        if (i == 0)
                        {
                            // The path is built by prepending each higher folder. Inbox then
                            // Mailbox gives "Inbox", then "Mailbox\Inbox", so the final string
                            // reads from the root down.
                            prefixPath = itemFolders[i].Name + prefixPath;
                        }
                        else
                        {
                            prefixPath = itemFolders[i].Name + "\\" + prefixPath;
                        }
                    }

                    //Search, if the path already exist in target PST file
                    MAPIFolder theFolder = null;
                    // LookupFolder searches the whole PST tree for a folder named searchFolderName
                    // whose path below the PST root is prefixPath. An item exported earlier from
                    // the same folder therefore reuses the folder created for it.
                    theFolder = LookupFolder(ref parentFolder, "", ref searchFolderName, ref prefixPath);
                    if (theFolder == null) // Folder doesnt exist - we should create it
                    {
                        // When no folder matches, the chain is created under the PST root from the
                        // root-most folder down, and any levels that already exist are reused.
                        targetSubFolder = CreateFullSubFolderPath(parentFolder, ref itemFolders);
                    }
                    else
                        targetSubFolder = theFolder;

                    //If it already exists, do not create path, use existent one


                    #region Process Exported item from outlook
                    if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.MailItem)
                    {
                        MailItem theMail = (MailItem)sourceOutlookItemObject;

                        // Preserved unread status has to be set in different way than to target PST file is sent
                        bool restoreCompleteFlag = false;
                        if (theMail.FlagStatus == OlFlagStatus.olFlagComplete)
                        {
                            // A completed flag is cleared before copying and set again afterwards
                            // on both the source and the exported mail.
                            theMail.FlagStatus = OlFlagStatus.olNoFlag;
                            restoreCompleteFlag = true;
                        }

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        MailItem mailCopy = (MailItem)theMail.Copy();

                        MailItem movedMail = (MailItem)mailCopy.Move(targetSubFolder);

                        // Restore unread status
                        if (restoreCompleteFlag)
                        {
                            theMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            // Sent mail takes the restored flag directly. Unsent mail is first
                            // fetched again from the PST using its new EntryID and the PST root's
                            // StoreID.
                            if (movedMail.Sent)
                            {
                                movedMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                            else
                            {
                                // if item has not been sent (is in drafts folder), setting unreaded status will not affect it because it is not received yet
                                // get item from new location, because after this operation, you cannot set propertie of some item properly (this is bug in Outlook)
                                movedMail = (MailItem)m_outlookNS.GetItemFromID(movedMail.EntryID, parentFolder.StoreID);
                                movedMail.FlagStatus = OlFlagStatus.olFlagComplete;
                            }
                        }

                        // Saves the moved mail, with any restored flag, into the PST.
                        movedMail.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(mailCopy);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.MeetingItem)
                    {
                        // MeetingItem represents a single-occurence meeting in the Calendar folder.
                        // AppointmentItem, that we use for exporting calendar items, does not work proper with if item is a meeting.
                        Logger.Info("An object returned from GetItemFromId is MeetingItem");
                        Logger.Info("Exporting MeetingItem");

                        MeetingItem theMItem = (MeetingItem)sourceOutlookItemObject;

                        MeetingItem copyMItem = (MeetingItem)theMItem.Copy();
                        MeetingItem movedMItem = null;
                        try
                        {
                            // The meeting copy is moved into the shared target folder; a failed
                            // Move deletes the copy before rethrowing.
                            movedMItem = (MeetingItem)copyMItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyMItem.Delete();
                            throw;
                        }
                        movedMItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theMItem);
                            Marshal.ReleaseComObject(copyMItem);
                            Marshal.ReleaseComObject(movedMItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.AppointmentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is AppointmentItem.");
                        Logger.Info("Exporting AppointmentItem");

                        AppointmentItem theAppointment = (AppointmentItem)sourceOutlookItemObject;

                        AppointmentItem theAppoint = null;
                        AppointmentItem movedAppointment = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // The copy is accepted as an AppointmentItem or a MailItem, and each is
                        // moved and saved the same way.
                        object obj = theAppointment.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.AppointmentItem)
                        {
                            theAppoint = (AppointmentItem)obj;

                            try
                            {
                                // If Move throws, the copy is deleted so the failed item leaves no
                                // duplicate in the source folder.
                                movedAppointment = (AppointmentItem)theAppoint.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theAppoint.Delete();
                                throw;
                            }

                            movedAppointment.Save();

                            Marshal.ReleaseComObject(theAppoint);
                            Marshal.ReleaseComObject(movedAppointment);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception("A copy of AppointmentItem is of different unrecognized outlook item type");
                        }

                        // The source appointment is released only after a successful dispatch;
                        // exceptions skip this line.
                        Marshal.ReleaseComObject(theAppointment);
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.ContactItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is ContactItem");
                        Logger.Info("Exporting ContactItem");

                        ContactItem theCItem = (ContactItem)sourceOutlookItemObject;

                        ContactItem theContact = null;
                        ContactItem movedContact = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // A contact copy may be a ContactItem or a MailItem; any other type fails
                        // the item with its own message.
                        object obj = theCItem.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.ContactItem)
                        {
                            theContact = (ContactItem)obj;
                            try
                            {
                                // The contact copy is moved to the target; a failed Move deletes
                                // the copy before rethrowing.
                                movedContact = (ContactItem)theContact.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theContact.Delete();
                                throw;
                            }

                            movedContact.Save();

                            Marshal.ReleaseComObject(theContact);
                            Marshal.ReleaseComObject(movedContact);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception("A copy of ContactItem is of different unrecognized outlook item type");
                        }

                        // Releases the source contact once its copy has been handled.
                        Marshal.ReleaseComObject(theCItem);
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.TaskItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is TaskItem");
                        Logger.Info("Exporting TaskItem");

                        TaskItem theTaskItem = (TaskItem)sourceOutlookItemObject;

                        TaskItem theTask = null;
                        TaskItem movedTask = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // A task copy is accepted as a TaskItem or a MailItem.
                        object obj = theTaskItem.Copy();
                        if (obj is Microsoft.Office.Interop.Outlook.TaskItem)
                        {
                            theTask = (TaskItem)obj;
                            try
                            {
                                // The task copy is moved; a failed Move deletes it and rethrows so
                                // the error is recorded.
                                movedTask = (TaskItem)theTask.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theTask.Delete();
                                throw;
                            }
                            movedTask.Save();

                            Marshal.ReleaseComObject(theTask);
                            Marshal.ReleaseComObject(movedTask);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception("A copy of TaskItem is of different unrecognized outlook item type");
                        }

                        // Releases the source task after the copy has been moved and saved.
                        Marshal.ReleaseComObject(theTaskItem);
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.DistListItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DistListItem");
                        Logger.Info("Exporting DistListItem");

                        // Distribution lists, documents, journal entries and notes are handled the
                        // same way: copy, move, save, and delete the copy if the move fails.
                        DistListItem theDLItem = (DistListItem)sourceOutlookItemObject;

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        DistListItem copyDLItem = (DistListItem)theDLItem.Copy();
                        DistListItem movedDLItem = null;
                        try
                        {
                            // The distribution-list copy is moved into the target resolved before
                            // dispatch.
                            movedDLItem = (DistListItem)copyDLItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyDLItem.Delete();
                            throw;
                        }
                        movedDLItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theDLItem);
                            Marshal.ReleaseComObject(copyDLItem);
                            Marshal.ReleaseComObject(movedDLItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.DocumentItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is DocumentItem");
                        Logger.Info("Exporting DocumentItem");

                        DocumentItem theDocItem = (DocumentItem)sourceOutlookItemObject;

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        DocumentItem copyDocItem = (DocumentItem)theDocItem.Copy();
                        DocumentItem movedDocItem = null;
                        try
                        {
                            // The document copy is moved; on failure it is deleted and the error
                            // is rethrown.
                            movedDocItem = (DocumentItem)copyDocItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyDocItem.Delete();
                            throw;
                        }
                        movedDocItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theDocItem);
                            Marshal.ReleaseComObject(copyDocItem);
                            Marshal.ReleaseComObject(movedDocItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.JournalItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is JournalItem");
                        Logger.Info("Exporting JournalItem");

                        JournalItem theJournalItem = (JournalItem)sourceOutlookItemObject;

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        JournalItem copyJournalItem = (JournalItem)theJournalItem.Copy();
                        JournalItem movedJournalItem = null;
                        try
                        {
                            // The journal copy is moved; on failure it is deleted and the error is
                            // rethrown.
                            movedJournalItem = (JournalItem)copyJournalItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyJournalItem.Delete();
                            throw;
                        }
                        movedJournalItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theJournalItem);
                            Marshal.ReleaseComObject(copyJournalItem);
                            Marshal.ReleaseComObject(movedJournalItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.NoteItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is NoteItem");
                        Logger.Info("Exporting NoteItem");

                        NoteItem theNoteItem = (NoteItem)sourceOutlookItemObject;

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        NoteItem copyNoteItem = (NoteItem)theNoteItem.Copy();
                        NoteItem movedNoteItem = null;
                        try
                        {
                            // The note copy is moved; on failure it is deleted and the error is
                            // rethrown.
                            movedNoteItem = (NoteItem)copyNoteItem.Move(targetSubFolder);
                        }
                        catch (Exception e)
                        {
                            copyNoteItem.Delete();
                            throw;
                        }
                        movedNoteItem.Save();

                        //Clean up
                        try
                        {
                            Marshal.ReleaseComObject(theNoteItem);
                            Marshal.ReleaseComObject(copyNoteItem);
                            Marshal.ReleaseComObject(movedNoteItem);
                        }
                        catch (System.Runtime.InteropServices.InvalidComObjectException e)
                        {
                            Logger.Info("InvalidComObjectException trown when trying to release ComObjects: " + e.Message);
                        }
                        catch (System.Runtime.InteropServices.COMException e)
                        {
                            Logger.Info("COMException trown when trying to release ComObjects: " + e.Message);
                        }
                    }
                    else if (sourceOutlookItemObject is Microsoft.Office.Interop.Outlook.PostItem)
                    {
                        Logger.Info("An object returned from GetItemFromId is PostItem");
                        Logger.Info("Exporting PostItem");

                        PostItem thePostItem = (PostItem)sourceOutlookItemObject;

                        // RSS posts are rejected before any copy is made, so nothing new appears
                        // in the source folder.
                        if (thePostItem.MessageClass == "IPM.Post.Rss")
                        {
                            throw new Exception("Rss Post Items export is not supported.");
                        }

                        PostItem postCopy = null;
                        PostItem movedPost = null;
                        MailItem theMail = null;
                        MailItem movedMail = null;

                        // move email to targetSubFolder in target pst folder that was specified in the request
                        object obj = thePostItem.Copy();
                        // Post copies are dispatched like appointments: a PostItem or a MailItem
                        // is accepted, and anything else fails the item.
                        if (obj is Microsoft.Office.Interop.Outlook.PostItem)
                        {
                            postCopy = (PostItem)obj;
                            try
                            {
                                movedPost = (PostItem)postCopy.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                postCopy.Delete();
                                throw;
                            }
                            // Saves the moved post in the PST before the copy and moved references
                            // are released.
                            movedPost.Save();

                            Marshal.ReleaseComObject(postCopy);
                            Marshal.ReleaseComObject(movedPost);
                        }
                        else if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                        {
                            theMail = (MailItem)obj;

                            try
                            {
                                movedMail = (MailItem)theMail.Move(targetSubFolder);
                            }
                            catch (Exception e)
                            {
                                theMail.Delete();
                                throw;
                            }
                            movedMail.Save();

                            Marshal.ReleaseComObject(theMail);
                            Marshal.ReleaseComObject(movedMail);
                        }
                        else
                        {
                            throw new Exception("A copy of PostItem is of different unrecognized outlook item type");
                        }

                        // The source post is released after its copy has been handled.
                        Marshal.ReleaseComObject(thePostItem);
                    }
                    else
                    {
                        // Item types outside the ten handled above are reported with their runtime
                        // type name.
                        throw new System.Exception("An object returned from GetItemFromId is of unhandled type = " + sourceOutlookItemObject.GetType());
                    }
                    #endregion

                    //remove the PST File from MAPI Session
                    m_outlookNS.RemoveStore(parentFolder);
                    // Detaches the PST after each item and releases both folder references.
                    // AddStore reattaches the same file for the next item.
                    Marshal.ReleaseComObject(parentFolder);
                    Marshal.ReleaseComObject(targetSubFolder);
                    targetSubFolder = null;
                    parentFolder = null;
                }
                catch (Exception e)
                {
                    //clean up on error and remember the error
                    try
                    {
                        // Detaches the store only if AddStore ran in this iteration. Cleanup
                        // exceptions are ignored so that the original error is the one recorded.
                        if (pstStoreAdded)
                            m_outlookNS.RemoveStore(parentFolder);
                    }
                    catch (Exception ee) { }
                    // Records the 1-based index of the failed item for the caller.
                    item.Position = progress;
                    if (e.InnerException != null)
                    {
                        exportResult.Add(item, e.Message + " : " + e.InnerException.Message);
                    }
                    else
                    {
                        exportResult.Add(item, e.Message);
                    }
                    try
                    {
                        if (targetSubFolder != null) Marshal.ReleaseComObject(targetSubFolder);
                        if (parentFolder != null) Marshal.ReleaseComObject(parentFolder);
                    }
                    catch (Exception ee) { }
                }
                progressContext.UpdateProgress(progress);
                double percent = (((double)progress) / ((double)totalItems)) * 100;
                // Percentage truncated to an int; for example item 1 of 3 gives 33.33, shown as
                // "33% Complete.".
                progressContext.UpdateStatus(((int)percent).ToString() + "% Complete.");
            }

            //cleanup
            targetSubFolder = null;
            // Drops local references only; the COM objects were already released inside the loop.
            parentFolder = null;
            currentFolder = null;
            folders = null;

            // Reported only when every item was attempted without a shutdown request.
            progressContext.UpdateStatus("Completed.");
        }

        /// <summary>
        /// Adds a contact to galFolder from an address entry: the entry's Address goes into
        /// BusinessAddress and its Name into NickName, then the contact is saved and released. The
        /// ref parameters are only read.
        /// </summary>
        private void AddAddrEntryAsContactItem(ref MAPIFolder galFolder, ref AddressEntry addrEntry)
        {
            ContactItem newContact = (ContactItem)galFolder.Items.Add(OLItemType.ContactItem);
            newContact.BusinessAddress = addrEntry.Address;
            newContact.NickName = addrEntry.Name;
            newContact.Save();
            Marshal.ReleaseComObject(newContact);
        }

        /// <summary>
        /// Walks from the item's parent folder up through each parent that is a MAPIFolder and
        /// returns the name of the outermost one, for example "Mailbox" for an item in
        /// Mailbox\Inbox\Work.
        /// </summary>
        private string GetItemTopFolderName(object itemObj)
        {
            object parent = null;

            // Separate if statements, one per supported item interface. An object that matches
            // none of them leaves parent null.
            if (itemObj is MailItem)
            {
                parent = ((MailItem)itemObj).Parent;
            }
            if (itemObj is MeetingItem)
            {
                parent = ((MeetingItem)itemObj).Parent;
            }
            if (itemObj is AppointmentItem)
            {
                parent = ((AppointmentItem)itemObj).Parent;
            }
            if (itemObj is ContactItem)
            {
                parent = ((ContactItem)itemObj).Parent;
            }
            if (itemObj is TaskItem)
            {
                parent = ((TaskItem)itemObj).Parent;
            }
            if (itemObj is DistListItem)
            {
                parent = ((DistListItem)itemObj).Parent;
            }
            if (itemObj is DocumentItem)
            {
                parent = ((DocumentItem)itemObj).Parent;
            }
            if (itemObj is JournalItem)
            {
                parent = ((JournalItem)itemObj).Parent;
            }
            if (itemObj is NoteItem)
            {
                parent = ((NoteItem)itemObj).Parent;
            }
            if (itemObj is PostItem)
            {
                parent = ((PostItem)itemObj).Parent;
            }

            // A null parent, which includes any unlisted item type, returns a fixed label instead
            // of a folder name.
            if (parent == null)
                return "BELDAFEN Content Export - Top of Personal Folders";

            MAPIFolder theFolder = null;
            string name = null;

            if (parent is MAPIFolder)
            {
                theFolder = (MAPIFolder)parent;
                name = theFolder.Name;

                // The loop stops once the parent is no longer a MAPIFolder; in Outlook, a store
                // root's parent is the namespace.
                while (theFolder.Parent != null && theFolder.Parent is MAPIFolder)
                {
                    theFolder = (MAPIFolder)theFolder.Parent;
                    name = theFolder.Name;
                }
            }
            else
            {
                // A parent that exists but is not a folder raises an error, which becomes the
                // current item's recorded failure.
                throw new Exception("Item's parent is not MAPIFolder");
            }

            return name;
        }

        /// <summary>
        /// Returns the folders from the item's own folder up to the store root, nearest first.
        /// Returns null when the item type is unlisted or has no parent.
        /// </summary>
        private List<MAPIFolder> GetItemFoldersHierarchically(object itemObj)
        {
            object parent = null;

            if (itemObj is MailItem)
            {
                parent = ((MailItem)itemObj).Parent;
            }
            if (itemObj is MeetingItem)
            {
                parent = ((MeetingItem)itemObj).Parent;
            }
            if (itemObj is AppointmentItem)
            {
                parent = ((AppointmentItem)itemObj).Parent;
            }
            if (itemObj is ContactItem)
            {
                parent = ((ContactItem)itemObj).Parent;
            }
            if (itemObj is TaskItem)
            {
                parent = ((TaskItem)itemObj).Parent;
            }
            if (itemObj is DistListItem)
            {
                parent = ((DistListItem)itemObj).Parent;
            }
            if (itemObj is DocumentItem)
            {
                parent = ((DocumentItem)itemObj).Parent;
            }
            if (itemObj is JournalItem)
            {
                parent = ((JournalItem)itemObj).Parent;
            }
            if (itemObj is NoteItem)
            {
                parent = ((NoteItem)itemObj).Parent;
            }
            if (itemObj is PostItem)
            {
                parent = ((PostItem)itemObj).Parent;
            }

            if (parent == null)
                return null;

            MAPIFolder theFolder = null;
            List<MAPIFolder> folders = new List<MAPIFolder>();

            if (parent is MAPIFolder)
            {
                theFolder = (MAPIFolder)parent;
                folders.Add(theFolder);

                // Each step adds the parent folder, so a message in Mailbox\Inbox\Work yields
                // Work, Inbox, Mailbox.
                while (theFolder.Parent != null && theFolder.Parent is MAPIFolder)
                {
                    theFolder = (MAPIFolder)theFolder.Parent;
                    folders.Add(theFolder);
                }
            }
            else
            {
                throw new Exception("Item's parent is not MAPIFolder");
            }

            return folders;
        }

        /// <summary>
        /// Returns false for an empty folder. Each MailItem in the folder is compared with item by
        /// Subject, attachment count and attachment FileName/PathName, and the first difference
        /// returns false. It returns true only when no compared MailItem differs, which includes a
        /// folder that holds no MailItems.
        /// </summary>
        private bool ItemExistsInDestPstFolder(MailItem item, MAPIFolder folderPathSubFolder)
        {
            Items items = folderPathSubFolder.Items;
            if (items.Count <= 0)
                return false;

            // The folder's items are indexed from 1; non-mail items, or a null item, are skipped.
            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i] is MailItem && item != null)
                {
                    MailItem existingItem = (MailItem)items[i];
                    if (item.Subject != existingItem.Subject)
                        return false;

                    if (existingItem.Attachments.Count != item.Attachments.Count)
                        return false;

                    bool exists = false;
                    // Every attachment position must find an entry with equal FileName and
                    // PathName; one position without a match returns false.
                    for (int ii = 1; ii <= item.Attachments.Count; ii++)
                    {
                        exists = false; //suppose that item is not included yet
                        for (int i1 = 1; i1 <= existingItem.Attachments.Count; i1++)
                        {
                            if (item.Attachments[i1].FileName == existingItem.Attachments[ii].FileName
                                && item.Attachments[i1].PathName == existingItem.Attachments[ii].PathName)
                            {
                                exists = true; //item exists in 
                                break;
                            }
                        }
                        if (!exists)
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Object overload covering AppointmentItem, MeetingItem, ContactItem and TaskItem. A pair
        /// is compared only when the folder item and obj are the same one of these types, using the
        /// same subject, count and attachment rules as the MailItem overload.
        /// </summary>
        private bool ItemExistsInDestPstFolder(object obj, MAPIFolder folderPathSubFolder)
        {
            Items items = folderPathSubFolder.Items;
            if (items.Count <= 0)
                return false;

            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i] is AppointmentItem && obj is AppointmentItem)
                {
                    AppointmentItem existingItem = (AppointmentItem)items[i];
                    AppointmentItem item = (AppointmentItem)obj;
                    if (item.Subject != existingItem.Subject)
                        return false;

                    if (existingItem.Attachments.Count != item.Attachments.Count)
                        return false;

                    bool exists = false;
                    for (int ii = 1; ii <= item.Attachments.Count; ii++)
                    {
                        exists = false; //suppose that item is not included yet
                        for (int i1 = 1; i1 <= existingItem.Attachments.Count; i1++)
                        {
                            if (item.Attachments[i1].FileName == existingItem.Attachments[ii].FileName
                                && item.Attachments[i1].PathName == existingItem.Attachments[ii].PathName)
                            {
                                exists = true; //item exists in 
                                break;
                            }
                        }
                        if (!exists)
                            return false;
                    }
                }
                // Meeting pairs are checked the same way as appointment pairs; an object of one
                // type is never compared against the other.
                if (items[i] is MeetingItem && obj is MeetingItem)
                {
                    MeetingItem existingItem = (MeetingItem)items[i];
                    MeetingItem item = (MeetingItem)obj;
                    if (item.Subject != existingItem.Subject)
                        return false;

                    if (existingItem.Attachments.Count != item.Attachments.Count)
                        return false;

                    bool exists = false;
                    for (int ii = 1; ii <= item.Attachments.Count; ii++)
                    {
                        exists = false; //suppose that item is not included yet
                        for (int i1 = 1; i1 <= existingItem.Attachments.Count; i1++)
                        {
                            if (item.Attachments[i1].FileName == existingItem.Attachments[ii].FileName
                                && item.Attachments[i1].PathName == existingItem.Attachments[ii].PathName)
                            {
                                exists = true; //item exists in 
                                break;
                            }
                        }
                        if (!exists)
                            return false;
                    }
                }
                // Contact pairs compare Subject, attachment count and attachment names and paths.
                if (items[i] is ContactItem && obj is ContactItem)
                {
                    ContactItem existingItem = (ContactItem)items[i];
                    ContactItem item = (ContactItem)obj;
                    if (item.Subject != existingItem.Subject)
                        return false;

                    if (existingItem.Attachments.Count != item.Attachments.Count)
                        return false;

                    bool exists = false;
                    for (int ii = 1; ii <= item.Attachments.Count; ii++)
                    {
                        exists = false; //suppose that item is not included yet
                        for (int i1 = 1; i1 <= existingItem.Attachments.Count; i1++)
                        {
                            if (item.Attachments[i1].FileName == existingItem.Attachments[ii].FileName
                                && item.Attachments[i1].PathName == existingItem.Attachments[ii].PathName)
                            {
                                exists = true; //item exists in 
                                break;
                            }
                        }
                        if (!exists)
                            return false;
                    }
                }
                // Task pairs compare Subject, attachment count and attachment names and paths.
                if (items[i] is TaskItem && obj is TaskItem)
                {
                    TaskItem existingItem = (TaskItem)items[i];
                    TaskItem item = (TaskItem)obj;
                    if (item.Subject != existingItem.Subject)
                        return false;

                    if (existingItem.Attachments.Count != item.Attachments.Count)
                        return false;

                    bool exists = false;
                    for (int ii = 1; ii <= item.Attachments.Count; ii++)
                    {
                        exists = false; //suppose that item is not included yet
                        for (int i1 = 1; i1 <= existingItem.Attachments.Count; i1++)
                        {
                            if (item.Attachments[i1].FileName == existingItem.Attachments[ii].FileName
                                && item.Attachments[i1].PathName == existingItem.Attachments[ii].PathName)
                            {
                                exists = true; //item exists in 
                                break;
                            }
                        }
                        if (!exists)
                            return false;
                    }
                }
            }

            // Reached when the folder is non-empty and no compared item differed.
            return true;
        }

        /// <summary>
        /// Creates each missing segment of a backslash-separated path under parentFolder and
        /// returns the deepest folder. Existing segments are reused through FindFolder. A new
        /// segment's type is chosen from words in the whole path first, then from exchSource or
        /// schema, and is otherwise a mail folder.
        /// </summary>
        private MAPIFolder CreateFullSubFolderPath(MAPIFolder parentFolder, string exchFolderPath, string exchSource, string schema)
        {
            char[] bs = new char[1] { '\\' };

            // Example: "Mailbox\Calendar\Team" splits into three segments. Because the path
            // contains "Calendar", Mailbox and Calendar are created as mail folders and Team as a
            // calendar folder.
            string[] exchFolderPaths = exchFolderPath.Split(bs);
            MAPIFolder targetFolder = null;

            for (int i = 0; i < exchFolderPaths.Length; i++)
            {
                targetFolder = FindFolder(parentFolder.Folders, exchFolderPaths[i]);
                if (targetFolder == null)
                {
                    // The tests read the whole path, not the current segment, so a path containing
                    // "Inbox" anywhere makes every new segment a mail folder.
                    if (exchFolderPath.Contains("Inbox"))
                    {
                        targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                    }
                    else if (exchFolderPath.Contains("Sent Items"))
                    {
                        // Paths containing "Sent Items" or "Deleted Items" also create mail
                        // folders at every level.
                        targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                    }
                    else if (exchFolderPath.Contains("Deleted Items"))
                    {
                        targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                    }
                    else if (exchFolderPath.Contains("Tasks"))
                    {
                        // For typed paths only the last segment gets the special type, and earlier
                        // segments are created as mail folders. A single-segment path takes the
                        // special type straight away.
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderTasks);
                        }
                    }
                    else if (exchFolderPath.Contains("Calendar"))
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderCalendar);
                        }
                    }
                    else if (exchFolderPath.Contains("Contacts"))
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderContacts);
                        }
                    }
                    else if (exchSource == "Pst Contacts" || schema == "Contacts")
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderContacts);
                        }
                    }
                    else if (exchSource == "Pst Calendars" || schema == "Calendar")
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderCalendar);
                        }
                    }
                    else if (exchSource == "Pst Tasks" || schema == "Tasks")
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderTasks);
                        }
                    }
                    else if (exchSource == "Pst Journals" || schema == "Journal")
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderJournal);
                        }
                    }
                    else if (exchSource == "Pst Notes" || schema == "Notes")
                    {
                        if (exchFolderPaths.Length > 1 && i < exchFolderPaths.Length - 1)
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                        }
                        else
                        {
                            targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderNotes);
                        }
                    }
                    else if (exchSource == "Pst Public Folders")
                    {
                        // A "Pst Public Folders" source creates every missing segment with the
                        // all-public-folders default type.
                        targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olPublicFoldersAllPublicFolders);
                    }
                    else
                    {
                        targetFolder = parentFolder.Folders.Add(exchFolderPaths[i], OlDefaultFolders.olFolderInbox);
                    }
                }
                // The found or new folder becomes the parent of the next segment.
                parentFolder = targetFolder;
            }

            // Split always returns at least one segment, so this fallback returns parentFolder
            // only when Add produced no folder.
            if (targetFolder == null)
            {
                return parentFolder;
            }
            return targetFolder;
        }

        /// <summary>
        /// Rebuilds the source folder chain under parentFolder. itemFoldersList is nearest-first,
        /// so walking it from the end creates the store-root name first and the item's own folder
        /// last, and the method returns that last folder.
        /// </summary>
        private MAPIFolder CreateFullSubFolderPath(MAPIFolder parentFolder, ref List<MAPIFolder> itemFoldersList)
        {
            MAPIFolder targetFolder = null;
            object folderType = null;

            // need to process this item in reverse order, bacause first folder, is the top folder and we need to create path bottom-up
            for (int i = itemFoldersList.Count - 1; i >= 0; i--)
            {
                // first, try if this folder already exists
                targetFolder = FindFolder(parentFolder.Folders, itemFoldersList[i].Name);

                if (targetFolder == null)
                {
                    // Count == 2 means the item sits directly under the store root. In that case
                    // Drafts and Outbox get their own default types, while Deleted Items and Sent
                    // Items are created as mail folders.
                    if (itemFoldersList.Count == 2 && itemFoldersList[i].Name == "Drafts")
                    {
                        folderType = OlDefaultFolders.olFolderDrafts;
                    }
                    else if (itemFoldersList.Count == 2 && itemFoldersList[i].Name == "Deleted Items")
                    {
                        folderType = OlDefaultFolders.olFolderInbox;
                    }
                    else if (itemFoldersList.Count == 2 && itemFoldersList[i].Name == "Outbox")
                    {
                        folderType = OlDefaultFolders.olFolderOutbox;
                    }
                    else if (itemFoldersList.Count == 2 && itemFoldersList[i].Name == "Sent Items")
                    {
                        folderType = OlDefaultFolders.olFolderInbox;
                    }
                    else
                    {
                        // Otherwise the type follows the source folder's DefaultItemType; for
                        // example a folder that holds appointments becomes a calendar folder, and
                        // distribution-list, mail, post and any other types become mail folders.
                        switch (itemFoldersList[i].DefaultItemType)
                        {
                            case OlItemType.olAppointmentItem:
                                folderType = OlDefaultFolders.olFolderCalendar;
                                break;
                            case OlItemType.olContactItem:
                                folderType = OlDefaultFolders.olFolderContacts;
                                break;
                            case OlItemType.olDistributionListItem:
                                folderType = OlDefaultFolders.olFolderInbox;
                                break;
                            case OlItemType.olJournalItem:
                                folderType = OlDefaultFolders.olFolderJournal;
                                break;
                            case OlItemType.olMailItem:
                                folderType = OlDefaultFolders.olFolderInbox;
                                break;
                            case OlItemType.olNoteItem:
                                folderType = OlDefaultFolders.olFolderNotes;
                                break;
                            case OlItemType.olPostItem:
                                folderType = OlDefaultFolders.olFolderInbox;
                                break;
                            case OlItemType.olTaskItem:
                                folderType = OlDefaultFolders.olFolderTasks;
                                break;
                            default:
                                folderType = OlDefaultFolders.olFolderInbox;
                                break;
                        }
                    }
                    // Folders.Add takes the new folder's name and a default-folder constant that
                    // sets its type.
                    targetFolder = parentFolder.Folders.Add(itemFoldersList[i].Name, folderType);
                }

                // Each created or reused level becomes the parent for the next name in the chain.
                parentFolder = targetFolder;
            }

            if (targetFolder == null)
            {
                return parentFolder;
            }
            return targetFolder;
        }

        /// <summary>
        /// Linear, case-sensitive search of a 1-based folder collection. Returns the first exact
        /// name match, or null when nothing matches.
        /// </summary>
        private MAPIFolder FindFolder(Folders folders, string folderName)
        {
            for (int i = 1; i <= folders.Count; i++)
            {
                if (folders[i].Name == folderName)
                {
                    return folders[i];
                }
            }
            return null;
        }

        /// <summary>
        /// True only when File.Exists reports a file at the given path; a null or invalid path
        /// yields false.
        /// </summary>
        public bool StorePathExists(string storeIdPath)
        {
            if (System.IO.File.Exists(storeIdPath))
                return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with each stored ID. A null storeId matches nothing
        /// here, because the snapshots built by the export loops hold only non-null IDs.
        /// </summary>
        public bool StoreIdInList(string storeId, ArrayList storeIdList)
        {
            foreach (string item in storeIdList)
            {
                if (storeId == item)
                    return true;
            }
            return false;
        }

        //from MFCMAPI:
        //Some slightly odd code to extract the path information from PST/OST EIDs.
        public string GetStorePath(string storeId, bool ol2003)
        {
            //provider is always the PST/OST provider dll
            int offset = storeId.IndexOf("0000", 9) + 4;
            // offset is the position just after the first "0000" found at or beyond index 9. The
            // provider name runs from there up to the next "00" and is decoded two hex digits per
            // character.
            int len = storeId.IndexOf("00", offset) - offset; // len is in uints
            string provider = storeId.Substring(offset, len);
            // Trimming and lowercasing make the comparisons below exact against the lowercase
            // provider names.
            provider = Hex2ToString(provider).Trim();
            provider = provider.ToLower();

            string storePath = "";
            // now find the profile path
            if (provider == "mspst.dll" || provider == "pstprx.dll")
            {
                if (ol2003)
                {
                    // For the PST providers the path is the hex tail after the last run of eight
                    // zeros. With ol2003 it is decoded in 4-digit units; otherwise it starts 36
                    // digits further on and is decoded in 2-digit units.
                    offset = storeId.LastIndexOf("00000000") + 8;
                    storePath = storeId.Substring(offset);
                    storePath = Hex4ToString(storePath).Trim();
                }
                else
                {
                    offset = storeId.LastIndexOf("00000000") + 36;
                    storePath = storeId.Substring(offset);
                    storePath = Hex2ToString(storePath).Trim();
                }
            }
            else if (provider == "msncon.dll")
            {
                // For this provider the path starts after the last "00" found before the final two
                // digits.
                offset = storeId.LastIndexOf("00", storeId.Length - 2) + 2;
                storePath = storeId.Substring(offset);
                storePath = Hex4ToString(storePath).Trim();
            }
            else if (provider == "emsmdb.dll")
            {
                // Exchange stores, and stores with an empty or unknown provider, get these fixed
                // strings in place of a path. Export compares them against the PST path like any
                // other result.
                storePath = "Exchange Store";
            }
            else if (provider == "")
            {
                // An empty provider is logged together with the full storeId before the fixed text
                // is returned.
                Logger.Error("Cannot determine store provider from storeId=" + storeId);
                storePath = "Cannot determine store provider";
            }
            else
            {
                storePath = "Unknown store path";
            }

            return storePath;
        }

        //return string from hex2 bytes(or 16 bits)
        private string Hex2ToString(string Data)
        {
            // Decodes pairs of hex digits into characters and drops zero characters, so "41420043"
            // gives "ABC". An odd-length input fails with an exception on its final single digit.
            string decodedChar;
            string result = "";
            while (Data.Length > 0)
            {
                decodedChar = System.Convert.ToChar(System.Convert.ToUInt32(Data.Substring(0, 2), 16)).ToString();
                if (decodedChar != "\0")
                {
                    result += decodedChar;
                }
                Data = Data.Substring(2, Data.Length - 2);
            }
            return result;
        }

        //return string from hex4 bytes(or 32 bits)
        private string Hex4ToString(string Data)
        {
            // Reads only the first two of every four hex digits, skipping the other two, and drops
            // zeros, so "41004200" gives "AB". If fewer than four digits remain after a decode,
            // they are appended raw, so "410042" gives "AB42".
            string decodedChar;
            string result = "";
            while (Data.Length > 0)
            {
                decodedChar = System.Convert.ToChar(System.Convert.ToUInt32(Data.Substring(0, 2), 16)).ToString();
                if (decodedChar != "\0")
                {
                    result += decodedChar;
                }
                if (Data.Length < 4)
                {
                    return result + Data;
                }
                Data = Data.Substring(4, Data.Length - 4);
            }
            return result;
        }

        //Below are functions based on .NET Microsoft examples to check EID of the item to get Store EID and Item Folder EID

        private string Hex2String(string msg)
        {
            // An odd-length input is logged and returned unchanged rather than decoded.
            if (msg.Length % 2 != 0)
            {
                Logger.Info("String bad length, It is not divided by 2 : " + msg);
                Logger.Info("Cannot determine store provider");
                return msg;
            }

            string returnValue = "";

            while (msg.Length > 0)
            {
                string hexChar = msg.Substring(0, 2);
                // Each pair becomes one character, and zero characters are kept.
                // Substring(msg.Length - (msg.Length - 2)) equals Substring(2), which drops the
                // pair just read.
                Int16 decimalNumber = Convert.ToInt16(hexChar, 16);
                returnValue = returnValue + (char)decimalNumber;
                msg = msg.Substring(msg.Length - (msg.Length - 2));
            }
            return returnValue;
        }

        private string Hex4String(string msg)
        {
            // Input whose length is not a multiple of 4 is logged and returned unchanged.
            if (msg.Length % 4 != 0)
            {
                Logger.Info("String bad length, It is not divided by 4 : " + msg);
                Logger.Info("Cannot determine path of pst file");
                return msg;
            }

            string returnValue = "";

            while (msg.Length > 0)
            {
                string hexChar = msg.Substring(0, 4);
                // Each 4-digit unit is byte-swapped before parsing, so "4100" becomes "0041",
                // which is 'A'. Units that parse to zero are dropped.
                string convertedChar = hexChar.Substring(2, 2) + hexChar.Substring(0, 2);
                Int16 decimalNumber = Convert.ToInt16(convertedChar, 16);

                if (decimalNumber != 0)
                {
                    returnValue = returnValue + (char)decimalNumber;
                }
                msg = msg.Substring(msg.Length - (msg.Length - 4));
            }
            return returnValue;
        }

        /// <summary>
        /// Reports this exporter as the PST kind to callers that hold it as an Exporter.
        /// </summary>
        public override Type GetExporterType()
        {
            return Type.PST;
        }

        public override void Destroy()
        {
            // Logs off and releases the namespace before quitting and releasing the application,
            // so the session ends before Outlook is asked to close.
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
            //reset state
            m_outlookNS = null;
            m_outlookApp = null;
            // Clearing _instance lets the next GetInstance call build a new exporter, which starts
            // Outlook again.
            _instance = null;

            //Call the garbage collector for a last safety cleanup.
            GC.Collect();
            // Collect followed by WaitForPendingFinalizers makes any remaining COM wrappers
            // release their references now rather than at some later collection.
            GC.WaitForPendingFinalizers();
        }

        //Look up the folder that the mail item is in
        public static MAPIFolder LookupFolder(ref MAPIFolder currentFolder, string parentFolderName, ref string folderName, ref string folderPath)
        {
            // get a set of the current folders
            Folders localFolders = currentFolder.Folders;

            // Depth-first search of currentFolder's subtree for a folder whose Name equals
            // folderName and whose path relative to the starting folder equals folderPath. That
            // path is built in parentFolderName as the search descends, and the ref parameters are
            // only read.
            MAPIFolder folder = null;
            // for each folder in the set
            for (int loop = 1; loop <= localFolders.Count; loop++)
            {
                // Subfolders are visited in collection order, so the first match found at any
                // depth wins.
                folder = localFolders[loop];

                // check if the mail item is this folder
                // if folderName is empty then its not in our search criteria, so skip
                if (folder.Name == folderName)
                {
                    // fullpath is searched because of beginning with "\\" (removed)
                    string searchpath = "";
                    if (parentFolderName != "")
                    {
                        searchpath = parentFolderName + "\\";
                    }
                    string found = searchpath + folder.Name;

                    // Example: searching for "Inbox" with the path "Mailbox\Inbox" from the PST
                    // root. The root's child "Mailbox" does not match the name, so its subtree is
                    // searched with parentFolderName "Mailbox"; there "Inbox" produces
                    // "Mailbox\Inbox" and is returned.
                    if (found == folderPath)
                    {
                        // Folder found. Return to caller.
                        return folder;
                    }

                    //parentfoldername=> check with mailItem.parent. if parentname != itemsFolderPath then folderpath is different
                    // scan any sub folders
                    string parentFolderName1;
                    // we don't want to lose the folderpath (the root folder)
                    if (parentFolderName == "")
                        parentFolderName1 = folder.Name;
                    else
                        parentFolderName1 = parentFolderName + "\\" + folder.Name; //parentPath is an extension of parentPath

                    //if we should always match exactly the folderpath, this will always ensure only 1 folder returned
                    folder = LookupFolder(ref folder, parentFolderName1, ref folderName, ref folderPath);
                    // A folder whose name matches but whose path does not is still searched below,
                    // so a deeper folder with the same name can match the requested path.
                    if (folder != null)
                    {
                        // Inner folder found. Return to original caller.
                        return folder;
                    }
                }
                else
                {
                    // check if there are any folders below this and set a root path
                    // note: we don't need to match the folderpath

                    //since folderName(lead folder) is not included in folderPath to be searched
                    // set parentPath as empty
                    string parentFolderName1;
                    // we don't want to lose the folderpath (the root folder)
                    //need this also else recursion for root folder fails -LEAD FOLDER
                    if (parentFolderName == "")
                        parentFolderName1 = folder.Name; //parentPath is folder name
                    else
                        parentFolderName1 = parentFolderName + "\\" + folder.Name; //parentPath is an extension of parentPath

                    // Folders whose names do not match are descended into as well, so every level
                    // of the tree is covered before null is returned.
                    folder = LookupFolder(ref folder, parentFolderName1, ref folderName, ref folderPath);

                    if (folder != null)
                    {
                        // Inner folder found. Return to original caller.
                        return folder;
                    }
                }
            }

            // Folder not found.
            return null;
        }

        #endregion
    }
}
