/*
 * Reports the versions of selected libraries loaded in the current application domain, for log and
 * diagnostic output. m_Zoznam scans the loaded assemblies and keeps those whose names start with a
 * prefix from i_asMena. It turns each one into a Zaznam through m_ZAssembly and returns them
 * sorted by name, without duplicate names. m_Riadok, m_Podrobne and m_Verzia all rebuild that list
 * on every call and then format or search it. m_ZoSuboru builds the same kind of record from a
 * file path instead. Errors while reading names, versions, paths or dates are caught, and they
 * either skip the assembly or leave a field empty or "?".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    /// <summary>
    /// Verzie nasich kniznic nacitanych v tejto aplikacii.
    /// </summary>
    public static class Verzie
    {
        /// <summary>Jednoriadkovy sumar.</summary>
        public static string m_Riadok()
        {
            // Each entry becomes its name, a space and its version, and entries are joined with "
            // | ".
            List<string> lst = new List<string>();
            foreach (Zaznam z in m_Zoznam())
            {
                lst.Add(z.p_Meno + " " + z.p_Verzia);
            }
            if (lst.Count == 0)
            {
                return "(ziadna kniznica sa nenasla)";
            }
            return string.Join(" | ", lst.ToArray());
        }

        /// <summary>Viacriadkovy vypis pre log a diagnostiku.</summary>
        public static string m_Podrobne()
        {
            // Each entry goes on its own line, indented by two spaces. When no line is produced, a
            // single note line is returned instead.
            StringBuilder sb = new StringBuilder();
            foreach (Zaznam z in m_Zoznam())
            {
                sb.AppendLine("  " + z.ToString());
            }
            return sb.Length == 0 ? "  (ziadna kniznica sa nenasla)" + Environment.NewLine : sb.ToString();
        }

        /// <summary>Zoznam nasich kniznic nacitanych v tejto aplikacii.</summary>
        public static IList<Zaznam> m_Zoznam()
        {
            List<Zaznam> lst = new List<Zaznam>();
            Assembly[] aAss;
            try
            {
                // If the assemblies cannot be listed, an empty list is returned.
                aAss = AppDomain.CurrentDomain.GetAssemblies();
            }
            catch
            {
                return lst;
            }
            foreach (Assembly a in aAss)
            {
                string sNazov;
                try
                {
                    sNazov = a.GetName().Name;
                }
                catch
                {
                    continue;
                }
                if (!m_Zaujima(sNazov))
                {
                    continue;
                }
                Zaznam z = m_ZAssembly(a);
                // Names are compared without regard to case, so the first assembly with a given
                // name is kept and later ones are dropped.
                if (z != null && !m_UzJe(lst, z.p_Meno))
                {
                    lst.Add(z);
                }
            }
            // Sorted by name with ordinal comparison that ignores case.
            lst.Sort(delegate (Zaznam x, Zaznam y)
            {
                return String.Compare(x.p_Meno, y.p_Meno, StringComparison.OrdinalIgnoreCase);
            });
            return lst;
        }

        /// <summary>
        /// Verzia konkretneho suboru na disku. Datum je datum poslednej zmeny suboru.
        /// </summary>
        public static Zaznam m_ZoSuboru(string a_sCesta)
        {
            // Returns null for a null, empty or nonexistent path.
            if (string.IsNullOrEmpty(a_sCesta) || !File.Exists(a_sCesta))
            {
                return null;
            }
            Zaznam z = new Zaznam();
            z.p_Cesta = a_sCesta;
            z.p_Meno = Path.GetFileNameWithoutExtension(a_sCesta);
            try
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(a_sCesta);
                z.p_Verzia = string.IsNullOrEmpty(vi.FileVersion) ? "?" : vi.FileVersion.Trim();
            }
            catch
            {
                z.p_Verzia = "?";
            }
            try
            {
                // If the write time cannot be read, p_Datum stays DateTime.MinValue, which
                // ToString then leaves out.
                z.p_Datum = File.GetLastWriteTime(a_sCesta);
            }
            catch
            {
            }
            return z;
        }

        /// <summary>Verzia jednej konkretnej kniznice podla mena, "" ked sa nenasla.</summary>
        public static string m_Verzia(string a_sMeno)
        {
            // Prefix match that ignores case, returning the first hit in sorted order. A null or
            // empty name matches the first entry whenever the list is not empty.
            foreach (Zaznam z in m_Zoznam())
            {
                if (z.p_Meno.StartsWith(a_sMeno ?? "", StringComparison.OrdinalIgnoreCase))
                {
                    return z.p_Verzia;
                }
            }
            return "";
        }

        /// <summary>
        /// Prefixes of the assembly names to report, matched without regard to case.
        /// </summary>
        private static readonly string[] i_asMena = new string[]
        {
            "dFeFaktura",
            "KurierApiDllvDotNet4",
            "CALLAZA_Uni",
            "CALLAZA_Base",
            "Newtonsoft.Json",
            "Interop.SAPbobsCOM"
        };

        private static bool m_Zaujima(string a_sMeno)
        {
            foreach (string s in i_asMena)
            {
                if (a_sMeno.StartsWith(s, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool m_UzJe(IList<Zaznam> a_lst, string a_sMeno)
        {
            foreach (Zaznam z in a_lst)
            {
                if (string.Equals(z.p_Meno, a_sMeno, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Combines the assembly version with the file's version. For example, assembly version A
        /// with a differing file version B gives "A (subor B)". A missing or equal file version
        /// gives just A, or "?" when A is also missing. Returns null only when the name cannot be
        /// read.
        /// </summary>
        private static Zaznam m_ZAssembly(Assembly a_a)
        {
            Zaznam z = new Zaznam();
            try
            {
                z.p_Meno = a_a.GetName().Name;
            }
            catch
            {
                return null;
            }
            string sVersion = "";
            try
            {
                sVersion = a_a.GetName().Version.ToString();
            }
            catch
            {
            }
            string sFile = "";
            string sCesta = "";
            try
            {
                sCesta = a_a.Location;
            }
            catch
            {
            }
            // Location can be empty, for example for an assembly loaded from bytes. In that case
            // the path, file version and date stay unset.
            if (!string.IsNullOrEmpty(sCesta) && File.Exists(sCesta))
            {
                z.p_Cesta = sCesta;
                try
                {
                    FileVersionInfo vi = FileVersionInfo.GetVersionInfo(sCesta);
                    if (!string.IsNullOrEmpty(vi.FileVersion))
                    {
                        sFile = vi.FileVersion.Trim();
                    }
                }
                catch
                {
                }
                try
                {
                    z.p_Datum = File.GetLastWriteTime(sCesta);
                }
                catch
                {
                }
            }
            if (string.IsNullOrEmpty(sFile) || sFile == sVersion)
            {
                z.p_Verzia = string.IsNullOrEmpty(sVersion) ? "?" : sVersion;
            }
            else
            {
                z.p_Verzia = sVersion + " (subor " + sFile + ")";
            }
            return z;
        }

        /// <summary>Jedna nacitana kniznica.</summary>
        public class Zaznam
        {
            public string p_Meno { get; set; }
            public string p_Verzia { get; set; }
            public string p_Cesta { get; set; }
            public DateTime p_Datum { get; set; }

            /// <summary>
            /// The name is padded to 24 characters and the version to 22. The date, in dd.MM.yyyy
            /// HH:mm form, appears only when it was set, and the path comes last.
            /// </summary>
            public override string ToString()
            {
                return (p_Meno ?? "").PadRight(24) + " " + (p_Verzia ?? "?").PadRight(22)
                    + (p_Datum == DateTime.MinValue ? "" : p_Datum.ToString("dd.MM.yyyy HH:mm") + "  ")
                    + p_Cesta;
            }
        }
    }
}
