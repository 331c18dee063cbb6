/*
 * Fills placeholders in SQL template text for one document. It supplies the document's table
 * names, the tables of its first and second source documents, the link kind, date conversions, the
 * schema prefix, NOLOCK hints and caller-supplied extra tokens. Table names come from the catalog
 * by object type, and source tables come from scalar queries on the BaseType column of the line
 * table. A flag or null marker ensures each database lookup runs at most once per instance. Lookup
 * failures are swallowed and leave empty strings, and a table token whose table could not be
 * resolved stays in the text unchanged. DruhVazby turns the object type, base type and CANCELED
 * flag into a Vazba value for p_Vazba and the {Vazba} and {Storno} tokens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>Druh väzby dokladu na jeho zdrojový doklad.</summary>
    public enum Vazba
    {
        /// <summary>Doklad nemá zdrojový doklad.</summary>
        Ziadna,
        /// <summary>Storno dokladu.</summary>
        Storno,
        /// <summary>Zálohová faktúra (typ 203, 204).</summary>
        Zaloha,
        /// <summary>Zdroj typu 15 alebo 20.</summary>
        Dodavka,
        /// <summary>Zdroj typu 17 alebo 22.</summary>
        Zakazka,
        /// <summary>Zdroj typu 13, 14, 18, 19 alebo 163 až 166.</summary>
        Faktura,
        /// <summary>Zdroj typu 23.</summary>
        Ponuka,
        /// <summary>Iný zdroj.</summary>
        Ine
    }

    /// <summary>
    /// Dosadzovanie tokenov do SQL šablóny pre jeden doklad: tabuľky dokladu ({H}, {L}),
    /// 1. a 2. zdrojového dokladu ({SRC1H}, {SRC1L}, {SRC2H}, {SRC2L}), väzba, dátumy ({D:stĺpec})
    /// a doplnkové tokeny. Údaje z databázy sa zisťujú až pri prvej potrebe a najviac raz.
    /// </summary>
    public sealed class EfmTokeny
    {
        /// <summary>
        /// Used only by m_Skalar to create commands; this class never opens or closes it.
        /// </summary>
        private readonly IDbConnection _con;
        private readonly int _iObjType;
        private readonly int _iDocEntry;
        /// <summary>
        /// Chooses the dialect. HANA gets TO_VARCHAR dates, a quoted schema prefix and no NOLOCK
        /// hints. Otherwise the output is MS SQL with CONVERT style 23 and WITH (NOLOCK).
        /// </summary>
        private readonly bool _bHana;
        private readonly string _sSchema;

        /// <summary>
        /// Null means not looked up yet and "" means looked up but not found; m_ZistiDoklad relies
        /// on this difference as its run-once guard.
        /// </summary>
        private string _sHlavicka;
        private string _sRiadky;

        /// <summary>
        /// Each flag is set before its query runs, so a failed or empty lookup is never retried and
        /// its fields keep their "" or 0 defaults.
        /// </summary>
        private bool _bZistenyZdroj;
        private int _iSrc1Typ;
        private string _sSrc1Hlavicka = "";
        private string _sSrc1Riadky = "";

        private bool _bZistenyCanceled;
        private string _sCanceled = "";

        private bool _bZistenyZdroj2;
        private string _sSrc2Hlavicka = "";
        private string _sSrc2Riadky = "";

        public EfmTokeny(IDbConnection a_con, string a_sObjType, int a_iDocEntry, bool a_bHana, string a_sSchema)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            _con = a_con;
            _iDocEntry = a_iDocEntry;
            _bHana = a_bHana;
            _sSchema = a_sSchema ?? "";
            // A missing or non-numeric type leaves _iObjType at 0 without throwing.
            int.TryParse((a_sObjType ?? "").Trim(), out _iObjType);
        }

        /// <summary>Tabuľka hlavičky dokladu, alebo prázdny reťazec.</summary>
        public string p_Hlavicka
        {
            get
            {
                if (_sHlavicka == null) { m_ZistiDoklad(); }
                return _sHlavicka;
            }
        }

        /// <summary>Základ mena tabuľky riadkov dokladu (bez koncovej číslice).</summary>
        public string p_Riadky
        {
            get
            {
                if (_sRiadky == null) { m_ZistiDoklad(); }
                return _sRiadky;
            }
        }

        /// <summary>
        /// The first call may run the source query; the result is true only when the source type
        /// mapped to a known table.
        /// </summary>
        public bool m_MaZdroj1()
        {
            m_ZistiZdroj1();
            return _sSrc1Hlavicka.Length > 0;
        }

        public bool m_MaZdroj2()
        {
            m_ZistiZdroj2();
            return _sSrc2Hlavicka.Length > 0;
        }

        /// <summary>Najmenší kladný BaseType riadkov dokladu, alebo 0.</summary>
        public int p_BaseType
        {
            get
            {
                // _iSrc1Typ can be positive while m_MaZdroj1 is false, if that type has no entry
                // in c_dicZdroj.
                m_ZistiZdroj1();
                return _iSrc1Typ;
            }
        }

        /// <summary>Hodnota CANCELED z hlavičky dokladu (veľkými písmenami), alebo prázdny reťazec.</summary>
        public string p_Canceled
        {
            get
            {
                m_ZistiCanceled();
                return _sCanceled;
            }
        }

        public Vazba p_Vazba
        {
            // Recomputed on every read, but the base type and CANCELED values behind it are
            // cached.
            get { return DruhVazby.m_Urci(_iObjType, p_BaseType, p_Canceled); }
        }

        /// <summary>Ďalšie tokeny {kľúč}; apostrofy v hodnotách sa zdvojujú.</summary>
        public IDictionary<string, string> p_Doplnky { get; set; }

        public string m_Dosad(string a_sSql)
        {
            if (string.IsNullOrEmpty(a_sSql)) { return a_sSql; }
            string sSql = a_sSql;

            // When the source table cannot be resolved, {SRC2H} and {SRC2L} are left in the SQL as
            // they were, and likewise {SRC1…} and {H}/{L} below.
            if (m_Obsahuje(sSql, "{SRC2H}") || m_Obsahuje(sSql, "{SRC2L}"))
            {
                m_ZistiZdroj2();
                if (_sSrc2Hlavicka.Length > 0)
                {
                    sSql = sSql.Replace("{SRC2H}", _sSrc2Hlavicka).Replace("{SRC2L}", _sSrc2Riadky);
                }
            }

            if (m_Obsahuje(sSql, "{SRC1H}") || m_Obsahuje(sSql, "{SRC1L}"))
            {
                m_ZistiZdroj1();
                if (_sSrc1Hlavicka.Length > 0)
                {
                    sSql = sSql.Replace("{SRC1H}", _sSrc1Hlavicka).Replace("{SRC1L}", _sSrc1Riadky);
                }
            }

            if (m_Obsahuje(sSql, "{H}") || m_Obsahuje(sSql, "{L}"))
            {
                m_ZistiDoklad();
                if (_sHlavicka.Length > 0)
                {
                    // {L} is the header name without its first character; for example, header
                    // "OXYZ" gives "XYZ", and templates then add the line-table digit themselves.
                    sSql = sSql.Replace("{H}", _sHlavicka).Replace("{L}", _sRiadky);
                }
            }

            if (m_Obsahuje(sSql, "{BaseType}") || m_Obsahuje(sSql, "{Vazba}")
                || m_Obsahuje(sSql, "{Storno}") || m_Obsahuje(sSql, "{Canceled}"))
            {
                // Reading p_Vazba runs the source and CANCELED lookups first, which fills
                // _iSrc1Typ and _sCanceled before the replacements below read those fields.
                Vazba v = p_Vazba;
                sSql = sSql.Replace("{BaseType}", m_Cislo(_iSrc1Typ))
                           .Replace("{Vazba}", DruhVazby.m_Kod(v))
                           .Replace("{Storno}", v == Vazba.Storno ? "1" : "0")
                           .Replace("{Canceled}", _sCanceled);
            }

            // {S} and {NL} are replaced here, after the table tokens. A {S} or {NL} inside any
            // inserted text is therefore resolved too.
            sSql = sSql.Replace("{DocEntry}", m_Cislo(_iDocEntry))
                       .Replace("{ObjType}", m_Cislo(_iObjType))
                       .Replace("{NL}", m_Nolock())
                       .Replace("{S}", m_SchemaPrefix());
            sSql = m_DosadDatum(sSql, _bHana);
            // On HANA, {NL} already became empty; this step also removes WITH (NOLOCK) hints
            // written literally in the template.
            if (_bHana) { sSql = m_ZahodNolock(sSql); }

            // Extra tokens are applied last, so a key that matches a built-in token finds nothing
            // left to replace. Doubling apostrophes suits values placed inside SQL string
            // literals; nothing else in the value is escaped.
            if (p_Doplnky != null)
            {
                foreach (KeyValuePair<string, string> kv in p_Doplnky)
                {
                    if (string.IsNullOrEmpty(kv.Key)) { continue; }
                    sSql = sSql.Replace("{" + kv.Key + "}", (kv.Value ?? "").Replace("'", "''"));
                }
            }
            return sSql;
        }

        private static string m_Cislo(int a_i)
        {
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        private string m_Nolock()
        {
            return _bHana ? "" : " WITH (NOLOCK)";
        }

        /// <summary>{D:výraz} nahradí výrazom, ktorý dátum vráti ako text RRRR-MM-DD.</summary>
        private static string m_DosadDatum(string a_s, bool a_bHana)
        {
            const string sZaciatok = "{D:";
            int iPoz = 0;
            // Example: "{D:T0.DocDate}" becomes "CONVERT(NVARCHAR(10), T0.DocDate, 23)" on MS SQL
            // or "TO_VARCHAR(T0.DocDate, 'YYYY-MM-DD')" on HANA.
            while ((iPoz = a_s.IndexOf(sZaciatok, iPoz, StringComparison.Ordinal)) >= 0)
            {
                int iKoniec = a_s.IndexOf('}', iPoz + sZaciatok.Length);
                // A "{D:" without a closing brace ends the scan, and that text and everything
                // after it stays unchanged.
                if (iKoniec < 0) { break; }

                string sVyraz = a_s.Substring(iPoz + sZaciatok.Length, iKoniec - iPoz - sZaciatok.Length).Trim();
                // An empty "{D:}" is skipped and left in the text.
                if (sVyraz.Length == 0)
                {
                    iPoz = iKoniec + 1;
                    continue;
                }

                string sNahrada = a_bHana
                    ? "TO_VARCHAR(" + sVyraz + ", 'YYYY-MM-DD')"
                    : "CONVERT(NVARCHAR(10), " + sVyraz + ", 23)";
                a_s = a_s.Substring(0, iPoz) + sNahrada + a_s.Substring(iKoniec + 1);
                // The scan continues after the inserted text, so the replacement itself is never
                // scanned again.
                iPoz += sNahrada.Length;
            }
            return a_s;
        }

        private static string m_ZahodNolock(string a_s)
        {
            if (string.IsNullOrEmpty(a_s)) { return a_s; }
            if (a_s.IndexOf("NOLOCK", StringComparison.OrdinalIgnoreCase) < 0) { return a_s; }
            // The word boundary and optional whitespace match variants like "with(nolock)". A
            // space is put in its place so the words on either side stay apart.
            return Regex.Replace(a_s, @"\bWITH\s*\(\s*NOLOCK\s*\)", " ", RegexOptions.IgnoreCase);
        }

        private static bool m_Obsahuje(string a_s, string a_sToken)
        {
            return a_s.IndexOf(a_sToken, StringComparison.Ordinal) >= 0;
        }

        private string m_SchemaPrefix()
        {
            // Only HANA gets a prefix; schema SBO becomes "SBO". with quotes, and embedded quotes
            // are stripped from the name.
            if (!_bHana || _sSchema.Length <= 0) { return ""; }
            return "\"" + _sSchema.Replace("\"", "") + "\".";
        }

        private void m_ZistiDoklad()
        {
            if (_sHlavicka != null) { return; }
            // Both fields are set to "" before the try, so an exception in the catalog lookup
            // still marks the lookup as done, and every later step sees an empty table name.
            _sHlavicka = "";
            _sRiadky = "";
            try
            {
                EfmDbType dbType = _bHana ? EfmDbType.Hana : EfmDbType.MsSql;
                // The catalog is located by automatic search, because m_Najdi receives null and
                // not a caller-specified folder.
                string sTabulka = EfmTableCatalog.Get(SppAdresar.m_Najdi(null), dbType).HeaderTable(_iObjType);
                if (string.IsNullOrEmpty(sTabulka)) { return; }
                _sHlavicka = sTabulka;
                _sRiadky = sTabulka.Substring(1);
            }
            catch
            {
            }
        }

        private void m_ZistiZdroj1()
        {
            if (_bZistenyZdroj) { return; }
            _bZistenyZdroj = true;
            m_ZistiDoklad();
            // The line table name and a positive DocEntry are required; otherwise _iSrc1Typ stays
            // 0.
            if (_sRiadky.Length == 0 || _iDocEntry <= 0) { return; }

            // The line table is the base name plus "1". MIN picks the smallest positive type when
            // lines come from several sources; lines from types 17 and 15 give 15.
            string sSql = m_Dialekt("SELECT MIN(T0.\"BaseType\") FROM {S}\"" + _sRiadky + "1\" T0{NL}"
                + " WHERE T0.\"DocEntry\" = " + m_Cislo(_iDocEntry) + " AND T0.\"BaseType\" > 0");
            object oTyp = m_Skalar(sSql);
            _iSrc1Typ = m_CisloZTypu(oTyp);
            _sSrc1Hlavicka = m_TabulkaZTypu(oTyp);
            _sSrc1Riadky = _sSrc1Hlavicka.Length > 0 ? _sSrc1Hlavicka.Substring(1) : "";
        }

        private void m_ZistiCanceled()
        {
            if (_bZistenyCanceled) { return; }
            _bZistenyCanceled = true;
            m_ZistiDoklad();
            if (_sHlavicka.Length == 0 || _iDocEntry <= 0) { return; }

            // The schema prefix and NOLOCK hint are applied by m_Dialekt, because this SQL never
            // passes through m_Dosad.
            string sSql = m_Dialekt("SELECT T0.\"CANCELED\" FROM {S}\"" + _sHlavicka + "\" T0{NL}"
                + " WHERE T0.\"DocEntry\" = " + m_Cislo(_iDocEntry));
            object oHodnota = m_Skalar(sSql);
            if (oHodnota != null && oHodnota != DBNull.Value)
            {
                // The value is stored trimmed and upper-case, so " c " becomes "C" and counts as
                // storno in DruhVazby.
                _sCanceled = Convert.ToString(oHodnota, CultureInfo.InvariantCulture).Trim().ToUpperInvariant();
            }
        }

        private void m_ZistiZdroj2()
        {
            if (_bZistenyZdroj2) { return; }
            _bZistenyZdroj2 = true;
            m_ZistiZdroj1();
            if (_sSrc1Riadky.Length == 0) { return; }

            // Follows each document line to its first-source line through BaseEntry and BaseLine,
            // only for lines whose BaseType equals the first source type. It then takes the
            // smallest positive BaseType of those source lines.
            string sSql = m_Dialekt("SELECT MIN(S.\"BaseType\") FROM {S}\"" + _sRiadky + "1\" L{NL}"
                + " INNER JOIN {S}\"" + _sSrc1Riadky + "1\" S{NL}"
                + " ON S.\"DocEntry\" = L.\"BaseEntry\" AND S.\"LineNum\" = L.\"BaseLine\""
                + " WHERE L.\"DocEntry\" = " + m_Cislo(_iDocEntry)
                + " AND L.\"BaseType\" = " + m_Cislo(_iSrc1Typ) + " AND S.\"BaseType\" > 0");
            _sSrc2Hlavicka = m_TabulkaZTypu(m_Skalar(sSql));
            _sSrc2Riadky = _sSrc2Hlavicka.Length > 0 ? _sSrc2Hlavicka.Substring(1) : "";
        }

        private string m_Dialekt(string a_sSql)
        {
            return a_sSql.Replace("{S}", m_SchemaPrefix()).Replace("{NL}", m_Nolock());
        }

        private static int m_CisloZTypu(object a_oTyp)
        {
            if (a_oTyp == null || a_oTyp == DBNull.Value) { return 0; }
            // Values that cannot be converted to int count as 0, the same as no source.
            try { return Convert.ToInt32(a_oTyp, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        private static string m_TabulkaZTypu(object a_oTyp)
        {
            if (a_oTyp == null || a_oTyp == DBNull.Value) { return ""; }
            try
            {
                int iTyp = Convert.ToInt32(a_oTyp, CultureInfo.InvariantCulture);
                string sTabulka;
                // A type missing from c_dicZdroj yields "", which callers treat as no source
                // table.
                return EfmDataSourceBuilder.c_dicZdroj.TryGetValue(iTyp, out sTabulka) ? sTabulka : "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Any exception returns null, which callers read as not found. The command is disposed
        /// after one ExecuteScalar with a 60-second timeout.
        /// </summary>
        private object m_Skalar(string a_sSql)
        {
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = a_sSql;
                    cmd.CommandTimeout = 60;
                    return cmd.ExecuteScalar();
                }
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Určenie druhu väzby dokladu z typu dokladu, typu zdrojového dokladu a príznaku CANCELED.
    /// </summary>
    public static class DruhVazby
    {
        private static bool m_JeZalohova(int a_iTyp) { return a_iTyp == 203 || a_iTyp == 204; }

        /// <summary>Príznak CANCELED = "C" označuje storno doklad.</summary>
        public static bool m_JeStornoDoklad(string a_sCanceled)
        {
            return (a_sCanceled ?? "").Trim().ToUpperInvariant() == "C";
        }

        /// <summary>Väzba bez príznaku CANCELED.</summary>
        public static Vazba m_Urci(int a_iObjType, int a_iBaseType)
        {
            // A null flag becomes "". A document whose source has the same type, and is not a
            // deposit invoice, is then classified as Storno.
            return m_Urci(a_iObjType, a_iBaseType, (string)null);
        }

        /// <summary><see cref="m_Urci(int,int)"/>, doplnené o príznak CANCELED (napr. z <see cref="EfmTokeny.p_Canceled"/>).
        /// Doklad s príznakom "C" je vždy storno. Ak je zdroj rovnakého typu ako doklad a nejde o zálohu,
        /// je to pri známom príznaku bežná väzba Faktura, bez príznaku storno.</summary>
        public static Vazba m_Urci(int a_iObjType, int a_iBaseType, string a_sCanceled)
        {
            string sCanceled = (a_sCanceled ?? "").Trim().ToUpperInvariant();
            // This check comes before everything else, so "C" means Storno even when there is no
            // source document.
            if (sCanceled == "C")
            {
                return Vazba.Storno;
            }

            if (a_iBaseType <= 0)
            {
                return Vazba.Ziadna;
            }
            if (a_iObjType == a_iBaseType)
            {
                if (m_JeZalohova(a_iObjType)) { return Vazba.Zaloha; }
                // Examples: type 13 from base 13 with CANCELED "N" gives Faktura; with no flag it
                // gives Storno; type 203 from base 203 gives Zaloha.
                return sCanceled.Length != 0 ? Vazba.Faktura : Vazba.Storno;
            }
            // A deposit-invoice source wins over the type switch; type 13 created from base 204
            // gives Zaloha.
            if (m_JeZalohova(a_iBaseType))
            {
                return Vazba.Zaloha;
            }
            switch (a_iBaseType)
            {
            case 15:
            case 20:
                return Vazba.Dodavka;
            case 13:
            case 14:
            case 18:
            case 19:
            case 163: case 164: case 165: case 166:
                return Vazba.Faktura;
            // Types 16 and 21 return Ine, the same as the default case.
            case 16:
            case 21:
                return Vazba.Ine;
            case 17:
            case 22:
                return Vazba.Zakazka;
            case 23:
                return Vazba.Ponuka;
            default:
                return Vazba.Ine;
        }
        }

        /// <summary>
        /// Textový kód väzby; pre Ziadna prázdny reťazec.
        /// </summary>
        public static string m_Kod(Vazba a_v)
        {
            // Ziadna and any unlisted value give "", so {Vazba} becomes empty.
            switch (a_v)
            {
            case Vazba.Storno:  return "STORNO";
            case Vazba.Zaloha:  return "ZALOHA";
            case Vazba.Dodavka: return "DODAVKA";
            case Vazba.Zakazka: return "ZAKAZKA";
            case Vazba.Faktura: return "FAKTURA";
            case Vazba.Ponuka:  return "PONUKA";
            case Vazba.Ine:     return "INE";
            default:            return "";
            }
        }

        /// <summary><see cref="m_Kod(Vazba)"/> priamo z čísel typov.</summary>
        public static string m_Kod(int a_iObjType, int a_iBaseType)
        {
            return m_Kod(m_Urci(a_iObjType, a_iBaseType));
        }

        /// <summary>
        /// This overload has no CANCELED flag, so it reports true for any same-type pair other than
        /// deposit invoices.
        /// </summary>
        public static bool m_JeStorno(int a_iObjType, int a_iBaseType)
        {
            return m_Urci(a_iObjType, a_iBaseType) == Vazba.Storno;
        }

        public static bool m_JeStorno(int a_iObjType, int a_iBaseType, string a_sCanceled)
        {
            return m_Urci(a_iObjType, a_iBaseType, a_sCanceled) == Vazba.Storno;
        }
    }
}
