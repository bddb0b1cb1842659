// Stand-in for the LC-MS host's SDK (Nonlinear.Lcms.Search), which can't be had: only the members
// that the plug-in calls, written from its callers.
using System;
using System.Collections.Generic;

namespace Nonlinear.Lcms.Search
{
    public class MassCharge
    {
        public const double ProtonMass = 1.00727646688;

        public MassCharge(double massToCharge, int charge)
        {
            MassToCharge = massToCharge;
            Charge = charge;
        }

        public double MassToCharge { get; }
        public int Charge { get; }
        public double MolecularMass => (MassToCharge - ProtonMass) * Charge;

        public static MassCharge FromMolecularMass(double mass, int charge) => new MassCharge(mass / charge + ProtonMass, charge);
    }

    public class ProteinInformation
    {
        public ProteinInformation(String accession, String description, double molecularMass)
        {
            Accession = accession;
            Description = description;
            MolecularMass = molecularMass;
        }

        public String Accession { get; }
        public String Description { get; }
        public double MolecularMass { get; }
    }

    public class PeptideModification
    {
        public PeptideModification(String name, int position)
        {
            Name = name;
            Position = position;
        }

        public String Name { get; }
        public int Position { get; }
    }

    public class PeptideInformation
    {
        private readonly List<PeptideModification> modifications = new List<PeptideModification>();

        public PeptideInformation(String sequence, double mass)
        {
            Sequence = sequence;
            Mass = mass;
        }

        public String Sequence { get; }
        public double Mass { get; }
        /// <summary>The 0-based index of the last residue.</summary>
        public int CTerminal => Sequence.Length - 1;
        public IReadOnlyList<PeptideModification> Modifications => modifications;

        public void AddModifications(IEnumerable<PeptideModification> added) => modifications.AddRange(added);
    }

    public class UntitledPeptideSearchHitWithExactRunName
    {
        public UntitledPeptideSearchHitWithExactRunName(ProteinInformation protein, PeptideInformation peptide, double score, String runName, TimeSpan retentionTime, MassCharge massCharge)
        {
            Protein = protein;
            Peptide = peptide;
            Score = score;
            RunName = runName;
            RetentionTime = retentionTime;
            MassCharge = massCharge;
        }

        public ProteinInformation Protein { get; }
        public PeptideInformation Peptide { get; }
        public double Score { get; }
        public String RunName { get; }
        public TimeSpan RetentionTime { get; }
        public MassCharge MassCharge { get; }
    }
}
