/*
 * Shows a multi-select file dialog, reads each chosen PLGS XML file with
 * ProteinLynxProgenesisLcmsXmlReader, and gathers every hit from every file into one list of
 * export dictionaries. ImportFromXml is published through MEF export attributes so a host can find
 * it by contract name; it returns null on cancel and a list otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using MsmsImportExport;
using ProteinLynxMsmsImporter.Properties;

namespace ProteinLynxMsmsImporter
{
    public static class ProteinLynxMsmsApi
    {
        /// <summary>Imports PLGS results from XML document(s).</summary>
        [Export("Nonlinear.Rothbury.Lcms.ProteinIdImportMethod2")]
        [ExportMetadata("Title", "PLGS (*.xml)")]
        [ExportMetadata("Identifier", "ProteinLynx")]
        public static IEnumerable<IDictionary<String, Object>> ImportFromXml()
        {
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = Resources.PlgsXmlFileFilter,
                Multiselect = true,
                SupportMultiDottedExtensions = true,
                Title = Resources.ImportSearchResults,
            };
            // Any result other than OK, such as Cancel, ends the import with null instead of an
            // empty list.
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return null;
            return Import(dialog.FileNames);
        }

        private static IEnumerable<IDictionary<String, Object>> Import(IEnumerable<String> files)
        {
            var result = new List<IDictionary<String, Object>>();
            // Files are read in order, and an exception from any file ends the whole import, so no
            // partial list is returned.
            foreach (var file in files)
                using (var fileStream = new System.IO.FileInfo(file).Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                using (var reader = new System.IO.StreamReader(fileStream))
                {
                    var progenesis = ProteinLynxProgenesisLcmsXmlReader.Load(reader);
                    // AddRange enumerates the lazy hit sequence here, so every hit is converted
                    // before the next file is opened.
                    result.AddRange(progenesis.ReadHits().Select(h => h.ToExportFormat()));
                }
            return result;
        }
    }
}
