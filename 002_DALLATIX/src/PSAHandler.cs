/*
 * Base and copy helpers for action handlers that native logic calls back into. Each handler pins
 * itself with a GCHandle in its constructor and registers that pointer and its type codes with the
 * logic layer, so a later callback can hand the pointer to FromHandle to get the object back.
 * Subclasses implement Run, and Applicability returns an empty string unless overridden.
 * CopyFileBase adds a folder prompt that remembers the last chosen folder for every copy handler,
 * and a copy done by the shell through SHFileOperation.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace DALLATIX
{
    public abstract class PSAHandler
    {
        /// <summary>
        /// A normal GCHandle keeps this object reachable while allocated, so the pointer registered
        /// with the logic layer keeps resolving to it.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle handle;

        protected const string DOESNT_APPLY = "__NULL__";

        public abstract void Run(int psaID, IntPtr itemIterator, string LCTs);

        public static PSAHandler FromHandle(IntPtr handle)
        {
            // The pointer must be one produced by Handle; the cast recovers the registered handler
            // object.
            return (PSAHandler)GCHandle.FromIntPtr(handle).Target;
        }

        public PSAHandler(
            PSATypes psaType, 
            PSAInputTypes inputType,
            IndexLocations indexLocation, 
            SchemaUIDs schemaUID, 
            ConnectorUIDs connectorUID)
        {
            // Handle reads this field, so the allocation has to happen before registration.
            handle = System.Runtime.InteropServices.GCHandle.Alloc(this);
            ToLogic.RegisterPSAHandler(Handle, (int)psaType, (int)inputType, (int)indexLocation, (int)schemaUID, (int)connectorUID);
        }

        public virtual string Applicability(IntPtr itemIterator)
        {
            return "";
        }

        public IntPtr Handle
        {
            get { return GCHandle.ToIntPtr(handle); }
        }
    }

    abstract class CopyFileBase : PSAHandler
    {
        /// <summary>
        /// Static fields are shared by every CopyFileBase subclass, so both copy handlers use one
        /// remembered folder and PSA id.
        /// </summary>
        static string lastCopyToDest = "";
        private static int lastPSAID;

        public CopyFileBase(PSAInputTypes inputType, IndexLocations indexLocation, SchemaUIDs schemaUID, ConnectorUIDs connectorUID) : base(PSATypes.CopyFilesToFolder, inputType, indexLocation, schemaUID, connectorUID)
        {
        }
    
        protected string GetDestinationFolder(int psaID, string startPath)
        {
            // Example: the same psaID asking again while the folder still exists gets it back with
            // no dialog; a different psaID sees the dialog, opened at that folder.
            if (lastCopyToDest != "" && Directory.Exists(lastCopyToDest))
            {
                if (psaID == lastPSAID)
                    return lastCopyToDest;
                
                startPath = lastCopyToDest;
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                dialog.SelectedPath = startPath;
                dialog.Description = ToLogic.GetTranslatedText("IDS_679");

                // A cancelled dialog returns "" and leaves the remembered folder and id unchanged.
                if (!Utils.X1ShowDialog(dialog)) 
                    return "";

                lastCopyToDest = dialog.SelectedPath;
                // Recorded only with a chosen folder, so a cancelled choice is asked again.
                lastPSAID = psaID;
                return dialog.SelectedPath;
            }
            catch
            {
                // Any exception while showing the dialog is treated like a cancel.
                return "";
            }
        }

        protected void DoShellFileCopy(string from, string to)
        {
            Win32.SHFILEOPSTRUCT fileOp = new Win32.SHFILEOPSTRUCT();
            fileOp.hwnd = IntPtr.Zero;
            fileOp.wFunc = Win32.FO_COPY;
            // The path strings are copied to unmanaged memory for the shell struct and freed after
            // the call.
            fileOp.pFrom = Marshal.StringToHGlobalUni(from);
            fileOp.pTo = Marshal.StringToHGlobalUni(to);
            fileOp.fFlags = 0;
            fileOp.hNameMappings = IntPtr.Zero;
            fileOp.lpszProgressTitle = "";

            // Exceptions from the shell call are swallowed so that the two buffers below are still
            // freed.
            try
            {
                Win32.SHFileOperation(ref fileOp);
            }
            catch
            {
            }

            Marshal.FreeHGlobal(fileOp.pFrom);
            Marshal.FreeHGlobal(fileOp.pTo);
        }
    }
}
