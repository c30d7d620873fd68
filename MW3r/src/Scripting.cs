using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.VisualBasic;

namespace MW3r
{
    /// <summary>
    /// Compiles device scripts and finds the class in the result that implements a given
    /// interface.
    /// </summary>
    static class Scripting
    {
        public enum Languages
        {
            VB
        }

        /// <summary>
        /// Namespaces a Visual Basic project imports for every file.
        /// </summary>
        private static readonly string[] globalImports = new string[]
        {
            "Microsoft.VisualBasic",
            "System",
            "System.Collections",
            "System.Collections.Generic",
            "System.Diagnostics",
            "System.Linq",
            "System.Threading.Tasks",
            "System.Windows.Forms"
        };

        /// <summary>
        /// Compiles the source into a class library that references mscorlib, System, System.Core,
        /// Microsoft.VisualBasic, System.Windows.Forms and the given assembly paths. Only errors
        /// go into Errors, each with its 1-based line and column and its BCxxxxx number; with no
        /// error, CompiledAssembly holds the loaded result (kept in memory, or written to a file in
        /// the temp folder first when inMemory is false).
        /// </summary>
        public static CompilerResults CompileScript(string source, List<string> references, Languages language, bool inMemory)
        {
            CompilerResults results = new CompilerResults(new TempFileCollection());

            List<string> referencePaths = new List<string>()
            {
                typeof(object).Assembly.Location,
                typeof(Uri).Assembly.Location,
                typeof(Enumerable).Assembly.Location,
                typeof(Microsoft.VisualBasic.Interaction).Assembly.Location,
                typeof(Form).Assembly.Location
            };
            referencePaths.AddRange(references);

            VisualBasicCompilationOptions options = new VisualBasicCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                globalImports: globalImports.Select(GlobalImport.Parse));
            string assemblyName = "Script_" + Guid.NewGuid().ToString("N");
            VisualBasicCompilation compilation = VisualBasicCompilation.Create(
                assemblyName,
                new SyntaxTree[] { VisualBasicSyntaxTree.ParseText(source) },
                referencePaths.Distinct().Select(p => MetadataReference.CreateFromFile(p)),
                options);

            using (MemoryStream image = new MemoryStream())
            {
                EmitResult emitResult = compilation.Emit(image);
                foreach (Diagnostic d in emitResult.Diagnostics)
                {
                    if (d.Severity == DiagnosticSeverity.Error)
                    {
                        FileLinePositionSpan span = d.Location.GetLineSpan();
                        results.Errors.Add(new CompilerError(
                            "",
                            span.StartLinePosition.Line + 1,
                            span.StartLinePosition.Character + 1,
                            d.Id,
                            d.GetMessage()));
                    }
                }

                if (emitResult.Success)
                {
                    if (inMemory)
                    {
                        results.CompiledAssembly = Assembly.Load(image.ToArray());
                    }
                    else
                    {
                        results.PathToAssembly = Path.Combine(Path.GetTempPath(), assemblyName + ".dll");
                        File.WriteAllBytes(results.PathToAssembly, image.ToArray());
                        results.CompiledAssembly = Assembly.LoadFrom(results.PathToAssembly);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Creates an instance of the first class in the assembly that implements the named
        /// interface, or returns null when there is none.
        /// </summary>
        public static object FindInterface(Assembly assembly, string interfaceName)
        {
            foreach (Type t in assembly.GetTypes())
            {
                if (t.IsClass && !t.IsAbstract && t.GetInterface(interfaceName, true) != null)
                {
                    return Activator.CreateInstance(t);
                }
            }
            return null;
        }
    }
}
