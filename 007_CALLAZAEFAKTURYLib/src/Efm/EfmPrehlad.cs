using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Jedna tabuľka načítaná zo zdroja údajov šablóny.
    /// Stĺpce sú v poradí, v akom sa prvýkrát objavili v záznamoch;
    /// každý riadok má toľko buniek, koľko je stĺpcov. Údaje sú všetky reťazce
    /// a nepreformátovávajú sa.
    /// </summary>
    public sealed class EfmTabulka
    {
        /// <summary>
        /// Columns and rows start empty; m_ZXml fills them so that every row ends up with exactly
        /// p_Stlpce.Count cells.
        /// </summary>
        public EfmTabulka(string a_sMeno)
        {
            p_Meno = a_sMeno;
            p_Stlpce = new List<string>();
            p_Riadky = new List<List<string>>();
        }

        public string p_Meno { get; private set; }
        public List<string> p_Stlpce { get; private set; }
        public List<List<string>> p_Riadky { get; private set; }
    }

    /// <summary>
    /// Načítanie tabuliek zdroja údajov šablóny pre jeden doklad cez <see cref="EfmDataSourceBuilder"/>.
    /// </summary>
    public static class EfmPrehlad
    {
        /// <summary>Predvolené tabuľky, keď a_asTabulky je null.</summary>
        public static readonly string[] i_asRetaz =
            { "SRC1ODOC", "SRC1DOC1", "SRC2ODOC", "SRC2DOC1", "SNSARZE" };

        /// <summary>Cesta k súboru katalógu EfmDataSource.xml, alebo null, ak sa nenašiel.</summary>
        public static string m_SuborKatalogu(string a_sSppAdresar)
        {
            return SppAdresar.m_NajdiSubor(a_sSppAdresar, "EfmDataSource.xml");
        }

        /// <summary>
        /// MS SQL verzia z reťazca pripojenia; pripojenie sa vytvára cez továreň odovzdanú builderu.
        /// </summary>
        public static List<EfmTabulka> m_Nacitaj(string a_sConnectionString,
            string a_sSppAdresar, int a_iObjType, int a_iDocEntry,
            IDictionary<string, string> a_tokens, IEnumerable<string> a_asTabulky)
        {
            if (string.IsNullOrEmpty(a_sConnectionString)) { throw new ArgumentNullException("a_sConnectionString"); }
            string sCs = a_sConnectionString;
            // The connection string is captured in a local so the factory can create a fresh
            // SqlConnection on each call the builder makes.
            return m_Nacitaj(EfmDbType.MsSql, () => new System.Data.SqlClient.SqlConnection(sCs),
                             null, a_sSppAdresar, a_iObjType, a_iDocEntry, a_tokens, a_asTabulky);
        }

        /// <summary>
        /// Verzia s cudzím pripojením, ktoré musí byť DbConnection; ak nie je otvorené, otvorí sa.
        /// Pripojenie nie je naše: ostane otvorené.
        /// </summary>
        public static List<EfmTabulka> m_Nacitaj(IDbConnection a_con, EfmDbType a_dbType, string a_sSchema,
            string a_sSppAdresar, int a_iObjType, int a_iDocEntry,
            IDictionary<string, string> a_tokens, IEnumerable<string> a_asTabulky)
        {
            // Builder pracuje s DbConnection.
            DbConnection cudzie = a_con as DbConnection;
            if (cudzie == null)
            {
                throw new ArgumentException("Prehlad potrebuje DbConnection (SqlConnection), dostal " +
                    (a_con == null ? "null" : a_con.GetType().Name) + ".", "a_con");
            }
            // An already open connection is left as it is; this method opens it if needed but
            // never closes it.
            if (cudzie.State != ConnectionState.Open) { cudzie.Open(); }
            return m_Nacitaj(a_dbType, null, cudzie, a_sSchema, a_sSppAdresar, a_iObjType, a_iDocEntry, a_tokens, a_asTabulky);
        }

        /// <summary>
        /// Verzia s továrňou pripojenia a_fPripojenie.
        /// </summary>
        public static List<EfmTabulka> m_Nacitaj(EfmDbType a_dbType, Func<DbConnection> a_fPripojenie, string a_sSchema,
            string a_sSppAdresar, int a_iObjType, int a_iDocEntry,
            IDictionary<string, string> a_tokens, IEnumerable<string> a_asTabulky)
        {
            return m_Nacitaj(a_dbType, a_fPripojenie, null, a_sSchema,
                             a_sSppAdresar, a_iObjType, a_iDocEntry, a_tokens, a_asTabulky);
        }

        private static List<EfmTabulka> m_Nacitaj(EfmDbType a_dbType, Func<DbConnection> a_fPripojenie,
            DbConnection a_conCudzie, string a_sSchema,
            string a_sSppAdresar, int a_iObjType, int a_iDocEntry,
            IDictionary<string, string> a_tokens, IEnumerable<string> a_asTabulky)
        {
            var arVysledok = new List<EfmTabulka>();

            // A null catalog folder from m_Najdi is passed on as is; EfmTableCatalog.Get decides
            // what that means.
            EfmTableCatalog cat = EfmTableCatalog.Get(SppAdresar.m_Najdi(a_sSppAdresar), a_dbType);
            var asVybrane = new List<string>();
            // Requested names missing from the catalog are dropped silently, and the result keeps
            // the requested order.
            foreach (string sMeno in (a_asTabulky ?? i_asRetaz))
            {
                if (cat.Contains(sMeno)) { asVybrane.Add(sMeno); }
            }
            // Returning an empty list here avoids building a query when nothing selected is known.
            if (asVybrane.Count == 0) { return arVysledok; }   // žiadna zo žiadaných tabuliek nie je v katalógu

            // Pred vybrané tabuľky sa vždy pridá ODOC.
            EfmDataSourceBuilder b = new EfmDataSourceBuilder(a_dbType, a_fPripojenie, a_sSchema, 60, cat, m_Tokeny(a_tokens));
            var asNaZozname = new List<string>();
            // ODOC goes first in the builder list but is never copied to the result, because only
            // asVybrane is read back below.
            asNaZozname.Add("ODOC");
            asNaZozname.AddRange(asVybrane);
            // A foreign connection is passed straight to the builder; otherwise the builder uses
            // the factory, which is null when the foreign-connection overload was used.
            XmlDocument xd = a_conCudzie != null
                ? b.Build(a_conCudzie, a_iObjType, a_iDocEntry, asNaZozname)
                : b.Build(a_iObjType, a_iDocEntry, asNaZozname);

            // tabuľky, ktoré builder nevrátil, sa vynechajú
            foreach (string sMeno in asVybrane)
            {
                // The table name is placed inside the XPath literal, so a name containing an
                // apostrophe would break the expression; catalog names are expected not to contain
                // one.
                XmlNode xUzol = xd.SelectSingleNode("/Document/Table[@Name='" + sMeno + "']");
                if (xUzol == null) { continue; }
                arVysledok.Add(m_ZXml(sMeno, xUzol));
            }
            return arVysledok;
        }

        /// <summary>
        /// Kópia a_tokens s orezanými hodnotami; príznaky EF100R, EF0JC, EFZAK a EFSNS,
        /// ktoré chýbajú alebo sú prázdne, sa doplnia na Y.
        /// </summary>
        private static IDictionary<string, string> m_Tokeny(IDictionary<string, string> a_dic)
        {
            // Token keys are looked up ignoring case, so "ef100r" supplied by the caller counts as
            // EF100R and is not defaulted.
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (a_dic != null)
            {
                foreach (KeyValuePair<string, string> kv in a_dic) { d[kv.Key] = (kv.Value ?? "").Trim(); }
            }
            // Flags default to Y only when missing or blank after trimming; an explicit N or any
            // other value is kept.
            m_Doplnky(d, "EF100R", "Y");
            m_Doplnky(d, "EF0JC", "Y");
            m_Doplnky(d, "EFZAK", "Y");
            m_Doplnky(d, "EFSNS", "Y");
            return d;
        }

        private static void m_Doplnky(IDictionary<string, string> a_dic, string a_sKluc, string a_sPred)
        {
            string sV;
            // A value of only spaces was already trimmed to empty in m_Tokeny and is therefore
            // replaced with the default.
            if (!a_dic.TryGetValue(a_sKluc, out sV) || (sV ?? "").Length == 0) { a_dic[a_sKluc] = a_sPred; }
        }

        private static EfmTabulka m_ZXml(string a_sMeno, XmlNode a_xt)
        {
            EfmTabulka tab = new EfmTabulka(a_sMeno);
            // Column names are matched case-sensitively, so "DocNum" and "DOCNUM" become two
            // separate columns.
            var idxStlpcov = new Dictionary<string, int>(StringComparer.Ordinal);

            foreach (XmlNode xr in a_xt.SelectNodes("Records/Record"))
            {
                var riadok = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (XmlNode xf in xr.SelectNodes("Field"))
                {
                    XmlAttribute xa = xf.Attributes["Name"];
                    // A Field without a Name attribute has no column to go to and is skipped.
                    if (xa == null) { continue; }
                    string sMeno = xa.Value;
                    if (!idxStlpcov.ContainsKey(sMeno))
                    {
                        // A new column gets the next index, so columns keep the order in which
                        // they first appear across all records.
                        idxStlpcov[sMeno] = tab.p_Stlpce.Count;
                        tab.p_Stlpce.Add(sMeno);
                    }
                    // If a name repeats within one record, the last value wins.
                    riadok[sMeno] = xf.InnerText;   // už XML-dekódované
                }
                var arBunky = new List<string>();
                foreach (string sStlpec in tab.p_Stlpce)
                {
                    string sV;
                    // A column this record lacks becomes "" so cells stay aligned with p_Stlpce.
                    arBunky.Add(riadok.TryGetValue(sStlpec, out sV) ? sV : "");
                }
                tab.p_Riadky.Add(arBunky);
            }

            // skoršie riadky môžu mať menej buniek, než je stĺpcov — doplň prázdne
            foreach (List<string> r in tab.p_Riadky)
            {
                // Rows built before a later record added new columns are padded here; for example
                // row 1 with columns A,B gets "" for a column C that first appears in row 2.
                while (r.Count < tab.p_Stlpce.Count) { r.Add(""); }
            }
            return tab;
        }
    }
}
