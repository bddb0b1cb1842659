/*
 * Checks ProteinLynxProgenesisLcmsXmlReader against small hand-built XML. Experiment and Peptide
 * build the fragments, with a fixed score of 7.5, precursor mass 1000, a 5 ppm error and a
 * retention time of 12.5 minutes. Read wraps them in an ExperimentCollection root and collects
 * every hit. The tests fix the run naming, the defaults for missing protein fields, how a
 * fractional charge splits, the mass and m/z arithmetic, the modification positions and the error
 * raised on malformed XML.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Nonlinear.Lcms.Search;
using ProteinLynxMsmsImporter;
using ProteinLynxMsmsImporter.Properties;
using Xunit;

public class ReaderTests
{
    internal static String Experiment(String sampleName, String protein) =>
        $"<Experiment><description><sampleName>{sampleName}</sampleName></description><GelFreeIdentification>{protein}</GelFreeIdentification></Experiment>";

    /// <summary>
    /// The charge is written with the invariant culture so that 2.4 stays "2.4" on machines that
    /// use a decimal comma. The matches text goes inside the additional element, after the
    /// precursor values.
    /// </summary>
    internal static String Peptide(String sequence, double charge, String matches = "") =>
        $"<PeptideItem><Sequence>{sequence}</Sequence><Score>7.5</Score><additional><Precursor_mass>1000</Precursor_mass>" +
        $"<Weighted_average_charge_state>{charge.ToString(CultureInfo.InvariantCulture)}</Weighted_average_charge_state><Precursor_retention_time_in_minutes>12.5</Precursor_retention_time_in_minutes>" +
        $"<Precursor_error_in_ppm>5</Precursor_error_in_ppm>{matches}</additional></PeptideItem>";

    private static UntitledPeptideSearchHitWithExactRunName[] Read(params String[] experiments) =>
        ProteinLynxProgenesisLcmsXmlReader.Load(new StringReader($"<ExperimentCollection>{String.Concat(experiments)}</ExperimentCollection>")).ReadHits().ToArray();

    [Fact]
    public void ReadsOneHitPerChargeOfEveryExperiment()
    {
        var hits = Read(
            Experiment(@"C:\data\run1.raw", "<Accession>P1</Accession><Description>One</Description><Calculated_molecular_weight>5000</Calculated_molecular_weight>" + Peptide("PEPTIDE", 2.4)),
            Experiment("run2.raw", "<Accession>P2</Accession>" + Peptide("SAMPLER", 2.0)));

        // A run name drops the folder and the extension of sampleName: C:\data\run1.raw becomes
        // run1.
        Assert.Equal(new[] { "run1", "run1", "run2" }, hits.Select(h => h.RunName));
        Assert.Equal(new[] { "P1", "P1", "P2" }, hits.Select(h => h.Protein.Accession));
        // A missing Description reads as the empty string, and a missing
        // Calculated_molecular_weight reads as -1.
        Assert.Equal(new[] { "One", "" }, new[] { hits[0].Protein.Description, hits[2].Protein.Description });
        Assert.Equal(new[] { 5000.0, -1 }, new[] { hits[0].Protein.MolecularMass, hits[2].Protein.MolecularMass });
        // A weighted average charge of 2.4 gives one hit for charge 2 and one for charge 3, while
        // 2.0 gives only charge 2.
        Assert.Equal(new[] { 2, 3, 2 }, hits.Select(h => h.MassCharge.Charge));
        // The peptide mass is the precursor mass 1000, less its 5 ppm error (1000 × 5 / 10^6 =
        // 0.005), less one proton, compared to 9 decimals.
        Assert.Equal(999.995 - MassCharge.ProtonMass, hits[0].Peptide.Mass, 9);
        // The m/z instead matches MassCharge.FromMolecularMass(1000 − ProtonMass, z), built from
        // the uncorrected 1000. For z = 2 this is (1000 − p)/2 + p = 500 + p/2, and the next line
        // checks z = 3.
        Assert.Equal(500 + MassCharge.ProtonMass / 2, hits[0].MassCharge.MassToCharge, 9);
        Assert.Equal(1000 / 3.0 + MassCharge.ProtonMass * 2 / 3, hits[1].MassCharge.MassToCharge, 9);
        Assert.All(hits, h => Assert.Equal(TimeSpan.FromMinutes(12.5), h.RetentionTime));
        Assert.All(hits, h => Assert.Equal(7.5, h.Score));
    }

    [Fact]
    public void ModificationsAreVariableOnes0BasedAndNeutralLossAtCTerminusUnlessTaken()
    {
        // Both peptides are PEPTIDE, which has 7 residues, so the C-terminal index is 6. The {0}
        // placeholder receives each peptide's modifications.
        const String match = "<Match Type=\"match with neutral loss\">{0}</Match>";
        var hits = Read(Experiment("run", "<Accession>P</Accession>" +
            Peptide("PEPTIDE", 2, String.Format(match, "<Modification type=\"variable\" position=\"2\">Oxidation</Modification><Modification type=\"fixed\" position=\"1\">Carbamidomethyl</Modification>")) +
            Peptide("PEPTIDE", 2, String.Format(match, "<Modification type=\"variable\" position=\"7\">Phospho</Modification>"))));

        // Only the variable Oxidation is kept, moved from 1-based position 2 to index 1. The fixed
        // modification is dropped, and a neutral loss is added at index 6.
        Assert.Equal(new[] { "Oxidation@1", "neutral loss@6" }, hits[0].Peptide.Modifications.Select(m => m.Name + "@" + m.Position));
        // Phospho at 1-based position 7 already sits on index 6, the C-terminus, so no neutral
        // loss is added there.
        Assert.Equal(new[] { "Phospho@6" }, hits[1].Peptide.Modifications.Select(m => m.Name + "@" + m.Position));
    }

    [Fact]
    public void MalformedXmlIsReportedWithTheNoValidXmlMessage()
    {
        // The root element is never closed, so Load fails on its own, before ReadHits is called,
        // and wraps the XmlException.
        var e = Assert.Throws<InvalidOperationException>(() => ProteinLynxProgenesisLcmsXmlReader.Load(new StringReader("<ExperimentCollection>")));
        Assert.Equal(Resources.NoValidXml, e.Message);
        Assert.IsType<XmlException>(e.InnerException);
    }
}
