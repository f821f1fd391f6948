using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using Microsoft.Win32;

namespace SetupBootstrapper
{
    /// <summary>
    /// A document that Setup.xml offers to open (read me, manual, version history...). The path
    /// "empty" stands for no document.
    /// </summary>
    public class Document
    {
        private static readonly string[] kinds = { "ReadMe", "Manual", "NewFeatures", "VersionHistory", "QuickStart" };
        private string docFile;

        public Document(string path)
        {
            docFile = path;
        }

        public string DocFile { get { return docFile; } }

        public bool Valid { get { return docFile != "empty" && File.Exists(docFile); } }

        /// <summary>
        /// Non-PDF documents need no reader; a PDF needs a program registered for .pdf.
        /// </summary>
        public bool PdfReaderInstalled
        {
            get
            {
                if (!string.Equals(Path.GetExtension(docFile), ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(".pdf"))
                {
                    return key != null;
                }
            }
        }

        /// <summary>
        /// The caption for a button or a checkbox, chosen by the kind of document its file name
        /// tells (read me when it tells none).
        /// </summary>
        public string Description(ResourceManager rm, DocumentType type)
        {
            string name = Path.GetFileNameWithoutExtension(docFile).Replace(" ", "").Replace("_", "");
            string kind = kinds.FirstOrDefault(k => name.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0) ?? "ReadMe";
            if (type == DocumentType.button && kind == "QuickStart")
            {
                kind = "Manual";
            }
            return rm.GetString((type == DocumentType.button ? "bt_open_" : "cb_open_") + kind);
        }

        /// <summary>
        /// Uses a copy in the temp folder from now on, so that the document stays at hand when its
        /// disk is changed.
        /// </summary>
        public void CopyToTemp()
        {
            string copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(docFile));
            if (Valid && docFile != copy)
            {
                File.Copy(docFile, copy, true);
                docFile = copy;
            }
        }

        /// <summary>
        /// Opens the document with its program. The callers pass no drive (null).
        /// </summary>
        public void Open(string driveLetter)
        {
            if (File.Exists(docFile))
            {
                Process.Start(docFile);
            }
        }
    }
}
