/*
 * Builds a release package of courier API configuration from seven home tables, records which rows
 * were released, and stores each release together with its XML script. m_Priprav first calls
 * m_ZarucStrukturu to create or extend the evidence and version tables. It then reads the courier
 * table and walks the child tables in parent order, keeping only rows whose courier passed the
 * skip list and mode filter. Each kept row becomes a record under a per-courier DodavkaPostar,
 * marked new or changed by comparing its checksum with the one stored in the evidence for the
 * current rad. m_Vydaj assigns missing UIDs, renders XML through m_DoXml, and writes evidence rows
 * plus one KurierAPIVerzie row in a single transaction. m_Verzie, m_Skript and m_Rozdiel read
 * released versions back and compare them with a fresh result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Vydanie dodavky po jednotlivostiach.
    /// </summary>
    public class DodavkaGenerator
    {
        /// <summary>
        /// Shared connection for every query, DDL statement and the release transaction; each
        /// helper opens it when it is not open, and nothing in this class closes it.
        /// </summary>
        private readonly IDbConnection _con;
        /// <summary>
        /// Trimmed document database name; when empty, m_Db and m_DbSys add no prefix and queries
        /// run against the connection's current database.
        /// </summary>
        private readonly string _sDb;

        /// <summary>
        /// Names of the seven home tables that feed a release; the same set appears in c_arrTabulky
        /// and in the IN list of m_Stlpce. SqlResources rows are identified by Code, all the others
        /// by ID.
        /// </summary>
        public const string c_sKurier = "KurierAPI";
        public const string c_sWebServis = "KurierAPIWebServis";
        public const string c_sParameter = "KurierAPIParameter";
        public const string c_sScenar = "KurierAPIScenar";
        public const string c_sSekvencia = "KurierAPISekvencia";
        public const string c_sChybnik = "KurierAPIChybnik";
        public const string c_sResources = "SqlResources";

        /// <summary>
        /// Kod testovacieho radu.
        /// </summary>
        public const string c_sRadTest = "TEST";

        /// <summary>
        /// Databaza, kam sa pise evidencia CALLAZA_UID. Ak je prazdna, tak
        /// do databazy dokumentov.
        /// </summary>
        public string p_DbEvidencia { get; set; }

        /// <summary>
        /// Version table and TEST to PROD change log table, both created in the evidence database
        /// by m_ZarucStrukturu.
        /// </summary>
        public const string c_sVerzie = "KurierAPIVerzie";
        public const string c_sProd = "KurierAPIProd";

        public DodavkaGenerator(IDbConnection a_con, string a_sCommonDb)
        {
            if (a_con == null) throw new ArgumentNullException("a_con");
            _con = a_con;
            // A null database name becomes empty, so later prefix helpers can test Length without
            // a null check.
            _sDb = (a_sCommonDb ?? "").Trim();
            // Default skip list and sensitive parameter names; callers may replace either array
            // through its property before calling m_Priprav.
            p_Vynechat = new string[] { "TTT" };
            p_Citlive = new string[] { "AccountId", "ApiToken", "User", "Password",
                "OrgId", "ClientId", "ClientSecret" };
        }

        /// <summary>Poradove cisla kurierov, ktore sa nevydaju. TTT = skusobny.</summary>
        public string[] p_Vynechat { get; set; }

        /// <summary>
        /// Rezim, za ktory sa vydava. Do dodavky idu len kurieri s tymto
        /// [Mod]; prazdne = vsetci.
        /// </summary>
        public string p_Mod { get; set; }

        /// <summary>Rad, za ktory sa vydava - PROD, TEST alebo prazdne.</summary>
        public string p_Rad { get; set; }

        /// <summary>
        /// Kod radu pre evidenciu a verzie: TEST, inak prazdne (= PROD).
        /// </summary>
        public string m_RezimRadu()
        {
            // The check trims and ignores case, so " test " yields "TEST", while "PROD", empty,
            // null or any other text yields "", which is the Mod value stored for PROD rows in the
            // evidence and version tables.
            if (!string.Equals((p_Rad ?? "").Trim(), c_sRadTest, StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }
            return c_sRadTest;
        }

        /// <summary>
        /// Spolocny riadok ide na oba rady s rovnakym UID.
        /// </summary>
        public bool m_JeSpolocny(DodavkaZaznam a_z)
        {
            // Shared rows are all SqlResources and KurierAPIChybnik rows, plus KurierAPIParameter
            // rows without a parent key; parameters bound to a web service carry that service's
            // key as parent and so are not shared.
            if (a_z == null) return false;
            if (string.Equals(a_z.p_Tabulka, c_sResources, StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(a_z.p_Tabulka, c_sChybnik, StringComparison.OrdinalIgnoreCase)) return true;
            return string.Equals(a_z.p_Tabulka, c_sParameter, StringComparison.OrdinalIgnoreCase)
                && String.IsNullOrEmpty(a_z.p_KlucRodica);
        }

        /// <summary>
        /// UID riadku pre dany rad: pri prazdnom rade je to vlastne UID,
        /// inak sa z neho a z radu odvodi stale to iste ine UID.
        /// </summary>
        public static Guid m_UidPreRad(Guid a_uid, string a_sRad)
        {
            // An empty rad or an empty Guid returns the UID unchanged, so PROD rows keep their
            // base UID and rows without a UID stay empty.
            string sRad = (a_sRad ?? "").Trim();
            if (sRad.Length == 0 || a_uid == Guid.Empty) return a_uid;
            using (MD5 oHash = MD5.Create())
            {
                // The derived UID is the MD5 of the "D" text of the UID, a pipe and the
                // upper-cased rad; MD5 gives exactly 16 bytes, which the Guid constructor needs,
                // so the same UID and rad always give the same TEST UID.
                return new Guid(oHash.ComputeHash(Encoding.UTF8.GetBytes(a_uid.ToString("D") + "|" + sRad.ToUpperInvariant())));
            }
        }

        /// <summary>
        /// Nazvy parametrov, ktorych hodnota sa do dodavky neprenasa.
        /// </summary>
        public string[] p_Citlive { get; set; }

        /// <summary>
        /// Vydat aj vtedy, ked dodavka hlasi chyby.
        /// </summary>
        public bool p_IgnorujChyby { get; set; }

        /// <summary>
        /// Nacita konfiguraciu kurierov a pripravi z nej dodavku.
        /// </summary>
        public DodavkaVysledok m_Priprav()
        {
            // Collects records grouped by courier, warnings, skipped courier codes and messages
            // from the structure check.
            DodavkaVysledok oRes = new DodavkaVysledok();
            // Runs before any read so the evidence table exists when m_Citaj pairs rows with it;
            // it throws if a home table is missing, which ends preparation.
            m_ZarucStrukturu(oRes.p_Struktura);

            // With no earlier release for this rad, p_PrvaDodavka is set and every row later
            // counts as changed by its Upd value.
            DateTime? oPosledna = m_DatumPoslednejVerzie();
            oRes.p_PrvaDodavka = !oPosledna.HasValue;

            // Column lists per home table, without computed columns; only these columns can become
            // record values.
            Dictionary<string, List<string>> dicStlpce = m_Stlpce();

            // Kluc kuriera podla jeho ID v KurierAPI
            Dictionary<int, string> dicZariadenie = new Dictionary<int, string>();
            // dicZariadenie maps a source courier ID to its natural key (courier code plus mode)
            // used as parent key, and dicKurierPoID maps it to the bare courier code that names
            // the postar.
            Dictionary<int, string> dicKurierPoID = new Dictionary<int, string>();
            Dictionary<string, DodavkaPostar> dicPostar =
                new Dictionary<string, DodavkaPostar>(StringComparer.OrdinalIgnoreCase);

            // 1) Kurieri
            foreach (Dictionary<string, object> d in m_Citaj(c_sKurier, null))
            {
                // An empty or missing courier code counts as skipped in m_JeVynechany and is
                // listed in p_Vynechani as an empty string.
                string sKurier = Dodavka.m_Text(m_Val(d, "Kurier"));
                if (sKurier == null) sKurier = "";
                sKurier = sKurier.Trim();
                if (m_JeVynechany(sKurier))
                {
                    if (!oRes.p_Vynechani.Contains(sKurier)) oRes.p_Vynechani.Add(sKurier);
                    continue;
                }

                string sMod = Dodavka.m_Text(m_Val(d, "Mod"));
                // Example: with p_Mod "TEST" a courier "12" whose Mod is empty is skipped and
                // listed as "12 (bez rezimu)".
                if (!m_JeVRezime(sMod))
                {
                    string sVyn = sKurier + " (" + (String.IsNullOrEmpty(sMod) ? "bez rezimu" : sMod) + ")";
                    if (!oRes.p_Vynechani.Contains(sVyn)) oRes.p_Vynechani.Add(sVyn);
                    continue;
                }

                // A missing or unconvertible ID becomes 0, so all such couriers would share the ID
                // 0 entry in both maps.
                int iId = m_Int(m_Val(d, "ID"));
                // Kodom rezimu sa lisi TEST od PROD
                string sKluc = Dodavka.m_Kluc(sKurier, sMod);
                dicZariadenie[iId] = sKluc;
                dicKurierPoID[iId] = sKurier;
                m_Pridaj(oRes, dicPostar, dicStlpce, c_sKurier, d, sKluc, null, null, sKurier, oPosledna);
            }

            if (dicZariadenie.Count == 0)
            {
                oRes.p_Varovania.Add("V KurierAPI nie je ziadny kurier, ktory by sa mal preniest.");
                return oRes;
            }

            // 2) Webservisy kurierov, ktori sa prenasaju
            Dictionary<int, string> dicWsKluc = new Dictionary<int, string>();
            Dictionary<int, string> dicWsKurier = new Dictionary<int, string>();
            foreach (Dictionary<string, object> d in m_Citaj(c_sWebServis, null))
            {
                // Web services of couriers that did not pass step 1 are dropped without a warning.
                int iKurier = m_Int(m_Val(d, "ID_KurierAPI"));
                if (!dicZariadenie.ContainsKey(iKurier)) continue;    // neprenasa sa

                int iId = m_Int(m_Val(d, "ID"));
                string sZariadenie = dicKurierPoID[iKurier];
                // Druh+Path je prirodzeny kluc webservisu
                string sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(d, "Druh")),
                    Dodavka.m_Text(m_Val(d, "Path")));
                dicWsKluc[iId] = sKluc;
                dicWsKurier[iId] = sZariadenie;
                // The parent key is the courier's natural key, while p_IdRodica keeps the source
                // courier ID so an importer can attach children by ID.
                m_Pridaj(oRes, dicPostar, dicStlpce, c_sWebServis, d, sKluc, dicZariadenie[iKurier],
                    null, sZariadenie, oPosledna).p_IdRodica = iKurier;
            }

            // 3) Ich parametre + zoznam pouzitych dotazov
            Dictionary<string, bool> dicKody = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // Parametre bez webservisu, ktore len odkazuju na kod v SqlResources
            List<Dictionary<string, object>> lstSqlPar = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> d in m_Citaj(c_sParameter, null))
            {
                // A parameter whose web service is not in the release is kept for step 7 only when
                // it has no web service at all (ID 0 or less) and names a SqlResources code;
                // parameters of dropped web services are discarded.
                int iWs = m_Int(m_Val(d, "ID_KurierAPIWebServis"));
                if (!dicWsKluc.ContainsKey(iWs))
                {
                    if (iWs <= 0 && m_MaKod(m_Val(d, "SqlResources_Code")))
                    {
                        lstSqlPar.Add(d);
                    }
                    continue;
                }
                // The parameter key is its name alone; it is unique only together with the parent
                // web service key passed below.
                string sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(d, "Nazov")));
                // Records the referenced query code as wanted but not yet found, so step 7 ships
                // that SqlResources row.
                m_ZbierKod(dicKody, m_Val(d, "SqlResources_Code"));
                m_Pridaj(oRes, dicPostar, dicStlpce, c_sParameter, d, sKluc, dicWsKluc[iWs], null,
                    dicWsKurier[iWs], oPosledna).p_IdRodica = iWs;
            }

            // 4) Scenare kurierov, ktori sa prenasaju
            Dictionary<int, string> dicScenarKluc = new Dictionary<int, string>();
            Dictionary<int, string> dicScenarKurier = new Dictionary<int, string>();
            foreach (Dictionary<string, object> d in m_Citaj(c_sScenar, null))
            {
                int iKurier = m_Int(m_Val(d, "ID_KurierAPI"));
                if (!dicZariadenie.ContainsKey(iKurier)) continue;    // neprenasa sa

                int iId = m_Int(m_Val(d, "ID"));
                string sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(d, "Nazov")));
                dicScenarKluc[iId] = sKluc;
                dicScenarKurier[iId] = dicKurierPoID[iKurier];
                m_Pridaj(oRes, dicPostar, dicStlpce, c_sScenar, d, sKluc, dicZariadenie[iKurier],
                    null, dicKurierPoID[iKurier], oPosledna).p_IdRodica = iKurier;
            }

            // 5) Ich sekvencie
            foreach (Dictionary<string, object> d in m_Citaj(c_sSekvencia, null))
            {
                // Sequences follow their scenario: a sequence of a dropped scenario is dropped
                // too.
                int iScenar = m_Int(m_Val(d, "ID_KurierAPIScenar"));
                if (!dicScenarKluc.ContainsKey(iScenar)) continue;    // neprenasa sa

                string sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(d, "KrokVolania")));
                // A sequence may reference a web service; a reference to one outside the release
                // only adds a warning, and the record then carries no odkaz attribute.
                int iWsStara = m_Int(m_Val(d, "ID_KurierAPIWebServis"));
                string sOdkaz = null;
                if (iWsStara > 0)
                {
                    if (dicWsKluc.ContainsKey(iWsStara))
                        sOdkaz = dicWsKluc[iWsStara];
                    else
                        oRes.p_Varovania.Add("KurierAPISekvencia " + sKluc + " odkazuje na webservis ID " + iWsStara + ", ktory k ziadnemu prenasanemu kurierovi nepatri.");
                }
                // Sequences name their query in Code_SqlResources, while parameters use
                // SqlResources_Code; both names are scanned again in m_PridajResources.
                m_ZbierKod(dicKody, m_Val(d, "Code_SqlResources"));
                DodavkaZaznam z = m_Pridaj(oRes, dicPostar, dicStlpce, c_sSekvencia, d, sKluc,
                    dicScenarKluc[iScenar], sOdkaz, dicScenarKurier[iScenar], oPosledna);
                z.p_IdRodica = iScenar;

                // Odkaz na webservis sa nesie aj so zdrojovym ID
                if (sOdkaz != null) z.p_IdOdkazu = iWsStara;
            }

            // 6) Chybnik - '*' a '999' idu vsetkym, inak jeden kurier
            foreach (Dictionary<string, object> d in m_Citaj(c_sChybnik, null))
            {
                // Rows for "*" or "999" bypass both filters; any other row is kept only when its
                // courier passed step 1, which also applies the mode filter because dicKurierPoID
                // holds only couriers in mode.
                string sKurier = (Dodavka.m_Text(m_Val(d, "Kurier")) ?? "").Trim();
                bool bVsetky = sKurier == "*" || sKurier == "999";
                if (!bVsetky && m_JeVynechany(sKurier)) continue;
                if (!bVsetky && !m_JeZnamy(dicKurierPoID, sKurier)) continue;

                // The natural key is courier, operation and order, and there is no parent key.
                string sKluc = Dodavka.m_Kluc(sKurier,
                    Dodavka.m_Text(m_Val(d, "Operacia")), Dodavka.m_Text(m_Val(d, "Poradie")));
                // Rows are grouped by their own courier text, so "*" and "999" rows form postars
                // of their own.
                m_Pridaj(oRes, dicPostar, dicStlpce, c_sChybnik, d, sKluc, null, null, sKurier, oPosledna);
            }

            // 7) Pouzite dotazy (SqlResources)
            if (dicKody.Count > 0 || lstSqlPar.Count > 0)
            {
                // Runs only when some query code was collected or a web-service-less parameter
                // exists; otherwise even the codes in c_arrDotazyBezOdkazu are not added.
                m_PridajResources(oRes, dicPostar, dicStlpce, dicKody, lstSqlPar, oPosledna);
            }

            // 8) Ide postar, ktory ma nove alebo zmenene zaznamy
            foreach (DodavkaPostar oP in oRes.p_Postari)
            {
                // A postar is released only for new or changed records; the Upd-based count
                // p_ZmenenychPodlaUpd does not decide this.
                oP.p_Ide = oP.p_Zmenenych > 0 || oP.p_Novych > 0;
            }

            // Duplicate keys only produce warnings and never block the release.
            m_OverKluce(oRes);
            return oRes;
        }

        /// <summary>
        /// Varuje pred prirodzenymi klucmi, ktore sa u jedneho kuriera opakuju.
        /// </summary>
        private static void m_OverKluce(DodavkaVysledok a_res)
        {
            // The key joins courier, table, parent key and row key with "\x01" so no two parts can
            // run together; the comparer ignores case, so keys "A" and "a" count as a repeat.
            Dictionary<string, int> dic =
                new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (DodavkaPostar oP in a_res.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    string sKluc = oP.p_Kurier + "\x01" + oZ.p_Tabulka + "\x01"
                        + oZ.p_KlucRodica + "\x01" + oZ.p_Kluc;
                    int n;
                    dic[sKluc] = dic.TryGetValue(sKluc, out n) ? n + 1 : 1;
                }
            }
            foreach (KeyValuePair<string, int> i in dic)
            {
                // Split restores the four parts in the order they were joined: courier, table,
                // parent key, key; a null parent key was concatenated as empty and is left out of
                // the message.
                if (i.Value < 2) continue;
                string[] arr = i.Key.Split('\x01');
                a_res.p_Varovania.Add("Kluc sa opakuje " + i.Value.ToString()
                    + "x: " + arr[1] + "  kluc '" + arr[3] + "'"
                    + (arr[2].Length == 0 ? "" : "  rodic '" + arr[2] + "'")
                    + "  (kurier " + arr[0]
                    + "). Dodavku to nerozbije - deti sa vesaju podla ID. Chyba by to bolo"
                    + " len u zakaznika, ktory uz taky riadok ma bez CALLAZA_UID.");
            }
        }

        /// <summary>
        /// Prida riadok do dodavky pod jeho postara a zisti, ci je novy alebo zmeneny.
        /// </summary>
        private DodavkaZaznam m_Pridaj(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dicPostar,
            Dictionary<string, List<string>> a_dicStlpce, string a_sTab, Dictionary<string, object> a_dr,
            string a_sKluc, string a_sKlucRodica, string a_sKlucOdkazu, string a_sKurier, DateTime? a_dtPosledna)
        {
            // One record per source row and postar; the same source row may produce several
            // records under different couriers.
            DodavkaZaznam oZ = new DodavkaZaznam();
            oZ.p_Tabulka = a_sTab;
            oZ.p_Kluc = a_sKluc;
            oZ.p_KlucRodica = a_sKlucRodica;
            oZ.p_KlucOdkazu = a_sKlucOdkazu;
            oZ.p_Kurier = a_sKurier;

            object o = m_Val(a_dr, "CALLAZA_UID");
            // The UID comes only from the evidence value that m_PriraEvidenciu put into the row;
            // without a Guid it stays empty and the record counts as new.
            if (o != null && o != DBNull.Value && o is Guid) oZ.p_Uid = (Guid)o;
            oZ.p_IdZdroja = m_Int(m_Val(a_dr, "ID"));
            // Code is read for every table, but only SqlResources records use it as their identity
            // in m_Vydaj and m_Zapis.
            oZ.p_KodZdroja = Dodavka.m_Text(m_Val(a_dr, "Code"));

            List<string> lst;
            // A table absent from the column map contributes no values, so its checksum is
            // computed over an empty value set.
            if (!a_dicStlpce.TryGetValue(a_sTab, out lst)) lst = new List<string>();
            foreach (string sCol in lst)
            {
                // Excluded columns and withheld sensitive values are left out of p_Hodnoty
                // entirely, so they affect neither the XML nor the checksum.
                if (Dodavka.m_JeMimoDodavky(sCol)) continue;
                if (m_JeCitlivy(a_sTab, sCol, a_dr)) continue;
                oZ.p_Hodnoty[sCol] = Dodavka.m_Text(m_Val(a_dr, sCol));
            }
            oZ.p_Suma = Dodavka.m_Sucet(oZ);   // az teraz su hodnoty naplnene

            string sSumaStara = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Suma"));
            oZ.p_SumaStara = sSumaStara;
            oZ.p_VerziaStara = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Verzia"));
            // New means no UID or no stored checksum; changed means the stored checksum equals
            // neither the current checksum nor the form Dodavka.m_Sucet returns with 2, so a
            // stored value matching either form counts as unchanged.
            bool bNovy = oZ.p_Uid == Guid.Empty || String.IsNullOrEmpty(sSumaStara);
            bool bZmeneny = !bNovy
                && !String.Equals(sSumaStara, oZ.p_Suma, StringComparison.Ordinal)
                && !String.Equals(sSumaStara, Dodavka.m_Sucet(oZ, 2), StringComparison.Ordinal);

            // The postar is found or created by courier code, and the record is appended in
            // reading order.
            DodavkaPostar oP = m_Postar(a_res, a_dicPostar, a_sKurier);
            oP.p_Zaznamy.Add(oZ);
            // Each record is counted at most once, either as new or as changed, never both.
            if (bNovy) oP.p_Novych++;
            else if (bZmeneny) oP.p_Zmenenych++;

            // After an earlier release, a row counts here only if its Upd is a DateTime later than
            // that release; with no earlier release every row counts.
            if (a_dtPosledna.HasValue)
            {
                object oUpd = m_Val(a_dr, "Upd");
                if (oUpd is DateTime && (DateTime)oUpd > a_dtPosledna.Value) oP.p_ZmenenychPodlaUpd++;
            }
            else
            {
                oP.p_ZmenenychPodlaUpd++;
            }

            // The first non-empty stored version seen in this postar's record order is kept, which
            // need not be the highest one.
            string sVer = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Verzia"));
            if (!String.IsNullOrEmpty(sVer) && String.IsNullOrEmpty(oP.p_PoslednaVerzia))
                oP.p_PoslednaVerzia = sVer;

            return oZ;
        }

        /// <summary>
        /// SqlResources je katalog kodu, nie strom. Dotaz sa prenesie pod
        /// kazdym kurierom, ktory ho pouziva.
        /// </summary>
        private void m_PridajResources(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dicPostar,
            Dictionary<string, List<string>> a_dicStlpce, Dictionary<string, bool> a_dicKody,
            List<Dictionary<string, object>> a_lstSqlPar, DateTime? a_dtPosledna)
        {
            // Maps each query code to the couriers whose records use it, in first-seen order.
            Dictionary<string, List<string>> dicKodyKurieri =
                new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // Ktori kurieri ktory dotaz pouzivaju
            foreach (DodavkaPostar oP in a_res.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    m_Pouziva(dicKodyKurieri, oZ, "SqlResources_Code", oP.p_Kurier);
                    m_Pouziva(dicKodyKurieri, oZ, "Code_SqlResources", oP.p_Kurier);
                }
            }

            // Dotazy, na ktore nic neodkazuje, idu vsetkym
            foreach (string sKod in c_arrDotazyBezOdkazu)
            {
                // Marked as wanted but not yet found; an entry already present keeps its flag.
                if (!a_dicKody.ContainsKey(sKod)) a_dicKody[sKod] = false;
                if (!dicKodyKurieri.ContainsKey(sKod))
                    dicKodyKurieri[sKod] = new List<string>(new string[] { "*" });
            }

            List<string> lstChyba = new List<string>();
            // Rows with an empty Code or a code nobody asked for are skipped; a matching row sets
            // its code to found.
            foreach (Dictionary<string, object> d in m_Citaj(c_sResources, null))
            {
                string sCode = (Dodavka.m_Text(m_Val(d, "Code")) ?? "").Trim();
                if (sCode.Length == 0 || !a_dicKody.ContainsKey(sCode)) continue;
                a_dicKody[sCode] = true;

                List<string> lstKurieri;
                // A found code with no user is marked found but shipped under no courier.
                if (!dicKodyKurieri.TryGetValue(sCode, out lstKurieri) || lstKurieri.Count == 0) continue;

                string sKluc = Dodavka.m_Kluc(sCode);
                foreach (string sKurier in lstKurieri)
                {
                    // One record per using courier; copies share the source Code, so m_Vydaj later
                    // gives them one UID.
                    m_Pridaj(a_res, a_dicPostar, a_dicStlpce, c_sResources, d, sKluc, null, null,
                        sKurier, a_dtPosledna);
                }
            }

            // Parametre bez webservisu, viazane na KurierAPIParameter.SqlResources_Code
            if (a_lstSqlPar != null)
            {
                // Web-service-less parameters are shipped under each courier whose records use
                // their code, keyed by code plus name and with no parent key, which makes them
                // shared rows.
                foreach (Dictionary<string, object> d in a_lstSqlPar)
                {
                    // The code of such a parameter is never added to a_dicKody, so it neither
                    // requests a SqlResources row nor produces a missing-query warning.
                    string sCode = (Dodavka.m_Text(m_Val(d, "SqlResources_Code")) ?? "").Trim();
                    List<string> lstKurieri;
                    if (!dicKodyKurieri.TryGetValue(sCode, out lstKurieri) || lstKurieri.Count == 0) continue;

                    string sKluc = Dodavka.m_Kluc(sCode,
                        Dodavka.m_Text(m_Val(d, "Nazov")));
                    foreach (string sKurier in lstKurieri)
                    {
                        m_Pridaj(a_res, a_dicPostar, a_dicStlpce, c_sParameter, d, sKluc, null, null,
                            sKurier, a_dtPosledna);
                    }
                }
            }

            // Codes still marked false were wanted but not found in SqlResources; all of them go
            // into one warning.
            foreach (KeyValuePair<string, bool> oK in a_dicKody)
            {
                if (!oK.Value) lstChyba.Add(oK.Key);
            }
            if (lstChyba.Count > 0)
            {
                a_res.p_Varovania.Add("V SqlResources chybaju dotazy, na ktore sa konfiguracia odkazuje: "
                    + String.Join(", ", lstChyba.ToArray()));
            }
        }

        /// <summary>
        /// Adds a courier to the list for the trimmed code in the given record column; a missing
        /// column, empty code or repeated courier adds nothing.
        /// </summary>
        private static void m_Pouziva(Dictionary<string, List<string>> a_dic, DodavkaZaznam a_z,
            string a_sStlpec, string a_sKurier)
        {
            string sCode;
            if (!a_z.p_Hodnoty.TryGetValue(a_sStlpec, out sCode)) return;
            if (String.IsNullOrEmpty(sCode)) return;
            sCode = sCode.Trim();
            if (sCode.Length == 0) return;

            List<string> lst;
            if (!a_dic.TryGetValue(sCode, out lst))
            {
                lst = new List<string>();
                a_dic[sCode] = lst;
            }
            if (!lst.Contains(a_sKurier)) lst.Add(a_sKurier);
        }

        private static DodavkaPostar m_Postar(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dic,
            string a_sKurier)
        {
            // A null or empty courier code is grouped under "?".
            string sKurier = String.IsNullOrEmpty(a_sKurier) ? "?" : a_sKurier;
            DodavkaPostar oP;
            // A new postar is also appended to p_Postari, so postar order is order of first
            // appearance, normally courier order by ID from step 1.
            if (a_dic.TryGetValue(sKurier, out oP)) return oP;

            oP = new DodavkaPostar();
            oP.p_Kurier = sKurier;
            a_dic[sKurier] = oP;
            a_res.p_Postari.Add(oP);
            return oP;
        }

        #region Zariadenie

        /// <summary>
        /// Returns true when any table, column, constraint or index was created or changed; with a
        /// null list the messages go into a local list and are lost to the caller.
        /// </summary>
        public bool m_ZarucStrukturu(IList<string> a_lstHlasenia)
        {
            if (a_lstHlasenia == null) a_lstHlasenia = new List<string>();
            bool bZmena = false;

            Dictionary<string, List<string>> dicStlpce = m_Stlpce();

            // 1) Domove tabulky musia tu byt - inak to nie je DF_Common
            foreach (string sTab in c_arrTabulky)
            {
                // A home table absent from the document database stops everything with an
                // exception, before any DDL runs.
                if (!dicStlpce.ContainsKey(sTab))
                    throw new Exception("V databaze " + (_sDb.Length == 0 ? "(aktualnej)" : _sDb)
                        + " nie je tabulka " + sTab + ". Toto nie je DF_Common.");
            }

            // 2) Verzie
            if (!m_JeTabulka(c_sVerzie, true))
            {
                // Creates the version table in the evidence database with types from m_TypVerzie;
                // the unique key on (Verzia, Mod) lets one version number exist once on PROD and
                // once on TEST.
                m_Vykonaj("CREATE TABLE " + m_DbEvid() + "[KurierAPIVerzie] ("
                    + " [ID] INT IDENTITY(1,1) NOT NULL"
                    + ", [Verzia]   " + m_TypVerzie("Verzia") + " NOT NULL"
                    + ", [Vydane]   " + m_TypVerzie("Vydane") + " NOT NULL"
                    + ", [Vydal]    " + m_TypVerzie("Vydal") + " NULL"
                    + ", [Popis]    " + m_TypVerzie("Popis") + " NULL"
                    + ", [Kurieri]  " + m_TypVerzie("Kurieri") + " NULL"
                    + ", [Skript]   " + m_TypVerzie("Skript") + " NULL"
                    + ", [SkriptSuma] " + m_TypVerzie("SkriptSuma") + " NULL"
                    + ", [Mod]      " + m_TypVerzie("Mod") + " NOT NULL"
                    + "     CONSTRAINT DF_KurierAPIVerzie_Mod DEFAULT N''"
                    + ", CONSTRAINT PK_KurierAPIVerzie PRIMARY KEY ([ID])"
                    + ", CONSTRAINT UQ_KurierAPIVerzie_Ver UNIQUE ([Verzia], [Mod])"
                    + ")");
                a_lstHlasenia.Add("zalozena tabulka KurierAPIVerzie");
                bZmena = true;
            }
            else
            {
                // A missing ID column is only reported, because an identity column cannot be added
                // to this table in place.
                List<string> lstVer = m_StlpceTabulky(c_sVerzie, true);
                // Stlpec [ID] sa nedoplna ALTER-om, tabulku treba prestavat skriptom
                if (!m_Obsahuje(lstVer, "ID"))
                    a_lstHlasenia.Add("KurierAPIVerzie nemá stĺpec ID (identity). Doplní ho Tools\\SQL\\KURIERAPIVERZIE_ID_v1.sql - tabuľka sa musí prestavať, ALTER na to nestačí.");
                // Every missing column is added; Mod gets NOT NULL with default '' so existing
                // rows become PROD, and then uniqueness is rebuilt to include it, while other
                // added columns are nullable.
                foreach (string sCol in c_arrVerzie)
                {
                    if (m_Obsahuje(lstVer, sCol)) continue;
                    bool bMod = String.Equals(sCol, "Mod", StringComparison.OrdinalIgnoreCase);
                    m_Vykonaj("ALTER TABLE " + m_DbEvid() + "[KurierAPIVerzie] ADD ["
                        + sCol + "] " + m_TypVerzie(sCol)
                        + (bMod ? " NOT NULL CONSTRAINT DF_KurierAPIVerzie_Mod DEFAULT N''" : " NULL"));
                    a_lstHlasenia.Add("doplneny stlpec KurierAPIVerzie." + sCol
                        + (bMod ? " (prazdne = PROD)" : ""));
                    if (bMod) m_UniqueVerzie(a_lstHlasenia);
                    bZmena = true;
                }
            }

            // 3) Prod log
            if (!m_JeTabulka(c_sProd, true))
            {
                // Creates the change log table; Overene defaults to 'N' for each new row.
                m_Vykonaj("CREATE TABLE " + m_DbEvid() + "[KurierAPIProd] ("
                    + " [ID] INT IDENTITY(1,1) NOT NULL"
                    + ", [Tabulka]  NVARCHAR(50) NOT NULL"
                    + ", [IDRiadku] INT NOT NULL"
                    + ", [Stlpec]   NVARCHAR(50) NOT NULL"
                    + ", [Stara]    NVARCHAR(MAX) NULL"
                    + ", [Nova]     NVARCHAR(MAX) NULL"
                    + ", [Overene]  NCHAR(1) NOT NULL CONSTRAINT DF_KurierAPIProd_Overene DEFAULT N'N'"
                    + ", [Popis]    NVARCHAR(254) NULL"
                    + ", [Upd]      DATETIME NULL"
                    + ", CONSTRAINT PK_KurierAPIProd PRIMARY KEY ([ID])"
                    + ")");
                a_lstHlasenia.Add("zalozena tabulka KurierAPIProd (co sa meni TEST -> PROD)");
                bZmena = true;
            }

            // 4) Evidencia dodavky
            if (!m_JeTabulka("KurierAPIEvidencia", true))
            {
                // On first creation the table gets its unique indexes and is then filled from the
                // CALLAZA_* columns of the home tables; an existing evidence table is never
                // refilled.
                m_Vykonaj("CREATE TABLE " + m_DbEvid() + "[KurierAPIEvidencia] ("
                    + " [ID] INT IDENTITY(1,1) NOT NULL"
                    + ", [Tabulka] NVARCHAR(50) NOT NULL"
                    + ", [IDRiadku] INT NULL"
                    + ", [Kod] NVARCHAR(100) NULL"
                    + ", [Mod] " + m_TypStlpca("Mod") + " NOT NULL"
                    + "     CONSTRAINT DF_KurierAPIEvidencia_Mod DEFAULT N''"
                    + ", [CALLAZA_UID] " + m_TypStlpca("CALLAZA_UID") + " NULL"
                    + ", [CALLAZA_Verzia] " + m_TypStlpca("CALLAZA_Verzia") + " NULL"
                    + ", [CALLAZA_Zmena] " + m_TypStlpca("CALLAZA_Zmena") + " NULL"
                    + ", [CALLAZA_Suma] " + m_TypStlpca("CALLAZA_Suma") + " NULL"
                    + ", CONSTRAINT PK_KurierAPIEvidencia PRIMARY KEY ([ID])"
                    + ")");
                a_lstHlasenia.Add("zalozena tabulka KurierAPIEvidencia");
                m_IndexyEvidencie(a_lstHlasenia);
                m_PrenesEvidenciu(a_lstHlasenia, dicStlpce);
                bZmena = true;
            }
            else if (!m_Obsahuje(m_StlpceTabulky("KurierAPIEvidencia", true), "Mod"))
            {
                // Mod je v kluci evidencie
                m_Vykonaj("ALTER TABLE " + m_DbEvid() + "[KurierAPIEvidencia] ADD [Mod] "
                    + m_TypStlpca("Mod") + " NOT NULL"
                    + "     CONSTRAINT DF_KurierAPIEvidencia_Mod DEFAULT N''");
                a_lstHlasenia.Add("doplneny stlpec KurierAPIEvidencia.Mod (prazdne = PROD)");
                m_IndexyEvidencie(a_lstHlasenia);
                bZmena = true;
            }
            return bZmena;
        }

        /// <summary>
        /// Unikatnost verzie je (Verzia, Mod) - ta ista verzia moze
        /// existovat na rade PROD aj TEST.
        /// </summary>
        private void m_UniqueVerzie(IList<string> a_lstHlasenia)
        {
            // Evaluovane v databaze tabulky
            string sTab = m_DbEvid() + "[KurierAPIVerzie]";
            // The old constraint is dropped if present and recreated under the same name on
            // (Verzia, Mod), so the method can run more than once.
            string sOld = "UQ_KurierAPIVerzie_Ver";
            m_Vykonaj("IF EXISTS (SELECT 1 FROM " + m_DbEvidSys() + "sys.objects"
                + "            WHERE name = '" + sOld + "'"
                + "              AND parent_object_id = OBJECT_ID('" + sTab + "'))"
                + "  ALTER TABLE " + sTab + " DROP CONSTRAINT [" + sOld + "]");
            m_Vykonaj("ALTER TABLE " + sTab + " ADD CONSTRAINT [" + sOld + "] UNIQUE ([Verzia], [Mod])");
            a_lstHlasenia.Add("unikatnost KurierAPIVerzie prestavana na (Verzia, Mod)");
        }

        /// <summary>
        /// Unikatne indexy evidencie (podla ID riadku aj podla kodu) vratane Mod.
        /// </summary>
        private void m_IndexyEvidencie(IList<string> a_lstHlasenia)
        {
            // Two filtered unique indexes: (Tabulka, IDRiadku, Mod) for rows keyed by ID and
            // (Tabulka, Kod, Mod) for SqlResources rows keyed by code; the IS NOT NULL filter lets
            // each kind leave the other column NULL.
            string sTab = m_DbEvid() + "[KurierAPIEvidencia]";
            string[][] arrIdx = new string[][] {
                new string[] { "_Id", "IDRiadku" },
                new string[] { "_Kod", "Kod" }
            };
            foreach (string[] arr in arrIdx)
            {
                // Each index is dropped first if present, so rebuilding with the same name is
                // repeatable.
                string sIdx = "UQ_KurierAPIEvidencia" + arr[0];
                // Evaluovane v databaze tabulky
                m_Vykonaj("IF EXISTS (SELECT 1 FROM " + m_DbEvidSys() + "sys.indexes"
                    + "            WHERE name = '" + sIdx + "'"
                    + "              AND object_id = OBJECT_ID('" + sTab + "'))"
                    + "  DROP INDEX [" + sIdx + "] ON " + sTab);
                m_Vykonaj("CREATE UNIQUE INDEX [" + sIdx + "]"
                    + "    ON " + sTab
                    + "       ([Tabulka], [" + arr[1] + "], [Mod])"
                    + "    WHERE [" + arr[1] + "] IS NOT NULL");
            }
            a_lstHlasenia.Add("indexy KurierAPIEvidencia prestavane aj s Mod");
        }

        /// <summary>
        /// Prenesie CALLAZA_* stlpce z domovych tabuliek do novej evidencie.
        /// </summary>
        private void m_PrenesEvidenciu(IList<string> a_lstHlasenia, Dictionary<string, List<string>> a_dicStlpce)
        {
            // Tables missing from the column map are skipped, as are tables lacking any column
            // listed in Dodavka.c_arrCallaza.
            foreach (string sTab in c_arrTabulky)
            {
                List<string> lst;
                if (!a_dicStlpce.TryGetValue(sTab, out lst)) continue;

                bool bVsetky = true;
                foreach (string sCol in Dodavka.c_arrCallaza)
                {
                    if (!m_Obsahuje(lst, sCol)) { bVsetky = false; break; }
                }
                if (!bVsetky) continue;

                bool bKod = string.Equals(sTab, c_sResources, StringComparison.OrdinalIgnoreCase);
                // Only tables that have all CALLAZA_* columns are moved over. Moved rows get Mod
                // '' and so belong to PROD. SqlResources is keyed by Code, the others by ID.
                m_Vykonaj("INSERT INTO " + m_DbEvid() + "[KurierAPIEvidencia] "
                    + "  (Tabulka, IDRiadku, Kod, [Mod], CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma) "
                    + "SELECT '" + sTab + "'," + (bKod ? " NULL, X.[Code]," : " X.[ID], NULL,")
                    + "        N'',"
                    + "        X.CALLAZA_UID, X.CALLAZA_Verzia, X.CALLAZA_Zmena, X.CALLAZA_Suma "
                    + "  FROM " + m_Db() + "[" + sTab + "] X WITH (NOLOCK)"
                    + " WHERE X.CALLAZA_UID IS NOT NULL OR X.CALLAZA_Suma IS NOT NULL");
                // One message per table copied, even when the INSERT copied no rows.
                a_lstHlasenia.Add("evidencia prenesena z " + sTab);
            }
        }

        /// <summary>
        /// SQL typ stlpca evidencie.
        /// </summary>
        private static string m_TypStlpca(string a_sStlpec)
        {
            // Unknown names throw, so any evidence column added to the CREATE or ALTER statements
            // needs a case here.
            switch (a_sStlpec)
            {
                case "CALLAZA_UID": return "UNIQUEIDENTIFIER";
                case "CALLAZA_Verzia": return "NVARCHAR(20)";
                case "CALLAZA_Zmena": return "DATETIME";
                case "CALLAZA_Suma": return "NVARCHAR(100)";
                case "Mod": return "NVARCHAR(10)";
                default: throw new ArgumentException("Neznamy stlpec evidencie: " + a_sStlpec);
            }
        }

        /// <summary>
        /// SQL typ stlpca KurierAPIVerzie.
        /// </summary>
        private static string m_TypVerzie(string a_sStlpec)
        {
            // Unknown names throw, so every entry of c_arrVerzie needs a case here.
            switch (a_sStlpec)
            {
                case "Verzia": return "NVARCHAR(20)";
                case "Vydane": return "DATETIME";
                case "Vydal": return "NVARCHAR(100)";
                case "Popis": return "NVARCHAR(500)";
                case "Kurieri": return "NVARCHAR(254)";
                case "Skript": return "NVARCHAR(MAX)";
                case "SkriptSuma": return "NVARCHAR(100)";
                case "Mod": return "NVARCHAR(10)";
                default: throw new ArgumentException("Neznamy stlpec KurierAPIVerzie: " + a_sStlpec);
            }
        }

        /// <summary>
        /// Nazvy stlpcov jednej tabulky v databaze dokumentov.
        /// </summary>
        private List<string> m_StlpceTabulky(string a_sTab)
        {
            // Reads from the document database rather than the evidence database.
            return m_StlpceTabulky(a_sTab, false);
        }

        /// <summary>
        /// Nazvy stlpcov jednej tabulky v databaze dokumentov alebo evidencie.
        /// </summary>
        private List<string> m_StlpceTabulky(string a_sTab, bool a_bEvidencia)
        {
            // Columns are matched by table name only and returned in column_id order.
            List<string> lst = new List<string>();
            // Evaluovane v databaze tabulky
            string sSys = a_bEvidencia ? m_DbEvidSys() : m_DbSys();
            foreach (Dictionary<string, object> d in m_Dotaz(
                "SELECT c.name AS Stlpec"
                + "  FROM " + sSys + "sys.columns c"
                + "  JOIN " + sSys + "sys.tables t ON t.object_id = c.object_id"
                + " WHERE t.name = '" + a_sTab + "'"
                + " ORDER BY c.column_id"))
            {
                lst.Add(Convert.ToString(d["Stlpec"]));
            }
            return lst;
        }

        private static bool m_Obsahuje(IList<string> a_lst, string a_s)
        {
            foreach (string s in a_lst)
            {
                if (string.Equals(s, a_s, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        private bool m_JeTabulka(string a_sMeno)
        {
            return m_JeTabulka(a_sMeno, false);
        }

        /// <summary>
        /// COUNT(*) always returns one row, so the loop returns on its first pass; the final false
        /// is reached only if no row comes back.
        /// </summary>
        private bool m_JeTabulka(string a_sMeno, bool a_bEvidencia)
        {
            // Evaluovane v databaze tabulky
            string sSys = a_bEvidencia ? m_DbEvidSys() : m_DbSys();
            foreach (Dictionary<string, object> d in m_Dotaz(
                "SELECT COUNT(*) AS Je FROM " + sSys + "sys.tables WHERE name = '" + a_sMeno + "'"))
            {
                return Convert.ToInt32(d["Je"]) > 0;
            }
            return false;
        }

        /// <summary>
        /// Runs without parameters or transaction, so DDL from m_ZarucStrukturu is not part of the
        /// release transaction.
        /// </summary>
        private void m_Vykonaj(string a_sSql)
        {
            if (_con.State != ConnectionState.Open) _con.Open();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Table names in the map ignore case; a home table absent from the database is simply
        /// missing, which m_ZarucStrukturu turns into an exception.
        /// </summary>
        private Dictionary<string, List<string>> m_Stlpce()
        {
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Len domove tabulky
            string sSql = "SELECT t.name AS Tabulka, c.name AS Stlpec"
                + " FROM " + m_DbSys() + "sys.columns c"
                + " JOIN " + m_DbSys() + "sys.tables t ON t.object_id = c.object_id"
                + " WHERE t.name IN ('" + c_sKurier + "','" + c_sWebServis + "','" + c_sParameter
                + "','" + c_sScenar + "','" + c_sSekvencia + "','" + c_sChybnik + "','" + c_sResources + "')"
                // Vypocitane stlpce sa neprenasaju
                + "   AND c.is_computed = 0"
                + " ORDER BY t.name, c.column_id";
            foreach (Dictionary<string, object> d in m_Dotaz(sSql))
            {
                string sTab = Convert.ToString(d["Tabulka"]);
                string sCol = Convert.ToString(d["Stlpec"]);
                if (!dic.ContainsKey(sTab)) dic[sTab] = new List<string>();
                dic[sTab].Add(sCol);
            }
            return dic;
        }

        /// <summary>
        /// Datum poslednej vydanej verzie tohto radu.
        /// </summary>
        private DateTime? m_DatumPoslednejVerzie()
        {
            // MAX over no rows yields NULL, which is not a DateTime, so null is returned; any
            // failure, such as a missing version table, also gives null and m_Priprav then treats
            // the release as the first one.
            try
            {
                foreach (Dictionary<string, object> d in m_Dotaz(
                    "SELECT MAX(Vydane) AS Vydane FROM " + m_DbEvid() + "KurierAPIVerzie"
                    + " WHERE ISNULL([Mod], N'') = N'" + m_RezimRadu().Replace("'", "''") + "'"))
                {
                    object o = d["Vydane"];
                    if (o is DateTime) return (DateTime)o;
                }
            }
            catch
            {
                // Este nemusi existovat
            }
            return null;
        }

        /// <summary>
        /// Rows are ordered by Code for SqlResources and by ID elsewhere, which fixes record and
        /// postar order; each row then gets its evidence values merged in.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> m_Citaj(string a_sTab, string a_sWhere)
        {
            string sKluc = String.Equals(a_sTab, c_sResources, StringComparison.OrdinalIgnoreCase) ? "Code" : "ID";
            string sSql = "SELECT * FROM " + m_Db() + "[" + a_sTab + "] WITH (NOLOCK)";
            if (!String.IsNullOrEmpty(a_sWhere)) sSql += " WHERE " + a_sWhere;
            sSql += " ORDER BY [" + sKluc + "]";

            List<Dictionary<string, object>> lst = m_Dotaz(sSql);
            m_PriraEvidenciu(a_sTab, sKluc, lst);
            return lst;
        }

        /// <summary>
        /// Kazdy riadok dostane CALLAZA_UID/CALLAZA_Verzia/CALLAZA_Zmena/CALLAZA_Suma z evidencie
        /// daneho radu. Riadok bez zaznamu v evidencii ma CALLAZA_* prazdne.
        /// </summary>
        private void m_PriraEvidenciu(string a_sTab, string a_sKluc,
            List<Dictionary<string, object>> a_lst)
        {
            if (a_lst == null || a_lst.Count == 0) return;
            // Without the evidence table, rows keep whatever CALLAZA_* columns the home table has.
            if (!m_JeTabulka("KurierAPIEvidencia", true)) return;

            // SqlResources rows are paired with evidence by code, all others by row ID.
            bool bPodlaKodu = String.Equals(a_sKluc, "Code", StringComparison.OrdinalIgnoreCase);
            Dictionary<string, Dictionary<string, object>> dic =
                new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
            // SqlResources sa paruje podla kodu, ostatne podla ID riadku
            foreach (Dictionary<string, object> d in m_Dotaz(
                "SELECT IDRiadku, Kod, CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma"
                + "  FROM " + m_DbEvid() + "[KurierAPIEvidencia] WITH (NOLOCK)"
                + " WHERE Tabulka = '" + a_sTab + "'"
                + "   AND [Mod] = N'" + m_RezimRadu().Replace("'", "''") + "'"))
            {
                // Evidence rows are indexed by the text of Kod or IDRiadku; rows with an empty key
                // are not indexed.
                string sRiadok = bPodlaKodu
                    ? Dodavka.m_Text(m_Val(d, "Kod"))
                    : Dodavka.m_Text(m_Val(d, "IDRiadku"));
                if (sRiadok.Length > 0) dic[sRiadok] = d;
            }

            foreach (Dictionary<string, object> d in a_lst)
            {
                // The source row is looked up by the text of its Code or ID, so ID 15 finds the
                // evidence row whose IDRiadku text is 15.
                string sRiadok = Dodavka.m_Text(m_Val(d, bPodlaKodu ? "Code" : "ID"));
                Dictionary<string, object> oZ;
                if (dic.TryGetValue(sRiadok, out oZ))
                {
                    // The CALLAZA_* values of each read row are replaced with those from the
                    // evidence of the current rad. Any such columns in the home table itself are
                    // overwritten. A row with no evidence entry gets nulls there and is later
                    // counted as new.
                    foreach (string sCol in Dodavka.c_arrCallaza) d[sCol] = m_Val(oZ, sCol);
                }
                else
                {
                    foreach (string sCol in Dodavka.c_arrCallaza) d[sCol] = null;
                }
            }
        }

        /// <summary>
        /// Each row becomes a case-insensitive column dictionary with SQL NULL stored as null; all
        /// rows are read before the reader closes, so the connection is free for the next command.
        /// </summary>
        private List<Dictionary<string, object>> m_Dotaz(string a_sSql)
        {
            List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
            if (_con.State != ConnectionState.Open) _con.Open();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                using (IDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        Dictionary<string, object> d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < r.FieldCount; i++)
                        {
                            d[r.GetName(i)] = (r.IsDBNull(i) ? null : r.GetValue(i));
                        }
                        lst.Add(d);
                    }
                }
            }
            return lst;
        }

        /// <summary>
        /// Yields "[db].dbo." or an empty prefix for table names in the document database.
        /// </summary>
        private string m_Db()
        {
            return (_sDb.Length == 0 ? "" : "[" + _sDb + "].dbo.");
        }

        /// <summary>
        /// Predpona databazy evidencie; bez p_DbEvidencia je to databaza dokumentov.
        /// </summary>
        private string m_DbEvid()
        {
            // A trimmed p_DbEvidencia wins, then the document database, otherwise no prefix.
            string sDb = p_DbEvidencia == null ? "" : p_DbEvidencia.Trim();
            if (sDb.Length == 0) sDb = _sDb;
            return (sDb.Length == 0 ? "" : "[" + sDb + "].dbo.");
        }

        /// <summary>
        /// Predpona systemovych pohladov databazy: sys.columns sa cita z danej
        /// databazy.
        /// </summary>
        private string m_DbSys()
        {
            // Yields "[db]." so that "sys.columns" becomes "[db].sys.columns" in the document
            // database.
            return (_sDb.Length == 0 ? "" : "[" + _sDb + "].");
        }

        /// <summary>
        /// Same choice of database as m_DbEvid, but in the form used before system views.
        /// </summary>
        private string m_DbEvidSys()
        {
            string sDb = p_DbEvidencia == null ? "" : p_DbEvidencia.Trim();
            if (sDb.Length == 0) sDb = _sDb;
            return (sDb.Length == 0 ? "" : "[" + sDb + "].");
        }

        /// <summary>
        /// A missing column gives null, the same as a SQL NULL value.
        /// </summary>
        private static object m_Val(Dictionary<string, object> a_dr, string a_sCol)
        {
            object o;
            return a_dr.TryGetValue(a_sCol, out o) ? o : null;
        }

        /// <summary>
        /// Null, DBNull and unconvertible values all give 0; for example the text "12" gives 12 and
        /// "abc" gives 0.
        /// </summary>
        private static int m_Int(object a_o)
        {
            if (a_o == null || a_o == DBNull.Value) return 0;
            try { return Convert.ToInt32(a_o, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>
        /// An empty code is always skipped; otherwise the code must equal a list entry ignoring
        /// case, with no trimming of list entries.
        /// </summary>
        private bool m_JeVynechany(string a_sKod)
        {
            if (String.IsNullOrEmpty(a_sKod)) return true;
            if (p_Vynechat == null) return false;
            foreach (string s in p_Vynechat)
            {
                if (string.Equals(s, a_sKod, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Patri kurier do vydavaneho rezimu? Prazdny p_Mod = vsetky rezimy.
        /// </summary>
        private bool m_JeVRezime(string a_sMod)
        {
            // An empty p_Mod accepts every mode; otherwise trimmed modes must match ignoring case,
            // so a courier with empty Mod is rejected when p_Mod is "TEST".
            string sMy = (p_Mod == null ? "" : p_Mod).Trim();
            if (sMy.Length == 0) return true;
            return string.Equals(sMy, (a_sMod == null ? "" : a_sMod).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Linear case-insensitive search over the courier codes kept in step 1.
        /// </summary>
        private static bool m_JeZnamy(Dictionary<int, string> a_dic, string a_sKod)
        {
            foreach (KeyValuePair<int, string> k in a_dic)
            {
                if (string.Equals(k.Value, a_sKod, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Hodnota citliveho parametra sa do dodavky neprenasa, okrem hodnoty,
        /// ktora zacina "%%".
        /// </summary>
        private bool m_JeCitlivy(string a_sTab, string a_sCol, Dictionary<string, object> a_dr)
        {
            // Tyka sa len HodnParam v KurierAPIParameter
            if (!String.Equals(a_sTab, c_sParameter, StringComparison.OrdinalIgnoreCase)) return false;
            // Only HodnParam of KurierAPIParameter is checked, and only when the parameter's
            // trimmed Nazov appears in p_Citlive.
            if (!String.Equals(a_sCol, "HodnParam", StringComparison.OrdinalIgnoreCase)) return false;

            string sNazov = (Dodavka.m_Text(m_Val(a_dr, "Nazov")) ?? "").Trim();
            bool bCit = false;
            if (p_Citlive != null)
            {
                foreach (string s in p_Citlive) { if (string.Equals(s, sNazov, StringComparison.OrdinalIgnoreCase)) bCit = true; }
            }
            if (!bCit) return false;

            // A sensitive value is withheld unless it starts with "%%" after leading whitespace;
            // for example Nazov "Password" with HodnParam "  %%X" is shipped, while "abc" is
            // withheld.
            return !(Dodavka.m_Text(m_Val(a_dr, "HodnParam")) ?? "")
                .TrimStart().StartsWith("%%", StringComparison.Ordinal);
        }

        /// <summary>
        /// Adds the trimmed code as wanted but not found; an existing entry keeps its flag, so a
        /// code already found stays found.
        /// </summary>
        private static void m_ZbierKod(Dictionary<string, bool> a_dic, object a_o)
        {
            string s = Dodavka.m_Text(a_o);
            if (String.IsNullOrEmpty(s)) return;
            s = s.Trim();
            if (s.Length > 0 && !a_dic.ContainsKey(s)) a_dic[s] = false;
        }

        /// <summary>
        /// True when the value has text with at least one non-whitespace character.
        /// </summary>
        private static bool m_MaKod(object a_o)
        {
            string s = Dodavka.m_Text(a_o);
            return !String.IsNullOrEmpty(s) && s.Trim().Length > 0;
        }
        #endregion

        #region Vydanie

        /// <summary>
        /// Vyda dodavku: zapise evidenciu a verziu so skriptom, vrati XML skript.
        /// </summary>
        public string m_Vydaj(DodavkaVysledok a_res, string a_sVerzia, string a_sVydal, string a_sPopis)
        {
            // Arguments are checked first, then reported errors block the release unless
            // p_IgnorujChyby is set, and a result with nothing to release returns "" without
            // writing anything.
            if (a_res == null) throw new ArgumentNullException("a_res");
            if (String.IsNullOrEmpty(a_sVerzia)) throw new ArgumentException("Verzia dodavky musi byt zadana.", "a_sVerzia");

            if (a_res.p_Chyby.Count > 0 && !p_IgnorujChyby)
                throw new Exception("Dodavka ma " + a_res.p_Chyby.Count + " chýb a vydať sa nedá:"
                    + Environment.NewLine + String.Join(Environment.NewLine, new List<string>(a_res.p_Chyby).ToArray()));
            if (!a_res.p_JeCoVydat) return "";

            // The rad check runs before UIDs are assigned, so a mismatch leaves the result object
            // unchanged.
            m_OverRad(a_res);

            // Riadky bez UID ho dostanu teraz
            Dictionary<string, Guid> dicNoveUid = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
            foreach (DodavkaPostar oP in a_res.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    // UIDs are given out before the XML is built so the script carries them. The
                    // Guids are stored in the record objects, so a second call with the same
                    // result reuses them. Copies of one source row share one UID.
                    if (oZ.p_Uid != Guid.Empty) continue;
                    // The source identity is table plus code for SqlResources or table plus ID
                    // otherwise; for example SqlResources code "X" shipped under couriers A and B
                    // gives one key and so one Guid.
                    string sZdroj = oZ.p_Tabulka + "\x01"
                        + (string.Equals(oZ.p_Tabulka, c_sResources, StringComparison.OrdinalIgnoreCase)
                            ? oZ.p_KodZdroja : oZ.p_IdZdroja.ToString(CultureInfo.InvariantCulture));
                    Guid oUid;
                    if (!dicNoveUid.TryGetValue(sZdroj, out oUid))
                    {
                        oUid = Guid.NewGuid();
                        dicNoveUid[sZdroj] = oUid;
                    }
                    oZ.p_Uid = oUid;
                }
            }

            // XML is built before the transaction starts, so a failure here writes nothing.
            string sXml = m_DoXml(a_res, a_sVerzia, a_sVydal, a_sPopis);

            if (_con.State != ConnectionState.Open) _con.Open();
            int iVydanych = 0;
            // One timestamp is shared by all evidence rows of this release; the version row takes
            // its own DateTime.Now in m_ZapisVerziu.
            DateTime oTeraz = DateTime.Now;
            List<string> lstKurieri = new List<string>();
            using (IDbTransaction tr = _con.BeginTransaction())
            {
                try
                {
                    foreach (DodavkaPostar oP in a_res.p_Postari)
                    {
                        // Courier codes in postar order, including "*" and "?" groups.
                        if (!lstKurieri.Contains(oP.p_Kurier)) lstKurieri.Add(oP.p_Kurier);
                        foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                        {
                            // Every record of every postar goes through m_Zapis, whatever its
                            // p_Ide; the UPDATE there leaves rows with an unchanged checksum as
                            // they are.
                            m_Zapis(tr, oZ, a_sVerzia, oTeraz);
                            iVydanych++;
                        }
                    }

                    // The list is wrapped as ";A;B;" so a search for ";A;" matches a whole courier
                    // code.
                    string sKurieri = ";" + String.Join(";", lstKurieri.ToArray()) + ";";
                    m_ZapisVerziu(tr, a_sVerzia, a_sVydal, a_sPopis, sKurieri, sXml);
                    tr.Commit();
                }
                catch
                {
                    // A failing rollback is ignored so the original exception is the one rethrown.
                    try { tr.Rollback(); }
                    catch { /* chyba je uz v hlave */ }
                    throw;
                }
            }
            return sXml;
        }

        #endregion

        /// <summary>
        /// Kurieri v dodavke musia patrit k vybranemu radu (podla Mod).
        /// </summary>
        private void m_OverRad(DodavkaVysledok a_res)
        {
            // Only courier records are checked, by the Mod value carried in p_Hodnoty; a missing
            // Mod counts as empty, which means PROD.
            string sRad = m_RezimRadu();
            List<string> lst = new List<string>();
            foreach (DodavkaPostar oP in a_res.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    if (!String.Equals(oZ.p_Tabulka, c_sKurier, StringComparison.OrdinalIgnoreCase)) continue;
                    string sMod;
                    if (!oZ.p_Hodnoty.TryGetValue("Mod", out sMod)) sMod = "";
                    sMod = (sMod ?? "").Trim();
                    // A record passes when its TEST-ness equals the rad's; for example rad PROD
                    // with Mod "TEST" fails, while any Mod other than TEST passes on PROD.
                    if (string.Equals(sMod, c_sRadTest, StringComparison.OrdinalIgnoreCase)
                        == (sRad == c_sRadTest)) continue;

                    string sVyn = oP.p_Kurier + " (Mod = " + (sMod.Length == 0 ? "prazdne" : sMod) + ")";
                    if (!lst.Contains(sVyn)) lst.Add(sVyn);
                }
            }
            if (lst.Count == 0) return;
            throw new Exception("Vybrany rad je " + (sRad.Length == 0 ? "PROD" : sRad) + ", ale dodavka nesie postarov z opacneho radu: "
                + String.Join(", ", lst.ToArray()) + "." + Environment.NewLine + Environment.NewLine
                + "Vydat sa to NEDA - u zakaznika by to zmazalo vetvu, ktoru mu dodavka nevrati." + Environment.NewLine
                + "Bud prepni rad v okne vydania, alebo zdrojovu databazu:"
                + " PROD rad sa vydava z produkcnej kopie, TEST z DF_Common.");
        }

        private void m_Zapis(IDbTransaction a_tr, DodavkaZaznam a_z, string a_sVerzia, DateTime a_dt)
        {
            // Evidencia sa aktualizuje len pri zmenenej sume, chybajuci riadok sa doplni
            bool bKod = string.Equals(a_z.p_Tabulka, c_sResources, StringComparison.OrdinalIgnoreCase);
            string sTab = m_DbEvid() + "[KurierAPIEvidencia]";
            string sKde = " WHERE Tabulka = @tab AND [Mod] = @mod AND " + (bKod ? "Kod = @kod" : "IDRiadku = @id");
            string sSql = "UPDATE " + sTab + "   SET CALLAZA_UID = @uid, CALLAZA_Verzia = @ver,"
                + "       CALLAZA_Zmena = @dt, CALLAZA_Suma = @suma"
                + sKde + "   AND (CALLAZA_Suma IS NULL OR"
                + "        (CALLAZA_Suma <> @suma AND CALLAZA_Suma <> @suma2));"
                + " IF @@ROWCOUNT = 0 AND NOT EXISTS (SELECT 1 FROM " + sTab + sKde + ")"
                + "   INSERT INTO " + sTab + "     (Tabulka, IDRiadku, Kod, [Mod], CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma)"
                + "   VALUES (@tab, @id, @kod, @mod, @uid, @ver, @dt, @suma);";

            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.Transaction = a_tr;
                cmd.CommandText = sSql;
                m_Par(cmd, "@tab", a_z.p_Tabulka);
                // Exactly one of @id and @kod is set, matching the filtered unique index for that
                // kind of row.
                m_Par(cmd, "@id", bKod ? null : (object)a_z.p_IdZdroja);
                m_Par(cmd, "@kod", bKod ? a_z.p_KodZdroja : null);
                m_Par(cmd, "@mod", m_RezimRadu());
                // Evidence keeps the base UID, not the rad-derived one written into the XML.
                m_Par(cmd, "@uid", a_z.p_Uid);
                m_Par(cmd, "@ver", a_sVerzia);
                m_Par(cmd, "@dt", a_dt);
                m_Par(cmd, "@suma", a_z.p_Suma);
                m_Par(cmd, "@suma2", Dodavka.m_Sucet(a_z, 2));
                cmd.ExecuteNonQuery();
            }
        }

        #region Verzie

        public List<VydanaVerzia> m_Verzie()
        {
            List<VydanaVerzia> lst = new List<VydanaVerzia>();
            // Without a version table the list is empty rather than an error.
            if (!m_JeTabulka(c_sVerzie, true)) return lst;

            // Tables lacking ID or Mod are read with constant 0 or '' instead; only a flag for the
            // script is loaded, not the script itself, newest release first.
            List<Dictionary<string, object>> lstVsetky = m_Dotaz(
                "SELECT " + (m_Obsahuje(m_StlpceTabulky(c_sVerzie, true), "ID") ? "ID" : "0 AS ID")
                + "     , Verzia, Vydane, Vydal, Popis, Kurieri, SkriptSuma,"
                + "       CASE WHEN Skript IS NULL THEN 0 ELSE 1 END AS MaSkript,"
                + (m_Obsahuje(m_StlpceTabulky(c_sVerzie, true), "Mod") ? "       ISNULL([Mod], N'') AS [Mod]" : "       N'' AS [Mod]")
                + "  FROM " + m_DbEvid() + "[KurierAPIVerzie] ORDER BY Vydane DESC");
            foreach (Dictionary<string, object> d in lstVsetky)
            {
                VydanaVerzia oV = new VydanaVerzia();
                oV.p_Id = m_Int(m_Val(d, "ID"));
                oV.p_Verzia = Dodavka.m_Text(m_Val(d, "Verzia"));
                oV.p_Vydal = Dodavka.m_Text(m_Val(d, "Vydal"));
                oV.p_Popis = Dodavka.m_Text(m_Val(d, "Popis"));
                oV.p_Kurieri = Dodavka.m_Text(m_Val(d, "Kurieri"));
                oV.p_Suma = Dodavka.m_Text(m_Val(d, "SkriptSuma"));
                oV.p_MaSkript = m_Int(m_Val(d, "MaSkript")) > 0;
                oV.p_Mod = Dodavka.m_Text(m_Val(d, "Mod"));
                object o = m_Val(d, "Vydane");
                if (o is DateTime) oV.p_Vydane = (DateTime)o;
                lst.Add(oV);
            }
            return lst;
        }

        /// <summary>
        /// Ulozeny skript verzie pre aktualny rad.
        /// </summary>
        public string m_Skript(string a_sVerzia)
        {
            // The rad comes from p_Rad through m_RezimRadu.
            return m_Skript(a_sVerzia, m_RezimRadu());
        }

        /// <summary>
        /// Ulozeny skript verzie pre dany rad, overeny proti ulozenemu suctu.
        /// </summary>
        public string m_Skript(string a_sVerzia, string a_sRad)
        {
            if (String.IsNullOrEmpty(a_sVerzia)) throw new ArgumentException("Verzia musi byt zadana.", "a_sVerzia");

            // Any rad other than TEST means PROD, stored as empty Mod.
            string sRad = String.Equals((a_sRad ?? "").Trim(), c_sRadTest, StringComparison.OrdinalIgnoreCase) ? c_sRadTest : "";
            // Without a Mod column the filter is skipped, so the first row with this version is
            // used, whatever its rad.
            bool bMod = m_Obsahuje(m_StlpceTabulky(c_sVerzie, true), "Mod");
            foreach (Dictionary<string, object> d in m_Dotaz(
                    "SELECT Skript, SkriptSuma FROM " + m_DbEvid() + "[KurierAPIVerzie]"
                    + " WHERE Verzia = '" + a_sVerzia.Replace("'", "''") + "'"
                    + (bMod ? "   AND ISNULL([Mod], N'') = N'" + sRad.Replace("'", "''") + "'" : "")))
            {
                string sXml = Dodavka.m_Text(m_Val(d, "Skript"));
                string sSuma = Dodavka.m_Text(m_Val(d, "SkriptSuma"));
                // An empty script throws; a stored checksum must match one of the two forms of
                // m_Sucet over the one-entry "Skript" dictionary that m_ZapisVerziu stored, and an
                // empty stored checksum skips the check.
                if (String.IsNullOrEmpty(sXml)) throw new Exception("Verzia " + a_sVerzia + " skript ulozeny nema.");
                if (!String.IsNullOrEmpty(sSuma)
                    && !String.Equals(sSuma, Dodavka.m_Sucet(new Dictionary<string, string>() { { "Skript", sXml } }), StringComparison.Ordinal)
                    && !String.Equals(sSuma, Dodavka.m_Sucet(new Dictionary<string, string>() { { "Skript", sXml } }, 2), StringComparison.Ordinal))
                    throw new Exception("Skript verzie " + a_sVerzia + " nesedi s ulozenym suctom - niekto ho upravil.");
                return sXml;
            }
            // Reached only when no version row matched the version and rad.
            throw new Exception("Verzia " + a_sVerzia + " v KurierAPIVerzie nie je.");
        }

        public VysledokRozdielu m_Rozdiel(DodavkaVysledok a_res, string a_sVerzia)
        {
            // The rad comes from p_Rad, the same as in m_DoXml.
            return m_Rozdiel(a_res, a_sVerzia, m_RezimRadu());
        }

        /// <summary>
        /// Porovnanie s vydanou verziou. Primarny kluc je UID, textovy kluc
        /// ide na riadky, ktore ho nemaju.
        /// </summary>
        public VysledokRozdielu m_Rozdiel(DodavkaVysledok a_res, string a_sVerzia, string a_sRad)
        {
            if (a_res == null) throw new ArgumentNullException("a_res");
            VysledokRozdielu oRoz = new VysledokRozdielu();
            oRoz.p_Verzia = a_sVerzia;

            // Loads the script released for that rad; a script that does not parse throws with its
            // read errors.
            Balik oVydany = DodavkaXml.m_Nacitaj(m_Skript(a_sVerzia, a_sRad));
            if (!oVydany.p_JeDobra)
                throw new Exception("Vydanú verziu " + a_sVerzia + " sa nepodarilo prečítať: "
                    + String.Join("; ", new List<string>(oVydany.p_Chyby).ToArray()));

            // Released records are indexed by UID as written in the XML and by text key;
            // dicKlucOstat maps a UID to its text key so a UID match can also retire the text
            // entry, and later duplicates overwrite earlier ones.
            Dictionary<string, DodavkaZaznam> dicUid = new Dictionary<string, DodavkaZaznam>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, DodavkaZaznam> dicKluc = new Dictionary<string, DodavkaZaznam>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> dicKurier = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> dicKlucOstat = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (BalikPostar oP in oVydany.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    string sKluc = m_KlucRozdielu(oP.p_Kurier, oZ);
                    if (oZ.p_Uid != Guid.Empty)
                    {
                        dicUid[oZ.p_Uid.ToString()] = oZ;
                        dicKlucOstat[oZ.p_Uid.ToString()] = sKluc;
                    }
                    dicKluc[sKluc] = oZ;
                    dicKurier[sKluc] = oP.p_Kurier;
                }
            }

            // The released script holds each row's UID as derived for its rad (see m_DoXml).
            string sRadUid = String.Equals((a_sRad ?? "").Trim(), c_sRadTest, StringComparison.OrdinalIgnoreCase) ? c_sRadTest : "";
            foreach (DodavkaPostar oP in a_res.p_Postari)
            {
                foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                {
                    string sKluc = m_KlucRozdielu(oP.p_Kurier, oZ);
                    // The current UID is derived with the rad given here, the same way m_DoXml
                    // derived it, so it can match the UID stored in the XML.
                    string sUidZ = m_UidPreRad(oZ.p_Uid, m_JeSpolocny(oZ) ? "" : sRadUid).ToString();
                    DodavkaZaznam oP2 = null;
                    // A UID match is tried first and the text key only as fallback; records
                    // without a UID are matched by text key alone.
                    if (oZ.p_Uid != Guid.Empty) dicUid.TryGetValue(sUidZ, out oP2);
                    if (oP2 == null) dicKluc.TryGetValue(sKluc, out oP2);

                    RozdielZaznam oPol = new RozdielZaznam();
                    oPol.p_Kurier = oP.p_Kurier;
                    oPol.p_Tabulka = oZ.p_Tabulka;
                    oPol.p_Kluc = oZ.p_Kluc;
                    oPol.p_KlucRodica = oZ.p_KlucRodica;
                    // No match gives Novy; equal checksums give Zhodny, otherwise Zmeneny; only
                    // the current checksum form is compared here.
                    oPol.p_Stav = oP2 == null ? StavRozdielu.Novy
                        : (String.Equals(oP2.p_Suma, oZ.p_Suma, StringComparison.Ordinal)
                            ? StavRozdielu.Zhodny : StavRozdielu.Zmeneny);
                    oRoz.p_Zaznamy.Add(oPol);

                    // Matched entries are removed by UID and by text key, so a row whose key
                    // changed under the same UID is not later reported as removed.
                    if (oZ.p_Uid != Guid.Empty)
                    {
                        string sUid;
                        if (dicKlucOstat.TryGetValue(sUidZ, out sUid)) dicKluc.Remove(sUid);
                        dicUid.Remove(sUidZ);
                    }
                    dicKluc.Remove(sKluc);
                }
            }

            // Whatever is left in dicKluc was released but has no current counterpart and is
            // reported as removed.
            foreach (KeyValuePair<string, DodavkaZaznam> oK in dicKluc)
            {
                string sKurier;
                if (!dicKurier.TryGetValue(oK.Key, out sKurier)) sKurier = "";
                RozdielZaznam oPol = new RozdielZaznam();
                oPol.p_Stav = StavRozdielu.Odstraneny;
                oPol.p_Kurier = sKurier;
                oPol.p_Tabulka = oK.Value.p_Tabulka;
                oPol.p_Kluc = oK.Value.p_Kluc;
                oPol.p_KlucRodica = oK.Value.p_KlucRodica;
                oRoz.p_Zaznamy.Add(oPol);
            }
            return oRoz;
        }

        private static string m_KlucRozdielu(string a_sKurier, DodavkaZaznam a_z)
        {
            // Order is courier, table, key, parent key, used only to index this comparison.
            return a_sKurier + "\x01" + a_z.p_Tabulka + "\x01" + a_z.p_Kluc + "\x01" + a_z.p_KlucRodica;
        }

        private void m_ZapisVerziu(IDbTransaction a_tr, string a_sVerzia, string a_sVydal, string a_sPopis,
            string a_sKurieri, string a_sXml)
        {
            // Sucet skriptu sa uklada spolu s nim
            string sSucet = "";
            if (!String.IsNullOrEmpty(a_sXml))
            {
                sSucet = Dodavka.m_Sucet(new Dictionary<string, string>() { { "Skript", a_sXml } });
            }

            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.Transaction = a_tr;
                // The unique key on (Verzia, Mod) makes a repeated version on the same rad fail
                // here, which rolls back the whole release in m_Vydaj.
                cmd.CommandText = "INSERT INTO " + m_DbEvid() + "KurierAPIVerzie (Verzia, Vydane, Vydal, Popis, Kurieri, Skript, SkriptSuma, [Mod])"
                    + " VALUES (@ver, @dt, @kto, @popis, @kur, @skript, @suma, @mod)";
                m_Par(cmd, "@ver", a_sVerzia);
                m_Par(cmd, "@dt", DateTime.Now);
                m_Par(cmd, "@kto", a_sVydal);
                m_Par(cmd, "@popis", a_sPopis);
                m_Par(cmd, "@kur", a_sKurieri);
                m_Par(cmd, "@skript", a_sXml);
                m_Par(cmd, "@suma", sSucet);
                // Rezim, za ktory sa vydalo
                m_Par(cmd, "@mod", m_RezimRadu());
                cmd.ExecuteNonQuery();
            }
        }

        private static void m_Par(IDbCommand a_cmd, string a_sMeno, object a_oHodnota)
        {
            IDbDataParameter p = a_cmd.CreateParameter();
            p.ParameterName = a_sMeno;
            // Null becomes DBNull so the column is written as SQL NULL.
            p.Value = (a_oHodnota == null ? (object)DBNull.Value : a_oHodnota);
            a_cmd.Parameters.Add(p);
        }
        #endregion

        /// <summary>
        /// Renders the result without touching the database; records without a UID get no uid
        /// attribute.
        /// </summary>
        public string m_DoXml(DodavkaVysledok a_res, string a_sVerzia, string a_sVydal, string a_sPopis)
        {
            if (a_res == null) throw new ArgumentNullException("a_res");
            StringBuilder sb = new StringBuilder();
            // The declaration is written by hand and the writer's own is omitted, since an
            // XmlWriter over a StringBuilder would declare utf-16.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append(Environment.NewLine);

            XmlWriterSettings oNast = new XmlWriterSettings();
            oNast.Indent = true;
            oNast.IndentChars = "  ";
            oNast.OmitXmlDeclaration = true;

            using (XmlWriter w = XmlWriter.Create(sb, oNast))
            {
                w.WriteStartElement("KurierApiDodavka");
                w.WriteAttributeString("verzia", a_sVerzia ?? "");
                // Local time at rendering, formatted with invariant culture to seconds.
                w.WriteAttributeString("vydane", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss",
                    CultureInfo.InvariantCulture));
                w.WriteAttributeString("vydal", a_sVydal ?? "");
                // Verzia algoritmu suctu
                w.WriteAttributeString("sucet", 3.ToString(CultureInfo.InvariantCulture));

                if (!String.IsNullOrEmpty(a_sPopis)) w.WriteElementString("Popis", a_sPopis);

                foreach (DodavkaPostar oP in a_res.p_Postari)
                {
                    w.WriteStartElement("Postar");
                    w.WriteAttributeString("kurier", oP.p_Kurier);
                    foreach (DodavkaZaznam oZ in oP.p_Zaznamy)
                    {
                        w.WriteStartElement("Zaznam");
                        w.WriteAttributeString("tabulka", oZ.p_Tabulka);
                        w.WriteAttributeString("kluc", oZ.p_Kluc ?? "");
                        // Optional attributes are written only when set: keys when non-empty, IDs
                        // only when greater than 0.
                        if (!String.IsNullOrEmpty(oZ.p_KlucRodica)) w.WriteAttributeString("rodic", oZ.p_KlucRodica);
                        if (!String.IsNullOrEmpty(oZ.p_KlucOdkazu)) w.WriteAttributeString("odkaz", oZ.p_KlucOdkazu);
                        if (oZ.p_IdZdroja > 0) w.WriteAttributeString("id", oZ.p_IdZdroja.ToString(CultureInfo.InvariantCulture));
                        if (oZ.p_IdRodica > 0) w.WriteAttributeString("rodicId", oZ.p_IdRodica.ToString(CultureInfo.InvariantCulture));
                        if (oZ.p_IdOdkazu > 0) w.WriteAttributeString("odkazId", oZ.p_IdOdkazu.ToString(CultureInfo.InvariantCulture));
                        // Spolocne riadky maju rovnake UID na oboch radoch
                        if (oZ.p_Uid != Guid.Empty)
                            w.WriteAttributeString("uid", m_UidPreRad(oZ.p_Uid,
                                m_JeSpolocny(oZ) ? "" : m_RezimRadu()).ToString("D"));
                        w.WriteAttributeString("suma", oZ.p_Suma ?? "");
                        w.WriteAttributeString("verzia", oZ.m_Verzia(a_sVerzia));

                        // Each value becomes an H element named by column; null is marked null="1"
                        // with no content, other text goes into CDATA, so null and empty text stay
                        // distinct.
                        foreach (KeyValuePair<string, string> oPol in oZ.p_Hodnoty)
                        {
                            w.WriteStartElement("H");
                            w.WriteAttributeString("s", oPol.Key);
                            if (oPol.Value == null) w.WriteAttributeString("null", "1");
                            else w.WriteCData(oPol.Value);
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        private static readonly string[] c_arrEvidencia = new string[] { "CALLAZA_UID", "CALLAZA_Verzia", "CALLAZA_Zmena", "CALLAZA_Suma" };
        /// <summary>
        /// Columns added by ALTER to an existing version table when missing; each needs a case in
        /// m_TypVerzie.
        /// </summary>
        private static readonly string[] c_arrVerzie = new string[] { "Verzia", "Vydane", "Vydal", "Popis", "Kurieri", "Skript", "SkriptSuma", "Mod" };
        /// <summary>
        /// Home tables that must exist for m_ZarucStrukturu and that m_PrenesEvidenciu copies
        /// evidence from.
        /// </summary>
        private static readonly string[] c_arrTabulky = new string[] { "KurierAPI", "KurierAPIWebServis", "KurierAPIParameter", "KurierAPIScenar", "KurierAPISekvencia", "KurierAPIChybnik", "SqlResources" };
        /// <summary>
        /// Query codes always sought in SqlResources in step 7, shipped under "*" unless some
        /// courier already uses them.
        /// </summary>
        private static readonly string[] c_arrDotazyBezOdkazu = new string[] { "SelectScenar", "InsertApiItem", "UpdateApiItem", "SelectPocetZazApi", "SelectOrganizationSFT", "SelectOrgIdSFT", "SelectXmlFLW" };
    }
}
