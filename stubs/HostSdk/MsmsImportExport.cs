// Stand-in for the LC-MS host's SDK (MsmsImportExport), which can't be had: the XML helpers and the
// export format that the plug-in calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Nonlinear.Lcms.Search;

namespace MsmsImportExport
{
    public static class XmlExtensions
    {
        public static XElement RequiredElement(this XContainer container, String name) =>
            container.Element(name) ?? throw new InvalidDataException($"Required element '{name}' is missing.");

        public static double RequiredElementAsNumber(this XContainer container, String name) => Number(container.RequiredElement(name).Value);

        public static String OptionalElementText(this XContainer container, String name, String defaultValue) =>
            container.Element(name)?.Value ?? defaultValue;

        public static double OptionalElementNumber(this XContainer container, String name, double defaultValue)
        {
            var element = container.Element(name);
            return element == null ? defaultValue : Number(element.Value);
        }

        public static XAttribute RequiredAttribute(this XElement element, String name) =>
            element.Attribute(name) ?? throw new InvalidDataException($"Required attribute '{name}' is missing.");

        public static double RequiredAttributeAsNumber(this XElement element, String name) => Number(element.RequiredAttribute(name).Value);

        private static double Number(String text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static class ExportFormat
    {
        /// <summary>The hit as the host takes it in: one value per key, modifications as "name@position" (0-based).</summary>
        public static Dictionary<String, Object> ToExportFormat(this UntitledPeptideSearchHitWithExactRunName hit) => new Dictionary<String, Object>
        {
            ["Accession"] = hit.Protein.Accession,
            ["Description"] = hit.Protein.Description,
            ["ProteinMass"] = hit.Protein.MolecularMass,
            ["Sequence"] = hit.Peptide.Sequence,
            ["PeptideMass"] = hit.Peptide.Mass,
            ["Modifications"] = String.Join("; ", hit.Peptide.Modifications.Select(m => m.Name + "@" + m.Position)),
            ["Score"] = hit.Score,
            ["RunName"] = hit.RunName,
            ["RetentionTime"] = hit.RetentionTime,
            ["MassToCharge"] = hit.MassCharge.MassToCharge,
            ["Charge"] = hit.MassCharge.Charge,
        };
    }
}
