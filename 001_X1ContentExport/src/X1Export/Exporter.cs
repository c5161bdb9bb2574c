/*
 * Defines the common exporter contract and the factory that picks a concrete exporter from
 * connector and schema strings. Every subclass shares one static _instance guarded by one padlock.
 * The GetInstance methods shown return any stored instance whatever its subclass, and the instance
 * stays until Destroy resets the field.
 */
using System;
using System.Collections.Generic;
using X1ContentExport;

namespace X1Export
{
    public class ExporterException : Exception
    {
    }

    abstract class Exporter
    {
        protected static Exporter _instance = null;
        protected static readonly object padlock = new object();

        public enum Type { FILES, PST, EXCH, NOTES }

        protected Exporter()
        {
        }

        public abstract void Export(string name, string path, string uri, string eid, string targetDir);
        public abstract Type GetExporterType();
        public abstract void Export(IProgressContext progressContext, List<ExportItem> exportItems, string targetDir, 
            ref ExportResult exportResult);

        public static Exporter GetExporter(ref RunningExport runningExport, ExportType exportType, 
            string type, string connectorUid, string exch_type, string schema)
        {
			// The first matching rule wins; for example, connectorUid "6" with type "" and
			// exch_type "Remote Pst Email" gives PstExporter, because that check comes before the
			// connectorUid checks.
			if (type == "Remote Files")
				return FilesExporter.GetInstance();
			
			if(type.Contains("Local Files") || connectorUid == "1" )
				return FilesExporter.GetInstance();
			else if(type == "" && exch_type == "Remote Pst Email")
				return PstExporter.GetInstance();
			else if(connectorUid == "111313" )
            {
                // Under connector "111313", only schema "ExchContainers.33" goes to the file
                // exporter.
                if (schema == "ExchContainers.33") 
                    return FilesExporter.GetInstance();

                return PstExporter.GetInstance();
            }
            else if(connectorUid == "2")
                return ClientPstExporter.GetInstance();
            else if (connectorUid == "6")
                return ClientNsfExporter.GetInstance( ref runningExport);
            else if (connectorUid == "109377" || schema == "NsfMemo.10" || schema == "NsfMemoAttachments.10")
                return NsfExporter.GetInstance();

            // Any combination that matches no rule falls back to the file exporter.
            return FilesExporter.GetInstance();
        }

        public virtual void Destroy()
        {
            _instance = null;
        }
    }
}
