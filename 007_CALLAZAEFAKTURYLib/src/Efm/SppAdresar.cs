using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Hľadanie priečinka so šablónami (.SPP) a súborov k nim (EfmDataSource.xml).
    /// </summary>
    public static class SppAdresar
    {
        /// <summary>Bežné názvy priečinkov so šablónami — skúšajú sa po rade.</summary>
        public static readonly string[] i_asMena = new[] { "Templates", "Spp", "SPP" };

        /// <summary>
        /// a_sZadany — ručne zadaná cesta; ak je prázdna, hľadá sa automaticky.
        /// Vráti adresár, v ktorom je EfmDataSource.xml alebo aspoň jeden súbor .SPP, inak null.
        /// </summary>
        public static string m_Najdi(string a_sZadany)
        {
            // A path given by hand wins outright and is returned even if the folder does not exist
            // or holds no templates; only the automatic search checks content.
            string sRucne = (a_sZadany ?? "").Trim();
            if (sRucne.Length > 0)
            {
                // Ručne zadaná cesta sa neoveruje obsahom.
                return sRucne;
            }

            // Base folders are tried in order (this assembly, entry assembly, AppDomain base), and
            // within each the names in i_asMena, so the first folder with content wins.
            foreach (string sZaklad in m_Zakladne())
            {
                foreach (string sMeno in i_asMena)
                {
                    string sKandidat = Path.Combine(sZaklad, sMeno);
                    if (m_MaObsah(sKandidat))
                    {
                        return sKandidat;
                    }
                }
            }
            // Null means no candidate held EfmDataSource.xml or a .SPP file; callers must handle
            // it.
            return null;
        }

        /// <summary>Podpriečinky základných priečinkov, v ktorých sa hľadá súbor;
        /// prázdny názov znamená samotný základný priečinok.</summary>
        private static readonly string[] i_asPreSubor = new[] { "", "Efm", "Templates", "Spp", "SPP" };

        /// <summary>Nájde súbor daného mena: najprv v a_sAdresar, potom v základných priečinkoch
        /// a v ich podpriečinkoch <see cref="i_asPreSubor"/>. Ak ho nenájde, vráti null.</summary>
        public static string m_NajdiSubor(string a_sAdresar, string a_sMeno)
        {
            if (string.IsNullOrEmpty(a_sMeno)) { return null; }

            // The given folder is checked first, so an explicit folder overrides any copy found
            // next to the assemblies.
            string sPocciatok = (a_sAdresar ?? "").Trim();
            if (sPocciatok.Length > 0)
            {
                string sKandidat = Path.Combine(sPocciatok, a_sMeno);
                if (m_Je(sKandidat)) { return sKandidat; }
            }

            foreach (string sZaklad in m_Zakladne())
            {
                foreach (string sMeno in i_asPreSubor)
                {
                    // The empty entry in i_asPreSubor stands for the base folder itself, so for
                    // example "EfmDataSource.xml" is tried as base\EfmDataSource.xml before
                    // base\Efm\EfmDataSource.xml.
                    string sAdr = sMeno.Length == 0 ? Path.Combine(sZaklad, a_sMeno)
                                                    : Path.Combine(Path.Combine(sZaklad, sMeno), a_sMeno);
                    if (m_Je(sAdr)) { return sAdr; }
                }
            }
            return null;
        }

        private static bool m_Je(string a_sSubor)
        {
            // An invalid path or denied access counts as not found instead of throwing.
            try { return File.Exists(a_sSubor); }
            catch { return false; }
        }

        /// <summary>Základné priečinky, kde môže byť knižnica nainštalovaná.</summary>
        private static IEnumerable<string> m_Zakladne()
        {
            var arZoz = new List<string>();
            // GetEntryAssembly can be null when hosted from unmanaged code; m_AdresarAssembly
            // turns that into null and m_Pridaj skips it.
            m_Pridaj(arZoz, m_AdresarAssembly(Assembly.GetExecutingAssembly()));
            m_Pridaj(arZoz, m_AdresarAssembly(Assembly.GetEntryAssembly()));
            m_Pridaj(arZoz, AppDomain.CurrentDomain.BaseDirectory);
            return arZoz;
        }

        private static void m_Pridaj(List<string> a_zoznam, string a_sDir)
        {
            if (string.IsNullOrEmpty(a_sDir)) { return; }
            // The trailing separator is trimmed so "C:\App\" and "C:\App" are treated as the same
            // folder and searched once.
            string sDir = a_sDir.TrimEnd(Path.DirectorySeparatorChar);
            foreach (string sExistujuci in a_zoznam)
            {
                // Duplicates are compared ignoring case because Windows paths are
                // case-insensitive.
                if (string.Equals(sExistujuci, sDir, StringComparison.OrdinalIgnoreCase)) { return; }
            }
            a_zoznam.Add(sDir);
        }

        private static string m_AdresarAssembly(Assembly a_asm)
        {
            if (a_asm == null) { return null; }
            try
            {
                string sUmiestnenie = a_asm.Location;
                // Location is empty for assemblies loaded from bytes, which yields no base folder
                // here.
                return string.IsNullOrEmpty(sUmiestnenie) ? null : Path.GetDirectoryName(sUmiestnenie);
            }
            catch { return null; }
        }

        private static bool m_MaObsah(string a_sDir)
        {
            try
            {
                if (!Directory.Exists(a_sDir)) { return false; }
                if (File.Exists(Path.Combine(a_sDir, "EfmDataSource.xml"))) { return true; }
                // The "*.SPP" pattern matches case-insensitively on Windows, so lowercase .spp
                // files also count.
                return Directory.GetFiles(a_sDir, "*.SPP").Length > 0;
            }
            catch { return false; }
        }
    }
}
