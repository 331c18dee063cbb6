/*
 * Refreshes the service's libraries from the add-on folder named in AddOnPath. m_Aktualizuj takes
 * each DLL in the service folder and each file in its subfolders other than DATA, LOG and PREV,
 * and looks for a same-named file in the matching add-on folder. Files that differ in size or
 * SHA256 hash are first copied into PREV under the same relative path and then overwritten, with
 * one retry. Only files already present in the service folder are considered, so files that exist
 * only in the add-on folder are never brought over. Changes and failures are collected in two
 * lists and logged as one summary. The running executable is only compared by version and
 * reported. Errors are logged or swallowed so the service keeps running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>Prebratie kniznic z adresara AddOnu do adresara sluzby.</summary>
    internal static class SvcKniznice
    {
        /// <summary>Podadresar, v ktorom sa drzi sada kniznic, ktora sa vymenila.</summary>
        private const string c_sPredosla = "PREV";

        /// <summary>Prazdna AddOnPath ani chyba pri preberani sluzbu nezastavi.</summary>
        public static void m_Aktualizuj()
        {
            // Surrounding quotes are stripped so a quoted path from the config works.
            string l_sCiel = Nastavenia.m_Text("AddOnPath", "").Trim().Trim('"');
            if (l_sCiel.Length == 0)
            {
                AppLog.WriteInfo("AddOnPath nie je vyplnená - knižnice sa z AddOnu nepreberajú, beží sa s tým, čo je v adresári služby.");
                return;
            }

            try
            {
                if (!Directory.Exists(l_sCiel))
                {
                    AppLog.WriteError("AddOnPath ukazuje na adresár, ktorý neexistuje: " + l_sCiel +
                        Environment.NewLine + "Knižnice sa nepreberajú, služba beží s tým, čo má.");
                    return;
                }

                string l_sKoren = AppDomain.CurrentDomain.BaseDirectory;
                // Compared as full paths, ignoring case and a trailing separator.
                if (m_To_Iste(l_sCiel, l_sKoren))
                {
                    AppLog.WriteInfo("AddOnPath je ten istý adresár, v ktorom služba beží - nepreberá sa nič.");
                    return;
                }

                List<string> l_lstZmeny = new List<string>();
                List<string> l_lstChyby = new List<string>();

                // At the root only *.dll files are considered, so the root's config and executable
                // are left alone; subfolders take every file.
                m_Obnov(l_sCiel, l_sKoren, "*.dll", l_sKoren, "", l_lstZmeny, l_lstChyby);

                // Aj podadresare (zavislosti, satelitne preklady).
                foreach (string l_sMeno in m_Podadresare(l_sKoren))
                    m_Obnov(Path.Combine(l_sCiel, l_sMeno), Path.Combine(l_sKoren, l_sMeno), "*", l_sKoren, l_sMeno + Path.DirectorySeparatorChar, l_lstZmeny, l_lstChyby);

                // The summary is written before the executable check, so any version notice
                // follows it in the log.
                m_Zapis(l_sCiel, l_lstZmeny, l_lstChyby);
                m_SkontrolujExe(l_sCiel, l_sKoren);
            }
            catch (Exception ex)
            {
                AppLog.WriteError("Prebratie knižníc z AddOnu zlyhalo. Služba pokračuje s knižnicami, ktoré má v adresári.", ex);
            }
        }

        /// <summary>Vlastne podadresare sluzby, tie sa nepreberaju.</summary>
        private static readonly string[] i_asNase = new string[] { "DATA", "LOG", "PREV" };

        /// <summary>Podadresare sluzby okrem vlastnych. Zoznam sa nedrzi v kode.</summary>
        private static IEnumerable<string> m_Podadresare(string a_sCiel)
        {
            List<string> l_lst = new List<string>();
            try
            {
                // Lists the service folder, not the add-on folder, so folders that exist only in
                // the add-on are ignored.
                foreach (string l_sPlna in Directory.GetDirectories(a_sCiel))
                {
                    string l_sMeno = Path.GetFileName(l_sPlna);
                    bool l_bNas = false;
                    foreach (string l_s in i_asNase) if (string.Equals(l_s, l_sMeno, StringComparison.OrdinalIgnoreCase)) { l_bNas = true; break; }
                    if (!l_bNas) l_lst.Add(l_sMeno);
                }
            }
            catch
            {
            }
            return l_lst;
        }

        /// <summary>Nova verzia od AddOnu sa prekopiruje na miesto, a predchadzajuca sa odlozi do
        /// podadresara PREV</summary>
        private static void m_Obnov(string a_sZdroj, string a_sCiel, string a_sVzor, string a_sKoren,
                                    string a_sPrefix, IList<string> a_lstZmeny, IList<string> a_lstChyby)
        {
            string[] l_asSubory;
            try
            {
                // A missing source or target folder skips this folder without any log entry.
                if (!Directory.Exists(a_sZdroj)) return;
                if (!Directory.Exists(a_sCiel)) return;
                l_asSubory = Directory.GetFiles(a_sCiel, a_sVzor);
            }
            catch
            {
                return;
            }

            // Iterates the service's own files, so only files already present can be replaced.
            foreach (string l_sCielSubor in l_asSubory)
            {
                string l_sZdroj = Path.Combine(a_sZdroj, Path.GetFileName(l_sCielSubor));
                if (!File.Exists(l_sZdroj)) continue;
                // Identical files are skipped with no backup and no log line.
                if (m_Rovnake(l_sZdroj, l_sCielSubor)) continue;

                // Taken before the copy so the log line can show old and new versions.
                string l_sVerziaPred = m_Popis(l_sCielSubor);
                string l_sMeno = a_sPrefix + Path.GetFileName(l_sCielSubor);
                string l_sChyba;
                if (m_Prekopiruj(l_sZdroj, l_sCielSubor, a_sKoren, out l_sChyba))
                {
                    string l_sVerziaPo = m_Popis(l_sCielSubor);
                    a_lstZmeny.Add("  " + l_sMeno.PadRight(44) + l_sVerziaPred + "  ->  " + l_sVerziaPo +
                        (string.Equals(l_sVerziaPred, l_sVerziaPo, StringComparison.OrdinalIgnoreCase) ? "   (to isté označenie, iný súbor)" : ""));
                }
                else
                {
                    // The last exception message from m_Prekopiruj is logged, and the old file
                    // stays in place.
                    a_lstChyby.Add("  " + l_sMeno.PadRight(44) + l_sChyba);
                }
            }
        }

        /// <summary>Verzia, a ked nie je, aspon velkost a cas suboru.</summary>
        private static string m_Popis(string a_sSubor)
        {
            string l_sVerzia = m_Verzia(a_sSubor);
            // Either m_Verzia marker means no usable version, so size with thousands separators
            // and last write time are shown instead.
            if (l_sVerzia != "(bez verzie)" && l_sVerzia != "(?)") return l_sVerzia;
            try
            {
                FileInfo l_fi = new FileInfo(a_sSubor);
                return l_fi.Length.ToString("N0", CultureInfo.InvariantCulture) + " B  " +
                       l_fi.LastWriteTime.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
            }
            catch
            {
                return "(?)";
            }
        }

        /// <summary>Prehlad zmien a chyb do logu.</summary>
        private static void m_Zapis(string a_sZdroj, IList<string> a_lstZmeny, IList<string> a_lstChyby)
        {
            // With nothing changed and nothing failed, a single info line is written.
            if (a_lstZmeny.Count == 0 && a_lstChyby.Count == 0)
            {
                AppLog.WriteInfo("Knižnice sú zhodné s AddOnom (" + a_sZdroj + ").");
                return;
            }

            if (a_lstZmeny.Count > 0)
            {
                StringBuilder l_sb = new StringBuilder();
                l_sb.AppendLine("PREVZATÉ Z ADDONU: " + a_sZdroj);
                l_sb.AppendLine("predchádzajúca sada je v podadresári " + c_sPredosla);
                foreach (string l_s in a_lstZmeny) l_sb.AppendLine(l_s);
                AppLog.WriteInfo(l_sb.ToString().TrimEnd());
            }

            // Failures go to the error log separately from the changes, so one run can write both
            // entries.
            if (a_lstChyby.Count > 0)
            {
                StringBuilder l_sb = new StringBuilder();
                l_sb.AppendLine("NEPODARILO SA PREVZIAŤ z " + a_sZdroj + " - beží sa so starou verziou:");
                foreach (string l_s in a_lstChyby) l_sb.AppendLine(l_s);
                AppLog.WriteError(l_sb.ToString().TrimEnd());
            }
        }

        /// <summary>Bezi .exe sa nekopiruje - iba sa zapise, ked ma AddOn inu verziu.</summary>
        private static void m_SkontrolujExe(string a_sZdroj, string a_sCiel)
        {
            try
            {
                // The executable name comes from the running process, so a renamed exe is still
                // matched by its own name.
                string l_sMeno = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                string l_sExeZdroj = Path.Combine(a_sZdroj, l_sMeno);
                string l_sExeCiel = Path.Combine(a_sCiel, l_sMeno);
                if (!File.Exists(l_sExeZdroj) || !File.Exists(l_sExeCiel)) return;
                // Equal version text, including both being "(bez verzie)", logs nothing; only
                // FileVersion is compared, not content.
                if (string.Equals(m_Verzia(l_sExeZdroj), m_Verzia(l_sExeCiel), StringComparison.OrdinalIgnoreCase)) return;
                AppLog.WriteInfo(l_sMeno + " má AddOn vo verzii " + m_Verzia(l_sExeZdroj) + ", služba beží na " + m_Verzia(l_sExeCiel) +
                    ". Samo sa to nevymení - treba preinštalovať službu.");
            }
            catch
            {
                // informativne, chyba sluzbu nezastavi
            }
        }

        /// <summary>Predosla verzia sa odklada, nie maze. Dva pokusy.</summary>
        private static bool m_Prekopiruj(string a_sZdroj, string a_sCiel, string a_sKoren, out string a_sChyba)
        {
            a_sChyba = "";
            // Two attempts with a 500 ms pause after the first failure only; on failure the last
            // exception message is returned.
            for (int l_i = 0; l_i < 2; l_i++)
            {
                try
                {
                    // The backup is redone on each attempt, before the copy that replaces the
                    // file.
                    m_Odloz(a_sCiel, a_sKoren);
                    // Overwrites the existing target in place.
                    File.Copy(a_sZdroj, a_sCiel, true);
                    return true;
                }
                catch (Exception ex)
                {
                    a_sChyba = ex.Message;
                    if (l_i == 0) System.Threading.Thread.Sleep(500);
                }
            }
            return false;
        }

        /// <summary>Odlozi subor do podadresara PREV s rovnakou relativnou cestou.</summary>
        private static void m_Odloz(string a_sSubor, string a_sKoren)
        {
            try
            {
                if (!File.Exists(a_sSubor)) return;
                // Example: root "C:\svc\" and file "C:\svc\de\x.dll" give "C:\svc\PREV\de\x.dll";
                // a file outside the root goes to PREV by name only.
                string l_sKoren = a_sKoren.TrimEnd(Path.DirectorySeparatorChar);
                string l_sRel = a_sSubor.StartsWith(l_sKoren + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                    ? a_sSubor.Substring(l_sKoren.Length + 1)
                    : Path.GetFileName(a_sSubor);

                string l_sKam = Path.Combine(Path.Combine(l_sKoren, c_sPredosla), l_sRel);
                string l_sPriecinok = Path.GetDirectoryName(l_sKam);
                if (!Directory.Exists(l_sPriecinok)) Directory.CreateDirectory(l_sPriecinok);
                // Overwrites, so PREV keeps only the most recently replaced version of each file.
                File.Copy(a_sSubor, l_sKam, true);
            }
            catch
            {
                // len pokus, chyba zalohy kopirovanie nezastavi
            }
        }

        /// <summary>Zhoda velkosti a SHA256 odtlacku.</summary>
        private static bool m_Rovnake(string a_sA, string a_sB)
        {
            try
            {
                FileInfo l_fa = new FileInfo(a_sA);
                FileInfo l_fb = new FileInfo(a_sB);
                // Different lengths decide without hashing; equal lengths fall through to the
                // SHA256 comparison.
                if (l_fa.Length != l_fb.Length) return false;

                // Hashes are compared as hyphenated hex strings; an unreadable file yields a
                // unique text that matches nothing.
                return string.Equals(m_Odtlacok(a_sA), m_Odtlacok(a_sB), StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        private static string m_Odtlacok(string a_sSubor)
        {
            try
            {
                using (SHA256 l_s = SHA256.Create())
                using (FileStream l_fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return BitConverter.ToString(l_s.ComputeHash(l_fs));
                }
            }
            catch
            {
                // Neda sa precitat - jedinecny odtlacok, aby sa subory nebrali ako rovnake.
                return "(?" + Guid.NewGuid().ToString("N") + ")";
            }
        }

        private static string m_Verzia(string a_sSubor)
        {
            try
            {
                string l_s = FileVersionInfo.GetVersionInfo(a_sSubor).FileVersion;
                // These marker strings are what m_Popis checks to fall back to size and time.
                return string.IsNullOrEmpty(l_s) ? "(bez verzie)" : l_s.Trim();
            }
            catch
            {
                return "(?)";
            }
        }

        private static bool m_To_Iste(string a_sA, string a_sB)
        {
            try
            {
                // Relative paths resolve against the current directory, and the trailing separator
                // is dropped so "C:\svc\" equals "C:\svc".
                string l_a = Path.GetFullPath(a_sA).TrimEnd(Path.DirectorySeparatorChar);
                string l_b = Path.GetFullPath(a_sB).TrimEnd(Path.DirectorySeparatorChar);
                return string.Equals(l_a, l_b, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A path that cannot be resolved counts as a different folder, so the refresh
                // still runs.
                return false;
            }
        }
    }
}
