/*
 * Tests for the content export side. A client export request is sent by DALLATIX's ServerRequest
 * and taken by HttpListenerWrapper, and RequestQuery parses a server export query. Repeated
 * results rows are dropped by value, and FilesExporter records an item whose path leaves the
 * target folder. In the HTTP test, ProcessRequest waits on a worker task while the test thread
 * sends the request, and the listener is stopped in finally whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using DALLATIX;
using X1ContentExport;
using X1Export;
using Xunit;

namespace BELDAFEN.Tests
{
    public class X1ContentExportTests
    {
        // Records what an exporter reports, in place of the running window.
        class Progress : IProgressContext
        {
            /// <summary>
            /// Only the last status is kept, which the file export test compares with "Completed.".
            /// </summary>
            public string Status;
            public void UpdateProgress(double progress) { }
            public void UpdateStatus(string status) { Status = status; }
            public void Finish() { }
            public bool Canceled { get { return false; } }
        }

        [Fact]
        public void ClientExportRequestFromDallatixIsAnsweredWithStatusAndRead()
        {
            // Binding to port 0 makes the system pick a free port. The probe is stopped so the
            // wrapper can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // As RunningExport.StartListener sets it up.
            HttpListenerWrapper lw = new HttpListenerWrapper();
            lw.Configure(new string[] { "http://localhost:" + port + "/", "http://127.0.0.1:" + port + "/" }, "/", Directory.GetCurrentDirectory());
            lw.Start();
            // The folder holds backslashes, a space and a plus sign, which UrlEncode escapes. The
            // asserts check that they come back decoded exactly.
            string folder = @"\\srv\share\meta data+1";
            // As ContentExportClientDialog builds it and sends it through DALLATIX's ServerRequest.
            string cmd = "http://localhost:" + port + "/x1?cmd=clientexport&metadata_path=" + HttpUtility.UrlEncode(folder)
                + "&export_path=" + HttpUtility.UrlEncode(folder) + "&connectorUID=1,111313";
            string reply, error;
            bool sent;
            RequestQuery rq;
            try
            {
                // ProcessRequest blocks until a request arrives, so it is started before the send.
                // Its argument is the reply text the sender expects back.
                Task<RequestQuery> waiting = Task.Run(() => lw.ProcessRequest("Waiting on a request..."));
                sent = new ServerRequest().SendServerRequest(cmd, out reply, out error);
                rq = waiting.Result;
            }
            finally
            {
                lw.Stop();
            }

            // error is the assert message, so a failed send shows its cause.
            Assert.True(sent, error);
            Assert.Equal("Waiting on a request...", reply);
            Assert.Equal("clientexport", rq.Cmd);
            Assert.Equal(folder, rq.MetadataPath);
            Assert.Equal(folder, rq.ExportPath);
            Assert.Equal("1,111313", rq.ConnectorUID);
            // "1,111313" is not a single number: ConnectorUID keeps the raw text, and the test
            // expects ConnectorUIDInt to be 0.
            Assert.Equal(0, rq.ConnectorUIDInt);
            // No schema was sent, and an empty string is expected rather than null.
            Assert.Equal("", rq.Schema);
            // A stopped listener throws, which ends RunningExport's request loop.
            Assert.ThrowsAny<Exception>(() => lw.ProcessRequest("Waiting on a request..."));
            // With nothing listening, DALLATIX gets false and the error text for its message box.
            Assert.False(new ServerRequest().SendServerRequest(cmd, out reply, out error));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void ServerExportTermStaysEncodedForTheServerUrl()
        {
            // The term stays percent-encoded through Term, while user is decoded ("me%5c1" becomes
            // "me\1").
            string term = "%28a%26b+c%29%01Author%3a%28smith%29";
            RequestQuery rq = new RequestQuery("cmd=export&x1server=srv:8080&search=DB|42&term=" + term + "&user=me%5c1&connectorUID=111313");

            Assert.Equal(term, rq.Term);
            Assert.Equal("me\\1", rq.User);
            Assert.Equal(111313, rq.ConnectorUIDInt);
        }

        [Fact]
        public void RepeatedResultsRowIsExportedOnce()
        {
            // ProcessResultFile adds a row only when the list does not contain it yet.
            List<ExportItem> exportItems = new List<ExportItem>();
            // rows[0] and rows[1] are separate objects with equal fields, and rows[2] differs only
            // in E2. List.Contains goes through Equals, so the test relies on ExportItem comparing
            // by value.
            ExportItem[] rows =
            {
                new ExportItemPst("ExchEmail.1", "", "msg", "pst://a", "a", "C:/p/", "Remote Pst Email", "Pst Emails", "E1", "Inbox", "111313"),
                new ExportItemPst("ExchEmail.1", "", "msg", "pst://a", "a", "C:/p/", "Remote Pst Email", "Pst Emails", "E1", "Inbox", "111313"),
                new ExportItemPst("ExchEmail.1", "", "msg", "pst://a", "a", "C:/p/", "Remote Pst Email", "Pst Emails", "E2", "Inbox", "111313"),
            };
            foreach (ExportItem row in rows)
            {
                if (!exportItems.Contains(row))
                {
                    exportItems.Add(row);
                }
            }

            // The first of the equal pair stays in its place and the later copy is dropped.
            Assert.Equal(new[] { rows[0], rows[2] }, exportItems);
        }

        [Fact]
        public void FileExportOutsideTheTargetFolderIsRecordedAsFailedWithItsCause()
        {
            string targetDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(targetDir);
            List<ExportItem> exportItems = new List<ExportItem>
            {
                new ExportItemFiles("Files.1", "Local Files", "txt", "", "", "../escaped.txt", "", "1")
            };
            ExportResult exportResult = new ExportResult();
            // A part file name is set to check that the failed item carries its results file.
            exportResult.MetadataFile = "Files.results.part2";
            Progress progress = new Progress();

            Exporter exporter = FilesExporter.GetInstance();
            exporter.Export(progress, exportItems, targetDir, ref exportResult);
            exporter.Destroy();

            ExportItem failed = Assert.Single(exportResult.ItemsFailedList);
            // The first item is expected at Position 1, so positions count from one.
            Assert.Equal(1, failed.Position);
            Assert.Equal("Files.results.part2", failed.MetadataFile);
            Assert.Contains("outside the target folder", failed.FailureDesc);
            // The check is made in the temp folder, where the escaping path would land.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "escaped.txt")));
            // The run still reports "Completed." even though its only item failed.
            Assert.Equal("Completed.", progress.Status);
            Directory.Delete(targetDir, true);
        }
    }
}
