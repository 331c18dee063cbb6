/*
 * Builds diagnostic reports for the e-invoice setup: partners, partner addresses, our own company
 * data, tax groups, document volumes, service heartbeats, directory access, directory ACLs, the
 * retry register and the service's pending document queries. Each public m_ method returns a
 * KontrolaVysledok with a title, header lines, warnings, columns, rows and usually the SQL it ran.
 * The partner, address, own-data and tax-group checks fill a placeholder dictionary, have
 * SqlSourceProvider turn a named template into SQL for SQL Server or HANA, and read every cell as
 * a trimmed string. The other reports build their own columns and rows and set p_RiadkyHotove,
 * except the three document-queue reports, which only build SQL. The filter and sort properties
 * are read when a report method runs, so set them first; a failed custom sort also clears
 * p_Zoradenie for every later call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Flow;
using CALLAZA.EFAKTURY.Lib.Install;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// Kontroly údajov a stavu eFaktúr: partneri, naše údaje, daňové skupiny, objemy dokladov,
    /// služby, adresáre a register pokusov.
    /// </summary>
    public class Kontroly : IDisposable
    {
        /// <summary>
        /// Taken from the context or the caller and never opened or closed here; Dispose does
        /// nothing, so the connection's lifetime stays with whoever supplied it.
        /// </summary>
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        /// <summary>
        /// May be null when the second constructor is used, because that constructor does not check
        /// it. Every read below is guarded and falls back to an empty string, "N" or a built-in
        /// default column.
        /// </summary>
        private readonly Nastavenia _nas;
        /// <summary>
        /// Company database name used by m_Prefix and m_DbHole. When it is empty, tables are
        /// referenced without a prefix, so they resolve against the connection's current database.
        /// </summary>
        private readonly string _sCompanyDb;
        /// <summary>
        /// Selects SQL dialect details throughout: identifier quoting, string literals, ISNULL or
        /// IFNULL, NOLOCK hints, COLLATE clauses, modulo syntax and the current-date function.
        /// </summary>
        private readonly DbPlatform _platform;

        /// <summary>
        /// Takes the connection, SQL source, settings, company name and platform from the context.
        /// The defaults are active partners only (A), errors and warnings only (C) and no IBAN, so
        /// the bank check is skipped.
        /// </summary>
        public Kontroly(EfakturaKontext a_kontext)
        {
            if (a_kontext == null) { throw new ArgumentNullException("a_kontext"); }
            _con = a_kontext.p_Connection;
            _sql = a_kontext.m_SqlSource();
            _nas = a_kontext.m_Nastavenia();
            _sCompanyDb = a_kontext.p_CompanyDb;
            _platform = a_kontext.p_Platform;
            p_Rozsah = "A";
            p_Vypis = "C";
            p_NasIban = "";
        }

        /// <summary>
        /// Builds from explicit parts, for callers without a context. Only the connection and SQL
        /// source are required. A null company name becomes an empty string, which makes every
        /// table reference unprefixed.
        /// </summary>
        public Kontroly(IDbConnection a_con, SqlSourceProvider a_sql, Nastavenia a_nas,
            string a_sCompanyDb, DbPlatform a_platform)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            _con = a_con;
            _sql = a_sql;
            _nas = a_nas;
            _sCompanyDb = a_sCompanyDb ?? "";
            _platform = a_platform;
            p_Rozsah = "A";
            p_Vypis = "C";
            p_NasIban = "";
        }

        // ------------------------------------------------------------ Nastavenia kontrol

        /// <summary>A = aktívni, N = neaktívni, V = všetci (aktívni aj neaktívni), T = len partneri v @CALLAZA_FXMLIO.</summary>
        public string p_Rozsah { get; set; }

        /// <summary>C = len chyby a upozornenia, V = všetci partneri.</summary>
        public string p_Vypis { get; set; }

        /// <summary>Náš IBAN pre kontrolu banky v GLN. Prázdny = kontrola sa preskakuje.</summary>
        public string p_NasIban { get; set; }

        /// <summary>Vlastné zoradenie: meno stĺpca rovnaké ako vo výstupe. Prázdne = predvolené poradie.</summary>
        public string p_Zoradenie { get; set; }
        /// <summary>
        /// Has an effect only when p_Zoradenie is accepted by m_JeMenoStlpca; with the default
        /// order the direction is fixed by the order string itself.
        /// </summary>
        public bool   p_ZoradenieZostupne { get; set; }

        // ------------------------------------------------------ rozsah a výpis objemov

        /// <summary>
        /// R = po rokoch (predvoľba).
        /// M = po mesiacoch.
        /// Y = po rokoch, ale v každom roku len rovnaké obdobie od 1.1. do dnešného dňa.
        /// </summary>
        public string p_ObjemyRezim { get; set; }

        /// <summary>
        /// Od dátumu vo formáte YYYYMMDD. Prázdne alebo zlé = od 1.1. pred tromi rokmi.
        /// </summary>
        public string p_ObjemyOd { get; set; }

        /// <summary>
        /// Windows service name whose logon account is read from the registry in m_Adresare, so
        /// that directory ACLs can also be estimated for that service.
        /// </summary>
        private const string c_sSluzbaEds = "SAPB1EDFBackend";

        /// <summary>
        /// Default partner order. Rows where any of the five e-columns is nonzero come first, then
        /// rows with the largest total of all e- and w-columns, then by name. This relies on the
        /// template returning those flag columns as numbers, so that + adds them instead of
        /// concatenating.
        /// </summary>
        private const string c_sZoradenieOP =
            "CASE WHEN (\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\") > 0 THEN 0 ELSE 1 END, "
            + "(\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\" + \"wIco\" + \"wIcDph\" + \"wMedzera\" + \"wPodm\" + \"wMetoda\" + \"wGln\") DESC, \"Nazov\"";

        /// <summary>Obchodní partneri: chybné údaje a upozornenia pre eFaktúru.</summary>
        public KontrolaVysledok m_Partneri()
        {
            // Partner check. It resolves which OCRD columns hold the DIČ and IČO, describes the
            // setup in the header, fills the SelectKontrolaOP template placeholders and reads the
            // result with the optional custom sort.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Obchodní partneri";

            string sPopisDic;
            string sPopisIco;
            // An unusable setting does not stop the report. m_Stlpec falls back to VatIdUnCmp or
            // AddID and adds a warning to res, so the rest of the check still runs.
            string sColDic = m_Stlpec(_nas == null ? "" : _nas.p_PartnerDic, "VatIdUnCmp", "U_CALLAZA_PDICP", out sPopisDic, res);
            string sColIco = m_Stlpec(_nas == null ? "" : _nas.p_PartnerIco, "AddID", "U_CALLAZA_PICOP", out sPopisIco, res);

            res.p_Hlavicka.Add("DIČ sa berie z: " + sPopisDic);
            res.p_Hlavicka.Add("IČO sa berie z: " + sPopisIco);
            res.p_Hlavicka.Add("Náš IBAN: " + (p_NasIban.Length == 0 ? "nezadaný — kontrola banky sa preskakuje" : p_NasIban));
            res.p_Hlavicka.Add("Rozsah: " + m_PopisRozsahu());

            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Each key is a placeholder in the named SQL template. Values are already-quoted SQL
            // fragments built by m_Meno and m_Lit, because they are inserted as text.
            dic["FirmaDB"] = m_Prefix();
            dic["ColDic"] = m_Meno(sColDic);
            dic["ColIco"] = m_Meno(sColIco);
            dic["IbanLit"] = m_Lit(p_NasIban);
            dic["KdeAktivny"] = m_KdeAktivny();
            // The @CALLAZA_FXMLIO existence filter is used only for scope T. m_KdeAktivny returns
            // nothing for T, so T covers both active and inactive partners that have such a
            // record.
            dic["KdeRozsah"] = m_JeT() ? m_KdeRozsah() : "";
            // With listing V every partner in scope is returned. Otherwise only rows whose e- and
            // w-flag columns add up to more than zero are kept, which means only partners with at
            // least one finding.
            dic["KdeVypis"] = m_JeV() ? "" : m_KdeVypis();
            // Adds the ADRG common table expression, which flags malformed GLNs and wrong check
            // digits. The template is expected to reference it.
            dic["CteGln"] = m_CteGln();

            m_CitajSoZoradenim(res, dic, "SelectKontrolaOP", c_sZoradenieOP);
            return res;
        }

        /// <summary>Výber jedného partnera na kontrolu, aj ak je všetko v poriadku.</summary>
        public string p_KodPartnera { get; set; }

        /// <summary>
        /// Adresy obchodných partnerov: GLN s kontrolnou číslicou.
        /// </summary>
        public KontrolaVysledok m_AdresyPartnera()
        {
            // Address check for GLN fields. It runs either for every partner in the chosen scope,
            // listing only faulty addresses unless listing V is set, or for one partner code,
            // listing all of that partner's addresses.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Adresy partnerov";
            string sKod = (p_KodPartnera ?? "").Trim();

            res.p_Hlavicka.Add("GLN je GS1 Global Location Number: 13 číslic, posledná je kontrolná (mod 10, ako EAN-13).");
            res.p_Hlavicka.Add("Kontroluje sa len vyplnené GLN — prázdne pole nie je nález.");
            if (sKod.Length > 0) { res.p_Hlavicka.Add("Partner: " + sKod + " — všetky jeho adresy, aj bezchybné."); }
            else { res.p_Hlavicka.Add("Rozsah: " + m_PopisRozsahu()); }
            res.p_Hlavicka.Add("Žltá šípka na KódOP vedie na kartu partnera.");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();

            dic["KdeAktivny"] = m_KdeAktivny();
            dic["KdeRozsah"] = m_JeT() ? m_KdeRozsah() : "";
            dic["CteGln"] = m_CteGln();

            // In single-partner mode the listing filter is dropped so that error-free addresses
            // also appear. The active and FXMLIO scope filters set above still apply, so an
            // inactive partner under the default scope A returns nothing.
            if (sKod.Length > 0)
            {
                // On SQL Server both sides are forced to the database collation, so comparing
                // CardCode with the literal cannot fail on a collation mismatch. HANA needs no
                // clause.
                string sCol = m_Hana() ? "" : " COLLATE DATABASE_DEFAULT";
                // Example: code C001 on SQL Server gives AND C."CardCode" COLLATE DATABASE_DEFAULT
                // = N'C001' COLLATE DATABASE_DEFAULT. The quote doubling in m_Lit keeps an
                // apostrophe in the code from ending the literal.
                dic["KdePartner"] = "AND C.\"CardCode\"" + sCol + " = " + m_Lit(sKod) + sCol;
                dic["KdeVypis"] = "";
            }
            else
            {
                dic["KdePartner"] = "";
                dic["KdeVypis"] = m_JeV() ? "" : m_KdeVypisAdresy();
            }

            m_CitajSoZoradenim(res, dic, "SelectKontrolaOPAdresy", c_sZoradenieOPAdresy);
            return res;
        }

        /// <summary>
        /// Addresses with a malformed GLN or a wrong check digit come first, then the remaining
        /// rows in Kluc, Typ and Adresa order.
        /// </summary>
        private const string c_sZoradenieOPAdresy =
            "CASE WHEN (\"GlnTvar\" + \"GlnSuma\") > 0 THEN 0 ELSE 1 END, \"Kluc\", \"Typ\", \"Adresa\"";

        /// <summary>
        /// Builds the SQL from the template with an ORDER BY clause, stores it in a_res.p_Sql and
        /// reads it. If reading fails while a custom sort is set, it records a warning and repeats
        /// once with the default order.
        /// </summary>
        private void m_CitajSoZoradenim(KontrolaVysledok a_res,
                                        IDictionary<string, string> a_dic,
                                        string a_sUid,
                                        string a_sPredvolba)
        {
            a_dic["Zoradenie"] = m_Zoradenie(a_sPredvolba);
            a_res.p_Sql = _sql.m_GetSelect(a_sUid, a_dic);
            try
            {
                m_Citaj(a_res);
            }
            catch (Exception ex)
            {
                // Without a custom sort the error is not caused by the user's column choice, so it
                // is rethrown to the caller unchanged.
                if ((p_Zoradenie ?? "").Trim().Length == 0) { throw; }
                a_res.p_Varovania.Add("Zoradiť podľa \"" + p_Zoradenie + "\" sa nedalo (" + ex.Message.Trim() + "). Použilo sa predvolené poradie.");
                // Clearing the property makes the second attempt use a_sPredvolba. It also stays
                // cleared, so later reports on this instance use their default order until the
                // caller sets it again.
                p_Zoradenie = "";
                a_dic["Zoradenie"] = m_Zoradenie(a_sPredvolba);
                a_res.p_Sql = _sql.m_GetSelect(a_sUid, a_dic);
                // The failed attempt may already have added column headers or rows, so both lists
                // are emptied before reading again. Otherwise the result would hold duplicated
                // columns.
                a_res.p_Stlpce.Clear();
                a_res.p_Riadky.Clear();
                m_Citaj(a_res);
            }
        }

        /// <summary>
        /// Turns the setting in a_sPokyn into a plain OCRD column name and writes a description for
        /// the header into a_sPopis. Example: "[OCRD].[U_DIC]" loses the prefix, becomes "[U_DIC]",
        /// is unwrapped to U_DIC and is returned if OCRD has that column. An empty setting gives
        /// the default silently; a name that is not an OCRD column gives the default plus a
        /// warning.
        /// </summary>
        private string m_Stlpec(string a_sPokyn, string a_sPredvolba, string a_sPole, out string a_sPopis, KontrolaVysledok a_res)
        {
            string s = (a_sPokyn ?? "").Trim();
            // Only the first matching prefix form is removed. The comparison ignores case, so
            // "ocrd." is also stripped.
            foreach (string sPred in new string[]{"OCRD.", "\"OCRD\".", "[OCRD]."})
            {
                if (s.StartsWith(sPred, StringComparison.OrdinalIgnoreCase))
                {
                    s = s.Substring(sPred.Length).Trim();
                    break;
                }
            }
            // Removes one pair of enclosing quotes, brackets or backticks, so a quoted name is
            // compared as the bare column name.
            s = m_Odobal(s);

            if (s.Length == 0)
            {
                a_sPopis = "OCRD." + a_sPredvolba + "   (predvoľba — @CALLAZA_FNAS." + a_sPole + " je prázdne)";
                return a_sPredvolba;
            }
            // The existence check is also what keeps arbitrary text out of the SQL, because only a
            // name that matches a real OCRD column is returned.
            if (m_JeStlpecOcrd(s))
            {
                a_sPopis = "OCRD." + s + "   (@CALLAZA_FNAS." + a_sPole + ")";
                return s;
            }
            a_sPopis = "OCRD." + a_sPredvolba + "   (predvoľba — nastavenie \"" + a_sPokyn + "\" nie je stĺpec OCRD, ignoruje sa)";
            a_res.p_Varovania.Add("@CALLAZA_FNAS." + a_sPole + " = \"" + a_sPokyn
                                + "\" nie je stĺpec tabuľky OCRD. Použila sa predvoľba " + a_sPredvolba + ".");
            return a_sPredvolba;
        }

        /// <summary>
        /// Checks a name against the columns of OCRD in the current company; see m_JeStlpec.
        /// </summary>
        private bool m_JeStlpecOcrd(string a_sStlpec)
        {
            return m_JeStlpec("OCRD", a_sStlpec);
        }

        /// <summary>
        /// Strips one matching pair of delimiters and trims the inside. Examples: "\"VatIdUnCmp\""
        /// and "[VatIdUnCmp]" both give VatIdUnCmp. A string shorter than two characters, or one
        /// with mismatched ends such as "[x\"", is returned only trimmed.
        /// </summary>
        private static string m_Odobal(string a_s)
        {
            string s = (a_s ?? "").Trim();
            if (s.Length < 2) { return s; }
            char ch1 = s[0];
            char ch2 = s[s.Length - 1];
            if ((ch1 == '"' && ch2 == '"') || (ch1 == '[' && ch2 == ']') || (ch1 == '`' && ch2 == '`'))
            {
                return s.Substring(1, s.Length - 2).Trim();
            }
            return s;
        }

        /// <summary>
        /// Lists the table's columns through the SelectMapperColumns template and compares the
        /// first field of each row with the name, ignoring case. Any error, such as a missing
        /// template, no rights or a timeout, is swallowed and gives false, so callers treat the
        /// setting as unusable and use their default.
        /// </summary>
        private bool m_JeStlpec(string a_sTab, string a_sStlpec)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["DB"] = m_DbHole();
                dic["TabName"] = m_Lit(a_sTab);
                // Gives the template the table name in three forms: as a plain literal, as a
                // quoted name with the company prefix, and the schema or company name. This lets
                // the same template work on either platform.
                dic["TabQ"] = m_Lit(m_Prefix() + "\"" + a_sTab + "\"");
                dic["SchemaQ"] = m_Lit(_sCompanyDb ?? "");

                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectMapperColumns", dic);
                    // Short timeout, because this is a catalogue lookup made once per setting
                    // rather than a report query.
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            string meno = rd.IsDBNull(0) ? "" : Convert.ToString(rd.GetValue(0)).Trim();
                            if (string.Equals(meno, a_sStlpec, StringComparison.OrdinalIgnoreCase)) { return true; }
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Runs a_res.p_Sql and copies the result into a_res. Column headers are taken from the
        /// reader before any row, so even an empty result keeps its columns.
        /// </summary>
        private void m_Citaj(KontrolaVysledok a_res)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_res.p_Sql;
                // Report queries may scan whole document and partner tables, so they get five
                // minutes instead of the default timeout.
                cmd.CommandTimeout = 300;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    for (int i = 0; i < rd.FieldCount; i++) { a_res.p_Stlpce.Add(new KontrolaStlpec(rd.GetName(i))); }
                    while (rd.Read())
                    {
                        string[] row = new string[rd.FieldCount];
                        // Each cell becomes a trimmed string and NULL becomes an empty string. The
                        // result therefore cannot tell NULL from an empty value, and numbers and
                        // dates use the process culture's formatting.
                        for (int i = 0; i < rd.FieldCount; i++) { row[i] = rd.IsDBNull(i) ? "" : Convert.ToString(rd.GetValue(i)).Trim(); }
                        a_res.p_Riadky.Add(row);
                    }
                }
            }
        }

        // ------------------------------------------ Naše údaje (spoločné nastavenia + firma)

        /// <summary>
        /// Naše údaje (DIČ, IČ DPH, IČO, ORSR) a odkiaľ sa berú — z nastavenia, konštanta alebo predvoľba z OADM.
        /// </summary>
        public KontrolaVysledok m_NaseUdaje()
        {
            // Shows our company identifiers and where each comes from. For each key, m_Nase
            // chooses a SQL expression and a source description, and the SelectKontrolaNase
            // template returns one row per identifier.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Naše údaje";

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();

            // Each call fills Vyraz<key> with a SQL expression for the value and Zdroj<key> with a
            // quoted description of its source. The last two arguments are the built-in OADM
            // default column and the settings field named in messages.
            m_Nase(dic, "Dic",   _nas == null ? "" : _nas.p_NaseDic,   "OADM", "TaxIdNum2",   "U_CALLAZA_DIC", res);
            m_Nase(dic, "IcDph", _nas == null ? "" : _nas.p_NaseIcDph, "OADM", "TaxIdNum",    "U_CALLAZA_ICDPH", res);
            m_Nase(dic, "Ico",   _nas == null ? "" : _nas.p_NaseIco,   "OADM", "FreeZoneNo",  "U_CALLAZA_ICO", res);
            m_Nase(dic, "Orsr",  _nas == null ? "" : _nas.p_NasOrsr,   "OADM", "DdctOffice",  "U_CALLAZA_ORSR", res);

            res.p_Hlavicka.Add("Firma: " + (_sCompanyDb.Length == 0 ? "(aktuálne spojenie)" : _sCompanyDb));
            res.p_Hlavicka.Add("Prázdny stĺpec \"Premapovaná\" znamená, že sa nič nepremapovalo a platí \"Hodnota\".");

            // The default order is the template's own position column X."Por", so the identifiers
            // keep a fixed sequence unless the user picks a column.
            m_CitajSoZoradenim(res, dic, "SelectKontrolaNase", "X.\"Por\"");
            return res;
        }

        /// <summary>
        /// Chooses one of three sources for a company identifier. An empty setting uses the default
        /// OADM column. Text without a dot, or with a dot in first position, is used as a constant
        /// literal; for example "12345678" gives '12345678'. TABLE.COLUMN is used only when the
        /// table is OADM or ADM1 and the column exists. Anything else falls back to the default
        /// with a warning.
        /// </summary>
        private void m_Nase(Dictionary<string, string> a_dic, string a_sKluc, string a_sPokyn,
                            string a_sTabPred, string a_sColPred, string a_sPole, KontrolaVysledok a_res)
        {
            // Casts to NVARCHAR(254), replaces NULL with an empty string and trims both sides, so
            // every source yields comparable trimmed text.
            string sPredvolba =
                "LTRIM(RTRIM(COALESCE(CAST(A." + m_Meno(a_sColPred) + " AS NVARCHAR(254)), " + m_Lit("") + ")))";

            string s = (a_sPokyn ?? "").Trim();
            if (s.Length == 0)
            {
                a_dic["Vyraz" + a_sKluc] = sPredvolba;
                a_dic["Zdroj" + a_sKluc] = m_Lit(a_sTabPred + "." + a_sColPred + "   (predvoľba — @CALLAZA_FNAS." + a_sPole + " je prázdne)");
                return;
            }

            // Only the first dot splits the setting. "ADM1.Street" becomes table ADM1 and column
            // Street; ".x" has the dot at position 0 and is therefore treated as a constant.
            int poz = s.IndexOf('.');
            if (poz <= 0)
            {
                a_dic["Vyraz" + a_sKluc] = m_Lit(s);
                a_dic["Zdroj" + a_sKluc] = m_Lit("konštanta   (@CALLAZA_FNAS." + a_sPole + ")");
                return;
            }

            // The table name is compared in upper case, so "adm1.Street" is accepted too, while
            // the column keeps its case for the existence check and for quoting.
            string sTab = s.Substring(0, poz).Trim().ToUpperInvariant();
            string sCol = s.Substring(poz + 1).Trim();

            // Only OADM and ADM1 are read here, and only when the column really exists. A
            // nonexistent column would break the whole query, and other tables are not joined by
            // the template.
            if ((sTab == "OADM" || sTab == "ADM1") && m_JeStlpec(sTab, sCol))
            {
                // OADM je jeden riadok; z ADM1 sa berie prvý riadok.
                string sVyraz = sTab == "OADM"
                    ? "LTRIM(RTRIM(COALESCE(CAST(A." + m_Meno(sCol) + " AS NVARCHAR(254)), " + m_Lit("") + ")))"
                    : "COALESCE((SELECT TOP 1 LTRIM(RTRIM(COALESCE(CAST(M." + m_Meno(sCol) + " AS NVARCHAR(254)), " + m_Lit("") + "))) "
                        + "FROM " + m_Prefix() + "\"ADM1\" M" + (m_Hana() ? "" : " WITH (NOLOCK)") + "), " + m_Lit("") + ")";
                a_dic["Vyraz" + a_sKluc] = sVyraz;
                a_dic["Zdroj" + a_sKluc] = m_Lit(sTab + "." + sCol + "   (@CALLAZA_FNAS." + a_sPole + ")");
                return;
            }

            // The fallback still gives the report a value from the default column, and the warning
            // names the rejected setting so the user can correct it.
            a_dic["Vyraz" + a_sKluc] = sPredvolba;
            a_dic["Zdroj" + a_sKluc] = m_Lit(a_sTabPred + "." + a_sColPred + "   (predvoľba — \"" + s + "\" sa nedá použiť)");
            a_res.p_Varovania.Add("@CALLAZA_FNAS." + a_sPole + " = \"" + s + "\" nie je stĺpec tabuľky OADM ani ADM1. "
                                + "Použila sa predvoľba " + a_sTabPred + "." + a_sColPred + ".");
        }

        // ---------------------------------------------------------- Daňové skupiny

        /// <summary>Daňové skupiny: kategórie UNCL5305 a dôvod oslobodenia.</summary>
        public KontrolaVysledok m_DanoveSkupiny()
        {
            // Tax group check. The template rates each group's UNCL5305 category and exemption
            // reason, and this method only sets the listing filter and the severity-based default
            // order.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Daňové skupiny";

            res.p_Hlavicka.Add("Rozsah: odchádzajúce, nie EÚ, aktívne (OVTG.Category = 'O', IsEC = 'N', Inactive = 'N')");
            res.p_Hlavicka.Add("Kategórie UNCL5305: S  Z  E  AE  K  G  O  L  M");
            res.p_Hlavicka.Add("Dôvod oslobodenia vyžadujú AE, E, K, G — pri O ho žiada EN 16931, ale TN procedúra nie.");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            // Outside listing V, only groups with at least one error count in X."Chyb" remain.
            dic["KdeVypis"] = m_JeV() ? "" : "AND X.\"Chyb\" > 0";

            // CHYBA first, then POZOR, then everything else, and within each severity by Code2.
            m_CitajSoZoradenim(res, dic, "SelectKontrolaDph",
                "CASE X.\"Závažnosť\" WHEN N'CHYBA' THEN 0 WHEN N'POZOR' THEN 1 ELSE 2 END, X.\"Code2\"");
            return res;
        }

        // ---------------------------------------------------------- Objemy dokladov

        private static readonly string[][] c_aTypy =
        {
            new string[]{"13",  "13-OFA",   "P"},
            new string[]{"14",  "14-ODOB",  "P"},
            new string[]{"165", "165-OOFA", "P"},
            new string[]{"166", "166-SOOFA","P"},
            new string[]{"203", "203-OZFA", "P"},
            new string[]{"18",  "18-DFA",   "N"},
            new string[]{"19",  "19-DDOB",  "N"},
            new string[]{"163", "163-DOFA", "N"},
            new string[]{"164", "164-SDOFA","N"},
            new string[]{"204", "204-DZFA", "N"},
        };

        /// <summary>
        /// SPOLU O is the subtotal of the c_aTypy entries flagged P, SPOLU D that of the entries
        /// flagged N, and SPOLU the sum of both. m_Objemy and m_RiadokObjemy both rely on every P
        /// entry coming before every N entry in c_aTypy.
        /// </summary>
        private const string c_sSpoluO = "SPOLU O";
        private const string c_sSpoluD = "SPOLU D";
        private const string c_sSpolu  = "SPOLU";

        /// <summary>
        /// Počty dokladov partnerov s IČ DPH alebo DIČ po obdobiach a jednotlivých typoch.
        /// </summary>
        public KontrolaVysledok m_Objemy()
        {
            // Document counts pivoted by period and type. The SelectKontrolaObjemy template
            // returns one row per period and type with a count. This method builds the columns
            // from c_aTypy, writes one row per period, a subtotal row per year in month mode and a
            // final CELKOM row.
            KontrolaVysledok res = new KontrolaVysledok();
            // An unknown or empty mode falls back to R, so only M, Y and R reach the code below.
            string sRezim = (p_ObjemyRezim ?? "R").Trim().ToUpperInvariant();
            if (sRezim != "M" && sRezim != "Y") { sRezim = "R"; }
            res.p_Nazov = "Objemy dokladov";

            // The rows are built here in memory, not read by m_Citaj, so p_Sql is only shown for
            // information.
            res.p_RiadkyHotove = true;

            string sPopisDic;
            string sPopisIco;
            string sColDic = m_Stlpec(_nas == null ? "" : _nas.p_PartnerDic, "VatIdUnCmp", "U_CALLAZA_PDICP", out sPopisDic, res);
            // The IČO column is resolved only for its header description and its possible warning.
            // Its value is not passed to the template.
            m_Stlpec(_nas == null ? "" : _nas.p_PartnerIco, "AddID", "U_CALLAZA_PICOP", out sPopisIco, res);

            res.p_Hlavicka.Add("Len tuzemskí partneri (OCRD.Country = 'SK') s IČ DPH alebo DIČ — teda tí, ktorých sa eFaktúra týka.");
            res.p_Hlavicka.Add("DIČ z: " + sPopisDic + "   •   IČ DPH z: OCRD.LicTradNum (nepremapúva sa)   •   IČO z: " + sPopisIco + " — do podmienky NEVSTUPUJE");

            // In mode Y the header shows today's day and month as the end of the compared window
            // in every year.
            res.p_Hlavicka.Add("Od: " + m_ObjemyOd()
                            + (sRezim == "Y"
                                    ? "   •   porovnávajú sa ROVNAKÉ OBDOBIA: v každom roku len 1.1. až " + DateTime.Now.ToString("d.M.")
                                    : (sRezim == "M" ? "   •   po mesiacoch" : "   •   po rokoch")));
            res.p_Hlavicka.Add("Stornované doklady sa NEVYNECHÁVAJÚ — je to počet dokladov, ktoré vznikli.");

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["ColDic"] = m_Meno(sColDic);
            // A validated YYYYMMDD string, or the default of three years back.
            dic["OdDatumu"] = m_ObjemyOdSql();
            // Length of the period key the template produces: 6 for YYYYMM in month mode, 4 for
            // YYYY otherwise. The grouping and m_ObdobieText below expect exactly these forms.
            dic["DlzkaObdobia"] = (sRezim == "M") ? "6" : "4";
            string sTeraz = (_platform == DbPlatform.Hana) ? "CURRENT_DATE" : "GETDATE()";
            string sDen   = (_platform == DbPlatform.Hana) ? "DAYOFMONTH" : "DAY";
            // Mode Y keeps only documents whose month*100+day is not later than today's. If today
            // gives 315, a document giving 310 is counted in every year and one giving 320 is not,
            // so each year covers the same part of the calendar.
            dic["KdeRovnake"] = (sRezim != "Y") ? "" :
                               "AND (MONTH(X.\"DocDate\") * 100 + " + sDen + "(X.\"DocDate\")) "
                             + "<= (MONTH(" + sTeraz + ") * 100 + " + sDen + "(" + sTeraz + "))";
            res.p_Sql = _sql.m_GetSelect("SelectKontrolaObjemy", dic);

            // Period key to type code to count.
            Dictionary<string, Dictionary<string, int>> data = new Dictionary<string, Dictionary<string, int>>();
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = res.p_Sql;
                    cmd.CommandTimeout = 300;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            string sObd = m_S(rd, "Obdobie");
                            string sTyp = m_S(rd, "Typ");
                            int iPocet = m_I(rd, "Pocet");
                            if (!data.ContainsKey(sObd)) { data[sObd] = new Dictionary<string, int>(); }
                            // If the query returned the same period and type twice, the later
                            // count replaces the earlier one instead of being added to it.
                            data[sObd][sTyp] = iPocet;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On a query error the result holds only the header and this warning, with no
                // columns.
                res.p_Varovania.Add("Objemy sa nepodarilo zistiť: " + ex.Message);
                return res;
            }

            // Column layout: Obdobie, the P types, SPOLU O before the first N type, the N types,
            // then SPOLU D and SPOLU. m_RiadokObjemy writes its cells in the same sequence.
            res.p_Stlpce.Add(new KontrolaStlpec("Obdobie"));
            foreach (string[] typ in c_aTypy)
            {
                // m_MaStlpec makes sure SPOLU O is inserted only once, just before the first
                // N-flagged type.
                if (typ[2] == "N" && !m_MaStlpec(res, c_sSpoluO)) { res.p_Stlpce.Add(new KontrolaStlpec(c_sSpoluO)); }
                res.p_Stlpce.Add(new KontrolaStlpec(typ[1]));
            }
            res.p_Stlpce.Add(new KontrolaStlpec(c_sSpoluD));
            res.p_Stlpce.Add(new KontrolaStlpec(c_sSpolu));

            // Ordinal sort of the period keys. For equal-length digit keys such as 2024 or 202403
            // this is chronological order.
            List<string> obd = new List<string>(data.Keys);
            obd.Sort(StringComparer.Ordinal);

            Dictionary<string, int> spolu = new Dictionary<string, int>();
            Dictionary<string, int> rok = new Dictionary<string, int>();
            string sRok = "";
            foreach (string sOb in obd)
            {
                if (sRezim == "M")
                {
                    // In month mode the first four characters give the year. When the year
                    // changes, the finished year's subtotal row is written before the new year's
                    // first month.
                    string sKluc = (sOb.Length >= 4) ? sOb.Substring(0, 4) : sOb;
                    if (sRok.Length > 0 && sKluc != sRok)
                    {
                        m_RiadokObjemy(res, sRok + " spolu", rok);
                        rok = new Dictionary<string, int>();
                    }
                    sRok = sKluc;
                }
                Dictionary<string, int> dicOb = data[sOb];
                m_RiadokObjemy(res, m_ObdobieText(sOb), dicOb);
                foreach (KeyValuePair<string, int> kvp in dicOb)
                {
                    // Each period's counts go into the year subtotal and the grand total. The year
                    // totals are also collected in modes R and Y, but there they are never written
                    // out.
                    m_Pripocitaj(rok, kvp.Key, kvp.Value);
                    m_Pripocitaj(spolu, kvp.Key, kvp.Value);
                }
            }
            // The last year's subtotal is written after the loop, because no following year
            // triggers it.
            if (sRezim == "M" && sRok.Length > 0) { m_RiadokObjemy(res, sRok + " spolu", rok); }
            // CELKOM is added only when at least one period row exists, so the empty check below
            // still sees zero rows when nothing was found.
            if (res.p_Riadky.Count > 0) { m_RiadokObjemy(res, "CELKOM", spolu); }

            if (res.p_Riadky.Count == 0)
            {
                res.p_Varovania.Add("Za zadané obdobie nie je ani jeden doklad partnera s IČ DPH alebo DIČ.");
            }
            return res;
        }

        /// <summary>
        /// Adds a_iPocet to the key's total, creating the key on first use.
        /// </summary>
        private static void m_Pripocitaj(Dictionary<string, int> a_dic, string a_sKluc, int a_iPocet)
        {
            if (a_dic.ContainsKey(a_sKluc)) { a_dic[a_sKluc] = a_dic[a_sKluc] + a_iPocet; }
            else { a_dic[a_sKluc] = a_iPocet; }
        }

        private static bool m_MaStlpec(KontrolaVysledok a_res, string a_sMeno)
        {
            foreach (KontrolaStlpec st in a_res.p_Stlpce) { if (st.p_Meno == a_sMeno) { return true; } }
            return false;
        }

        /// <summary>
        /// Writes one row in the same column sequence as m_Objemy. Example: counts {13: 5, 18: 2}
        /// give 5 under 13-OFA, SPOLU O 5, 2 under 18-DFA, SPOLU D 2 and SPOLU 7, with every other
        /// type left blank. Type codes missing from the dictionary count as zero.
        /// </summary>
        private static void m_RiadokObjemy(KontrolaVysledok a_res, string a_sObdobie, Dictionary<string, int> a_dic)
        {
            List<string> row = new List<string>();
            row.Add(a_sObdobie);
            int iO = 0;
            int iD = 0;
            bool bSpolu = false;
            foreach (string[] typ in c_aTypy)
            {
                if (typ[2] == "N" && !bSpolu) { bSpolu = true; row.Add(m_Pocet(iO)); }
                int i;
                if (!a_dic.TryGetValue(typ[0], out i)) { i = 0; }
                row.Add(m_Pocet(i));
                if (typ[2] == "P") { iO += i; } else { iD += i; }
            }
            // SPOLU D, like every type cell, uses m_Pocet and shows 0 as blank. SPOLU itself is
            // always printed as a number, so a row of zeros shows 0 there.
            row.Add(m_Pocet(iD));
            row.Add((iO + iD).ToString(CultureInfo.InvariantCulture));
            a_res.p_Riadky.Add(row.ToArray());
        }

        /// <summary>
        /// Zero is shown as an empty cell to keep the table readable.
        /// </summary>
        private static string m_Pocet(int a_i) { return (a_i == 0) ? "" : a_i.ToString(CultureInfo.InvariantCulture); }

        /// <summary>
        /// Formats a six-character month key, for example 202403 → 2024-03. Year keys and any other
        /// length are returned unchanged.
        /// </summary>
        private static string m_ObdobieText(string a_sOb)
        {
            string s = (a_sOb ?? "").Trim();
            if (s.Length != 6) { return s; }
            return s.Substring(0, 4) + "-" + s.Substring(4, 2);
        }

        private string m_ObjemyOd()
        {
            string s = (p_ObjemyOd ?? "").Trim();
            // Any eight-character value is shown as DD.MM.YYYY here, even if it is not all digits;
            // the SQL value comes separately from m_ObjemyOdSql.
            if (s.Length == 8) { return s.Substring(6, 2) + "." + s.Substring(4, 2) + "." + s.Substring(0, 4); }
            return "(nezadané - berú sa 3 roky dozadu)";
        }

        /// <summary>YYYYMMDD do SQL; prázdne alebo zlé = od 1.1. pred tromi rokmi.</summary>
        private string m_ObjemyOdSql()
        {
            // Only eight digits are accepted as given. Any other input falls back to 1 January
            // three years before the current year, formatted as yyyyMMdd with the invariant
            // culture.
            string s = (p_ObjemyOd ?? "").Trim();
            if (s.Length == 8)
            {
                bool bVsetkoCisla = true;
                foreach (char ch in s) { if (!char.IsDigit(ch)) { bVsetkoCisla = false; break; } }
                if (bVsetkoCisla) { return s; }
            }
            DateTime dtOd = DateTime.Now;
            dtOd = new DateTime(dtOd.Year - 3, 1, 1);
            return dtOd.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a column as int by name. A missing column, NULL or a value that cannot be
        /// converted gives 0, so a malformed row is counted as zero instead of stopping the report.
        /// </summary>
        private static int m_I(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                if (a_rd.IsDBNull(i)) { return 0; }
                return Convert.ToInt32(a_rd.GetValue(i), CultureInfo.InvariantCulture);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Reads a column as trimmed text by name. A missing column or NULL gives an empty string.
        /// </summary>
        private static string m_S(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch { return ""; }
        }

        // ----------------------------------------------------------------- Stav služieb

        /// <summary>
        /// Stav služieb podľa tepu, ktorý si služby samy zapisujú do @CALLAZA_FSBEH.
        /// </summary>
        public KontrolaVysledok m_Sluzby()
        {
            // Service status from the heartbeat rows that the services write into @CALLAZA_FSBEH.
            // Each row is rated by its stored state, how long its current run has lasted and how
            // long it has been silent. The activity columns show what the settings let each
            // service's role do.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Stav služieb";
            res.p_RiadkyHotove = true;

            res.p_Hlavicka.Add("Číta sa tep, ktorý si služba sama zapisuje (@CALLAZA_FSBEH) — nie stav vo Windows. "
                             + "Zaseknutá služba sa navonok tvári, že beží.");
            res.p_Hlavicka.Add(m_PopisCinnosti());

            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Rola"));
            res.p_Stlpce.Add(new KontrolaStlpec("Stav"));
            res.p_Stlpce.Add(new KontrolaStlpec("Ticho (min)"));
            res.p_Stlpce.Add(new KontrolaStlpec("Do ďalšieho"));
            res.p_Stlpce.Add(new KontrolaStlpec("Väzby"));
            res.p_Stlpce.Add(new KontrolaStlpec("Odoslanie"));
            res.p_Stlpce.Add(new KontrolaStlpec("Generovanie"));
            res.p_Stlpce.Add(new KontrolaStlpec("Stav sprá."));
            res.p_Stlpce.Add(new KontrolaStlpec("Príjem"));
            res.p_Stlpce.Add(new KontrolaStlpec("Čo robí"));
            res.p_Stlpce.Add(new KontrolaStlpec("Stroj"));
            res.p_Stlpce.Add(new KontrolaStlpec("Verzia"));
            res.p_Stlpce.Add(new KontrolaStlpec("Posledný beh"));

            IList<SvcBeh> lst;
            DateTime dtTeraz;
            try
            {
                // The current time comes back from m_Nacitaj together with the rows, not from
                // DateTime.Now. Durations are therefore measured against the time source the
                // repository returns.
                lst = new BehRepository(_con, _sql, _sCompanyDb).m_Nacitaj(out dtTeraz);
            }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Stav služieb sa nedá zistiť: " + ex.Message);
                res.p_Varovania.Add("Tabuľku @CALLAZA_FSBEH zakladá AddOn (na testy Tools\\B1UP\\SETUP_UDT_FSVC.cs.txt). "
                                  + "Keď firma službu nepoužíva, je to v poriadku.");
                return res;
            }

            // An empty table is itself an error and is reported as one row with the same 14
            // columns, so the grid shape stays the same.
            if (lst.Count == 0)
            {
                res.p_Riadky.Add(new string[]{
                    "CHYBA", "(žiadna)", "neprihlásila sa", "", "", "N", "N", "N", "N", "N",
                    "V @CALLAZA_FSBEH nie je ani jeden riadok — žiadna služba sa o sebe nikdy neprihlásila.", "", "", ""});
                return res;
            }

            foreach (SvcBeh b in lst)
            {
                // A service is considered stuck or silent after three of its intervals, but never
                // sooner than 30 minutes. An interval of 5 gives 30, and an interval of 20 gives
                // 60.
                int iLimit = Math.Max(30, b.p_IntervalMin * 3);
                string sZav = "OK";
                string sStav;
                // The checks run in a fixed sequence and the first match wins: state X, then state
                // B running longer than the limit, then silence longer than the limit, then state
                // Z. A stopped service that has been silent too long is therefore shown as NEŽIJE,
                // not as zastavená.
                if (string.Equals(b.p_Stav, "X", StringComparison.OrdinalIgnoreCase))
                {
                    sZav = "CHYBA";
                    sStav = "ZASEKNUTÁ — strážca ju ukončil";
                }
                else if (string.Equals(b.p_Stav, "B", StringComparison.OrdinalIgnoreCase)
                    && b.p_BehOd != DateTime.MinValue && (dtTeraz - b.p_BehOd).TotalMinutes > iLimit)
                {
                    sZav = "CHYBA";
                    sStav = "VISÍ — beh trvá " + ((int)(dtTeraz - b.p_BehOd).TotalMinutes) + " min";
                }
                else if (b.p_TichoMinut > iLimit)
                {
                    sZav = "CHYBA";
                    sStav = "NEŽIJE — mlčí " + b.p_TichoMinut + " min";
                }
                else if (string.Equals(b.p_Stav, "Z", StringComparison.OrdinalIgnoreCase))
                {
                    sZav = "VAROVANIE";
                    sStav = "zastavená";
                }
                else
                {
                    // Any state other than B, X or Z that passes the checks above is shown as
                    // waiting for its next run.
                    sStav = string.Equals(b.p_Stav, "B", StringComparison.OrdinalIgnoreCase) ? "beží" : "čaká na ďalší beh";
                }

                res.p_Riadky.Add(new string[]{
                    sZav,
                    b.m_Rola(),
                    sStav,
                    b.p_TichoMinut.ToString(CultureInfo.InvariantCulture),
                    m_DoDalsieho(b, dtTeraz),
                    m_YN(m_RobiVazby(b)),
                    m_YN(m_RobiOdoslanie(b)),
                    m_YN(m_RobiGenerovanie(b)),
                    m_YN(m_RobiStav(b)),
                    m_YN(m_RobiPrijem(b)),
                    (b.p_CoRobi.Length > 0 ? b.p_CoRobi : (b.p_Poznamka.Length > 0 ? b.p_Poznamka : "")),
                    b.p_Stroj,
                    b.p_Verzia,
                    (b.p_BehDo == DateTime.MinValue ? "(ešte žiadny)" : b.p_BehDo.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture))
                });
            }
            return res;
        }

        /// <summary>
        /// Ktoré činnosti má služba podľa @CALLAZA_FSERV poznačené — a či je vôbec v režime
        /// Automatické. Prepínače činností platia len v automatickom režime.
        /// </summary>
        private string m_PopisCinnosti()
        {
            // Explains the Y/N activity columns. They stay N without settings or outside automatic
            // mode, because every m_Robi... check also requires m_AutomatickyRezim.
            if (_nas == null) { return "Nastavenia služby sa nedajú prečítať — stĺpce činností zostanú prázdne."; }
            if (!m_AutomatickyRezim())
            {
                return "@CALLAZA_FSERV.U_CALLAZA_RS nie je 'A' — ručný režim, služba beží, ale NEROBÍ NIC. "
                     + "Preto sú činnosti prázdne.";
            }
            return "Činnosti (@CALLAZA_FSERV): odoslanie " + m_YN(_nas.p_SvcOdosielanie)
                 + ", generovanie " + m_YN(_nas.p_SvcGenerovanie)
                 + ", stav správ " + m_YN(_nas.p_SvcStavy) + ", príjem " + m_YN(_nas.p_SvcPrijem)
                 + ".  Stĺpce sú v poradí, v akom ich služba vykonáva.";
        }

        /// <summary>U_CALLAZA_RS v @CALLAZA_FSERV: 'A' = Automatické — len v tomto režime platia prepínače činností.</summary>
        private bool m_AutomatickyRezim()
        {
            // The mode value is trimmed and compared ignoring case, so " a " also counts as
            // automatic. Null settings count as not automatic.
            if (_nas == null) { return false; }
            return string.Equals((_nas.p_SvcRezim ?? "").Trim(), "A", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A service with no role may do every step. Otherwise the role must match the step name,
        /// ignoring case.
        /// </summary>
        private static bool m_RolaSmie(string a_sRola, string a_sKrok)
        {
            string s = (a_sRola ?? "").Trim();
            if (s.Length == 0) { return true; }   // bez roly smie všetko
            return string.Equals(s, a_sKrok, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Linking depends only on automatic mode and a RECV or empty role; no settings switch
        /// turns it off.
        /// </summary>
        private bool m_RobiVazby(SvcBeh a_b)
        {
            return m_AutomatickyRezim() && m_RolaSmie(a_b.p_Rola, "RECV");
        }
        private bool m_RobiOdoslanie(SvcBeh a_b)
        {
            return m_AutomatickyRezim() && _nas != null && m_RolaSmie(a_b.p_Rola, "SEND")
                && _nas.p_SvcOdosielanie;
        }
        /// <summary>
        /// Generation is shown only when sending is switched off. When sending is on, this column
        /// is N and the Odoslanie column carries the work.
        /// </summary>
        private bool m_RobiGenerovanie(SvcBeh a_b)
        {
            return m_AutomatickyRezim() && _nas != null && m_RolaSmie(a_b.p_Rola, "SEND") && !_nas.p_SvcOdosielanie
                && _nas.p_SvcGenerovanie;
        }
        private bool m_RobiStav(SvcBeh a_b)
        {
            return m_AutomatickyRezim() && _nas != null && m_RolaSmie(a_b.p_Rola, "STAT") && _nas.p_SvcStavy;
        }
        private bool m_RobiPrijem(SvcBeh a_b)
        {
            return m_AutomatickyRezim() && _nas != null && m_RolaSmie(a_b.p_Rola, "RECV") && _nas.p_SvcPrijem;
        }
        private static string m_YN(bool a_b) { return a_b ? "Y" : "N"; }

        /// <summary>
        /// Kedy sa ozve ďalší beh: pri pevnom čase raz za deň podľa toho času, inak posledný beh + perióda.
        /// </summary>
        private string m_DoDalsieho(SvcBeh a_b, DateTime a_dtTeraz)
        {
            // Text for the next-run column. A service that is running, stopped, stuck or in manual
            // mode gets no plan. Otherwise a daily fixed time or the last run end plus the period
            // is used.
            if (a_b == null) { return ""; }

            if (string.Equals(a_b.p_Stav, "B", StringComparison.OrdinalIgnoreCase)) { return "práve beží"; }
            if (string.Equals(a_b.p_Stav, "Z", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a_b.p_Stav, "X", StringComparison.OrdinalIgnoreCase)) { return ""; }

            // V manuálnom režime sa ďalší beh neplánuje.
            if (!m_AutomatickyRezim()) { return ""; }

            // ---- pevný čas raz za deň
            if (_nas != null && _nas.m_RazZaDen())
            {
                // p_SvcCasDenMin counts minutes after midnight; for example 390 gives today 06:30.
                DateTime dtDnesCas = a_dtTeraz.Date.AddMinutes(_nas.p_SvcCasDenMin);
                bool bVikendomDnes = false;
                // Once today's time has passed and the last run ended today at or after that time,
                // today's run is done and the target moves to tomorrow. The flag then changes the
                // label from "dnes" to "zajtra".
                if (a_dtTeraz >= dtDnesCas && a_b.p_BehDo != DateTime.MinValue
                    && a_b.p_BehDo.Date == a_dtTeraz.Date && a_b.p_BehDo >= dtDnesCas)
                {
                    dtDnesCas = dtDnesCas.AddDays(1);      // dnešný beh sa ohlásil, ďalší je zajtra
                    bVikendomDnes = true;
                }
                // Past today's time with no run logged since then, the run is overdue.
                if (a_dtTeraz >= dtDnesCas) { return "už mal byť"; }
                return m_Odstup(dtDnesCas - a_dtTeraz)
                     + (bVikendomDnes ? "  (zajtra o " : "  (dnes o ") + Nastavenia.m_HhMm(_nas.p_SvcCasDenMin) + ")";
            }

            // ---- priebežne: BehDo + perióda
            int iPer = (_nas == null) ? 0 : _nas.m_PeriodaMin();
            // A period from the settings takes precedence. If there is none, the service's own
            // stored interval is used, and with neither nothing is predicted.
            if (iPer <= 0) { iPer = a_b.p_IntervalMin; }
            if (iPer <= 0) { return ""; }

            // Without a finished run there is no base for the period, so the cell stays empty.
            if (a_b.p_BehDo == DateTime.MinValue) { return ""; }
            // Example: last run ended at 10:00, period 15, now 10:07 gives 8 minutes left. A
            // negative or zero remainder means the run is overdue.
            TimeSpan ts = a_b.p_BehDo.AddMinutes(iPer) - a_dtTeraz;

            if (ts.TotalMinutes <= 0) { return "už mal byť"; }

            return m_Odstup(ts) + "  (z " + Nastavenia.m_HhMm(iPer) + ")";
        }

        /// <summary>
        /// Rounds up to whole minutes: 59.2 minutes gives "o 60 min", which becomes "o 1 h 0 min",
        /// and 90.2 minutes gives "o 1 h 31 min".
        /// </summary>
        private static string m_Odstup(TimeSpan a_ts)
        {
            int iMin = (int)Math.Ceiling(a_ts.TotalMinutes);
            if (iMin < 60) { return "o " + iMin.ToString(CultureInfo.InvariantCulture) + " min"; }
            return "o " + (iMin / 60).ToString(CultureInfo.InvariantCulture) + " h " + (iMin % 60).ToString(CultureInfo.InvariantCulture) + " min";
        }

        public KontrolaVysledok m_Adresare()
        {
            // Directory access report. First it tests each configured directory for the logged-in
            // user through PravaAdresarov.m_Over, then it adds rows estimated from ACLs for our
            // own service's account and for the EDS service's account.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Adresáre a prístupy";
            res.p_RiadkyHotove = true;

            res.p_Hlavicka.Add("Na 100 % sa overuje LEN prihlásený používateľ — zapíše sa súbor a hneď zmaže. "
                             + "Pri kontách služieb heslo nemáme, takže sa len číta ACL a je to ODHAD.");
            res.p_Hlavicka.Add("Odhad nevidí členstvo v skupinách, dedenie ani práva zo zdieľania. Na NAS nemusí byť ACL vôbec.");

            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Konto"));
            res.p_Stlpce.Add(new KontrolaStlpec("Overenie"));
            res.p_Stlpce.Add(new KontrolaStlpec("Čítanie"));
            res.p_Stlpce.Add(new KontrolaStlpec("Zápis"));
            res.p_Stlpce.Add(new KontrolaStlpec("Adresár"));
            res.p_Stlpce.Add(new KontrolaStlpec("Odkiaľ"));

            // The DLL log path is read once here and passed last to m_VsetkyAdresare.
            string sCestaLog = _nas == null ? "" : _nas.p_CestaDllLog;
            IList<PeppolPaths.AdresarSegmentu> lst;
            try
            {
                lst = PeppolPaths.m_VsetkyAdresare(_con, _sql, _sCompanyDb,
                    Nastavenia.p_ServerProces, _nas == null ? "" : _nas.p_CestaOdoslanie,
                    _nas == null ? "" : _nas.p_CestaPrijem, _nas == null ? "" : _nas.p_CestaLog,
                    _nas == null ? "" : _nas.p_CestaApiLog, sCestaLog);
            }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Zoznam adresárov sa nedá zostaviť: " + ex.Message);
                return res;
            }
            // The header notes placeholder replacements in the path settings only after the list
            // was built, so a failure returns before this line.
            m_SuroveDoHlavicky(res);

            if (lst.Count == 0)
            {
                res.p_Varovania.Add("Nie je nastavený ani jeden adresár — "
                    + "@CALLAZA_FNAS.U_CALLAZA_PATHO, U_CALLAZA_PATHP a @CALLAZA_FSERV.U_CALLAZA_LOGP1, U_CALLAZA_LOGP2 sú prázdne "
                    + "a ani EDS nemá ECM1.EDSExportBasePath pre PEPPOL.");
                return res;
            }

            List<string> lstCesty = new List<string>();
            foreach (PeppolPaths.AdresarSegmentu a in lst) { lstCesty.Add(a.p_Cesta); }

            int iRow = 0;
            // Each finding is paired by position with lst to show where the path was configured.
            // iRow stops giving a source once it passes the end of lst.
            foreach (NalezAdresara n in PravaAdresarov.m_Over(lstCesty, "", "", false))
            {
                string sOdkial = iRow < lst.Count ? lst[iRow].p_Odkial : "";
                iRow++;

                string sCit;
                string sZap;
                string sZav;
                // A missing directory is only a warning when it can be created. One that neither
                // exists nor can be created is an error.
                if (!n.p_Je)
                {
                    sCit = "—";
                    sZap = "—";
                    sZav = n.p_DaSaZalozit ? "VAROVANIE" : "CHYBA";
                }
                else
                {
                    // An existing directory is OK only if both reading and writing succeeded for
                    // the current user.
                    sCit = n.p_Citanie ? "áno" : "NIE";
                    sZap = n.p_Zapis ? "áno" : "NIE";
                    sZav = (n.p_Citanie && n.p_Zapis) ? "OK" : "CHYBA";
                }
                res.p_Riadky.Add(new string[]{ sZav, n.p_PodKym, "skutočný zápis", sCit, sZap, n.p_Cesta,
                    (n.p_Je ? "" : (n.p_DaSaZalozit ? "adresár nie je, dá sa založiť — " : "adresár NEEXISTUJE a nedá sa založiť — ")) + sOdkial });
            }

            // Pri kontách služieb heslo nemáme — len odhad z ACL.
            m_AdresareKonto(res, lst, m_KontoNasejSluzby(), "naša služba");
            // The EDS service is looked up by its fixed service name; its rows follow those of our
            // own service.
            m_AdresareKonto(res, lst, PravaAdresarov.m_KontoSluzby(c_sSluzbaEds), "EDS (SAPB1EDFBackend)");
            return res;
        }

        /// <summary>Konto našej služby z registra: najprv služba bez roly, potom služby po rolách.</summary>
        private string m_KontoNasejSluzby()
        {
            // Tries the role-less service name for this company first, then the name for each
            // role, and returns the first account found in the registry. It returns an empty
            // string if none is registered.
            string s = PravaAdresarov.m_KontoSluzby(InstalaciaSluzby.m_MenoSluzby(_sCompanyDb));
            if (s.Length > 0) { return s; }
            foreach (string sRola in InstalaciaSluzby.m_Roly())
            {
                s = PravaAdresarov.m_KontoSluzby(InstalaciaSluzby.m_MenoSluzby(_sCompanyDb, sRola));
                if (s.Length > 0) { return s; }
            }
            return "";
        }

        private void m_AdresareKonto(KontrolaVysledok a_res, IList<PeppolPaths.AdresarSegmentu> a_lst,
                                     string a_sKonto, string a_sPopis)
        {
            // Without an account name no ACL estimate is possible, so a single warning replaces
            // the rows for that service.
            if (string.IsNullOrEmpty(a_sKonto))
            {
                a_res.p_Varovania.Add(a_sPopis + ": služba nie je na tomto stroji zaregistrovaná, alebo sa jej konto "
                                    + "nedá prečítať z registra — prístupy pre ňu sa nedajú ani odhadnúť.");
                return;
            }
            foreach (PeppolPaths.AdresarSegmentu a in a_lst)
            {
                NalezAcl acl = PravaAdresarov.m_Acl(a.p_Cesta, a_sKonto);
                string sCit = acl.m_Slovo(false);
                string sZap = acl.m_Slovo(true);
                // OK needs a readable ACL, no deny for reading or writing, and an allow for both.
                // Anything else is only a warning, because an estimate cannot see groups or
                // inherited rights.
                string sZav = (acl.p_AclPrecitane && !acl.p_CitanieZakazane && !acl.p_ZapisZakazany
                            && acl.p_CitaniePovolene && acl.p_ZapisPovoleny) ? "OK" : "VAROVANIE";
                a_res.p_Riadky.Add(new string[]{ sZav, a_sPopis + "  [" + a_sKonto + "]",
                    "odhad z ACL", sCit, sZap, a.p_Cesta,
                    (acl.p_Preco.Length > 0 ? acl.p_Preco + " — " : "") + a.p_Odkial });
            }
        }

        /// <summary>
        /// Čo je naozaj v ACL každého adresára. Je to len výpis, nič sa nehodnotí.
        /// </summary>
        public KontrolaVysledok m_Opravnenia()
        {
            // Lists every ACL entry of every configured directory without judging access. Rows are
            // flagged where an entry could not be read, where it denies access, or where it
            // belongs to our service's account.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Oprávnenia adresárov";
            res.p_RiadkyHotove = true;

            res.p_Hlavicka.Add("Čo je naozaj v ACL adresárov — aj dedené položky, aj skupiny. Nič sa nehodnotí, je to výpis.");
            res.p_Hlavicka.Add("Konto služby nemusí mať vlastnú položku a prístup aj tak má — stačí, že je v niektorej z týchto skupín. "
                             + "Toto je presne to, čo odhad z ACL nevidí.");
            res.p_Hlavicka.Add("ZELENÉ riadky sú položky konta našej služby, ČERVENÉ sú zákazy — tie prebijú akékoľvek povolenie.");

            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Adresár"));
            res.p_Stlpce.Add(new KontrolaStlpec("Konto alebo skupina"));
            res.p_Stlpce.Add(new KontrolaStlpec("Práva"));
            res.p_Stlpce.Add(new KontrolaStlpec("Typ"));
            res.p_Stlpce.Add(new KontrolaStlpec("Dedené"));
            res.p_Stlpce.Add(new KontrolaStlpec("Naša služba"));
            res.p_Stlpce.Add(new KontrolaStlpec("Odkiaľ"));
            res.p_Stlpce.Add(new KontrolaStlpec("Farba"));

            IList<PeppolPaths.AdresarSegmentu> lst;
            try
            {
                lst = PeppolPaths.m_VsetkyAdresare(_con, _sql, _sCompanyDb,
                    Nastavenia.p_ServerProces, _nas == null ? "" : _nas.p_CestaOdoslanie,
                    _nas == null ? "" : _nas.p_CestaPrijem, _nas == null ? "" : _nas.p_CestaLog,
                    _nas == null ? "" : _nas.p_CestaApiLog, _nas == null ? "" : _nas.p_CestaDllLog);
            }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Zoznam adresárov sa nedá zostaviť: " + ex.Message);
                return res;
            }
            m_SuroveDoHlavicky(res);

            if (lst.Count == 0)
            {
                res.p_Varovania.Add("Nie je nastavený ani jeden adresár.");
                return res;
            }

            // Looked up once and compared by name, ignoring case, with each entry's account. An
            // empty name marks no rows.
            string sKonto = m_KontoNasejSluzby();
            foreach (PeppolPaths.AdresarSegmentu a in lst)
            {
                foreach (PolozkaAcl p in PravaAdresarov.m_AclPolozky(a.p_Cesta))
                {
                    // An entry with a reason text means it could not be read properly and is
                    // CHYBA. A deny entry is POZOR, and an ordinary allow entry has no severity.
                    string sZav = p.p_Preco.Length > 0 ? "CHYBA" : (p.p_Zakaz ? "POZOR" : "");
                    bool bNasa = sKonto.Length > 0 && string.Equals(p.p_Konto, sKonto, StringComparison.OrdinalIgnoreCase);
                    // A deny entry is coloured as a deny even when it belongs to our own account,
                    // because a deny overrides any allow.
                    string sFarba = p.p_Zakaz ? "ZAKAZ" : (bNasa ? "NASA" : "");
                    res.p_Riadky.Add(new string[]{ sZav, a.p_Cesta, p.p_Konto, p.p_Prava,
                        p.p_Preco.Length > 0 ? "" : (p.p_Zakaz ? "ZÁKAZ" : "povolenie"),
                        p.p_Preco.Length > 0 ? "" : (p.p_Dedene ? "áno" : "nie"),
                        bNasa ? "áno" : "",
                        (p.p_Preco.Length > 0 ? p.p_Preco + " — " : "") + a.p_Odkial, sFarba });
                }
            }

            // The warning is added after the rows so the list is still complete when the account
            // cannot be read.
            if (sKonto.Length == 0)
            {
                res.p_Varovania.Add("Konto našej služby sa nedá prečítať z registra — "
                                  + "stĺpec \"Naša služba\" zostane prázdny.");
            }
            return res;
        }

        private void m_SuroveDoHlavicky(KontrolaVysledok a_res)
        {
            // Shows only path settings whose stored raw value differs from the resolved one, so
            // the user sees which placeholders were replaced. Without settings nothing is added.
            if (_nas == null) { return; }
            string s = "";
            s += m_SuroveJedno("U_CALLAZA_PATHO", _nas.p_CestaOdoslanieSurova, _nas.p_CestaOdoslanie);
            s += m_SuroveJedno("U_CALLAZA_PATHP", _nas.p_CestaPrijemSurova, _nas.p_CestaPrijem);
            s += m_SuroveJedno("U_CALLAZA_LOGP1", _nas.p_CestaLogSurova, _nas.p_CestaLog);
            s += m_SuroveJedno("U_CALLAZA_LOGP2", _nas.p_CestaApiLogSurova, _nas.p_CestaApiLog);
            if (s.Length > 0) { a_res.p_Hlavicka.Add("V nastavení je náhrada: " + s.TrimEnd(';', ' ')); }
        }

        private static string m_SuroveJedno(string a_sPole, string a_sSurova, string a_sHotova)
        {
            // Case-sensitive comparison, so even a change only in letter case is reported.
            if (string.Equals(a_sSurova, a_sHotova, StringComparison.Ordinal)) { return ""; }
            return a_sPole + " = " + a_sSurova + "; ";
        }

        /// <summary>
        /// Doklady, ktoré službe zlyhali (@CALLAZA_FSPOK), s partnerom a dátumom dokladu.
        /// </summary>
        public KontrolaVysledok m_Pokusy()
        {
            // Lists the retry register with the partner and document date joined in. Deferred
            // entries are errors and all others are warnings. The SQL is built inline rather than
            // taken from a template, and p_Sql is not set.
            KontrolaVysledok res = new KontrolaVysledok();
            res.p_Nazov = "Register pokusov";
            res.p_RiadkyHotove = true;

            res.p_Hlavicka.Add("Doklady, ktoré službe zlyhali (@CALLAZA_FSPOK). Prázdny zoznam je v poriadku — znamená, "
                             + "že nič nezlyháva. Odložený doklad nikam nejde a v logu je pritom ticho.");

            res.p_Stlpce.Add(new KontrolaStlpec("Závažnosť"));
            res.p_Stlpce.Add(new KontrolaStlpec("Operácia"));
            res.p_Stlpce.Add(new KontrolaStlpec("Typ dokladu"));
            res.p_Stlpce.Add(new KontrolaStlpec("DocEntry"));
            res.p_Stlpce.Add(new KontrolaStlpec("KódOP"));
            res.p_Stlpce.Add(new KontrolaStlpec("Partner"));
            res.p_Stlpce.Add(new KontrolaStlpec("Dátum dokladu"));
            res.p_Stlpce.Add(new KontrolaStlpec("Pokusov"));
            res.p_Stlpce.Add(new KontrolaStlpec("Ďalší pokus"));
            res.p_Stlpce.Add(new KontrolaStlpec("Posledná chyba"));

            try
            {
                // NOLOCK on SQL Server keeps this read from waiting on locks held by the running
                // service.
                string sCol = m_Hana() ? "" : " WITH (NOLOCK)";
                // LEFT JOINs keep register rows whose document or partner cannot be found; those
                // rows show empty partner and date cells. Sorting puts deferred entries and those
                // with most attempts first.
                string sSql =
                    "SELECT " + (m_Hana() ? "CURRENT_TIMESTAMP" : "GETDATE()") + " AS \"Teraz\", " +
                    "       R.\"U_CALLAZA_OPER\" AS \"Oper\", R.\"U_CALLAZA_OBJTYP\" AS \"ObjType\", " +
                    "       R.\"U_CALLAZA_DOCENT\" AS \"DocEntry\", D.\"CardCode\" AS \"KodOP\", " +
                    "       C.\"CardName\" AS \"Partner\", D.\"DocDate\" AS \"Datum\", " +
                    "       R.\"U_CALLAZA_POKUSOV\" AS \"Pokusov\", R.\"U_CALLAZA_DALSIAZ\" AS \"DalsiAz\", " +
                    "       R.\"U_CALLAZA_ODLOZ\" AS \"Odlozene\", R.\"U_CALLAZA_CHYBA\" AS \"Chyba\" " +
                    "FROM " + m_Prefix() + "\"@CALLAZA_FSPOK\" R" + sCol + " " +
                    "LEFT JOIN (" + m_SqlDokladyFspok() + ") D " +
                    "  ON D.\"ObjType\" = R.\"U_CALLAZA_OBJTYP\" AND D.\"DocEntry\" = R.\"U_CALLAZA_DOCENT\" " +
                    "LEFT JOIN " + m_Prefix() + "\"OCRD\" C" + sCol + " ON C.\"CardCode\" = D.\"CardCode\" " +
                    "ORDER BY R.\"U_CALLAZA_ODLOZ\" DESC, R.\"U_CALLAZA_POKUSOV\" DESC, R.\"U_CALLAZA_OPER\", R.\"U_CALLAZA_DOCENT\"";

                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = sSql;
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            string sOdl = m_Txt(rd, "Odlozene");
                            // U_CALLAZA_ODLOZ = A marks a deferred document. Its next-attempt cell
                            // shows a fixed text instead of the stored time.
                            bool bOdlozene = sOdl.Equals("A", StringComparison.OrdinalIgnoreCase);
                            res.p_Riadky.Add(new string[]{
                                bOdlozene ? "CHYBA" : "VAROVANIE",
                                m_Txt(rd, "Oper"), m_Txt(rd, "ObjType"), m_Txt(rd, "DocEntry"),
                                m_Txt(rd, "KodOP"), m_Txt(rd, "Partner"), m_TxtDatum(rd, "Datum"),
                                m_Txt(rd, "Pokusov"), bOdlozene ? "ODLOŽENÝ — raz za deň" : m_Txt(rd, "DalsiAz"),
                                m_Txt(rd, "Chyba") });
                        }
                    }
                }
                // An empty register is reported as a warning line, so the user sees it was checked
                // and not skipped.
                if (res.p_Riadky.Count == 0) { res.p_Varovania.Add("Register je prázdny — žiadny doklad službe nezlyhal. To je stav, aký chceme."); }
            }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Register pokusov sa nedá prečítať: " + ex.Message);
                res.p_Varovania.Add("Tabuľku @CALLAZA_FSPOK zakladá AddOn. Keď firma službu nepoužíva, je to v poriadku.");
            }
            return res;
        }

        /// <summary>Všetky typy dokladov v jednom zozname — ObjType ako reťazec.</summary>
        private string m_SqlDokladyFspok()
        {
            // Builds one UNION ALL query over the ten document tables, each row tagged with its
            // ObjType as text so it can be joined to U_CALLAZA_OBJTYP.
            string sCol = m_Hana() ? "" : " WITH (NOLOCK)";
            string sP = m_Prefix();
            // The first branch casts its type code to NVARCHAR(20) and names the columns. The
            // remaining branches, produced by m_VetvaDokladu, follow its column order.
            return
                  " SELECT CAST('13' AS NVARCHAR(20)) AS \"ObjType\", T.\"DocEntry\" AS \"DocEntry\", T.\"CardCode\" AS \"CardCode\", T.\"DocDate\" AS \"DocDate\" FROM " + sP + "\"OINV\" T" + sCol
                + m_VetvaDokladu("14",  "ORIN",  sP, sCol)
                + m_VetvaDokladu("165", "OCSI",  sP, sCol)
                + m_VetvaDokladu("166", "OCSV",  sP, sCol)
                + m_VetvaDokladu("203", "ODPI",  sP, sCol)
                + m_VetvaDokladu("18",  "OPCH",  sP, sCol)
                + m_VetvaDokladu("19",  "ORPC",  sP, sCol)
                + m_VetvaDokladu("163", "OCPI",  sP, sCol)
                + m_VetvaDokladu("164", "OCPV",  sP, sCol)
                + m_VetvaDokladu("204", "ODPO",  sP, sCol);
        }

        /// <summary>
        /// One UNION ALL branch with the type code as a quoted literal. The codes are fixed values
        /// from m_SqlDokladyFspok, not user input.
        /// </summary>
        private static string m_VetvaDokladu(string a_sTyp, string a_sTab, string a_sPrefix, string a_sNolock)
        {
            return
                " UNION ALL SELECT '" + a_sTyp + "', T.\"DocEntry\", T.\"CardCode\", T.\"DocDate\" FROM "
              + a_sPrefix + "\"" + a_sTab + "\" T" + a_sNolock;
        }

        // ----------------------------------------- spoločné pomocníčky pre kontroly várok

        /// <summary>
        /// Ten istý dotaz, aký používa služba (SelectDocsToSend) — len sa číta, nič sa nezapisuje.
        /// </summary>
        public KontrolaVysledok m_NaGenerovanie()
        {
            // Builds only the SQL and the header. No rows are read here and p_RiadkyHotove stays
            // unset. The MaXml = 0 filter narrows the service's own query to documents without
            // XML.
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na generovanie XML",
                p_Hlavicka = { "Doklady, ktorým sa pri najbližšom behu vygeneruje XML — ešte ho nemajú.",
                               "Ten istý dotaz, aký používa služba (SelectDocsToSend), zúžený na doklady bez XML.",
                               m_PopisDatumu() },
                p_Sql = m_SqlSluzby("SelectDocsToSend", "AND X.\"MaXml\" = 0"),
            };
        }

        public KontrolaVysledok m_NaOdoslanie()
        {
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na odoslanie",
                p_Hlavicka = { "Doklady, ktoré sa pri najbližšom behu odošlú — XML už majú, generovať sa nebude.",
                               "Ten istý dotaz, aký používa služba (SelectDocsToSend), zúžený na doklady s XML.",
                               m_PopisDatumu() },
                p_Sql = m_SqlSluzby("SelectDocsToSend", "AND X.\"MaXml\" = 1"),
            };
        }

        /// <summary>
        /// Uses SelectDocsForStatus without an extra filter, so the list matches what the service
        /// would query for status.
        /// </summary>
        public KontrolaVysledok m_NaZistenieStavu()
        {
            return new KontrolaVysledok
            {
                p_Nazov = "Doklady na zistenie stavu",
                p_Hlavicka = { "Doklady, ktorým sa pri najbližšom behu zisťuje stav — už svoju cestu začali a ešte nedobehli.",
                               "Ten istý dotaz, aký používa služba (SelectDocsForStatus): stav S, Q, P, W alebo A v ECM2.",
                               m_PopisDatumu() },
                p_Sql = m_SqlSluzby("SelectDocsForStatus", ""),
            };
        }

        private string m_PopisDatumu()
        {
            // m_OdDatumu always returns eight characters, so the substrings below cannot go out of
            // range.
            string sOd = m_OdDatumu();
            string sPopis = "Len doklady od "
                          + sOd.Substring(6, 2) + "." + sOd.Substring(4, 2) + "." + sOd.Substring(0, 4)
                          + " (@CALLAZA_FNAS.U_CALLAZA_DT).";
            // The warning is added only when the fallback was really used. A configured value that
            // happens to equal the fallback is shown without it.
            if (sOd == "20270101" && (_nas == null || (_nas.p_DatumOd ?? "").Trim().Length != 8))
            {
                return "@CALLAZA_FNAS.U_CALLAZA_DT nie je vyplnené alebo sa nedá prečítať — berie sa náhradný "
                     + "1.1.2027, teda sa NEPOSIELA nič staršie. " + sPopis;
            }
            return sPopis;
        }

        private string m_SqlSluzby(string a_sUid, string a_sFiltrXml)
        {
            // Fills the same placeholders the service uses, so this report shows the documents the
            // service would pick up.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            // Upper-cased and with apostrophes doubled, because these values go into the template
            // as the contents of SQL literals.
            dic["GenXml"] = (_nas == null ? "" : (_nas.p_GenXml ?? "")).Trim().ToUpperInvariant().Replace("'", "''");
            dic["OfPlatba"] = (_nas == null ? "N" : (_nas.p_OfPlatba ?? "N")).Trim().ToUpperInvariant().Replace("'", "''");
            dic["PartnerDic"] = m_StlpecDic();
            dic["OdDatumu"] = m_OdDatumu();
            dic["FiltrXml"] = a_sFiltrXml ?? "";
            return _sql.m_GetSelect(a_sUid, dic);
        }

        private string m_StlpecDic()
        {
            // Meno stĺpca ide priamo do SQL — pripustia sa len písmená, číslice a podčiarkovník.
            string sDefault = (_nas == null) ? "" : (_nas.p_PartnerDic ?? "").Trim();

            // Unlike m_Stlpec, this does not check that the column exists. A name of 1 to 40
            // characters made only of letters, digits and underscores is used as given; anything
            // else falls back to VatIdUnCmp.
            bool bPoPripustnejSievke = (sDefault.Length > 0) && (sDefault.Length <= 40);
            if (bPoPripustnejSievke)
            {
                foreach (char ch in sDefault)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '_') { bPoPripustnejSievke = false; break; }
                }
            }
            return "C0.\"" + (bPoPripustnejSievke ? sDefault : "VatIdUnCmp") + "\"";
        }

        /// <summary>
        /// Only the length is checked. Any eight characters from the settings are used as the
        /// from-date; otherwise the fixed fallback shown in m_PopisDatumu applies.
        /// </summary>
        private string m_OdDatumu()
        {
            string s = (_nas == null) ? "" : (_nas.p_DatumOd ?? "").Trim();
            if (s.Length != 8) { return "20270101"; }
            return s;
        }

        /// <summary>
        /// Text for a grid cell. DateTime values are formatted with minutes, others with the
        /// invariant culture. A missing column or NULL gives an empty string.
        /// </summary>
        private static string m_Txt(IDataReader a_rd, string a_sStlpec)
        {
            try
            {
                int ix = a_rd.GetOrdinal(a_sStlpec);
                if (a_rd.IsDBNull(ix)) { return ""; }
                object o = a_rd.GetValue(ix);
                if (o is DateTime) { return ((DateTime)o).ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture); }
                return Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
            }
            catch { return ""; }
        }

        /// <summary>
        /// Like m_Txt but without the time, for document dates.
        /// </summary>
        private static string m_TxtDatum(IDataReader a_rd, string a_sStlpec)
        {
            try
            {
                int ix = a_rd.GetOrdinal(a_sStlpec);
                if (a_rd.IsDBNull(ix)) { return ""; }
                object o = a_rd.GetValue(ix);
                if (o is DateTime) { return ((DateTime)o).ToString("dd.MM.yyyy", CultureInfo.InvariantCulture); }
                return Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
            }
            catch { return ""; }
        }

        /// <summary>
        /// True only for scope T; null counts as the default A.
        /// </summary>
        private bool m_JeT()
        {
            return string.Equals((p_Rozsah ?? "A").Trim(), "T", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True only for listing V; null counts as the default C.
        /// </summary>
        private bool m_JeV()
        {
            return string.Equals((p_Vypis ?? "C").Trim(), "V", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A NULL validFor counts as Y, meaning active. Scopes V and T add no filter, N keeps only
        /// partners whose flag is not Y, and any other value, including unknown ones, behaves like
        /// A.
        /// </summary>
        private string m_KdeAktivny()
        {
            string sIsnull = m_Hana() ? "IFNULL" : "ISNULL";
            string r = (p_Rozsah ?? "A").Trim().ToUpperInvariant();
            if (r == "V" || r == "T")
            {
                return "";                      // aktívni aj neaktívni
            }
            if (r == "N")
            {
                return "AND " + sIsnull + "(C.\"validFor\", 'Y') <> 'Y'";
            }
            return "AND " + sIsnull + "(C.\"validFor\", 'Y') = 'Y'";     // A = len aktívni
        }

        /// <summary>
        /// Header text for the scope. Unknown values are described as A, matching m_KdeAktivny.
        /// </summary>
        private string m_PopisRozsahu()
        {
            switch ((p_Rozsah ?? "A").Trim().ToUpperInvariant())
            {
                case "N": return "len NEAKTÍVNI odberatelia";
                case "V": return "VŠETCI odberatelia — aktívni aj neaktívni";
                case "T": return "len partneri so záznamom v @CALLAZA_FXMLIO (aktívni aj neaktívni)";
                default:  return "len AKTÍVNI odberatelia";
            }
        }

        private string m_KdeRozsah()
        {
            // CardCode sa porovnáva v kolácii databázy
            string sCol = m_Hana() ? "" : " COLLATE DATABASE_DEFAULT";
            return "AND EXISTS (SELECT 1 FROM " + m_Prefix() + "\"@CALLAZA_FXMLIO\" X"
                 + (m_Hana() ? "" : " WITH (NOLOCK)")
                 + " WHERE X.\"U_CALLAZA_CARD\"" + sCol + " = C.\"CardCode\"" + sCol + ")";
        }

        /// <summary>
        /// A custom sort is used only if its name passes m_JeMenoStlpca. Example: Nazov gives ORDER
        /// BY "Nazov" ASC. A rejected name silently falls back to the default order, without a
        /// warning.
        /// </summary>
        private string m_Zoradenie(string a_sPredvolba)
        {
            string s = (p_Zoradenie ?? "").Trim();
            if (s.Length == 0 || !m_JeMenoStlpca(s)) { return "ORDER BY " + a_sPredvolba; }
            return "ORDER BY \"" + s + "\"" + (p_ZoradenieZostupne ? " DESC" : " ASC");
        }

        /// <summary>
        /// Accepts letters, digits, space, dot, underscore and hyphen. This excludes quotes and
        /// semicolons, so the name cannot leave the double-quoted identifier. An empty string
        /// passes here but is caught earlier by the length check.
        /// </summary>
        private static bool m_JeMenoStlpca(string a_s)
        {
            foreach (char ch in a_s)
            {
                if (!char.IsLetterOrDigit(ch) && ch != ' ' && ch != '.' && ch != '_' && ch != '-') { return false; }
            }
            return true;
        }

        /// <summary>
        /// Same flag columns as c_sZoradenieOP: a row passes when its sum is above zero.
        /// </summary>
        private static string m_KdeVypis()
        {
            return "AND (\"eNazov\" + \"eDic\" + \"eIban\" + \"eFak\" + \"eDod\" "
                 + "+ \"wIco\" + \"wIcDph\" + \"wMedzera\" + \"wPodm\" + \"wMetoda\" + \"wGln\") > 0";
        }

        /// <summary>
        /// Keeps only addresses with a malformed GLN or a wrong check digit.
        /// </summary>
        private static string m_KdeVypisAdresy()
        {
            return "AND (\"GlnTvar\" + \"GlnSuma\") > 0";
        }

        /// <summary>
        /// Defines the ADRG common table expression over ADRZ from the template. GlnTvar is 1 for a
        /// non-empty GLN that is not exactly 13 digits. GlnSuma is 1 for a well-formed GLN whose
        /// last digit differs from the computed check digit. An empty GLN is 0 in both.
        /// </summary>
        private string m_CteGln()
        {
            string sLen = m_Hana() ? "LENGTH" : "LEN";
            // HANA tests the form with a regular expression. SQL Server checks the length and uses
            // LIKE with a [^0-9] pattern to find any non-digit.
            string sZleTvar = m_Hana()
                ? "NOT Z.\"Gln\" LIKE_REGEXPR '^[0-9]{13}$'"
                : "(" + sLen + "(Z.\"Gln\") <> 13 OR Z.\"Gln\" LIKE N'%[^0-9]%')";

            StringBuilder sb = new StringBuilder();
            // GlnSuma tests the form first, so the digit arithmetic only runs on 13 digits, where
            // m_GlnCislica never returns -1.
            sb.Append("\"ADRG\" AS (")
              .Append(" SELECT Z.*,")
              .Append(" CASE WHEN Z.\"Gln\" = ").Append(m_Lit("")).Append(" THEN 0 WHEN ").Append(sZleTvar).Append(" THEN 1 ELSE 0 END AS \"GlnTvar\",")
              .Append(" CASE WHEN Z.\"Gln\" = ").Append(m_Lit("")).Append(" OR ").Append(sZleTvar)
              .Append(" THEN 0 WHEN ").Append(m_GlnKontrolna()).Append(" <> ").Append(m_GlnCislica(13))
              .Append(" THEN 1 ELSE 0 END AS \"GlnSuma\"")
              .Append(" FROM \"ADRZ\" Z )");
            return sb.ToString();
        }

        /// <summary>
        /// GS1 check digit over the first twelve digits: positions 1, 3 … 11 with weight 1 and
        /// positions 2, 4 … 12 with weight 3, then (10 − sum mod 10) mod 10. Example 4006381333931:
        /// odd digits 4+0+3+1+3+9 = 20, even digits (0+6+8+3+3+3)·3 = 69, sum 89, giving 10 − 9 =
        /// 1, which equals the 13th digit.
        /// </summary>
        private string m_GlnKontrolna()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            for (int i = 1; i <= 11; i += 2)
            {
                if (i > 1) { sb.Append(" + "); }
                sb.Append(m_GlnCislica(i));
            }
            sb.Append(" + 3 * (");
            for (int i = 2; i <= 12; i += 2)
            {
                if (i > 2) { sb.Append(" + "); }
                sb.Append(m_GlnCislica(i));
            }
            sb.Append("))");
            string s = sb.ToString();
            // The outer modulo turns a remainder of 0 into check digit 0 instead of 10.
            return m_Modulo("(10 - " + m_Modulo(s, 10) + ")", 10);
        }

        /// <summary>V Hane sa modulo píše ako funkcia MOD.</summary>
        private string m_Modulo(string a_sVyraz, int a_iDelitel)
        {
            string d = a_iDelitel.ToString(CultureInfo.InvariantCulture);
            // Example: s and 10 give (s % 10) on SQL Server and MOD(s, 10) on HANA.
            if (!m_Hana()) { return "(" + a_sVyraz + " % " + d + ")"; }
            return "MOD(" + a_sVyraz + ", " + d + ")";
        }

        /// <summary>
        /// Turns the character at position a_i into its value by finding it in "0123456789" and
        /// subtracting 1, so '7' gives 7 and a non-digit gives -1. The functions take their
        /// arguments in opposite order on the two platforms.
        /// </summary>
        private string m_GlnCislica(int a_i)
        {
            string sZnak = "SUBSTRING(Z.\"Gln\", " + a_i.ToString(CultureInfo.InvariantCulture) + ", 1)";
            if (!m_Hana()) { return "(CHARINDEX(" + sZnak + ", " + m_Lit("0123456789") + ") - 1)"; }
            return "(LOCATE(" + m_Lit("0123456789") + ", " + sZnak + ") - 1)";
        }

        /// <summary>
        /// Quotes an identifier for the platform: [name] on SQL Server and "name" on HANA. Both ]
        /// and " are doubled, so either form stays closed.
        /// </summary>
        private string m_Meno(string a_s)
        {
            string s = (a_s ?? "").Replace("]", "]]").Replace("\"", "\"\"");
            if (!m_Hana()) { return "[" + s + "]"; }
            return "\"" + s + "\"";
        }

        /// <summary>
        /// Quotes a string literal. Apostrophes are doubled, for example O'Neil gives N'O''Neil' on
        /// SQL Server and 'O''Neil' on HANA.
        /// </summary>
        private string m_Lit(string a_s)
        {
            string s = (a_s ?? "").Replace("'", "''");
            if (!m_Hana()) { return "N'" + s + "'"; }
            return "'" + s + "'";
        }

        private bool m_Hana() { return _platform == DbPlatform.Hana; }

        /// <summary>
        /// Company qualifier placed before table names: [db].dbo. on SQL Server or "db". on HANA.
        /// An empty company gives no prefix, so the connection's current database is used.
        /// </summary>
        private string m_Prefix()
        {
            if (string.IsNullOrEmpty(_sCompanyDb)) { return ""; }
            if (!m_Hana()) { return "[" + _sCompanyDb + "].dbo."; }
            return "\"" + _sCompanyDb + "\".";
        }

        /// <summary>
        /// The bare company name for the SelectMapperColumns template: bracketed on SQL Server,
        /// plain on HANA, and empty without a company.
        /// </summary>
        private string m_DbHole()
        {
            if (string.IsNullOrEmpty(_sCompanyDb)) { return ""; }
            if (!m_Hana()) { return "[" + _sCompanyDb + "]"; }
            return _sCompanyDb;
        }

        /// <summary>
        /// Nothing is released. The connection and the SQL source belong to the caller or context
        /// that passed them in.
        /// </summary>
        public void Dispose() { }
    }
}
