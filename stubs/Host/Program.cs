// Stand-in for the LC-MS host program, which can't be had: it composes the plug-in assemblies in its
// folder by MEF, as the host does, runs the import found under the host's contract and prints the hits.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

static class Program
{
    [STAThread]
    static void Main()
    {
        var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));
        foreach (var import in container.GetExports<Func<IEnumerable<IDictionary<String, Object>>>, IDictionary<String, Object>>("Nonlinear.Rothbury.Lcms.ProteinIdImportMethod2"))
        {
            Console.WriteLine($"{import.Metadata["Title"]} ({import.Metadata["Identifier"]})");
            var hits = import.Value();
            if (hits == null)
                Console.WriteLine("Import cancelled.");
            else
                foreach (var hit in hits)
                    Console.WriteLine(String.Join(", ", hit.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
