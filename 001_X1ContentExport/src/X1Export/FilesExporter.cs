/*
 * Copies exported file items from share or local paths into a target folder, rebuilding the source
 * folder tree under it and carrying over file attributes, timestamps and the access part of each
 * security descriptor. The batch Export works out a source file and a destination folder from each
 * item's path. Entries inside a .zip on a share go to HandleZippedFile, which rebuilds the entry
 * inside a zip of the same name under the target. ExportUsingRobocopy works out paths the same way
 * but leaves the copying to Robocopy.exe processes. Each destination is passed through
 * CheckInsideTargetDir before anything is created, and a failing item is recorded in the
 * ExportResult while the loop goes on.
 */
namespace X1Export
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Diagnostics;
    using System.Security.AccessControl;
    using Ionic.Zip;
    using X1ContentExport;

    /// <summary>
    /// An Exporter for file items; callers get the shared instance through GetInstance.
    /// </summary>
    class FilesExporter : Exporter
    {
        /// <summary>
        /// Exports one file. Path loses its first two characters to become a folder relative to
        /// targetDir, while the full path with backslashes plus name is the source. Name is
        /// appended directly, so path must end with a separator: "//srv/share/a/" with name "r.txt"
        /// reads "\\srv\share\a\r.txt" and writes "targetDir\srv\share\a\r.txt".
        /// </summary>
        public override void Export(string name, string path, string uri, string eid, string targetDir)
        {
            // The path of file to be exported
            string directory = path.Remove(0, 2);
            directory = directory.Replace('/', '\\');

            // The target folder on local machine where the file will be exported to
            string targetPath = targetDir + Path.DirectorySeparatorChar + directory;

            // Runs before the folder is created, so a path whose ".." segments resolve outside
            // targetDir throws UnauthorizedAccessException before any directory is made.
            CheckInsideTargetDir(targetDir, targetPath);

            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }
            // The complete path of file to be exported
            string sourceFile = path.Replace('/', '\\') + name;

            string completePath = targetPath + Path.DirectorySeparatorChar + name;
            // Name may itself contain separators or "..", so the full file path is checked
            // separately from its folder.
            CheckInsideTargetDir(targetDir, completePath);

            // An existing destination file is left untouched, so running the export again skips
            // files that were already copied.
            if (!File.Exists(completePath))
            {
                // to apply ACL to the exported files and folders
                FileInfo sfi = new FileInfo(sourceFile);
                FileInfo dfi = new FileInfo(completePath);

                File.Copy(sourceFile, completePath, true);
                // Attributes are read from the source and applied after the copy, once the
                // destination exists.
                FileAttributes attributes = File.GetAttributes(sourceFile);
                File.SetAttributes(targetPath + Path.DirectorySeparatorChar + name, attributes);

                // Only the Access section, the discretionary ACL, of the source descriptor is read
                // and written onto the destination's descriptor; owner and audit sections are not
                // requested.
                FileSecurity FileSec = sfi.GetAccessControl(AccessControlSections.Access);
                FileSecurity tarFileSec = dfi.GetAccessControl(AccessControlSections.Access);
                tarFileSec.SetSecurityDescriptorBinaryForm(FileSec.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);
                // A failure to apply the ACL is only logged. The copied file stays in place and no
                // exception reaches the caller.
                try
                {
                    dfi.SetAccessControl(tarFileSec);
                }
                catch (System.SystemException exc)
                {
                    Logger.Info("Warning: Failed to set Access Control (ACL) for exported file: " + completePath + " :: " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Processes the items in list order. loopCounter is the 1-based position used both for
        /// progress and as the Position stored on a failed item. Each item's exceptions are caught
        /// and added to exportResult, so one bad item doesn't stop the rest. Every item must be an
        /// ExportItemFiles, because the foreach cast happens outside the try.
        /// </summary>
        public override void Export(IProgressContext progressContext, List<ExportItem> exportItems, string targetDir, ref ExportResult exportResult)
        {
            int progressMax = exportItems.Count;
            int loopCounter = 0;

            foreach (ExportItemFiles exportItem in exportItems)
            {

                // Checked before each item. Returning here skips the final "Completed." status.
                if (Shutdown.m_shutdown == true)
                    return;

                loopCounter++;

                try
                {
                    // Local items keep Path as is and join name with a separator. Share items drop
                    // the first two characters for the folder and append name directly to the
                    // backslashed path.
                    string directory = exportItem.Path;
                    string sourceFile = exportItem.Path + Path.DirectorySeparatorChar + exportItem.Name;

                    if (!exportItem.Type.Contains("Local Files"))
                    {
                        directory = exportItem.Path.Remove(0, 2);
                        sourceFile = exportItem.Path.Replace('/', '\\') + exportItem.Name;
                    }

                    string displayName = exportItem.Name;

                    // Searching the lowercased folder makes ".ZIP" match as well. The extensions
                    // are tried in the order .zip, .pst, .rar, .jar, .war, and the first hit wins.
                    // A local path through a .zip skips the other searches and is handled like any
                    // other archive path.
                    int foundpos = directory.ToLower().IndexOf(".zip");

                    if (foundpos < 0)
                    {
                        foundpos = directory.ToLower().IndexOf(".pst");
                    }
                    else if (!exportItem.Type.Contains("Local Files"))
                    {
                        // A foreach iteration variable cannot be passed by ref, so it is copied
                        // into a local first.
                        ExportItemFiles zippedItem = exportItem;
                        HandleZippedFile(ref zippedItem, foundpos, ref targetDir, ref progressContext, ref loopCounter, ref progressMax);
                        // Skips the progress update at the bottom of the loop, since
                        // HandleZippedFile reports progress itself. Its exceptions still reach the
                        // catches below.
                        continue;
                    }

                    if (foundpos < 0)
                        foundpos = directory.ToLower().IndexOf(".rar");

                    if (foundpos < 0)
                        foundpos = directory.ToLower().IndexOf(".jar");

                    if (foundpos < 0)
                        foundpos = directory.ToLower().IndexOf(".war");

                    // When the path runs through an archive, the archive file itself is what gets
                    // copied. For "srv/share/a/b.rar/x/", displayName becomes "b.rar", keeping the
                    // four characters of the extension, and directory becomes "srv/share/a". With
                    // no separator before the extension, lastindex is -1 and Substring(0, -1)
                    // throws, which is recorded for the item.
                    if (foundpos >= 0)
                    {
                        int lastindex = directory.LastIndexOf('/', foundpos);
                        if (exportItem.Type.Contains("Local Files"))
                            lastindex = directory.LastIndexOf('\\', foundpos);
                        displayName = directory.Substring(lastindex + 1, foundpos - lastindex - 1 + 4);
                        directory = directory.Substring(0, lastindex);

                        // The leading two characters were removed earlier, so a share source is
                        // rebuilt as a UNC path by adding two backslashes back.
                        if (!exportItem.Type.Contains("Local Files"))
                            sourceFile = @"\\" + directory.Replace('/', '\\') + @"\" + displayName;
                        else
                            sourceFile = directory + Path.DirectorySeparatorChar + displayName;
                    }

                    directory = directory.Replace('/', '\\');

                    // The target folder on local machine where the file will be exported to
                    string targetPath = targetDir + Path.DirectorySeparatorChar + directory;

                    // Local paths lose their drive or UNC prefix so they nest under targetDir.
                    // With targetDir "D:\out", "C:\data\a" becomes "D:\out\data\a", and
                    // "\\srv\share" loses one backslash to give "D:\out\srv\share".
                    if (exportItem.Type.Contains("Local Files"))
                    {
                        if (directory.IndexOf(':') == 1)
                            targetPath = targetDir + directory.Remove(0, 2);
                        if (directory.StartsWith(@"\\"))
                            targetPath = targetDir + directory.Remove(0, 1);
                    }
                    else
                    {
                        directory = @"\\" + directory; //For files share, double backslashes are needed
                    }

                    // Throws UnauthorizedAccessException, which the catch below records for the
                    // item.
                    CheckInsideTargetDir(targetDir, targetPath);

                    // Timestamp and ACL are applied only when this call creates the folder; an
                    // existing folder keeps its own.
                    if (!Directory.Exists(targetPath))
                    {
                        Directory.CreateDirectory(targetPath);

                        Directory.SetLastWriteTime(targetPath, exportItem.LastModifiedTime);

                        // to apply ACL to the exported files and folders
                        DirectoryInfo sdi = new DirectoryInfo(directory);
                        DirectoryInfo tardi = new DirectoryInfo(targetPath);

                        DirectorySecurity FileSec = sdi.GetAccessControl(AccessControlSections.Access);
                        DirectorySecurity tarFileSec = tardi.GetAccessControl(AccessControlSections.Access);
                        tarFileSec.SetSecurityDescriptorBinaryForm(FileSec.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);
                        try
                        {
                            tardi.SetAccessControl(tarFileSec);
                        }
                        catch (System.SystemException exc)
                        {
                            Logger.Info("Warning: Failed to set Access Control (ACL) for exported folder: " + targetPath + " :: " + exc.Message);
                        }
                    }

                    // Folder items end once their folder exists, and both capitalizations are
                    // accepted.
                    if (exportItem.Extension == "File Folder" || exportItem.Extension == "File folder"
                        || exportItem.Type.Contains("File Folder") || exportItem.Type.Contains("File folder"))
                    {
                        continue;
                    }

                    // DisplayName can hold separators or "..", so the full destination file is
                    // checked too.
                    CheckInsideTargetDir(targetDir, targetPath + Path.DirectorySeparatorChar + displayName);

                    int failcount = 0;

                    // Only IOException is retried, with no delay between attempts. Because
                    // failcount is post-incremented, there are 100 logged retries, and the 101st
                    // failure records the item. DirectoryNotFoundException and
                    // FileNotFoundException derive from IOException, so inside this loop they are
                    // retried too. Other exceptions leave the loop to the outer catches.
                    while (true)
                    {
                        try
                        {
                            if (!File.Exists(targetPath + Path.DirectorySeparatorChar + displayName))
                            {
                                // to apply ACL to the exported files and folders
                                FileInfo sfi = new FileInfo(sourceFile);
                                FileInfo dfi = new FileInfo(targetPath + Path.DirectorySeparatorChar + displayName);

                                File.Copy(sourceFile, targetPath + Path.DirectorySeparatorChar + displayName, true);
                                FileAttributes attributes = File.GetAttributes(sourceFile);
                                File.SetAttributes(targetPath + Path.DirectorySeparatorChar + displayName, attributes);

                                FileSecurity FileSec = sfi.GetAccessControl(AccessControlSections.Access);
                                FileSecurity tarFileSec = dfi.GetAccessControl(AccessControlSections.Access);
                                tarFileSec.SetSecurityDescriptorBinaryForm(FileSec.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);
                                try
                                {
                                    dfi.SetAccessControl(tarFileSec);
                                }
                                catch (System.SystemException exc)
                                {
                                    Logger.Info("Warning: Failed to set Access Control (ACL) for exported file: " + targetPath + @"\" + displayName + " :: " + exc.Message);
                                }
                            }
                            // Also reached when the destination file already exists, so a skipped
                            // file counts as done.
                            break;
                        }

                        catch (System.IO.IOException e2)
                        {
                            if (failcount++ < 100)
                            {
                                Logger.Info("IOException occured while exporting: " + e2.Message);
                                Logger.Info("source File: " + sourceFile);
                                Logger.Info("Destination File: " + targetPath + Path.DirectorySeparatorChar + displayName);
                                Logger.Info("Retry #" + failcount);
                            }
                            else
                            {
                                exportItem.Position = loopCounter;
                                exportResult.Add(exportItem, e2.Message);
                                break;
                            }
                        }
                    }
                }
                catch (UnauthorizedAccessException e3)
                {
                    exportItem.Position = loopCounter;
                    exportResult.Add(exportItem, e3.Message);
                }
                catch (DirectoryNotFoundException e4)
                {
                    exportItem.Position = loopCounter;
                    exportResult.Add(exportItem, e4.Message);
                }
                catch (SystemException e1)
                {
                    exportItem.Position = loopCounter;
                    exportResult.Add(exportItem, e1.Message);
                }
                catch (Exception ex)
                {
                    exportItem.Position = loopCounter;
                    exportResult.Add(exportItem, ex.Message);
                }

                progressContext.UpdateProgress(loopCounter);
                // The cast truncates: item 3 of 8 gives 37.5, reported as "37% Complete.". An
                // empty list never enters the loop, so progressMax is never zero here.
                double percentValue = ((double)loopCounter / (double)progressMax) * 100;
                progressContext.UpdateStatus(((int)percentValue).ToString() + "% Complete.");
            }

            progressContext.UpdateStatus("Completed.");
        }

        /// <summary>
        /// Extracts one entry from a zip on a share into memory, then adds it to a zip of the same
        /// name under targetDir, creating that zip if needed. dotzippos indexes ".zip" in Path
        /// minus its first two characters, the same string that is rebuilt here.
        /// </summary>
        void HandleZippedFile(ref ExportItemFiles exportItem, int dotzippos, ref string targetDir, ref IProgressContext progressContext, ref int loopCounter, ref int progressMax)
        {
            string directory = exportItem.Path.Remove(0, 2);
            string displayName = exportItem.Name;
            string subFolderPath = "";

            int lastindex = directory.LastIndexOf('/', dotzippos);
            string zipFile = directory.Substring(lastindex + 1, dotzippos - lastindex - 1 + 4);
            // When the entry name isn't in the folder path, which is the usual case, searching
            // directory + name finds it just past the end, so entryNamePos equals
            // directory.Length.
            int entryNamePos = directory.IndexOf(displayName);

            if (entryNamePos == -1)
            {
                entryNamePos = (directory + displayName).IndexOf(displayName);
            }

            // The part between ".zip/" (dotzippos + 5) and the name is the folder inside the
            // archive. For "srv/share/a/arch.zip/docs/" and "r.txt": dotzippos = 16, entryNamePos
            // = 26, and Substring(21, 4) gives "docs", so the lookup name is "docs\r.txt", zipFile
            // is "arch.zip" and directory is "srv/share/a".
            if (entryNamePos > dotzippos + 5)
            {
                subFolderPath = directory.Substring(dotzippos + 5, entryNamePos - dotzippos - 5 - 1);
                displayName = subFolderPath + Path.DirectorySeparatorChar + displayName;
            }
            directory = directory.Substring(0, lastindex);

            string targetPath = targetDir + @"\" + directory.Replace('/', '\\');
            CheckInsideTargetDir(targetDir, targetPath);
            // The zip that will be written under targetPath is checked as well as its folder.
            CheckInsideTargetDir(targetDir, targetPath + Path.DirectorySeparatorChar + zipFile);

            directory = @"\\" + directory.Replace('/', '\\');

            ZipEntry sourceEntry = null;
            // The whole entry is held in memory, and the source archive is closed before the
            // target archive is opened.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            using (ZipFile zipToExport = Ionic.Zip.ZipFile.Read(directory + Path.DirectorySeparatorChar + zipFile))
            {

                sourceEntry = zipToExport[displayName];

                if (sourceEntry == null)
                {
                    // Thrown as a plain Exception, which the batch Export records for the item.
                    throw new Exception(displayName + " doesn't exist in zip file " + directory + Path.DirectorySeparatorChar + zipFile);
                }

                sourceEntry.Extract(ms);
            }

            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);

                Directory.SetLastWriteTime(targetPath, exportItem.LastModifiedTime);

                // to apply ACL to the exported files and folders
                DirectoryInfo sdi = new DirectoryInfo(directory);
                DirectoryInfo tardi = new DirectoryInfo(targetPath);

                DirectorySecurity FileSec = sdi.GetAccessControl(AccessControlSections.Access);
                DirectorySecurity tarFileSec = tardi.GetAccessControl(AccessControlSections.Access);
                tarFileSec.SetSecurityDescriptorBinaryForm(FileSec.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);
                try
                {
                    tardi.SetAccessControl(tarFileSec);
                }
                catch (System.SystemException exc)
                {
                    Logger.Info("Warning: Failed to set Access Control (ACL) for exported folder: " + targetPath + " :: " + exc.Message);
                }
            }

            // DotNetZip opens the archive at this path if it exists, or else starts one that Save
            // writes there. An entry already present is not replaced, so running the export again
            // skips it.
            using (ZipFile targetZip = new ZipFile(targetPath + Path.DirectorySeparatorChar + zipFile))
            {

                if (!targetZip.ContainsEntry(sourceEntry.FileName))
                {
                    ZipEntry e = targetZip.AddEntry(sourceEntry.FileName, ms.ToArray());
                    // Keeps the entry's original timestamp rather than the time it was added.
                    e.LastModified = sourceEntry.LastModified;
                    targetZip.Save();
                }
            }
            ms.Close();

            // Reported here because the caller skips its own update for zipped items.
            progressContext.UpdateProgress(loopCounter);
            double percentValue = ((double)loopCounter / (double)progressMax) * 100;
            progressContext.UpdateStatus(((int)percentValue).ToString() + "% Complete.");
        }

        /// <summary>
        /// Does the same path work as the share branch of Export, but searches only .zip, .pst and
        /// .rar, case-sensitively, and has no shutdown check or progress. When the target folder is
        /// new, a first Robocopy run copies the item's whole Path tree; its errors are only logged.
        /// A second run copies the single file, and a failing exit code is recorded in
        /// exportResult.
        /// </summary>
        public void ExportUsingRobocopy(List<ExportItem> exportItems, string targetDir, ref ExportResult exportResult)
        {
            foreach (ExportItemFiles exportItem in exportItems)
            {
                try
                {
                    string directory = exportItem.Path.Remove(0, 2);
                    string sourceFile = exportItem.Path.Replace('/', '\\') + exportItem.Name;
                    string displayName = exportItem.Name;

                    int foundpos = directory.IndexOf(".zip");

                    if (foundpos < 0)
                        foundpos = directory.IndexOf(".pst");

                    if (foundpos < 0)
                        foundpos = directory.IndexOf(".rar");

                    if (foundpos >= 0)
                    {
                        int lastindex = directory.LastIndexOf('/', foundpos);
                        displayName = directory.Substring(lastindex + 1, foundpos - lastindex - 1 + 4);
                        directory = directory.Substring(0, lastindex);
                        sourceFile = @"\\" + directory.Replace('/', '\\') + @"\" + displayName;
                    }

                    directory = directory.Replace('/', '\\');

                    // The target folder on local machine where the file will be exported to
                    string targetPath = targetDir + "\\" + directory;
                    CheckInsideTargetDir(targetDir, targetPath);
                    // Here targetPath and displayName are joined with a separator, which
                    // matches the destination file that Robocopy writes below.
                    CheckInsideTargetDir(targetDir, targetPath + Path.DirectorySeparatorChar + displayName);

                    Process myProc = null;

                    if (!Directory.Exists(targetPath))
                    {
                        myProc = new Process();
                        try
                        {
                            myProc.StartInfo.UseShellExecute = false;
                            myProc.StartInfo.RedirectStandardOutput = true;
                            // /E copies subfolders, including empty ones, and /COPYALL copies all
                            // file info, including security. The source is Path as given, not the
                            // rebuilt UNC folder.
                            myProc.StartInfo.Arguments = QuoteArgument(exportItem.Path) + " " + QuoteArgument(targetPath) + " /COPYALL /E";
                            myProc.StartInfo.FileName = "Robocopy.exe";
                            myProc.Start();
                            // Draining standard output before waiting keeps Robocopy from blocking
                            // on a full output pipe. If it is still running after 60 seconds,
                            // reading ExitCode throws InvalidOperationException, which the catch
                            // logs.
                            myProc.StandardOutput.ReadToEnd();
                            myProc.WaitForExit(60 * 1000);
                            int exitCode = myProc.ExitCode;

                            // Negative exit codes and Robocopy's failure codes, 8 and above,
                            // are treated as errors.
                            if (exitCode < 0 || exitCode >= 8)
                            {
                                Logger.Error("Unexpected error: exit code = " + exitCode);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.ToString());
                        }
                    }

                    if (exportItem.Extension == "File Folder" || exportItem.Type.Contains("File Folder"))
                    {
                        continue;
                    }

                    myProc = new Process();
                    try
                    {
                        myProc.StartInfo.UseShellExecute = false;
                        myProc.StartInfo.RedirectStandardOutput = true;
                        // Robocopy takes a source folder, a destination folder and a file name.
                        // For an archive path, "\\srv\share\a\b.rar" gives source "\\srv\share\a"
                        // and file "b.rar".
                        myProc.StartInfo.Arguments = QuoteArgument(Path.GetDirectoryName(sourceFile)) + " " + QuoteArgument(targetPath) + " " + QuoteArgument(displayName) + " /COPYALL";
                        myProc.StartInfo.FileName = "Robocopy.exe";
                        myProc.Start();
                        myProc.StandardOutput.ReadToEnd();
                        myProc.WaitForExit(60 * 1000);
                        int exitCode = myProc.ExitCode;

                        if (exitCode < 0 || exitCode >= 8)
                        {
                            Logger.Error("Unexpected error: exit code = " + exitCode);
                            exportResult.Add(exportItem, "Unexpected error: exit code = " + exitCode);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.ToString());
                        exportResult.Add(exportItem, e.ToString());
                    }
                }
                catch (Exception e)
                {
                    exportResult.Add(exportItem, e.Message);
                }
            }
        }

        // Paths cannot contain quotes, so any quote is dropped to keep each path a single argument
        static string QuoteArgument(string value)
        {
            // Null becomes an empty quoted argument; "C:\a b" becomes "\"C:\a b\"".
            return "\"" + (value ?? "").Replace("\"", "") + "\"";
        }

        // Makes sure an export destination resolves to a location inside the target folder
        private static void CheckInsideTargetDir(string targetDir, string path)
        {
            // An empty or null targetDir turns the check off.
            if (string.IsNullOrEmpty(targetDir))
                return;

            // Both paths are made absolute and given exactly one trailing separator, so "D:\out"
            // does not accept "D:\output\x". The path "D:\out" itself passes, and a relative path
            // resolves against the current directory.
            string basePath = Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // The comparison ignores case, as Windows paths do.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Export path is outside the target folder: " + path);
            }
        }

        public override Exporter.Type GetExporterType()
        {
            return Exporter.Type.FILES;
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test keeps two racing threads from each creating one.
        /// </summary>
        public static Exporter GetInstance()
        {
            if (_instance == null)
            {
                lock (padlock)
                {
                    if (_instance == null)
                    {
                        _instance = new FilesExporter();
                    }
                }
            }
            return _instance;
        }
    }
}
