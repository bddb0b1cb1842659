/*
 * Turns a PLGS XML export into peptide search hits by walking ExperimentCollection, Experiment,
 * GelFreeIdentification (protein) and PeptideItem elements in turn. Load parses the whole document
 * into memory and must be called first. ReadHits then yields hits lazily through nested iterators,
 * so malformed elements surface only while the caller enumerates. Each peptide carries its
 * experiment's run name and its protein's details, and gives one or two hits, one for each whole
 * charge around its weighted average charge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MsmsImportExport;
using Nonlinear.Lcms.Search;
using ProteinLynxMsmsImporter.Properties;

namespace ProteinLynxMsmsImporter
{
    public class ProteinLynxProgenesisLcmsXmlReader
    {
        private readonly XDocument document;

        public static ProteinLynxProgenesisLcmsXmlReader Load(TextReader reader)
        {
            try
            {
                // DTDs are parsed, but with no resolver any external DTD or entity is not fetched.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(reader, settings))
                    return new ProteinLynxProgenesisLcmsXmlReader(XDocument.Load(xmlReader));
            }
            catch (XmlException e)
            {
                // Malformed XML is rethrown as InvalidOperationException with the parser error
                // kept as the inner exception.
                throw new InvalidOperationException(Resources.NoValidXml, e);
            }
        }

        private ProteinLynxProgenesisLcmsXmlReader(XDocument document)
        {
            this.document = document;
        }

        public IEnumerable<UntitledPeptideSearchHitWithExactRunName> ReadHits()
        {
            // The document's only child element is its root, so hits come only when the root is
            // ExperimentCollection.
            foreach (var experimentCollection in document.Elements("ExperimentCollection"))
                foreach (var hit in ReadExperimentCollection(experimentCollection))
                    yield return hit;
        }

        private static IEnumerable<UntitledPeptideSearchHitWithExactRunName> ReadExperimentCollection(XContainer experimentCollection)
        {
            foreach (var experiment in experimentCollection.Elements("Experiment"))
                foreach (var hit in ReadExperiment(experiment))
                    yield return hit;
        }

        private static IEnumerable<UntitledPeptideSearchHitWithExactRunName> ReadExperiment(XContainer experiment)
        {
            var sampleName = experiment.RequiredElement("description").RequiredElement("sampleName");
            // The sample name is treated as a file path, so "C:\data\run01.raw" gives run name
            // "run01".
            var runName = Path.GetFileNameWithoutExtension(sampleName.Value);
            foreach (var proteinElement in experiment.Elements("GelFreeIdentification"))
                foreach (var hit in ReadProtein(runName, proteinElement))
                    yield return hit;
        }

        private static IEnumerable<UntitledPeptideSearchHitWithExactRunName> ReadProtein(String runName, XContainer proteinElement)
        {
            var accession = proteinElement.RequiredElement("Accession").Value;
            var description = proteinElement.OptionalElementText("Description", String.Empty);
            // A missing molecular weight is passed on as -1.
            var molecularMass = proteinElement.OptionalElementNumber("Calculated_molecular_weight", -1);
            var protein = new ProteinInformation(accession, description, molecularMass);
            foreach (var peptideElement in proteinElement.Elements("PeptideItem"))
                foreach (var hit in ReadPeptide(runName, protein, peptideElement))
                    yield return hit;
        }

        private static IEnumerable<UntitledPeptideSearchHitWithExactRunName> ReadPeptide(String runName, ProteinInformation protein, XContainer peptideElement)
        {
            var sequence = peptideElement.RequiredElement("Sequence").Value;
            var score = peptideElement.RequiredElementAsNumber("Score");
            var additionalPeptide = peptideElement.RequiredElement("additional");
            var experimentalMassToCharge = additionalPeptide.RequiredElementAsNumber("Precursor_mass");
            var precursorCharge = additionalPeptide.RequiredElementAsNumber("Weighted_average_charge_state");
            var precursorRT = additionalPeptide.RequiredElementAsNumber("Precursor_retention_time_in_minutes");
            var precursorError = additionalPeptide.RequiredElementAsNumber("Precursor_error_in_ppm");

            // Precursor_mass is read as a singly charged m/z; this uncorrected mass is later
            // recast to each candidate charge.
            var precursorMass = new MassCharge(experimentalMassToCharge, 1).MolecularMass;
            // The ppm error is taken out before conversion: m/z 1000 with 5 ppm gives 1000 - 5 *
            // 1000 / 1000000 = 999.995.
            var peptideMass = new MassCharge(experimentalMassToCharge - precursorError * experimentalMassToCharge / 1000000, 1).MolecularMass;
            var peptide = new PeptideInformation(sequence, peptideMass);
            // The peptide must exist first because Modifications compares positions with its
            // CTerminal.
            peptide.AddModifications(Modifications(additionalPeptide, peptide));

            // All hits from one PeptideItem share the same protein and peptide objects and differ
            // only in charge.
            return Charges(precursorCharge).Select(z => new UntitledPeptideSearchHitWithExactRunName(
                protein, peptide, score, runName, TimeSpan.FromMinutes(precursorRT), MassCharge.FromMolecularMass(precursorMass, z)));
        }

        private static IEnumerable<PeptideModification> Modifications(XContainer additionalPeptide, PeptideInformation peptide)
        {
            // The flag is not reset between Match elements, so a variable modification at the
            // C-terminus in one Match also blocks the neutral loss for every later Match.
            var hasCterm = false;
            foreach (var match in additionalPeptide.Elements("Match"))
            {
                foreach (var modification in match.Elements("Modification"))
                    if (modification.RequiredAttribute("type").Value == "variable")
                    {
                        // The position attribute is 1-based; subtracting 1 gives the 0-based index
                        // used by the peptide.
                        var position = (int) modification.RequiredAttributeAsNumber("position") - 1;
                        var modificationName = modification.Value;
                        hasCterm |= position == peptide.CTerminal;
                        yield return new PeptideModification(modificationName, position);
                    }
                var typeAttribute = match.Attribute("Type");
                // The neutral loss is added only when no variable modification seen so far sits at
                // the C-terminus.
                if (typeAttribute != null && typeAttribute.Value == "match with neutral loss" && !hasCterm)
                    yield return new PeptideModification("neutral loss", peptide.CTerminal);
            }
        }

        private static IEnumerable<Int32> Charges(double averageCharge)
        {
            // An average of 2.4 yields charges 2 and 3; an exact 3.0 gives equal floor and
            // ceiling, so only 3 is yielded.
            var lower = (int) Math.Floor(averageCharge);
            var upper = (int) Math.Ceiling(averageCharge);
            yield return lower;
            if (lower != upper)
                yield return upper;
        }
    }
}
