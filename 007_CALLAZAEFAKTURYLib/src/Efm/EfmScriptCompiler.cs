/*
 * Wraps every package script into the body of one generated public class, compiles it in memory
 * with the CodeDOM C# provider and returns that class's Type. Each script is pasted verbatim
 * between the class braces, so it may contain only member declarations, and all scripts share the
 * fixed set of using lines written first. Compiler errors are gathered into one
 * InvalidDataException and warnings are ignored.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.CSharp;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Kompilácia užívateľských skriptov balíka (Scripts/*.cs) do jednej triedy v pamäti.
    /// Každá kompilácia dostane unikátny názov triedy.
    /// </summary>
    internal static class EfmScriptCompiler
    {
        private const string ClassNamespace = "CALLAZA.EFAKTURY.Svc.EfmScripts";
        /// <summary>
        /// Shared by all calls; Interlocked.Increment gives each call a distinct class name even
        /// when packages compile concurrently, e.g. the first call yields EfmScript1 and the next
        /// EfmScript2.
        /// </summary>
        private static int counter;

        public static Type Compile(List<KeyValuePair<string, string>> scripts, string formatName)
        {
            string cls = "EfmScript" + Interlocked.Increment(ref counter);

            StringBuilder src = new StringBuilder();
            src.AppendLine("using System;");
            src.AppendLine("using System.Collections;");
            src.AppendLine("using System.Collections.Generic;");
            src.AppendLine("using System.Globalization;");
            src.AppendLine("using System.Linq;");
            src.AppendLine("using System.Text;");
            src.AppendLine("using System.Text.RegularExpressions;");
            src.AppendLine("using System.Xml;");
            src.AppendLine("using System.Xml.XPath;");
            src.AppendLine("namespace " + ClassNamespace + " {");
            src.AppendLine("public class " + cls + " {");
            foreach (var script in scripts)
            {
                // #line ukazuje na originálny súbor – v prípade chyby je ihneď jasné, ktorý skript
                src.AppendLine("#line 1 \"" + script.Key + "\"");
                src.AppendLine(script.Value);
                // Restores normal numbering so the closing braces are not reported as lines of the
                // last script.
                src.AppendLine("#line default");
            }
            // Closes the class and then the namespace opened above.
            src.AppendLine("}}");

            CompilerParameters cp = new CompilerParameters();
            cp.GenerateInMemory = true;
            cp.GenerateExecutable = false;
            cp.IncludeDebugInformation = false;
            cp.TreatWarningsAsErrors = false;
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Core.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");
            cp.ReferencedAssemblies.Add("System.Xml.Linq.dll");
            cp.ReferencedAssemblies.Add("System.Data.dll");

            CompilerResults results;
            using (CodeDomProvider provider = new CSharpCodeProvider())
                results = provider.CompileAssemblyFromSource(cp, src.ToString());

            if (results.Errors.HasErrors)
            {
                StringBuilder sb = new StringBuilder("Chyba kompilácie skriptu formátu '" + formatName + "':");
                foreach (CompilerError err in results.Errors)
                {
                    // Only errors enter the message, each as file(line,column): code text, e.g.
                    // Helpers.cs(3,5): CS1002 ; expected, where the line counts from the start of
                    // that script because of the #line directive.
                    if (!err.IsWarning)
                        sb.AppendFormat("\r\n  {0}({1},{2}): {3} {4}", Path.GetFileName(err.FileName), err.Line, err.Column, err.ErrorNumber, err.ErrorText);
                }
                throw new InvalidDataException(sb.ToString());
            }

            // The true argument makes GetType throw instead of returning null if the class is not
            // found in the new assembly.
            return results.CompiledAssembly.GetType(ClassNamespace + "." + cls, true);
        }
    }
}
