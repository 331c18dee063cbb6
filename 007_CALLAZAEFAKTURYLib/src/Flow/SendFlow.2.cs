using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Efm;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Cely priebeh odoslania dokladu.
    ///
    /// Cinnost:
    ///   1. vstupne XML sa vygeneruje, alebo sa vezme subor exportovany podla ECM3,
    ///   2. nacitaju sa pravidla z @CALLAZA_FEXTSPP,
    ///   3. vstupne XML sa moze zvalidovat,
    ///   4. na XML sa aplikuju identifikatory, pravidla a prilohy,
    ///   5. vystupne XML sa zapise do vystupneho adresara,
    ///   6. v @CALLAZA_FXMLIO sa urobi zaznam,
    ///   7. vystupne XML sa zvaliduje a odosle scenarom (KurierApi).
    /// </summary>
    public class SendFlow
    {
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly IKurierApiClient _kurier;
        private readonly DbPlatform _platform;
        private readonly string _sCompanyDb;

        public SendFlow(IDbConnection a_con, SqlSourceProvider a_sql, IKurierApiClient a_kurier, DbPlatform a_platform, string a_sCompanyDb)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }

            _con = a_con;
            _sql = a_sql;
            _kurier = a_kurier;
            _platform = a_platform;
            _sCompanyDb = a_sCompanyDb ?? "";

            p_ObsahRezim = "V";
            p_ZapisovatFxmlio = true;
            p_Validovat = true;
            p_PrilohyPovolene = true;
            p_ZaloznyValidator = "SFT";
        }

        /// <summary> Adresar pre vstupne XML. Ak je prazdny, zisti sa podla p_AppServer a p_CestaOdoslanie. </summary>
        public string p_PeppolDir { get; set; }
        /// <summary> U_CALLAZA_APPS (Access, HANA, Local, Server). </summary>
        public string p_AppServer { get; set; }
        /// <summary> Scenar odoslania - @CALLAZA_FNAS.U_CALLAZA_SCR. </summary>
        public string p_Scenar { get; set; }
        /// <summary> Rezim ukladania XML do @CALLAZA_FXMLIO - @CALLAZA_FNAS.CALLAZA_FXML ('V'=Vzdy, 'F'=Fail, 'N'=Nie). </summary>
        public string p_ObsahRezim { get; set; }
        /// <summary> Ci sa ma vystup zapisat aj do @CALLAZA_FXMLIO. </summary>
        public bool p_ZapisovatFxmlio { get; set; }
        /// <summary> Ci sa smu pouzit prilohy. </summary>
        public bool p_PrilohyPovolene { get; set; }
        /// <summary> Preddefinovane nastavenie - z neho sa vyhodnocuju identifikatory dokladu. </summary>
        public Nastavenia p_Nastavenia { get; set; }
        /// <summary> Ci sa ma obsah priloh ulozit do @CALLAZA_FXMLIOATT. </summary>
        public bool p_UkladatPrilohy { get; set; }
        /// <summary> Len pripravit (validovat, zapisat XML / @CALLAZA_FXMLIO) bez odoslania. </summary>
        public bool p_LenPripravit { get; set; }

        /// <summary> Zavola sa po vygenerovani XML a pred validaciou (zapis do ECM2/ECM3). </summary>
        public Action<SendResult> p_PredValidaciou { get; set; }

        /// <summary> Ci sa validuje validacnym scenarom. </summary>
        public bool p_Validovat { get; set; }
        /// <summary> Rezim zo @CALLAZA_FNAS.U_CALLAZA_FILE: Test / Ostra. Rozhoduje, ci sa pouzije VALIDATE_{validator}_TEST. </summary>
        public string p_Mod { get; set; }
        /// <summary> Zalozny validator z @CALLAZA_FNAS.U_CALLAZA_VALIDATOR, ak pre dany validator chyba TEST verzia. </summary>
        public string p_ZaloznyValidator { get; set; }
        /// <summary> Databaza iDoc2u / KurierApi. Podla nej sa overuje, ci scenar na validaciu naozaj existuje. </summary>
        public string p_CommonDb { get; set; }

        /// <summary> true = scenar bezi na rovnakom pocitaci ako Kurier API. </summary>
        public bool p_LokalnaInstalacia { get; set; }
        /// <summary> Priznak posledneho dokladu (ExpediceEnd). </summary>
        public bool p_ExpediciaEnd { get; set; }

        /// <summary> Ci sa validuje aj vstupne XML. </summary>
        public bool p_ValidovatAjVstup { get; set; }
		
        /// <summary> Scenar na validaciu vystupneho XML, ak ho urci volajuci. </summary>
        public string p_ScenarValidacia { get; set; }

        private string m_ZapisPrilohy(XmlIoRepository a_io, string a_sCode, SqlAttachmentSource a_pril)
        {
            // pri len priprave sa prilohy do @CALLAZA_FXMLIOATT nezapisuju
            if (p_LenPripravit) { return ""; }

            if (a_pril == null || a_pril.p_Posledne == null || a_pril.p_Posledne.Count == 0) { return ""; }

            List<string> nazvy = new List<string>();
            List<string> obsahy = new List<string>();
            List<bool> aSmie = new List<bool>();

            foreach (AttachmentItem lItem in a_pril.p_Posledne)
            {
                nazvy.Add(lItem.p_FileName ?? "");
                aSmie.Add(lItem.p_Odoslana);

                // obsah sa uklada len pri zapnutom ukladani a len pre odoslane prilohy
                if (!p_UkladatPrilohy || !lItem.p_Odoslana) { obsahy.Add(null); continue; }

                try { obsahy.Add(Convert.ToBase64String(File.ReadAllBytes(lItem.p_FullPath))); }
                catch { obsahy.Add(null); }
            }

            return a_io.m_InsertPrilohy(a_sCode, nazvy, obsahy, aSmie, p_UkladatPrilohy);
        }

        /// <summary> Casy jednotlivych faz - kde odchadza cas mimo scenara. </summary>
        private static void m_Cas(SendResult a_res, string a_sCo, Stopwatch a_sw)
        {
            // Stops, records and restarts the shared stopwatch so each entry covers only the time
            // since the previous entry.
            a_sw.Stop();
            a_res.p_Casy.Add(new string[] { a_sCo, a_sw.ElapsedMilliseconds.ToString() });
            a_sw.Reset();
            a_sw.Start();
        }

        public String p_GenXml { get; set; }
        public String p_SppMarketing { get; set; }
        public String p_SppDobropis { get; set; }
        public String p_MaskaXml { get; set; }

        /// <summary>
        /// Ak je zapnute generovanie XML (@CALLAZA_FNAS.U_CALLAZA_GENXML = Y alebo T), vygeneruje XML a vrati cestu k nemu.
        /// Pri T sa generuje do podadresara pre generovane XML. Vrati null, ked sa negeneruje.
        /// SPP sa vybera podla typu dokladu: U_CALLAZA_SPPD pre dobropis (ObjType 14), inak U_CALLAZA_SPPM.
        /// </summary>
        private String m_VygenerujXml(DocumentContext a_doc, String a_sPeppolDir, SendResult a_res)
        {
            // Only "Y" and "T" after trimming, in any case, switch generation on; anything else,
            // including null, returns null and the ECM3 export is used.
            String lGenXml = (p_GenXml ?? "").Trim().ToUpperInvariant();
            if (lGenXml != "Y" && lGenXml != "T") { return null; }

            // typ dokladu je text, ale je to ciselny kod
            Int32 lIntTyp;
            // ObjType must parse as an integer because the generator and the SPP choice both work
            // with the numeric code; a non-numeric type stops the send.
            if (!Int32.TryParse((a_doc.p_ObjType ?? "").Trim(), out lIntTyp))
            {
                throw new Exception("Generovanie XML: typ dokladu '" + a_doc.p_ObjType + "' nie je cislo.");
            }
            // dobropis (14) ma vlastne SPP, ostatne doklady marketingove
            string lSpp = lIntTyp == 14 ? p_SppDobropis : p_SppMarketing;
            if (string.IsNullOrEmpty(lSpp))
            {
                throw new Exception("Generovanie XML je zapnute (U_CALLAZA_GENXML = " + lGenXml + "), ale nie je nastavene, ktorym SPP sa ma doklad typu " + lIntTyp + " generovat.");
            }

            // pri T sa XML generuje do podadresara pre generovane XML, pri Y priamo do vstupneho adresara
            String lDirKam = lGenXml == "T" ? PeppolPaths.m_GenerovanyAdresar(a_sPeppolDir) : a_sPeppolDir;

            // meno vyexportovaneho XML z ECM3 - generator sa nim riadi
            String lsExportFile = null;
            // A failed ECM3 lookup is treated like a missing record, so generation continues and
            // the name comes from the mask or the generator default.
            try { lsExportFile = m_ExportFile(a_doc); }
            catch { lsExportFile = null; }
            if (string.IsNullOrEmpty(lsExportFile)) { lsExportFile = null; }

            // ak doklad nie je v chybe a XML uz v priecinku je, nechame ho tak
            if (lsExportFile != null)
            {
                string lsUzExistuje = Path.Combine(lDirKam, lsExportFile);
                // An existing file is reused only when the document is not in error; m_JeVChybe
                // returns true on a missing status or a query failure, so those cases regenerate.
                if (File.Exists(lsUzExistuje) && !m_JeVChybe(a_doc))
                {
                    a_res.p_XmlPrevzate = true;
                    a_res.p_Varovania.Add("XML uz existuje a doklad nie je v chybovom stave - negeneruje sa znova, berie sa '" + lsExportFile + "'.");
                    return lsUzExistuje;
                }
            }

            // na HANA dostane generator vlastne spojenie, na SQL Serveri connection string
            EfmXmlGenerator lGen;
            if (_platform == DbPlatform.Hana)
            {
                // On HANA the generator gets a factory that opens a new connection per call, plus
                // the company schema; on SQL Server it gets only the connection string.
                lGen = new EfmXmlGenerator(EfmDbType.Hana, () => (System.Data.Common.DbConnection)(object)DbTovaren.m_Spojenie(_platform, _sConnectionStringPreGen), p_SppAdresar);
                lGen.DbSchema = _sCompanyDb;
            }
            else
            {
                lGen = new EfmXmlGenerator(_sConnectionStringPreGen, p_SppAdresar);
            }

            if (lsExportFile == null)
            {
                // doklad nie je v ECM3 - meno suboru sa sklada z masky @CALLAZA_FNAS.U_CALLAZA_NXML
                string lMaska = (p_MaskaXml ?? "").Trim();
                if (lMaska.Length > 0)
                {
                    string lMaskaGen = EfmMaska.m_NaGenerator(lMaska);
                    lGen.FileNamePattern = lMaskaGen;
                    a_res.p_Varovania.Add("Doklad nema zaznam v ECM3, meno suboru sa sklada z masky '" + lMaska + "'" + (lMaskaGen == lMaska ? "" : " (pre generator '" + lMaskaGen + "')") + ".");
                }
                else
                {
                    a_res.p_Varovania.Add("Doklad nema zaznam v ECM3 a maska mena vytvaraneho XML nie je nastavena (@CALLAZA_FNAS.U_CALLAZA_NXML). Pouzije sa predvolba generatora '{OADM/TaxIdNum}_{ObjAbbrev} {ODOC/DocNum}.xml' - ked ju scenar necaka, subor nenajde.");
                }
            }

            // filtre riadkov z preddefinovaneho nastavenia - prazdne U_CALLAZA_EF100R a U_CALLAZA_EF0JC znamenaju Y
            lGen.Tokens["EF100R"] = m_AnoKedPrazdne(p_Ef100R);
            lGen.Tokens["EF0JC"] = m_AnoKedPrazdne(p_Ef0Jc);
            lGen.Tokens["EFZAK"] = (p_EfZak ?? "").Trim();
            lGen.Tokens["EFSNS"] = (p_EfSns ?? "").Trim();

            EfmResult lRes = lGen.Generate(lIntTyp, a_doc.p_DocEntry, lSpp, lDirKam, lsExportFile);

            foreach (string lsVar in lRes.Warnings) { a_res.p_Varovania.Add("generovanie: " + lsVar); }

            if (!lRes.Success)
            {
                throw new Exception("Generovanie XML zlyhalo: " + string.Join("; ", new List<string>(lRes.Errors).ToArray()));
            }

            // plne prazdny element (napr. EndpointID) nesmie odist, PEPPOL taky neprijme
            m_OdstranPrazdne(lRes.FilePath, a_res);

            // doklad bez riadkov validaciou neprejde - upozornenie do logu
            m_KontrolaRiadkov(lRes.FilePath, a_res);

            return lRes.FilePath;
        }

        /// <summary>
        /// Zo XML odstrani elementy, ktore niesu vyplnene a nemaju tiez neprazdne potomky.
        /// Opakuje sa, kym je co mazat (prazdny element moze drzat len prazdny rodic). Neplatne XML necha na pokoji.
        /// </summary>
        private static void m_OdstranPrazdne(string a_sSubor, SendResult a_res)
        {
            if (string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor)) { return; }

            try
            {
                XmlDocument lDoc = new XmlDocument();
                lDoc.PreserveWhitespace = true;
                lDoc.Load(a_sSubor);

                List<string> lMazane = new List<string>();

                // cyklus je obmedzeny poctom kol - prazdny element moze drzat len prazdny rodic
                for (int lKolo = 0; lKolo < 5; lKolo++)
                {
                    List<XmlNode> lNaRemove = new List<XmlNode>();
                    XmlNodeList lUzly = lDoc.SelectNodes("//*");
                    if (lUzly == null) { break; }

                    foreach (XmlNode lUzol in lUzly)
                    {
                        // The root is never removed, even when it is empty.
                        if (object.ReferenceEquals(lUzol, lDoc.DocumentElement)) { continue; }

                        // An element with any attribute is kept even when it has no text.
                        if (lUzol.Attributes != null && lUzol.Attributes.Count > 0) { continue; }

                        bool lMaPotomka = false;
                        foreach (XmlNode lKid in lUzol.ChildNodes)
                        {
                            if (lKid.NodeType == XmlNodeType.Element) { lMaPotomka = true; break; }
                        }
                        if (lMaPotomka) { continue; }

                        if (!string.IsNullOrWhiteSpace(lUzol.InnerText)) { continue; }

                        lNaRemove.Add(lUzol);
                    }

                    if (lNaRemove.Count == 0) { break; }

                    foreach (XmlNode lU in lNaRemove)
                    {
                        if (lU.ParentNode == null) { continue; }
                        // The preceding sibling is taken before removal, since it can no longer be
                        // reached from the removed node afterwards.
                        XmlNode lPred = lU.PreviousSibling;

                        if (!lMazane.Contains(lU.Name)) { lMazane.Add(lU.Name); }
                        lU.ParentNode.RemoveChild(lU);

                        // po odobrati elementu sa odstrani aj medzera pred nim, aby neostal prazdny riadok
                        if (lPred != null && lPred.ParentNode != null
                            && (lPred.NodeType == XmlNodeType.Whitespace || lPred.NodeType == XmlNodeType.SignificantWhitespace))
                        {
                            lPred.ParentNode.RemoveChild(lPred);
                        }
                    }
                }

                // The file is saved only when something was removed; otherwise it stays exactly as
                // the generator wrote it.
                if (lMazane.Count == 0) { return; }

                lDoc.Save(a_sSubor);
                a_res.p_Varovania.Add("generovanie: odstranene prazdne elementy ("
                    + lMazane.Count.ToString(CultureInfo.InvariantCulture) + "): "
                    + string.Join(", ", lMazane.ToArray())
                    + " - PEPPOL prazdny element nepripusta.");
            }
            catch (Exception lEx)
            {
                // Any load or save error leaves the original file in place; generation still
                // continues.
                a_res.p_Varovania.Add("generovanie: prazdne elementy sa nepodarilo odstranit, pokracuje sa s povodnym XML: " + lEx.Message);
            }
        }

        /// <summary>
        /// Empty or null filter values become "Y"; anything else is passed through trimmed.
        /// </summary>
        private static string m_AnoKedPrazdne(string a_s)
        {
            string lOrez = (a_s ?? "").Trim();
            return lOrez.Length == 0 ? "Y" : lOrez;
        }

        /// <summary> Kontrola, ze vygenerovane XML nema uplne prazdne riadky. </summary>
        private void m_KontrolaRiadkov(string a_sSubor, SendResult a_res)
        {
            try
            {
                if (string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor)) { return; }

                string lsXml = File.ReadAllText(a_sSubor, Encoding.UTF8);
                // Only a plain text search for the line element names; a match anywhere in the
                // file, even in other text, counts as having lines.
                if (lsXml.IndexOf("InvoiceLine", StringComparison.Ordinal) >= 0
                    || lsXml.IndexOf("CreditNoteLine", StringComparison.Ordinal) >= 0)
                {
                    return;
                }

                a_res.p_Varovania.Add("VYGENEROVANE XML NEMA ANI JEDEN RIADOK - taky doklad validaciou neprejde. Riadky vyhadzuju filtre @CALLAZA_FNAS: U_CALLAZA_EF0JC = '" + p_Ef0Jc + "' (riadky s nulovou jednotkovou cenou), U_CALLAZA_EF100R = '" + p_Ef100R + "' (riadky so 100 % zlavou). Ked ich ma doklad vsetky, zostane prazdny.");
            }
            catch
            {
                // kontrola je len informativna
            }
        }

        /// <summary> Je doklad v chybovom stave podla ECM3 (E / R, alebo bez stavu)? </summary>
        private bool m_JeVChybe(DocumentContext a_doc)
        {
            try
            {
                string lsSql = _sql.m_GetSelect("SelectEcmStav", m_DicDokladu(a_doc));
                using (IDbCommand lCmd = _con.CreateCommand())
                {
                    lCmd.CommandText = lsSql;
                    lCmd.CommandTimeout = 15;
                    object lVal = lCmd.ExecuteScalar();
                    // No status counts as an error, so the XML gets regenerated.
                    if (lVal == null || lVal == DBNull.Value) { return true; }
                    string lStav = Convert.ToString(lVal).Trim();
                    return lStav.Equals("E", StringComparison.OrdinalIgnoreCase)
                        || lStav.Equals("R", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch { return true; }
        }

        public String _sConnectionStringPreGen { get; set; }

        /// <summary> Adresar s definiciami SPP pre generator. </summary>
        public string p_SppAdresar { get; set; }

        /// <summary> Cesta z preddefinovaneho nastavenia pre urcenie vstupneho adresara. </summary>
        public string p_CestaOdoslanie { get; set; }
        public string p_Ef100R { get; set; }
        public string p_Ef0Jc { get; set; }
        public string p_EfZak { get; set; }
        public string p_EfSns { get; set; }

        /// <summary>
        /// Prevezme z uz nacitaneho preddefinovaneho nastavenia parametre generovania XML,
        /// connection string pre generator a adresar SPP.
        /// </summary>
        public void m_PrevezmiGenerovanie(Nastavenia a_nas, string a_sConnectionString, string a_sSppAdresar)
        {
            if (a_nas == null) { return; }

            p_GenXml = a_nas.p_GenXml;
            p_SppMarketing = a_nas.p_SppMarketing;
            p_SppDobropis = a_nas.p_SppDobropis;
            p_MaskaXml = a_nas.p_MaskaXml;
            p_Ef100R = a_nas.p_Ef100R;
            p_Ef0Jc = a_nas.p_Ef0Jc;
            p_EfZak = a_nas.p_EfZak;
            p_EfSns = a_nas.p_EfSns;
            p_CestaOdoslanie = a_nas.p_CestaOdoslanie;

            _sConnectionStringPreGen = a_sConnectionString;
            p_SppAdresar = SppAdresar.m_Najdi(a_sSppAdresar);
        }

        public SendResult m_Send(DocumentContext a_doc)
        {
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }

            SendResult lRes = new SendResult();
            Stopwatch lSw = Stopwatch.StartNew();
            Stopwatch lSwCelok = Stopwatch.StartNew();

            // vstupny adresar - ak nie je zadany, zisti sa podla platformy a nastavenia
            string lsPeppolDir = string.IsNullOrEmpty(p_PeppolDir)
                ? PeppolPaths.m_VstupnyAdresar(_con, _sql, _sCompanyDb, p_AppServer, p_CestaOdoslanie)
                : p_PeppolDir;

            // XML sa generuje este pred nacitanim pravidiel
            string lsVygenerovane = m_VygenerujXml(a_doc, lsPeppolDir, lRes);
            // Once XML is generated, the input directory becomes the folder of the generated file,
            // so with GENXML = T every later step reads from the subfolder for generated XML and
            // not from p_PeppolDir.
            if (lsVygenerovane != null) { lsPeppolDir = Path.GetDirectoryName(lsVygenerovane); lRes.p_VygenerovaneXml = lsVygenerovane; m_Cas(lRes, "generovanie XML", lSw);

                // zapis do ECM2/ECM3 ide hned po generovani
                if (p_PredValidaciou != null)
                {
                    try { p_PredValidaciou(lRes); m_Cas(lRes, "zapis do ECM2/ECM3", lSw); }
                    catch (Exception lEx) { lRes.p_Varovania.Add("Zapis do ECM2/ECM3 po generovani sa nepodaril: " + lEx.Message); }
                }
            }

            // A generated file keeps its own name; otherwise the name comes from ECM3, and an
            // empty name stops the send before any rule is loaded.
            string lsFile = lsVygenerovane != null ? Path.GetFileName(lsVygenerovane) : m_ExportFile(a_doc);
            if (string.IsNullOrEmpty(lsFile))
            {
                throw new Exception("K dokladu " + a_doc.p_ObjType + "/" + a_doc.p_DocEntry + " nie je v ECM3 ziadny exportovany subor (LogType 'R').");
            }

            // podrobnosti o zdroji XML - len do logu
            try { lRes.p_Zdroj = m_ZdrojXml(a_doc); }
            catch (Exception lEx) { lRes.p_Varovania.Add("Podrobnosti o zdroji XML sa nepodarilo precitat: " + lEx.Message + "   (len do logu, na odoslanie to vplyv nema)"); }

            string lsCestaVstup = Path.Combine(lsPeppolDir, lsFile);
            if (!File.Exists(lsCestaVstup))
            {
                throw new Exception("XML subor sa na disku nenasiel: " + lsCestaVstup);
            }
            lRes.p_CestaVstup = lsCestaVstup;

            string lsXmlIn = File.ReadAllText(lsCestaVstup, Encoding.UTF8);

            // ---- pravidla z @CALLAZA_FEXTSPP ----
            FextsppRepository lFext = new FextsppRepository(_con, _sql, _sCompanyDb);
            lFext.m_FillKeys(a_doc);
            IList<OverrideRuleSet> lSady = lFext.m_Load(a_doc);
            m_Cas(lRes, "nacitanie pravidiel", lSw);

            // ---- validacia VSTUPNEHO XML ----
            if (p_ValidovatAjVstup && _kurier != null)
            {
                string lsValidator = m_VyberValidator(a_doc);
                if (!string.IsNullOrEmpty(lsValidator))
                {
                    m_Validuj(a_doc, lsPeppolDir, null, lRes, lsValidator, true);
                    m_Cas(lRes, "validacia vstupu (" + lsValidator + ")", lSw);
                }
            }

            // ---- resolver hodnot ----
            SqlValueResolver lResolver = new SqlValueResolver(_con, _sql, a_doc, _sCompanyDb);
            lResolver.p_Doplnky = SqlValueResolver.m_Prepinace(p_Ef0Jc, p_Ef100R, p_EfZak, p_EfSns);
            OverrideApplier lApplier = new OverrideApplier(lResolver, new UblSequence());

            // prilohy dokladu
            SqlAttachmentSource lPril = new SqlAttachmentSource(_con, _sql, a_doc, _sCompanyDb, lsCestaVstup);
            lPril.p_PrilohyPovolene = p_PrilohyPovolene;

            // ---- identifikatory dokladu (@CALLAZA_FNAS.U_CALLAZA_IDENTIFIER) ----
            IList<IdentifikatorNalez> lIdNalezy = null;
            string lsKorenXml = null;
            if (p_Nastavenia != null)
            {
                // Identifiers are evaluated only with p_Nastavenia set; their rule set is put
                // before the @CALLAZA_FEXTSPP sets so it is applied first.
                lIdNalezy = Identifikatory.m_Vyhodnot(p_Nastavenia, lResolver);
                // The root name decides which identifier targets apply; unreadable XML falls back
                // to "Invoice".
                lsKorenXml = m_KorenXml(lsXmlIn);
                OverrideRuleSet lIdSada = Identifikatory.m_Sada(lIdNalezy, lsKorenXml);
                if (lIdSada != null)
                {
                    // identifikatory idu pred pravidla z @CALLAZA_FEXTSPP
                    List<OverrideRuleSet> lVsetky = new List<OverrideRuleSet>();
                    lVsetky.Add(lIdSada);
                    lVsetky.AddRange(lSady);
                    lSady = lVsetky;
                }
            }

            // ---- aplikacia pravidiel + priloh ----
            OverrideResult lOvr = lApplier.m_Apply(lsXmlIn, lSady, lPril);
            m_Cas(lRes, "pravidla a prilohy (" + lOvr.p_Changes.Count + " zmien)", lSw);

            // do logu identifikatory, ktore sa skutocne dostali do XML
            if (lIdNalezy != null)
            {
                List<string> lCiele = new List<string>();
                foreach (OverrideChange lVcZm in lOvr.p_Changes) { if (!string.IsNullOrEmpty(lVcZm.p_Target)) { lCiele.Add(lVcZm.p_Target); } }
                string lsIdLog = Identifikatory.m_DoLogu(lIdNalezy, lsKorenXml, lCiele);
                if (lsIdLog.Length > 0) { lRes.p_Identifikatory = lsIdLog; }
            }

            foreach (OverrideChange ch in lOvr.p_Changes) { lRes.p_Zmeny.Add(ch); }
            foreach (string w in lOvr.p_Warnings) { lRes.p_Varovania.Add(w); }
            foreach (string w in lResolver.p_Warnings) { lRes.p_Varovania.Add(w); }
            lRes.p_Sady = lOvr.m_StampsText();

            // ---- vystupny XML ----
            string lsDirOut = PeppolPaths.m_VystupnyAdresar(lsPeppolDir);
            if (!Directory.Exists(lsDirOut)) { Directory.CreateDirectory(lsDirOut); }

            string lsCestaVystup = Path.Combine(lsDirOut, lsFile);
            // Written as UTF-8 without BOM; the input was read as UTF-8 with File.ReadAllText.
            File.WriteAllText(lsCestaVystup, lOvr.p_Xml, new UTF8Encoding(false));
            lRes.p_CestaVystup = lsCestaVystup;
            // Size is characters divided by 1024 using integer division, e.g. 3000 characters
            // shows 2 kB.
            m_Cas(lRes, "zapis vystupneho XML (" + (lOvr.p_Xml == null ? 0 : lOvr.p_Xml.Length / 1024) + " kB)", lSw);

            // zaznam v @CALLAZA_FXMLIO sa zapise aj pri vypnutom zapise, ak XML generujeme sami - scenar z neho berie meno suboru
            bool lExportovanyDoEcm3 = !string.IsNullOrEmpty(lsVygenerovane);

            // The record is written whenever we generated the XML ourselves, even with
            // p_ZapisovatFxmlio off, because the scenario takes the file name from it; in that
            // case content mode is forced to "N".
            bool lZapis = p_ZapisovatFxmlio || lExportovanyDoEcm3;
            XmlIoRepository lIo = null;
            if (lZapis)
            {
            lIo = new XmlIoRepository(_con, _sql, _platform, _sCompanyDb);
            if (p_ZapisovatFxmlio) { lIo.p_ObsahRezim = p_ObsahRezim; }
            else
            {
                // obsah sa neuklada - len zaznam, z ktoreho scenar berie meno suboru
                lIo.p_ObsahRezim = "N";
                lRes.p_Varovania.Add("Zapis do @CALLAZA_FXMLIO je vypnuty, ale XML generujeme sami - riadok sa zapisal aj tak, lebo scenar z neho berie meno suboru. Obsah XML sa neulozil.");
            }

            XmlIoRecord lRec = new XmlIoRecord();
            lRec.p_Smer = "O";
            lRec.p_ObjType = a_doc.p_ObjType;
            lRec.p_DocEntry = a_doc.p_DocEntry;
            lRec.p_DocNum = a_doc.p_DocNum;
            lRec.p_CardCode = a_doc.p_CardCode;
            lRec.p_Postman = a_doc.p_Postman;
            lRec.p_Stav = "N";
            lRec.p_PathIn = lsCestaVstup;
            lRec.p_PathOut = lsCestaVystup;
            lRec.p_XmlIn = lsXmlIn;
            lRec.p_XmlOut = lOvr.p_Xml;
            lRec.p_Sady = lRes.p_Sady;
            lRec.p_PocetZmien = lOvr.p_Changes.Count;
            lRec.p_Zmeny = m_ZmenyText(lOvr);
            lRec.p_Varovania = m_VarovaniaText(lRes);
            lRec.p_PocetPriloh = lPril.p_PocetPriloh;
            lRec.p_PrilohyKb = lPril.p_VelkostKb;

            // lIo is only created inside this block, so it stays null when nothing is written, and
            // the later SetValidation and SetSent/SetError calls are then skipped.
            lRes.p_XmlIoCode = lIo.m_Insert(lRec);

            string lsParErr = lIo.m_SetPartner(lRes.p_XmlIoCode, a_doc.p_CardCode, a_doc.p_CardName);
            if (!string.IsNullOrEmpty(lsParErr)) { lRes.p_Varovania.Add(lsParErr); }

            // prilohy do @CALLAZA_FXMLIOATT len pri zapnutom zapise do @CALLAZA_FXMLIO
            if (p_ZapisovatFxmlio)
            {
                string lsPrilErr = m_ZapisPrilohy(lIo, lRes.p_XmlIoCode, lPril);
                if (!string.IsNullOrEmpty(lsPrilErr)) { lRes.p_Varovania.Add(lsPrilErr); }
            }

                m_Cas(lRes, "zapis do @CALLAZA_FXMLIO", lSw);
            }

            // p_PredValidaciou can run twice for generated XML, once right after generation and
            // again here after the output file and record exist; both calls catch their own
            // failures and only add a warning.
            if (lExportovanyDoEcm3)
            {
                if (p_PredValidaciou != null)
                {
                    try { p_PredValidaciou(lRes); }
                    catch (Exception lEx) { lRes.p_Varovania.Add("Zapis do ECM2/ECM3 pred validaciou sa nepodaril: " + lEx.Message); }
                    m_Cas(lRes, "zapis do ECM2/ECM3", lSw);
                }
            }

            // ---- KONTROLA MENA SUBORU - meno v ECM3 musi byt to, co sme zapisali, inak scenar subor nenajde ----
            try
            {
                // The ECM3 name is read again after the write to ECM2/ECM3, since the scenario
                // looks up the file in the output directory by that name and a mismatch means it
                // will not find what was written.
                string lsExpFile = m_ExportFile(a_doc);
                if (string.IsNullOrEmpty(lsExpFile))
                {
                    lRes.p_Varovania.Add("V ECM3 nie je meno suboru, takze scenar si subor nenajde. Zapisali sme '" + lsFile + "'. Skontroluj zapis do ECM2/ECM3 vyssie v logu a ci je nasadeny SELECTFAKTURA_meno_z_LOGDATA_v1.sql.");
                }
                else if (!string.Equals(lsExpFile.Trim(), lsFile, StringComparison.OrdinalIgnoreCase))
                {
                    lRes.p_Varovania.Add("MENA SA NEZHODUJU: scenar bude hladat '" + lsExpFile.Trim() + "', my sme zapisali '" + lsFile + "'. Takto skoncil doklad 203/268 na E00006.");
                }
                else if (!File.Exists(Path.Combine(lsDirOut, lsExpFile.Trim())))
                {
                    lRes.p_Varovania.Add("Scenar bude hladat '" + lsExpFile.Trim() + "' v adresari " + lsDirOut + ", ale subor tam nie je.");
                }
            }
            catch (Exception lEx) { lRes.p_Varovania.Add("Kontrola mena suboru sa nepodarila: " + lEx.Message); }

            // ---- validacia ----
            // validator sa urcuje z Postman dokladu a z modu z @CALLAZA_FNAS.U_CALLAZA_FILE
            string lsValidatorOut = m_VyberValidator(a_doc);
            lRes.p_ValidatorScenar = lsValidatorOut;
            if (!string.IsNullOrEmpty(lsValidatorOut) && _kurier != null)
            {
                // Validation runs against the output directory, so the output file must already be
                // written; an invalid result returns early and the document is never sent.
                bool lValidny = m_Validuj(a_doc, lsDirOut, lIo, lRes, lsValidatorOut, false);
                m_Cas(lRes, "validacia vystupu (" + lsValidatorOut + ")", lSw);
                if (!lValidny)
                {
                    m_Casy(lRes, lSwCelok);
                    return lRes;
                }
            }

            // With p_LenPripravit the flow stops after validation; the record stays with status
            // "N" and nothing is sent.
            if (p_LenPripravit)
            {
                m_Casy(lRes, lSwCelok);
                return lRes;
            }
            // ---- odoslanie scenarom ----
            if (_kurier == null) { throw new Exception("KurierApi klient nie je k dispozicii - odoslanie sa neda vykonat."); }
            if (string.IsNullOrEmpty(p_Scenar)) { throw new Exception("Nie je urceny scenar odoslania (p_Scenar)."); }

            // Sending uses the same Kurier call as validation, only with the send scenario; empty
            // string and zeros are passed the same way in both places.
            KurierApiResult lApi = _kurier.m_Run(p_Scenar, _sCompanyDb, a_doc.p_DocEntry, lsDirOut, "", 0, 0,
                p_LokalnaInstalacia, p_ExpediciaEnd,
                a_doc.p_ObjType, m_DocNumLog(a_doc));

            lRes.p_Kurier = lApi;
            lRes.p_Raw = lApi.p_Raw;
            lRes.p_IdDokladu = lApi.p_IDdoklad;
            lRes.p_StatusPostara = lApi.p_StatusDoklad;
            lRes.p_ErrorCode = lApi.p_ErrorCode;
            lRes.p_ErrorMsg = lApi.p_ErrorMsg;
            lRes.p_Odoslane = lApi.p_Success;
            m_Cas(lRes, "odoslanie (" + p_Scenar + ")", lSw);

            // vysledok odoslania do @CALLAZA_FXMLIO
            if (lIo != null && !string.IsNullOrEmpty(lRes.p_XmlIoCode))
            {
                if (lRes.p_Odoslane) { lIo.m_SetSent(lRes.p_XmlIoCode, lRes.p_IdDokladu); }
                else { lIo.m_SetError(lRes.p_XmlIoCode, lRes.p_ErrorCode + " " + lRes.p_ErrorMsg); }
                m_Cas(lRes, "vysledok do @CALLAZA_FXMLIO", lSw);
            }

            m_Casy(lRes, lSwCelok);
            return lRes;
        }

        /// <summary> Doplni do vysledku zvysok casu a celkovy cas - aby z logu bolo vidiet, kde odchadza cas. </summary>
        private static void m_Casy(SendResult a_res, Stopwatch a_swCelok)
        {
            a_swCelok.Stop();
            long lnSucet = 0;
            // Sums the recorded phases; "ostatne" is added only when the total exceeds that sum,
            // e.g. total 1200 and phases 1000 gives ostatne 200.
            foreach (string[] da in a_res.p_Casy)
            {
                long lnVal = 0;
                if (long.TryParse(da[1], out lnVal)) { lnSucet += lnVal; }
            }
            long lnCelkom = a_swCelok.ElapsedMilliseconds;
            if (lnCelkom - lnSucet > 0) { a_res.p_Casy.Add(new string[] { "ostatne", (lnCelkom - lnSucet).ToString() }); }
            a_res.p_Casy.Add(new string[] { "SPOLU", lnCelkom.ToString() });
        }

        /// <summary>
        /// Vyber scenaru na validaciu: VALIDATE_{Postman}_{Mod}, v TEST mode pripadne
        /// zalozny VALIDATE_{p_ZaloznyValidator}_TEST.
        /// </summary>
        private string m_VyberValidator(DocumentContext a_doc)
        {
            if (!p_Validovat) { return null; }

            // Ak volajuci urcil validacny scenar vystupu, ide sa priamo na neho - bez skladania Postman/Mod a bez overenia v m_ScenarExistuje.
            if (!string.IsNullOrEmpty(p_ScenarValidacia)) { return p_ScenarValidacia; }

            string lsMod = (p_Mod ?? "").Trim().ToUpperInvariant();
            string lsPostman = (a_doc.p_Postman ?? "").Trim();

            if (lsPostman.Length > 0 && lsMod.Length > 0)
            {
                string lsPrimary = "VALIDATE_" + lsPostman + "_" + lsMod;
                if (m_ScenarExistuje(lsPrimary)) { return lsPrimary; }
            }

            // The fallback applies only in TEST mode, and only when the primary is missing or
            // Postman or Mod is empty.
            if (lsMod != "TEST" || string.IsNullOrEmpty(p_ZaloznyValidator)) { return null; }

            string lsFallback = "VALIDATE_" + p_ZaloznyValidator.Trim() + "_TEST";
            if (!m_ScenarExistuje(lsFallback)) { return null; }

            return lsFallback;
        }

        /// <summary> Overi v spolocnej databaze, ci scenar s danym nazvom existuje. </summary>
        private bool m_ScenarExistuje(string a_sNazov)
        {
            // Without p_CommonDb no scenario counts as existing, so composed validation is never
            // selected.
            if (string.IsNullOrEmpty(p_CommonDb) || string.IsNullOrEmpty(a_sNazov)) { return false; }

            Dictionary<string, string> lDic = new Dictionary<string, string>();
            lDic["CommonDB"] = m_Prefix(p_CommonDb);
            // Single quotes are doubled because the name is inserted into SQL text.
            lDic["Nazov"] = (a_sNazov ?? "").Replace("'", "''");

            string lsSql = _sql.m_GetSelect("SelectScenarExistuje", lDic);
            try
            {
                using (IDbCommand lCmd = _con.CreateCommand())
                {
                    lCmd.CommandText = lsSql;
                    lCmd.CommandTimeout = 15;
                    object lVal = lCmd.ExecuteScalar();
                    // Any failure or a non-positive count means the scenario is treated as
                    // missing.
                    return lVal != null && lVal != DBNull.Value && Convert.ToInt32(lVal) > 0;
                }
            }
            catch { return false; }
        }

        /// <summary> Zvaliduje XML scenarom a vrati platne / neplatne (true = mozem odoslat). </summary>
        private bool m_Validuj(DocumentContext a_doc, string a_sOutDir, XmlIoRepository a_clsIo, SendResult a_res, string a_sScenar, bool a_bVstup)
        {
            KurierApiResult lApi = _kurier.m_Run(a_sScenar, _sCompanyDb, a_doc.p_DocEntry, a_sOutDir, "", 0, 0,
                p_LokalnaInstalacia, p_ExpediciaEnd,
                a_doc.p_ObjType, m_DocNumLog(a_doc));

            string lsValid = lApi.m_GetString("IsValid");
            string lsHash = lApi.m_GetString("DocHash");
            IList<String> lZavaznosti = lApi.m_GetList("IssueSeverity");
            IList<String> lSpravy = lApi.m_GetList("IssueMessage");

            // bez IsValid a bez nalezov validator nevratil nic - doklad sa nepovazuje za neplatny
            if (string.IsNullOrEmpty(lsValid) && lSpravy.Count == 0)
            {
                a_res.p_Varovania.Add("Validator nevratil ani IsValid, ani ziadny nalez - scenar " + a_sScenar + " zrejme nie je nakonfigurovany. " + (a_bVstup ? "Vstupne XML sa neoverilo." : "Doklad odchadza NEVALIDOVANY."));
                return true;
            }

            int lnChyby = 0, lnWarn = 0;
            StringBuilder sbNalezy = new StringBuilder();

            // prazdne spravy na konci sa preskakuju; zavaznost a sprava idu ako paralelne polia
            int lnPoslednyNalez = lSpravy.Count;
            // Trailing empty messages are cut off first so the count in the warning below reflects
            // real findings; empty messages in the middle are skipped one by one.
            while (lnPoslednyNalez > 0 && string.IsNullOrEmpty(lSpravy[lnPoslednyNalez - 1])) { lnPoslednyNalez--; }

            for (int i = 0; i < lnPoslednyNalez; i++)
            {
                if (string.IsNullOrEmpty(lSpravy[i])) { continue; }

                // Severity is matched to the message by index; a missing severity gives "" and
                // counts neither as error nor warning.
                string lsZav = (i < lZavaznosti.Count) ? (lZavaznosti[i] ?? "") : "";

                if (lsZav.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0
                    || lsZav.IndexOf("fatal", StringComparison.OrdinalIgnoreCase) >= 0) { lnChyby++; }
                else if (lsZav.IndexOf("warn", StringComparison.OrdinalIgnoreCase) >= 0) { lnWarn++; }

                string lsLine = "[" + (lsZav.Length == 0 ? "?" : lsZav) + "] " + lSpravy[i];
                sbNalezy.AppendLine(lsLine);
                if (a_bVstup) { a_res.p_VstupNalezy.Add(lsLine); }
                else { a_res.p_Nalezy.Add(lsLine); }
            }

            // Valid needs zero errors and IsValid equal to "true" (any case) or "1"; any other
            // IsValid text makes the document invalid even with no errors.
            bool lbPlatny = lnChyby == 0 && (string.Equals(lsValid, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(lsValid, "1", StringComparison.Ordinal));

            // neplatne XML bez jedinej chyby je spor - zapise sa do varovani
            if (!lbPlatny && lnChyby == 0)
            {
                a_res.p_Varovania.Add((a_bVstup ? "Vstupne" : "Vystupne") + " XML oznacene za neplatne, ale validator nedal ziadnu chybu."
                    + "   IsValid = '" + lsValid + "',   nalezov " + lnPoslednyNalez + " z " + lSpravy.Count + " (zavaznosti " + lZavaznosti.Count + "),   scenar " + a_sScenar
                    );
            }

            if (a_bVstup)
            {
                a_res.p_VstupValidovany = true;
                a_res.p_VstupPlatny = lbPlatny;
                a_res.p_VstupPocetChyb = lnChyby;
                a_res.p_VstupPocetVarovani = lnWarn;

                // validacia vstupu odoslanie nezastavi
                return true;
            }

            a_res.p_PocetChyb = lnChyby;
            a_res.p_PocetVarovani = lnWarn;
            a_res.p_Validovany = true;
            a_res.p_Platny = lbPlatny;

            if (a_clsIo != null && !string.IsNullOrEmpty(a_res.p_XmlIoCode))
            {
                // Without findings, the text stored in the record is a fixed sentence chosen by
                // the outcome.
                a_clsIo.m_SetValidation(a_res.p_XmlIoCode, lbPlatny ? "Y" : "N", lsHash, sbNalezy.Length > 0 ? sbNalezy.ToString() : (lbPlatny ? "Doklad je platny" : "Doklad nepresiel"));
            }

            if (!lbPlatny)
            {
                a_res.p_ErrorCode = "VALIDACIA";
                a_res.p_ErrorMsg = "Doklad nepresiel validaciou - chyb " + lnChyby + ". Neodoslane."
                    + (sbNalezy.Length > 0 ? " " + sbNalezy.ToString().Replace(Environment.NewLine, " ") : "");
                a_res.p_Varovania.Add(a_res.p_ErrorMsg);
            }

            return lbPlatny;
        }

        /// <summary> Kedy a z ktoreho logu je XML doklad zdrojovy. </summary>
        private ZdrojXml m_ZdrojXml(DocumentContext a_doc)
        {
            ZdrojXml lZd = new ZdrojXml();

            string lsSql = _sql.m_GetSelect("SelectZdrojXml", m_DicDokladu(a_doc));
            using (IDbCommand lCmd = _con.CreateCommand())
            {
                lCmd.CommandText = lsSql;
                lCmd.CommandTimeout = 30;

                using (IDataReader lRd = lCmd.ExecuteReader())
                {
                    // No row returns null, and the caller stores that as the source.
                    if (!lRd.Read()) { return null; }

                    lZd.p_Subor = m_Txt(lRd, "ExportFile");
                    lZd.p_LogNum = m_Cislo(lRd, "LogNum");
                    lZd.p_AbsEntry = m_Cislo(lRd, "AbsEntry");
                    lZd.p_Format = m_Txt(lRd, "ExportFmt");
                    lZd.p_FormatNazov = m_Txt(lRd, "FormatNazov");
                    lZd.p_FormatVerzia = m_Txt(lRd, "FormatVerzia");
                    lZd.p_Protokol = m_Txt(lRd, "Protokol");
                    lZd.p_ProtokolKod = m_Txt(lRd, "ProtokolKod");
                    lZd.p_ActType = m_Txt(lRd, "ActType");
                    lZd.p_ActStatus = m_Txt(lRd, "ActStatus");
                    lZd.p_EDocNum = m_Txt(lRd, "EDocNum");

                    try
                    {
                        int lnIdx = lRd.GetOrdinal("LogOpDate");
                        if (!lRd.IsDBNull(lnIdx))
                        {
                            DateTime lDt = Convert.ToDateTime(lRd.GetValue(lnIdx), CultureInfo.InvariantCulture);
                            DateTime lBase = lDt.Date;
                            int lnTs = m_Cislo(lRd, "LogOpTS");
                            // LogOpTS is read as HHMMSS; e.g. 143005 gives 14 h, 30 min and 5 s
                            // added to the date of LogOpDate.
                            lZd.p_Datum = lBase.AddHours(lnTs / 10000).AddMinutes((lnTs / 100) % 100).AddSeconds(lnTs % 100);
                        }
                    }
                    catch { }
                }
            }

            // A source with no file name is reported as missing.
            if (string.IsNullOrEmpty(lZd.p_Subor)) { return null; }

            // kolkokrat sa XML k dokladu generovalo
            try
            {
                string lsSqlN = _sql.m_GetSelect("SelectPocetGenerovani", m_DicDokladu(a_doc));
                using (IDbCommand lCmdN = _con.CreateCommand())
                {
                    lCmdN.CommandText = lsSqlN;
                    lCmdN.CommandTimeout = 30;
                    lZd.p_PocetGenerovani = Convert.ToInt32(lCmdN.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
            catch { }

            return lZd;
        }

        private static string m_DocNumLog(DocumentContext a_doc)
        {
            // Zero or negative DocNum is sent as "" to the log field.
            if (a_doc == null || a_doc.p_DocNum <= 0) { return ""; }
            return a_doc.p_DocNum.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary> Prefix databazy pre SQL prikazy - na HANA "db"., na SQL Serveri [db].dbo. </summary>
        private string m_Prefix(string a_sDb)
        {
            if (string.IsNullOrEmpty(a_sDb)) { return ""; }
            // HANA gets a quoted schema, SQL Server a bracketed database with dbo, e.g.
            // "[db].dbo.".
            return _platform == DbPlatform.Hana ? "\"" + a_sDb + "\"." : "[" + a_sDb + "].dbo.";
        }

        private Dictionary<string, string> m_DicDokladu(DocumentContext a_doc)
        {
            Dictionary<string, string> lDic = new Dictionary<string, string>();
            lDic["FirmaDB"] = m_Prefix(_sCompanyDb);
            // Quotes are doubled because the value is inserted into SQL text; DocEntry is numeric
            // and formatted with invariant culture.
            lDic["ObjType"] = (a_doc.p_ObjType ?? "").Replace("'", "''");
            lDic["DocEntry"] = a_doc.p_DocEntry.ToString(CultureInfo.InvariantCulture);
            return lDic;
        }

        private static string m_Txt(IDataReader a_rd, string a_sMeno)
        {
            try { int lnIdx = a_rd.GetOrdinal(a_sMeno); return a_rd.IsDBNull(lnIdx) ? "" : Convert.ToString(a_rd.GetValue(lnIdx)).Trim(); }
            catch { return ""; }
        }

        private static int m_Cislo(IDataReader a_rd, string a_sMeno)
        {
            try { int lnIdx = a_rd.GetOrdinal(a_sMeno); return a_rd.IsDBNull(lnIdx) ? 0 : Convert.ToInt32(a_rd.GetValue(lnIdx), CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        private string m_ExportFile(DocumentContext a_doc)
        {
            string lsSql = _sql.m_GetSelect("SelectExportFile", m_DicDokladu(a_doc));

            using (IDbCommand lCmd = _con.CreateCommand())
            {
                lCmd.CommandText = lsSql;
                lCmd.CommandTimeout = 30;
                object lVal = lCmd.ExecuteScalar();
                // Null or DBNull gives null; the caller treats null and "" the same way.
                return (lVal == null || lVal == DBNull.Value) ? null : Convert.ToString(lVal).Trim();
            }
        }

        /// <summary> Meno korenoveho elementu XML (Invoice / CreditNote) - kvoli identifikatorom. </summary>
        private static string m_KorenXml(string a_sXml)
        {
            // Empty or unreadable XML defaults to "Invoice"; the first element read is the root.
            if (string.IsNullOrEmpty(a_sXml)) { return "Invoice"; }
            try
            {
                using (StringReader lRd = new StringReader(a_sXml))
                using (XmlReader lXr = XmlReader.Create(lRd))
                {
                    while (lXr.Read())
                    {
                        if (lXr.NodeType == XmlNodeType.Element) { return lXr.Name; }
                    }
                }
            }
            catch { }
            return "Invoice";
        }

        private static string m_ZmenyText(OverrideResult a_ovr)
        {
            // No changes gives null so that an empty text is not stored.
            if (a_ovr.p_Changes.Count == 0) { return null; }
            StringBuilder sb = new StringBuilder();
            foreach (OverrideChange c in a_ovr.p_Changes)
            {
                sb.AppendLine(c.p_Target + "  |  " + (string.IsNullOrEmpty(c.p_Before) ? "(prazdne)" : c.p_Before) + "  ->  " + (c.p_After == null ? "(zmazane)" : c.p_After) + "  |  " + c.p_Rule + (c.p_Created ? "  [vytvoreny]" : ""));
            }
            return sb.ToString();
        }

        private static string m_VarovaniaText(SendResult a_res)
        {
            if (a_res.p_Varovania.Count == 0) { return null; }
            StringBuilder sb = new StringBuilder();
            foreach (string w in a_res.p_Varovania) { sb.AppendLine(w); }
            return sb.ToString();
        }
    }
}
