/*
 * Runs the plug-in's import end to end as the host does: Import finds the delegate under its MEF
 * contract name, and a polling timer finds the form the import opens and presses the button that
 * each test picks. One test types two quoted file paths into the editable combo box and accepts,
 * then checks the hits from both files. The other cancels and expects null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ProteinLynxMsmsImporter;
using Xunit;

public class ImportTests
{
    // Calls the import as the host does, through MEF, and answers its file dialog once it is open.
    private static IEnumerable<IDictionary<String, Object>> Import(Func<Form, IButtonControl> answer)
    {
        var import = new CompositionContainer(new AssemblyCatalog(typeof(ProteinLynxMsmsApi).Assembly))
            .GetExportedValue<Func<IEnumerable<IDictionary<String, Object>>>>("Nonlinear.Rothbury.Lcms.ProteinIdImportMethod2");
        // A Windows Forms timer raises Tick through the thread's message loop, so while import()
        // blocks, the ticks arrive only when something such as the import's dialog is pumping
        // messages.
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (dialog == null)
                    return;
                // Stopping before the click keeps a later tick from answering the same form, or a
                // following one, a second time.
                timer.Stop();
                answer(dialog).PerformClick();
            };
            timer.Start();
            return import();
        }
    }

    /// <summary>
    /// Walks every descendant depth first, listing each child after its own descendants, so
    /// controls nested inside panels are found too.
    /// </summary>
    private static IEnumerable<Control> Controls(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => Controls(c).Concat(new[] { c }));

    [Fact]
    public void ImportReturnsTheHitsOfEveryChosenFile()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        var files = new[] { "run1", "run2" }.Select(run => Path.Combine(folder, run + ".xml")).ToArray();
        foreach (var file in files)
            File.WriteAllText(file, "<ExperimentCollection>" + ReaderTests.Experiment(Path.GetFileNameWithoutExtension(file), "<Accession>P</Accession>" + ReaderTests.Peptide("PEPTIDE", 2.4)) + "</ExperimentCollection>");

        var hits = Import(dialog =>
        {
            Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = String.Join(" ", files.Select(f => $"\"{f}\""));
            return dialog.AcceptButton;
        });

        // Each file gives one hit per charge, and 2.4 yields charges 2 and 3, so two files give
        // four hits in file order.
        Assert.Equal(new[] { "run1", "run1", "run2", "run2" }, hits.Select(h => h["RunName"]));
        // The expected values are boxed ints, so the exported Charge must be an int: a boxed 2.0
        // would not equal a boxed 2.
        Assert.Equal(new Object[] { 2, 3, 2, 3 }, hits.Select(h => h["Charge"]));
    }

    [Fact]
    public void CancellingTheImportGivesNull() => Assert.Null(Import(dialog => dialog.CancelButton));
}
