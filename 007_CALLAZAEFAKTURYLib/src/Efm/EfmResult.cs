/*
 * Holds the outcome of creating one EFM document: the source document and SPP name, a success
 * flag, the output path or XML, collected errors and warnings, and the elapsed time. ToString
 * renders all of this as a multi-line log text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Efm {

    //
    //  Vysledok vytvorenia EFM.
    //
    public sealed class EfmResult {
        public EfmResult() { Errors = new List<string>(); Warnings = new List<string>(); }

        public bool Success { get; internal set; }
        public int ObjType { get; internal set; }
        public int DocEntry { get; internal set; }
        public string SppName { get; internal set; }

        public string FilePath { get; internal set; }
        public string Xml { get; internal set; }

        public List<string> Errors { get; private set; }
        public List<string> Warnings { get; private set; }

        public TimeSpan Duration { get; internal set; }

        public override string ToString() {

            StringBuilder sb = new StringBuilder();
            // When Success is false, the literal CHYBA is printed instead of the file path.
            // Duration is truncated to whole milliseconds, so 1.9 ms prints as 1.
            sb.AppendFormat("EFM ObjType={0} DocEntry={1} SPP='{2}' -> {3} ({4} ms)"
                , ObjType, DocEntry, SppName, Success ? FilePath : "CHYBA", (int)Duration.TotalMilliseconds);

            foreach (string e in Errors) { sb.Append("\r\n  ERROR: ").Append(e); }
            foreach (string w in Warnings) { sb.Append("\r\n  WARN:  ").Append(w); }

            return sb.ToString();
        }
    }

}
