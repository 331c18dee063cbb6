/*
 * Runs each eFAKTURA task as a single call that builds its flow objects from the shared
 * EfakturaKontext, collects progress in a StringBuilder and returns an EfakturaVysledok. Tasks on
 * an outgoing document read settings and licences, resolve the e-postman and configure SendFlow or
 * StatusFlow. They then map the outcome, through the chybník codes from PostaNastroje.m_Chybnik,
 * into an ECM2 status and ECM3 log rows via EcmTracker. Tasks on received messages go through
 * XmlIoRepository and named SQL selects run by m_Citaj, and m_Navrh proposes item, warehouse and
 * VAT values before lines are saved. Exceptions are caught and returned as a failed result, and
 * most tasks finish in m_Ukonci, which writes the log file and reports through p_Hlasenie.
 */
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
using CALLAZA.EFAKTURY.Lib.Flow;
using CALLAZA.EFAKTURY.Lib.Sap;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// Fasáda segmentu eFAKTURA: jedna úloha = jedno volanie. Odoslanie, validácia a generovanie
    /// idú cez SendFlow, stav cez StatusFlow, pošta cez ReceiveFlow, dodávateľ cez Dodavatel,
    /// riadky a väzby prijatých správ cez XmlIoRepository. Zápis do ECM2/ECM3 robí EcmTracker.
    /// Výsledok je vždy EfakturaVysledok; log úlohy ide do súboru, ktorý nájde LogyKSprave.
    /// </summary>
    public class Efaktura
    {
        /// <summary>Protokol záznamov ECM2 - ten istý ako predvolba ReceiveFlow a EcmSkuska.</summary>
        private const string c_sProtokol = "L";
        /// <summary>Skupina @CALLAZA_FPREV s cieľovými dokladmi prijatých správ.</summary>
        private const string c_sSkupinaObj = "PEPPOL_OBJ";

        /// <summary>
        /// These three strings name the task in messages and log file names, and m_Doklad compares
        /// against them. A value other than c_sOdoslanie or c_sGenerovanie runs the validation
        /// path.
        /// </summary>
        private const string c_sOdoslanie = "Odoslanie";
        private const string c_sValidacia = "Validacia";
        private const string c_sGenerovanie = "Generovanie";

        /// <summary>Stĺpce mriežky riadkov prijatej správy - v poradí, v akom ich vracia m_RiadkyPreMriezku.</summary>
        public static readonly string[] i_asStlpceRiadkov = new string[]
        {
            "Code", "Riadok", "Popis", "Kód dodávateľa", "EAN", "Množstvo", "MJ dod.", "Cena", "Suma", "DPH %",
            "Položka", "Sklad", "MJ", "Kód DPH", "Účet", "Stredisko", "Záloha", "Č. zálohy",
            "Zdroj pol.", "Zdroj DPH", "Stav", "Poznámka"
        };

        /// <summary>
        /// Each task asks the context for settings, licences, connection and SQL source when it
        /// runs. Apart from the public properties, this class keeps no state between tasks.
        /// </summary>
        private readonly EfakturaKontext _kontext;

        public Efaktura(EfakturaKontext a_kontext)
        {
            if (a_kontext == null) throw new ArgumentNullException("a_kontext");
            _kontext = a_kontext;
            // The list of log users starts as an empty array, so until callers fill it
            // m_ZobrazLogSubor shows logs only when the settings switch allows it.
            p_UzivateliaLogu = new int[0];
        }

        /// <summary>
        /// Beh bez obsluhy (časovač služby): logy sa nezobrazujú a hlásenia idú internou poštou
        /// podľa @CALLAZA_FSERV.U_CALLAZA_NOT*. Interaktívny volajúci dostane výsledok priamo.
        /// </summary>
        public bool p_BeziVSluzbe { get; set; }

        /// <summary>Interné kľúče používateľov SAP (OUSR), ktorým sa log zobrazí.</summary>
        public int[] p_UzivateliaLogu { get; set; }

        /// <summary>Priebežné hlásenia (text, je chyba) - napr. do StatusBar-u.</summary>
        public Action<string, bool> p_Hlasenie { get; set; }

        /// <summary>Záložný validátor v testovacom režime; prázdny = z nastavení.</summary>
        public string p_ZaloznyValidator { get; set; }

        // ==========================================================================================
        //  DOKLAD: odoslanie, validácia, generovanie, stav
        // ==========================================================================================

        public EfakturaVysledok m_Odosli(string a_sObjType, int a_iDocEntry, string a_sPostar)
        {
            return m_Doklad(c_sOdoslanie, a_sObjType, a_iDocEntry, a_sPostar);
        }

        public EfakturaVysledok m_Validuj(string a_sObjType, int a_iDocEntry, string a_sPostar)
        {
            return m_Doklad(c_sValidacia, a_sObjType, a_iDocEntry, a_sPostar);
        }

        public EfakturaVysledok m_Generuj(string a_sObjType, int a_iDocEntry)
        {
            // Generation passes an empty e-postman, so m_Postar falls back to the settings
            // default. An empty result is accepted only on this path.
            return m_Doklad(c_sGenerovanie, a_sObjType, a_iDocEntry, "");
        }

        /// <summary>Spoločný postup SendFlow: generovanie (len priprava), validácia (len príprava) a odoslanie.</summary>
        private EfakturaVysledok m_Doklad(string a_sDruh, string a_sObjType, int a_iDocEntry, string a_sPostar)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            // A null object type becomes "". The key is the type and entry joined by "/", so " X "
            // and 42 give "X/42".
            string sObj = (a_sObjType ?? "").Trim();
            string sKluc = sObj + "/" + a_iDocEntry.ToString(CultureInfo.InvariantCulture);
            // Both flags false means validation: the document is prepared and validated but not
            // sent.
            bool bOdoslat = a_sDruh == c_sOdoslanie;
            bool bGen = a_sDruh == c_sGenerovanie;
            // nas stays null when reading settings throws, and that later skips the notification
            // step.
            Nastavenia nas = null;
            m_Hlas("eFAKTURA: " + a_sDruh + " dokladu " + sKluc + "...", false);
            log.AppendLine("eFAKTURA - " + a_sDruh + " dokladu " + sKluc);
            log.AppendLine("Spustené : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            try
            {
                nas = _kontext.m_Nastavenia();
                Licencie lic = _kontext.m_Licencie();
                string sMod = (nas.p_Mod ?? "").Trim().ToUpperInvariant();
                string sPostar = m_Postar(a_sPostar, nas.p_PostarOdoslanie);
                string sDovod;
                // Validation and sending need an e-postman that the licence allows. Generation
                // skips both checks.
                if (!bGen)
                {
                    if (sPostar.Length == 0) throw new InvalidOperationException("Nie je určený epoštár - @CALLAZA_FNAS.U_CALLAZA_IPO je prázdne.");
                    if (!lic.m_SmiePostar(sPostar, out sDovod)) throw new InvalidOperationException(sDovod);
                }
                // When there is no e-postman, an unloaded NastaveniaPostara object is used and
                // nothing is written to the log about it.
                NastaveniaPostara post = sPostar.Length > 0 ? m_NastaveniaPostara(sPostar) : new NastaveniaPostara();
                if (sPostar.Length > 0) log.AppendLine(post.m_DoLogu());
                // Only sending requires the e-postman row to exist and to allow sending;
                // validation goes ahead with whatever row was loaded.
                if (bOdoslat && !post.p_Nacitane) throw new InvalidOperationException("Epoštár " + sPostar + " nie je v @CALLAZA_FPOSTAR tejto firmy.");
                if (bOdoslat && !post.p_MozeOdosielat) throw new InvalidOperationException("Epoštár " + sPostar + " nemá povolené odosielanie (U_CALLAZA_TOK = '" + post.p_Tok + "').");

                string sGen = (nas.p_GenXml ?? "").Trim().ToUpperInvariant();
                // "Y" or "T", in any case, means this code generates the XML itself; any other
                // value leaves the XML to EDS.
                bool bMy = sGen == "Y" || sGen == "T";
                if (bGen && !bMy) throw new InvalidOperationException("Generovanie XML je vypnuté (@CALLAZA_FNAS.U_CALLAZA_GENXML = '" + sGen + "') - XML vyrába EDS.");
                // When the licence forbids own generation, a generate task fails. Validation and
                // sending instead fall back to the EDS XML and record the reason in the log.
                if (bMy && !lic.m_SmieGenerovatMy(out sDovod))
                {
                    if (bGen) throw new InvalidOperationException(sDovod);
                    log.AppendLine("Generovanie : " + sDovod + " - berie sa XML z EDS.");
                    bMy = false;
                }

                DocumentContext doc = new DocumentContext { p_ObjType = sObj, p_DocEntry = a_iDocEntry, p_Postman = sPostar };
                // Generovanie sa bez epoštára zaobíde, validácia a odoslanie nie.
                SendFlow flow = new SendFlow(_kontext.p_Connection, _kontext.m_SqlSource(), bGen ? null : _kontext.m_Kurier(), _kontext.p_Platform, _kontext.p_CompanyDb);
                flow.m_PrevezmiGenerovanie(nas, _kontext.p_ConnectionStringPreGen, null);
                // The clear comes after m_PrevezmiGenerovanie, so nothing set there can switch own
                // generation back on when it is off.
                if (!bMy) flow.p_GenXml = "";
                flow.p_AppServer = _kontext.p_AppServer;
                flow.p_Mod = sMod;
                // The scenario name is built from the e-postman and the mode, so "AB" and "TEST"
                // give "SEND_AB_TEST". With an empty e-postman on generation it becomes
                // "SEND__TEST".
                flow.p_Scenar = "SEND_" + sPostar + "_" + sMod;
                flow.p_CommonDb = _kontext.p_CommonDbZakaznika;
                flow.p_ObsahRezim = nas.p_ObsahRezim;
                flow.p_UkladatPrilohy = nas.p_UkladatPrilohy;
                flow.p_PrilohyPovolene = nas.p_PrikladatPrilohy;
                flow.p_Nastavenia = nas;
                // The cumulation setting applies only when the licence allows it; otherwise "N" is
                // used.
                flow.p_Kumulacia = lic.p_Kumulacia ? nas.p_Kumulacia : "N";
                // A non-empty p_ZaloznyValidator on this object overrides the fallback validator
                // from settings.
                flow.p_ZaloznyValidator = string.IsNullOrEmpty(p_ZaloznyValidator) ? nas.p_ZaloznyValidator : p_ZaloznyValidator;
                // The flags by task: generate means no validation, prepare only and always
                // generate. Validate means validation as the e-postman row says, prepare only.
                // Send means validation as the e-postman row says, then a full send.
                flow.p_Validovat = !bGen && post.p_Validovat;
                flow.p_LenPripravit = !bOdoslat;
                flow.p_VzdyGenerovat = bGen;
                EcmTracker tracker = m_Tracker();
                // One tracker is captured by the callback and reused after sending, so the ECM3
                // file row written during m_Send and the later status write use the same tracker.
                flow.p_PredValidaciou = delegate(SendResult a_sr) { m_EcmSubor(tracker, doc, a_sr); };

                SendResult sr = flow.m_Send(doc);
                // Counts, findings and log lines are copied for every task kind before the
                // branch-specific result is set.
                m_ZoSendResult(sr, res, log);

                if (bGen)
                {
                    // Generation counts as success when an output path came back. p_XmlPrevzate
                    // only changes the wording between an existing XML and a newly generated one.
                    res.p_OK = !string.IsNullOrEmpty(sr.p_CestaVystup);
                    res.p_Sprava = (sr.p_XmlPrevzate ? "XML už existuje: " : "XML vygenerované: ") + Path.GetFileName(sr.p_CestaVystup ?? "");
                }
                else if (!bOdoslat)
                {
                    // Bez validačného scenára je XML pripravené, ale nič ho neoverilo.
                    res.p_OK = !sr.p_Validovany || sr.p_Platny;
                    // Three outcomes: not validated (still OK), valid, or invalid with error and
                    // warning counts. Only the invalid case fails and fills p_Chyba.
                    res.p_Sprava = !sr.p_Validovany
                        ? "XML pripravené, ale NEVALIDOVALO sa - epoštár " + sPostar + " nemá validačný scenár (režim " + sMod + ")."
                        : sr.p_Platny
                            ? "Doklad je platný (" + sr.p_ValidatorScenar + ", varovaní " + sr.p_PocetVarovani + ")."
                            : "Doklad nepresiel validáciou - chýb " + sr.p_PocetChyb + ", varovaní " + sr.p_PocetVarovani + ".";
                    if (!res.p_OK) res.p_Chyba = sr.p_ErrorMsg ?? "";
                }
                else
                {
                    // Success means the flow reports the document as sent. On failure the error
                    // code and message are joined and trimmed, so an empty code gives just the
                    // message.
                    res.p_OK = sr.p_Odoslane;
                    res.p_Sprava = sr.p_Odoslane
                        ? "Odoslané" + (string.IsNullOrEmpty(sr.p_IdDokladu) ? "" : ", id " + sr.p_IdDokladu) + "."
                        : "Neodoslané: " + ((sr.p_ErrorCode ?? "") + " " + (sr.p_ErrorMsg ?? "")).Trim();
                    if (!sr.p_Odoslane) res.p_Chyba = ((sr.p_ErrorCode ?? "") + " " + (sr.p_ErrorMsg ?? "")).Trim();
                    // The ECM write runs after both a successful and a failed send, so errors
                    // reach ECM2 as well. Its own failures only add a log line and do not change
                    // res.p_OK.
                    m_EcmPoOdoslani(tracker, doc, sPostar, sr, res, log);
                }
            }
            catch (Exception e)
            {
                // Any exception in the steps above becomes a failed result carrying the message.
                // Logging, notification and the log file below still run.
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = a_sDruh + " dokladu " + sKluc + " zlyhalo: " + e.Message;
            }
            log.AppendLine();
            log.AppendLine("Výsledok : " + res.p_Sprava);
            if (res.p_Chyba.Length > 0) log.AppendLine("CHYBA    : " + res.p_Chyba);
            if (nas != null)
            {
                // The notification mode depends on the task kind. The step is skipped entirely
                // when settings were never loaded.
                string sRezim = bOdoslat ? nas.p_NotifOdoslanie : bGen ? nas.p_NotifGenerovanie : nas.p_NotifValidacia;
                m_Notifikuj(nas, sRezim, !res.p_OK, "eFaktura - " + a_sDruh + " dokladu " + sKluc, res.p_Sprava + Environment.NewLine + res.p_Chyba, sObj, a_iDocEntry, log);
            }
            // The log file name is the object type, entry and task joined by "_", for example
            // "X_42_Odoslanie".
            m_Ukonci(res, log, sObj + "_" + a_iDocEntry.ToString(CultureInfo.InvariantCulture) + "_" + a_sDruh);
            return res;
        }

        public EfakturaVysledok m_ZistiStav(string a_sObjType, int a_iDocEntry, string a_sPostar)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            string sObj = (a_sObjType ?? "").Trim();
            string sKluc = sObj + "/" + a_iDocEntry.ToString(CultureInfo.InvariantCulture);
            m_Hlas("eFAKTURA: zisťujem stav dokladu " + sKluc + "...", false);
            log.AppendLine("eFAKTURA - stav dokladu " + sKluc);
            log.AppendLine("Spustené : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            try
            {
                Nastavenia nas = _kontext.m_Nastavenia();
                string sPostar = m_Postar(a_sPostar, nas.p_PostarOdoslanie);
                string sDovod;
                // The same e-postman and licence checks as for sending; a status query without
                // them fails before any flow is built.
                if (sPostar.Length == 0) throw new InvalidOperationException("Nie je určený epoštár - @CALLAZA_FNAS.U_CALLAZA_IPO je prázdne.");
                if (!_kontext.m_Licencie().m_SmiePostar(sPostar, out sDovod)) throw new InvalidOperationException(sDovod);

                StatusFlow flow = new StatusFlow(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.m_Kurier(), _kontext.p_Platform, _kontext.p_CompanyDb);
                flow.p_Mod = (nas.p_Mod ?? "").Trim().ToUpperInvariant();
                flow.p_CommonDb = _kontext.p_CommonDbZakaznika;
                DocumentContext doc = new DocumentContext { p_ObjType = sObj, p_DocEntry = a_iDocEntry, p_Postman = sPostar };
                StatusResult sr = flow.m_Status(doc);

                log.AppendLine("Scenár   : " + sr.p_Scenar);
                foreach (string s in sr.p_Varovania) log.AppendLine("  " + s);
                foreach (StatusUdalost u in sr.p_Udalosti) log.AppendLine("  udalosť: " + u);
                res.p_StavPostara = sr.p_StavPostara ?? "";

                // There are three outcomes: no answer, which carries the first warning if there is
                // one; an error code from the e-postman; or a status, which is the only case that
                // sets p_OK.
                if (!sr.p_Odpovedal)
                {
                    res.p_Sprava = "Epoštár neodpovedal" + (sr.p_Varovania.Count > 0 ? ": " + sr.p_Varovania[0] : ".");
                }
                else if (!string.IsNullOrEmpty(sr.p_ErrorCode))
                {
                    res.p_Chyba = (sr.p_ErrorCode + " " + (sr.p_ErrorMsg ?? "")).Trim();
                    res.p_Sprava = "Epoštár vrátil chybu " + res.p_Chyba;
                }
                else
                {
                    res.p_OK = true;
                    res.p_Sprava = "Stav: " + (string.IsNullOrEmpty(sr.p_Sprava) ? sr.p_StavPostara : sr.p_Sprava);
                    // m_Chybnik fills the four slots. The code later uses slot 0 as the EFM
                    // status, 1 as the log type, 2 as the ECM3 text and 3 as the ECM2 message.
                    string[] aCh = new string[4];
                    PostaNastroje.m_Chybnik(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CommonDbZakaznika,
                        sPostar, "STATUS", sr.p_StavPostara, sr.p_ErrorCode, sr.p_Sprava, aCh);
                    // An EFM status from the chybník wins; otherwise the EFM status reported by
                    // the flow is used.
                    string sEfm = aCh[0].Length > 0 ? aCh[0] : (sr.p_EfmStatus ?? "");
                    // An unknown status does not change p_OK, which is already true. It is
                    // returned in p_StavNeznamy instead of being written to ECM2.
                    if (!EfmCodes.m_IsKnownStatus(sEfm))
                    {
                        // Stav bez pravidla chybníka sa do ECM2 nezapisuje.
                        res.p_StavNeznamy = sr.p_StavPostara ?? "";
                        log.AppendLine("Chybník : stav '" + sr.p_StavPostara + "' nemá prevod na stav ECM2.");
                    }
                    else
                    {
                        m_EcmStav(doc, sEfm, aCh, sr, res, log);
                    }
                }
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Zistenie stavu dokladu " + sKluc + " zlyhalo: " + e.Message;
            }
            log.AppendLine();
            log.AppendLine("Výsledok : " + res.p_Sprava);
            if (res.p_Chyba.Length > 0) log.AppendLine("CHYBA    : " + res.p_Chyba);
            m_Ukonci(res, log, sObj + "_" + a_iDocEntry.ToString(CultureInfo.InvariantCulture) + "_Stav");
            return res;
        }

        /// <summary>Preberie výsledok SendFlow do EfakturaVysledok a do logu.</summary>
        private static void m_ZoSendResult(SendResult a_sr, EfakturaVysledok a_res, StringBuilder a_log)
        {
            // Copies counts and findings from the flow result; list items are added to the lists
            // the result object already holds.
            a_res.p_VstupValidovany = a_sr.p_VstupValidovany;
            a_res.p_VstupPlatny = a_sr.p_VstupPlatny;
            a_res.p_VstupPocetChyb = a_sr.p_VstupPocetChyb;
            a_res.p_VstupPocetVarovani = a_sr.p_VstupPocetVarovani;
            foreach (string s in a_sr.p_VstupNalezy) a_res.p_VstupNalezy.Add(s);
            a_res.p_Platny = a_sr.p_Platny;
            a_res.p_PocetChyb = a_sr.p_PocetChyb;
            a_res.p_PocetVarovani = a_sr.p_PocetVarovani;
            foreach (string s in a_sr.p_Nalezy) a_res.p_Nalezy.Add(s);
            a_res.p_Odoslane = a_sr.p_Odoslane;
            a_res.p_IdDokladu = a_sr.p_IdDokladu ?? "";
            a_res.p_StavPostara = a_sr.p_StatusPostara ?? "";

            a_log.AppendLine("Vstup    : " + a_sr.p_CestaVstup);
            a_log.AppendLine("Výstup   : " + a_sr.p_CestaVystup);
            if (a_sr.p_Zdroj != null) a_log.AppendLine("ECM3     : " + a_sr.p_Zdroj.p_Subor + "   generovaní " + a_sr.p_Zdroj.p_PocetGenerovani);
            if (!string.IsNullOrEmpty(a_sr.p_Sady)) a_log.AppendLine("Pravidlá : " + a_sr.p_Sady);
            if (!string.IsNullOrEmpty(a_sr.p_Identifikatory)) a_log.AppendLine(a_sr.p_Identifikatory);
            // Shows the number of changes, and the cumulation only when the row count changed, for
            // example "kumulácia 5 -> 3 riadkov".
            a_log.AppendLine("Zmien    : " + a_sr.p_Zmeny.Count + (a_sr.p_KumulPred != a_sr.p_KumulPo ? "   kumulácia " + a_sr.p_KumulPred + " -> " + a_sr.p_KumulPo + " riadkov" : ""));
            if (a_sr.p_VstupValidovany) a_log.AppendLine("Vstup    : " + (a_sr.p_VstupPlatny ? "platný" : "NEPLATNÝ") + ", chýb " + a_sr.p_VstupPocetChyb);
            foreach (string s in a_sr.p_VstupNalezy) a_log.AppendLine("  vstup " + s);
            if (a_sr.p_Validovany) a_log.AppendLine("Validácia: " + a_sr.p_ValidatorScenar + "  " + (a_sr.p_Platny ? "platný" : "NEPLATNÝ") + ", chýb " + a_sr.p_PocetChyb + ", varovaní " + a_sr.p_PocetVarovani);
            foreach (string s in a_sr.p_Nalezy) a_log.AppendLine("  " + s);
            foreach (string s in a_sr.p_Varovania) a_log.AppendLine("POZOR    : " + s);
            // Each timing entry is a pair of name and milliseconds.
            foreach (string[] c in a_sr.p_Casy) a_log.AppendLine("  čas " + c[0] + ": " + c[1] + " ms");
            if (!string.IsNullOrEmpty(a_sr.p_Raw)) a_log.AppendLine("Odpoveď  : " + a_sr.p_Raw);
        }

        // ==========================================================================================
        //  ECM2 / ECM3
        // ==========================================================================================

        private EcmTracker m_Tracker()
        {
            // A new tracker over the context's single company is made for each task.
            return new EcmTracker(new SingleCompanyProvider(_kontext.p_Company));
        }

        /// <summary>
        /// Callback SendFlow.p_PredValidaciou: zapíše meno vygenerovaného XML do ECM3 (ECM2 založí,
        /// ak ešte nie je), aby ho scenár odoslania našiel. Ten istý súbor sa druhý raz nezapisuje.
        /// </summary>
        private void m_EcmSubor(EcmTracker a_t, DocumentContext a_doc, SendResult a_sr)
        {
            string sSubor = Path.GetFileName(a_sr.p_VygenerovaneXml ?? "");
            string sDb = _kontext.p_CompanyDb;
            // The flag is set first and cleared only after a new ECM3 row is written. An empty
            // file name or a file already logged leaves it set.
            a_sr.p_EcmNezapisane = true;
            if (sSubor.Length == 0) return;

            // A missing ECM2 entry is created here with status New, so the first generation of a
            // document also starts its ECM2 record.
            EDocEntry e = a_t.m_FindByDocument(sDb, c_sProtokol, a_doc.p_ObjType, a_doc.p_DocEntry);
            if (e == null)
            {
                e = a_t.m_CreateEntry(sDb, new EDocEntry
                {
                    p_Protocol = c_sProtokol,
                    p_Type = EDocEntryType.DocumentAR,
                    p_SourceType = a_doc.p_ObjType,
                    p_SourceObject = a_doc.p_DocEntry,
                    p_Status = EDocStatus.New,
                    p_Message = "XML vygenerované: " + sSubor,
                    p_GenerationType = EDocGenerationType.Generate
                });
            }
            // Existing log data is compared trimmed and case-insensitively with the file name, so
            // the same XML is never logged twice for one entry.
            foreach (EDocLog l in a_t.m_GetLogs(sDb, e.p_ActionId))
                if (string.Equals((l.p_Data ?? "").Trim(), sSubor, StringComparison.OrdinalIgnoreCase)) return;

            // Exportovaný súbor hľadá SelectExportFile medzi záznamami typu 'R' (Receive).
            a_t.m_AddLogSoSuborom(sDb, e.p_ActionId, EDocLogType.Receive, "XML vygenerované: " + sSubor, sSubor, sSubor);
            a_sr.p_EcmNezapisane = false;
        }

        /// <summary>Stav ECM2 a záznam ECM3 po odoslaní - prevod kódu cez chybník (operácia SEND).</summary>
        private void m_EcmPoOdoslani(EcmTracker a_t, DocumentContext a_doc, string a_sPostar, SendResult a_sr, EfakturaVysledok a_res, StringBuilder a_log)
        {
            try
            {
                // Unlike m_EcmSubor, this does not create a missing ECM2 entry; without one only a
                // log line is written.
                EDocEntry e = a_t.m_FindByDocument(_kontext.p_CompanyDb, c_sProtokol, a_doc.p_ObjType, a_doc.p_DocEntry);
                if (e == null)
                {
                    a_log.AppendLine("ECM2     : doklad nemá záznam - stav sa nezapísal.");
                    return;
                }
                string[] aCh = new string[4];
                PostaNastroje.m_Chybnik(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CommonDbZakaznika,
                    a_sPostar, "SEND", a_sr.p_StatusPostara, a_sr.p_ErrorCode, a_sr.p_ErrorMsg, aCh);
                // The fallback status given to m_StatusFromEfm is Sent when sent, DocError when
                // validation found the document invalid, and Error otherwise.
                EDocStatus stPred = a_sr.p_Odoslane ? EDocStatus.Sent : (a_sr.p_Validovany && !a_sr.p_Platny ? EDocStatus.DocError : EDocStatus.Error);
                EDocStatus st = EfmCodes.m_StatusFromEfm(aCh[0], stPred);
                EDocLogType typ = EfmCodes.m_LogTypeFromEfm(aCh[1], a_sr.p_Odoslane ? EDocLogType.Send : EDocLogType.Error);
                // The ECM3 text is the chybník text or, without it, the result message. The ECM2
                // message prefers slot 3 and falls back to that text; the log data is the document
                // id.
                string sText3 = aCh[2].Length > 0 ? aCh[2] : a_res.p_Sprava;
                m_EcmZapis(a_t, e, st, aCh[3].Length > 0 ? aCh[3] : sText3, typ, sText3, a_sr.p_IdDokladu ?? "", a_res, a_log);
            }
            catch (Exception x)
            {
                // Failures while writing to ECM are recorded only in the log; the task result
                // stays as it was.
                a_log.AppendLine("ECM2/ECM3 sa nepodarilo zapísať: " + x.Message);
            }
        }

        /// <summary>Stav zo zisťovania: ECM2 sa mení len pri zmene stavu, nové udalosti idú do ECM3 (podľa ich id).</summary>
        private void m_EcmStav(DocumentContext a_doc, string a_sEfm, string[] a_aCh, StatusResult a_sr, EfakturaVysledok a_res, StringBuilder a_log)
        {
            try
            {
                EcmTracker t = m_Tracker();
                string sDb = _kontext.p_CompanyDb;
                EDocEntry e = t.m_FindByDocument(sDb, c_sProtokol, a_doc.p_ObjType, a_doc.p_DocEntry);
                if (e == null)
                {
                    a_log.AppendLine("ECM2     : doklad nemá záznam - stav sa nezapísal.");
                    return;
                }
                a_res.p_ActionId = e.p_ActionId;
                // The current ECM2 status is passed as the fallback, so a status that maps to
                // itself, or does not map, writes nothing.
                EDocStatus st = EfmCodes.m_StatusFromEfm(a_sEfm, e.p_Status);
                // ECM2 changes only when the status moves. The ECM3 row then stores the e-postman
                // status as its data.
                if (st != e.p_Status)
                {
                    string sText3 = a_aCh[2].Length > 0 ? a_aCh[2] : a_res.p_Sprava;
                    m_EcmZapis(t, e, st, a_aCh[3].Length > 0 ? a_aCh[3] : sText3,
                        EfmCodes.m_LogTypeFromEfm(a_aCh[1], EDocLogType.Receive), sText3, a_sr.p_StavPostara ?? "", a_res, a_log);
                }

                // Data of existing log rows is collected so events already stored are skipped by
                // id. Adding each new id to the list also stops duplicates within the same answer.
                List<string> lstUz = new List<string>();
                foreach (EDocLog l in t.m_GetLogs(sDb, e.p_ActionId)) lstUz.Add((l.p_Data ?? "").Trim());
                foreach (StatusUdalost u in a_sr.p_Udalosti)
                {
                    // Events without an id are never stored.
                    if (string.IsNullOrEmpty(u.p_Id) || lstUz.Contains(u.p_Id.Trim())) continue;
                    t.m_AddLog(sDb, e.p_ActionId, EDocLogType.Note, u.ToString(), u.p_Id.Trim());
                    lstUz.Add(u.p_Id.Trim());
                }
            }
            catch (Exception x)
            {
                a_log.AppendLine("ECM2/ECM3 sa nepodarilo zapísať: " + x.Message);
            }
        }

        private void m_EcmZapis(EcmTracker a_t, EDocEntry a_e, EDocStatus a_st, string a_sSprava, EDocLogType a_typ, string a_sLog, string a_sData,
            EfakturaVysledok a_res, StringBuilder a_log)
        {
            // The status update comes before the log row, and both use the same ActionId.
            a_t.m_UpdateStatus(_kontext.p_CompanyDb, a_e.p_ActionId, a_st, a_sSprava);
            a_t.m_AddLog(_kontext.p_CompanyDb, a_e.p_ActionId, a_typ, a_sLog, a_sData);
            a_res.p_ActionId = a_e.p_ActionId;
            a_res.p_StavECM2 = a_st.ToString();
            // The comparison uses a_e.p_Status as it was read before the update, so it reports
            // whether this call changed the status.
            a_res.p_ZmenenaECM2 = a_st != a_e.p_Status;
            a_log.AppendLine("ECM2     : " + a_e.p_Status + " -> " + a_st + "   (ActionID " + a_e.p_ActionId + ")");
        }

        // ==========================================================================================
        //  POŠTA
        // ==========================================================================================

        /// <summary>Prijme poštu od epoštára z U_CALLAZA_IPP, inak od všetkých so scenárom RECEIVE_*_režim.</summary>
        public EfakturaVysledok m_NacitajPostu()
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            Nastavenia nas = null;
            m_Hlas("eFAKTURA: načítavam poštu...", false);
            log.AppendLine("eFAKTURA - príjem pošty   " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            try
            {
                nas = _kontext.m_Nastavenia();
                // The mode is required because the receive scenario names end with it.
                if ((nas.p_Mod ?? "").Trim().Length == 0) throw new InvalidOperationException("@CALLAZA_FSERV.U_CALLAZA_MOD je prázdne - nevie sa, ktorým scenárom prijímať.");
                ReceiveFlow flow = m_ReceiveFlow(nas);
                string sIpp = (nas.p_PostarPrijem ?? "").Trim().ToUpperInvariant();
                // A postman set in U_CALLAZA_IPP is the only one used; otherwise every postman
                // that ReceiveFlow finds with a receive scenario is processed.
                IList<string> lstPostari = sIpp.Length > 0 ? new List<string> { sIpp } : flow.m_PostariSPrijmom();
                if (lstPostari.Count == 0) throw new InvalidOperationException("Nie je epoštár na príjem: @CALLAZA_FNAS.U_CALLAZA_IPP je prázdne a žiadny epoštár nemá scenár RECEIVE_*_" + flow.p_Mod + ".");

                int iSprav = 0, iChyb = 0;
                foreach (string sKod in lstPostari)
                {
                    string sDovod;
                    // A licence refusal counts as an error and skips that postman.
                    if (!_kontext.m_Licencie().m_SmiePostar(sKod, out sDovod)) { iChyb++; log.AppendLine(sKod + ": " + sDovod); continue; }
                    NastaveniaPostara post = m_NastaveniaPostara(sKod);
                    // Receipt switched off is logged and skipped without counting as an error. A
                    // postman row that did not load is processed anyway.
                    if (post.p_Nacitane && !post.p_MozePrijimat) { log.AppendLine(sKod + ": príjem nie je povolený (U_CALLAZA_TOK = '" + post.p_Tok + "')."); continue; }
                    SpracovanaPosta sp = flow.m_Spracuj(sKod, post.p_Nazov);
                    m_DoLogu(sp, log);
                    iSprav += sp.p_Stiahnutych;
                    iChyb += sp.p_Chyb;
                }
                res.p_PocetSprav = iSprav;
                // The task succeeds only when no postman produced an error; message counts are
                // summed over all of them.
                res.p_OK = iChyb == 0;
                res.p_Sprava = "Prijatých správ: " + iSprav + (iChyb > 0 ? ", chýb " + iChyb : "") + ".";
                if (!res.p_OK) res.p_Chyba = "Pri príjme pošty bolo chýb: " + iChyb + " - podrobnosti v logu.";
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Príjem pošty zlyhal: " + e.Message;
            }
            log.AppendLine("Výsledok : " + res.p_Sprava);
            // The notification carries no document, so it gets an empty object type and entry 0.
            if (nas != null) m_Notifikuj(nas, nas.p_NotifPrijem, !res.p_OK, "eFaktura - príjem pošty", res.p_Sprava + Environment.NewLine + res.p_Chyba, "", 0, log);
            m_Ukonci(res, log, "POSTA");
            return res;
        }

        /// <summary>Prevezme správy z PEPPOL_INPUT_FILE (ReceiveFlow.m_PrevezmiZDisku).</summary>
        public EfakturaVysledok m_PrevezmiZDisku()
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            log.AppendLine("eFAKTURA - prevzatie správ z disku   " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            try
            {
                // Unlike mail receipt, this sends no opening message and no notification; it only
                // logs and counts.
                SpracovanaPosta sp = m_ReceiveFlow(_kontext.m_Nastavenia()).m_PrevezmiZDisku();
                m_DoLogu(sp, log);
                res.p_PocetSprav = sp.p_Stiahnutych;
                res.p_OK = sp.p_Chyb == 0;
                res.p_Sprava = "Prevzatých správ: " + sp.p_Stiahnutych + (sp.p_Chyb > 0 ? ", chýb " + sp.p_Chyb : "") + ".";
                if (!res.p_OK) res.p_Chyba = "chýb " + sp.p_Chyb + " - podrobnosti v logu.";
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Prevzatie z disku zlyhalo: " + e.Message;
            }
            log.AppendLine("Výsledok : " + res.p_Sprava);
            m_Ukonci(res, log, "DISK");
            return res;
        }

        private ReceiveFlow m_ReceiveFlow(Nastavenia a_nas)
        {
            IDbConnection con = _kontext.p_Connection;
            SqlSourceProvider sql = _kontext.m_SqlSource();
            ReceiveFlow f = new ReceiveFlow(con, sql, _kontext.m_Kurier(), _kontext.p_Platform, _kontext.p_CompanyDb);
            f.p_Mod = (a_nas.p_Mod ?? "").Trim().ToUpperInvariant();
            f.p_CommonDb = _kontext.p_CommonDbZakaznika;
            f.p_ObsahRezim = a_nas.p_ObsahRezim;
            // The input folder comes from the settings' send path, and the received, status,
            // substituted and duplicate folders are all derived from it.
            string sVstup = PeppolPaths.m_VstupnyAdresar(con, sql, _kontext.p_CompanyDb, _kontext.p_AppServer, a_nas.p_CestaOdoslanie);
            f.p_InputPath = PeppolPaths.m_PrijatyAdresar(sVstup);
            f.p_StavPath = PeppolPaths.m_StavovyAdresar(sVstup);
            string sPrilohy = PeppolPaths.m_PrilohyAdresar(con, sql, _kontext.p_CompanyDb);
            // When the database gives no attachments folder, "PRILOHY" under the received folder
            // is used.
            f.p_AttachPath = sPrilohy.Length > 0 ? sPrilohy : Path.Combine(f.p_InputPath, "PRILOHY");
            f.p_PodstrcenePath = PeppolPaths.m_PodstrceneAdresar(sVstup);
            f.p_DuplPath = PeppolPaths.m_DuplicitaAdresar(sVstup);
            f.p_Tracker = m_Tracker();
            return f;
        }

        private static void m_DoLogu(SpracovanaPosta a_sp, StringBuilder a_log)
        {
            a_log.AppendLine();
            a_log.AppendLine("=== " + a_sp.p_Postar + "   " + a_sp.p_Scenar + (a_sp.p_Odpovedal ? "" : "   (neodpovedal)"));
            foreach (string s in a_sp.p_Riadky) a_log.AppendLine(s);
        }

        /// <summary>
        /// Prijaté správy, ktoré sa ešte nespracovali: rozloží ich riadky do @CALLAZA_FXMLIO2,
        /// navrhne k nim položky, sklady a kódy DPH, doplní zálohy a prepočíta stav správy.
        /// </summary>
        public EfakturaVysledok m_SpracujPrijate()
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            log.AppendLine("eFAKTURA - spracovanie prijatých správ   " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            try
            {
                Nastavenia nas = _kontext.m_Nastavenia();
                // Only "N" switches decomposition off; blank or any other value leaves it on.
                if ((nas.p_ImpRiadky ?? "").Trim().ToUpperInvariant() == "N")
                {
                    res.p_OK = true;
                    res.p_Sprava = "Rozklad riadkov prijatých správ je vypnutý (U_CALLAZA_IRIAD = N).";
                }
                else
                {
                    XmlIoRepository rep = m_Repo();
                    int iOk = 0, iChyb = 0;
                    // The first column of each row is the message Code.
                    IList<string[]> lst = m_Citaj("SelectPrijateNaSpracovanie", null);
                    foreach (string[] r in lst)
                    {
                        string sCode = r[0];
                        // Each message has its own try block, so one failure is counted and logged
                        // and the next message still runs.
                        try
                        {
                            string sXml = m_XmlSpravy(rep, sCode);
                            if (sXml.Length == 0) throw new InvalidOperationException("XML správy nie je uložené ani na disku.");
                            // A non-empty message from m_RozoberRiadky is logged but does not fail
                            // the message.
                            string sRoz = rep.m_RozoberRiadky(sCode, sXml);
                            if (sRoz.Length > 0) log.AppendLine("  " + sCode + ": " + sRoz);
                            IList<RiadokIo2> lstNavrh;
                            // Code 0 asks for proposals on all lines. A proposal that ends
                            // incomplete is only logged.
                            EfakturaVysledok vn = m_Navrhni(rep, sCode, 0, sXml, nas, out lstNavrh);
                            foreach (RiadokIo2 n in lstNavrh)
                            {
                                // A line that has an item and an empty or "N" state moves to "R"
                                // before saving; other states are kept.
                                if (n.p_Item.Length > 0 && (n.p_Stav.Length == 0 || n.p_Stav == "N")) n.p_Stav = "R";
                                string sUloz = rep.m_UlozRiadok(n);
                                if (sUloz.Length > 0) log.AppendLine("  " + sCode + ": " + sUloz);
                            }
                            // Deposits are filled after the proposals are saved, because
                            // m_DoplnZalohy reads the lines back from the repository.
                            EfakturaVysledok vz = m_DoplnZalohy(sCode);
                            // Counts are recomputed last; an error here fails the message.
                            string sPocty = rep.m_SetPocty(sCode);
                            if (sPocty.Length > 0) throw new InvalidOperationException(sPocty);
                            log.AppendLine("  " + sCode + ": " + vn.p_Sprava + "   " + vz.p_Sprava);
                            iOk++;
                        }
                        catch (Exception e)
                        {
                            iChyb++;
                            log.AppendLine("  " + sCode + ": CHYBA - " + e.Message);
                        }
                    }
                    res.p_PocetSprav = iOk;
                    res.p_OK = iChyb == 0;
                    // Reports processed out of found, for example "3 z 4, chýb 1".
                    res.p_Sprava = "Spracovaných správ: " + iOk + " z " + lst.Count + (iChyb > 0 ? ", chýb " + iChyb : "") + ".";
                    if (!res.p_OK) res.p_Chyba = "Niektoré správy sa nespracovali - podrobnosti v logu.";
                }
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Spracovanie prijatých správ zlyhalo: " + e.Message;
            }
            log.AppendLine("Výsledok : " + res.p_Sprava);
            m_Ukonci(res, log, "SPRACOVANIE");
            return res;
        }

        // ==========================================================================================
        //  VÄZBA PRIJATEJ SPRÁVY NA DOKLAD
        // ==========================================================================================

        /// <summary>
        /// Previaže prijaté správy bez dokladu (a správy s predbežne zadaným dokladom na doklad,
        /// ktorý z neho vznikol). Previaže sa len jednoznačný doklad. Rozsah: U_CALLAZA_IPARR
        /// (D = správy za posledných 24 hodín, inak všetky).
        /// </summary>
        public EfakturaVysledok m_DohladajDoklady()
        {
            EfakturaVysledok res = new EfakturaVysledok();
            StringBuilder log = new StringBuilder();
            try
            {
                Nastavenia nas = _kontext.m_Nastavenia();
                // "D" looks back 24 hours from now; any other value uses a fixed early date, which
                // takes in all messages.
                DateTime dtOd = (nas.p_ImpPreviazanieRozsah ?? "").Trim().ToUpperInvariant() == "D"
                    ? DateTime.Now.AddDays(-1) : new DateTime(2000, 1, 1);
                XmlIoRepository rep = m_Repo();
                // Each row is [Code, CardCode, ObjType, DocEntry], passed in that order to
                // m_KandidatiDokladov.
                IList<string[]> lst = m_Citaj("SelectPrijateNaPrevazanie", null, "OdDatumu", dtOd);
                int iPrev = 0, iViac = 0;
                foreach (string[] r in lst)
                {
                    IList<string[]> k = m_KandidatiDokladov(rep, r[0], r[1], r[2], m_Int(r[3]));
                    // Exactly one candidate is linked, several are left for manual choice, and
                    // none is skipped silently.
                    if (k.Count == 1)
                    {
                        string s = rep.m_SetDoklad(r[0], k[0][0], m_Int(k[0][1]));
                        // A repository error stops the whole run through the catch block; links
                        // made before it remain.
                        if (s.Length > 0) throw new InvalidOperationException(s);
                        iPrev++;
                        log.AppendLine("  " + r[0] + " -> " + k[0][0] + "/" + k[0][1] + "   " + k[0][2]);
                    }
                    else if (k.Count > 1)
                    {
                        iViac++;
                        log.AppendLine("  " + r[0] + ": dokladov je " + k.Count + " - vyber ručne");
                    }
                }
                // The run counts as OK even when some messages stayed ambiguous.
                res.p_OK = true;
                res.p_PocetSprav = iPrev;
                res.p_Sprava = "Previazaných správ: " + iPrev + " z " + lst.Count + (iViac > 0 ? ", nejednoznačných " + iViac : "") + ".";
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Dohľadanie dokladov zlyhalo: " + e.Message;
            }
            // Unlike the other tasks, this writes no log file and sends no p_Hlasenie message; the
            // log is returned in p_Log only.
            res.p_Log = log.ToString();
            return res;
        }

        /// <summary>Doklad k jednej správe: jeden sa rovno previaže, viac ich vráti na výber (ObjTyp|DocEntry, popis).</summary>
        public EfakturaVysledok m_DohladajDokladJeden(string a_sCode, out IList<string[]> a_lstKandidati)
        {
            a_lstKandidati = null;
            EfakturaVysledok res = new EfakturaVysledok();
            try
            {
                string[] h = m_Hlavicka(a_sCode);
                if (h == null) throw new InvalidOperationException("Správa " + a_sCode + " sa nenašla.");
                int iDoc = m_Int(h[2]);
                // An existing link is final unless its type is "112". Such a message is searched
                // again, with its entry passed on as DraftKey.
                if (iDoc > 0 && h[1] != "112")
                {
                    res.p_OK = true;
                    res.p_Sprava = "Správa " + a_sCode + " už má doklad " + h[1] + "/" + iDoc + ".";
                    return res;
                }
                if (h[3].Length == 0) throw new InvalidOperationException("Správa " + a_sCode + " nemá dodávateľa - najprv ho dohľadaj (dvojklik na Partner).");

                XmlIoRepository rep = m_Repo();
                IList<string[]> k = m_KandidatiDokladov(rep, a_sCode, h[3], h[1], iDoc);
                if (k.Count == 0)
                {
                    res.p_OK = true;
                    res.p_Sprava = "K správe " + a_sCode + " sa doklad partnera " + h[3] + " nenašiel.";
                    return res;
                }
                // A single candidate is linked straight away, and the result of the link is
                // returned.
                if (k.Count == 1) return m_PripojDoklad(a_sCode, k[0][0], m_Int(k[0][1]));

                List<string[]> lst = new List<string[]>();
                // Choices are returned as ["ObjTyp|DocEntry", description], for example "X|42".
                foreach (string[] d in k) lst.Add(new string[] { d[0] + "|" + d[1], d[2] });
                a_lstKandidati = lst;
                res.p_OK = true;
                res.p_Sprava = "K správe " + a_sCode + " sa našlo " + k.Count + " dokladov - vyber ten správny.";
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Dohľadanie dokladu zlyhalo: " + e.Message;
            }
            return res;
        }

        public EfakturaVysledok m_PripojDoklad(string a_sCode, string a_sObjType, int a_iDocEntry)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            // The existing link is not checked here; the message text comes back as the
            // repository's error string.
            string s = m_Repo().m_SetDoklad(a_sCode, (a_sObjType ?? "").Trim(), a_iDocEntry);
            res.p_OK = s.Length == 0;
            res.p_Chyba = s;
            res.p_Sprava = res.p_OK ? "Správa " + a_sCode + " je previazaná s dokladom " + a_sObjType + "/" + a_iDocEntry + "." : s;
            return res;
        }

        /// <summary>Doklady k správe: [ObjTyp, DocEntry, popis]. Dodávateľ je povinný; číslo a VS sú zo správy.</summary>
        private IList<string[]> m_KandidatiDokladov(XmlIoRepository a_rep, string a_sCode, string a_sCard, string a_sObjTyp, int a_iDocEntry)
        {
            List<string[]> lst = new List<string[]>();
            // An empty card returns an empty list without running any query.
            if (string.IsNullOrEmpty(a_sCard)) return lst;
            string sXml = m_XmlSpravy(a_rep, a_sCode);
            string sCislo = PostaNastroje.m_HodnotaZXml(sXml, "cbc:ID");
            string sVs = PostaNastroje.m_HodnotaZXml(sXml, "cac:PaymentMeans/cbc:PaymentID");
            // DraftKey carries the entry only when the type is "112"; otherwise it is 0.
            int iDraft = a_sObjTyp == "112" ? a_iDocEntry : 0;
            foreach (string[] d in m_Citaj("SelectDokladyKSprave", null, "CardCode", a_sCard, "Cislo", sCislo, "Vs", sVs, "DraftKey", iDraft))
            {
                // Candidate rows carry type, entry, number, a fourth value, total and reference;
                // the third element is the text shown for choosing.
                lst.Add(new string[] { d[0], d[1], "typ " + d[0] + "   č. " + d[2] + "   " + d[3] + "   spolu " + d[4] + "   ref. " + d[5] });
            }
            return lst;
        }

        // ==========================================================================================
        //  DODÁVATEĽ A TYP DOKLADU PRIJATEJ SPRÁVY
        // ==========================================================================================

        public EfakturaVysledok m_DohladajDodavatela(string a_sCode, bool a_bZapisat)
        {
            return m_DohladajDodavatela(a_sCode, a_bZapisat, "");
        }

        /// <summary>
        /// Kandidáti na partnera správy (p_Kandidati: CardCode, popis). So zápisom sa k správe zapíše
        /// a_sCardCode, bez neho nájdený partner.
        /// </summary>
        public EfakturaVysledok m_DohladajDodavatela(string a_sCode, bool a_bZapisat, string a_sCardCode)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            try
            {
                DodavatelZoSpravy d = m_DodavatelZoSpravy(a_sCode);
                if (d == null) throw new InvalidOperationException("XML správy " + a_sCode + " sa nenašlo.");
                res.p_Kandidati = d.p_Kandidati;
                res.p_OK = true;
                res.p_Sprava = d.p_Popis;
                // Without writing, only the candidates and the description are returned.
                if (!a_bZapisat) return res;

                // An explicit card wins, then the card that was found. If both are empty the call
                // fails.
                string sKod = (a_sCardCode ?? "").Trim();
                if (sKod.Length == 0) sKod = d.p_CardCode;
                if (sKod.Length == 0) throw new InvalidOperationException("Partner sa nenašiel - nie je čo zapísať. " + d.p_Popis);
                string s = m_Repo().m_SetPartner(a_sCode, sKod, d.p_Nazov);
                if (s.Length > 0) throw new InvalidOperationException(s);
                res.p_Sprava = "K správe " + a_sCode + " je zapísaný partner " + sKod + ".";
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "Dodávateľ: " + e.Message;
            }
            return res;
        }

        /// <summary>Údaje dodávateľa zo správy (Dodavatel.m_Zisti); null, keď XML správy nie je.</summary>
        public DodavatelZoSpravy m_DodavatelZoSpravy(string a_sCode)
        {
            string sXml = m_XmlSpravy(m_Repo(), a_sCode);
            if (sXml.Length == 0) return null;
            return Dodavatel.m_Zisti(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb, _kontext.m_Nastavenia(), sXml);
        }

        /// <summary>Cieľové doklady prijatých správ z @CALLAZA_FPREV, skupina PEPPOL_OBJ: [ObjTyp, popis].</summary>
        public IList<string[]> m_CieloveObjekty()
        {
            return m_Citaj("SelectCieloveObjekty", null, "Skupina", c_sSkupinaObj);
        }

        /// <summary>Typ dokladu, do ktorého sa prijatá správa naimportuje (správa ešte bez dokladu).</summary>
        public EfakturaVysledok m_NastavTypDokladu(string a_sCode, string a_sObjType)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            string[] h = m_Hlavicka(a_sCode);
            if (h == null) res.p_Sprava = "Správa " + a_sCode + " sa nenašla.";
            else if (m_Int(h[2]) > 0) res.p_Sprava = "Správa " + a_sCode + " už má doklad " + h[1] + "/" + h[2] + " - typ sa nemení.";
            else
            {
                // DocEntry 0 records only the target type, so the message still counts as having
                // no document.
                string s = m_Repo().m_SetDoklad(a_sCode, (a_sObjType ?? "").Trim(), 0);
                res.p_OK = s.Length == 0;
                res.p_Sprava = res.p_OK ? "Správa " + a_sCode + " sa naimportuje do dokladu typu " + a_sObjType + "." : s;
            }
            if (!res.p_OK) res.p_Chyba = res.p_Sprava;
            return res;
        }

        /// <summary>Ručne zvolený druh dokladu (I/S/prázdne).</summary>
        public string m_Druh(string a_sCode)
        {
            return m_Repo().m_Druh(a_sCode);
        }

        public string m_SetDruh(string a_sCode, string a_sDruh)
        {
            return m_Repo().m_SetDruh(a_sCode, a_sDruh);
        }

        // ==========================================================================================
        //  RIADKY PRIJATEJ SPRÁVY
        // ==========================================================================================

        /// <summary>Riadky správy do mriežky (stĺpce i_asStlpceRiadkov); ešte nerozložené sa rozložia.</summary>
        public IList<string[]> m_RiadkyPreMriezku(string a_sCode, EfakturaVysledok a_res)
        {
            List<string[]> lst = new List<string[]>();
            XmlIoRepository rep = m_Repo();
            string sXml = m_XmlSpravy(rep, a_sCode);
            string sChyba;
            // Reading the lines can decompose them from the XML as a side effect, which writes the
            // lines to the repository.
            IList<RiadokIo2> lstRiadky = m_RiadkyIo(rep, a_sCode, sXml, out sChyba);
            Dictionary<int, RiadokZoSpravy> dicSprava = m_RiadkySpravy(sXml);
            foreach (RiadokIo2 r in lstRiadky)
            {
                RiadokZoSpravy m;
                // A stored line with no XML line of the same p_Poradie gets an empty
                // RiadokZoSpravy for the XML columns.
                if (!dicSprava.TryGetValue(r.p_Poradie, out m)) m = new RiadokZoSpravy();
                // The 22 values must follow i_asStlpceRiadkov; changing either one means changing
                // the other.
                lst.Add(new string[]
                {
                    r.p_Code.ToString(CultureInfo.InvariantCulture), r.p_Poradie.ToString(CultureInfo.InvariantCulture), m.p_Popis,
                    r.p_KodDodavatela, r.p_Ean, m.p_Mnozstvo, m.p_MjDodavatela, m.p_Cena, m.p_Suma, m.p_DphPercento,
                    r.p_Item, r.p_Sklad, r.p_Mj, r.p_Dph, r.p_Ucet, r.p_Stredisko, r.p_Zaloha, r.p_ZalCislo,
                    r.p_ItemZdroj, r.p_DphZdroj, r.p_Stav, r.p_Poznamka
                });
            }
            // a_res is optional; when given it reports the line count or the error from reading
            // the lines.
            if (a_res != null)
            {
                a_res.p_OK = sChyba.Length == 0;
                a_res.p_Sprava = sChyba.Length > 0 ? sChyba : "riadkov " + lst.Count;
                a_res.p_Chyba = sChyba;
            }
            return lst;
        }

        public EfakturaVysledok m_UlozRiadok(RiadokIo2 a_r)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            string s = m_Repo().m_UlozRiadok(a_r);
            res.p_OK = s.Length == 0;
            res.p_Chyba = s;
            res.p_Sprava = res.p_OK ? "uložené" : s;
            return res;
        }

        /// <summary>Prepočíta stav spárovania správy podľa uložených riadkov (U_CALLAZA_RPOC/RNAJ/RDAT).</summary>
        public EfakturaVysledok m_PrepocitajStav(string a_sCode)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            string s = m_Repo().m_SetPocty(a_sCode);
            res.p_OK = s.Length == 0;
            res.p_Chyba = s;
            // On success p_Sprava is empty, since it holds the repository's error string.
            res.p_Sprava = s;
            return res;
        }

        /// <summary>Sklady položky (OITW): [WhsCode, názov].</summary>
        public IList<string[]> m_SkladyKPolozke(string a_sItem)
        {
            return m_Citaj("SelectSkladyPolozky", null, "ItemCode", (a_sItem ?? "").Trim());
        }

        /// <summary>
        /// Návrh prázdnych hodnôt riadkov (a_iCode = 0 všetky): položka z predošlých správ partnera
        /// (U_CALLAZA_IUCEN obsahuje P) a podľa kľúčov U_CALLAZA_IKLUC (B kód kupujúceho,
        /// K kód dodávateľa, I EAN), sklad podľa U_CALLAZA_ISKLAD (I sklad položky, F sklad firmy,
        /// 1 prvý sklad položky), kód DPH podľa sadzby. Do databázy sa nezapisuje.
        /// </summary>
        public EfakturaVysledok m_NavrhniRiadky(string a_sCode, int a_iCode, out IList<RiadokIo2> a_lstNavrh)
        {
            XmlIoRepository rep = m_Repo();
            // Settings are read fresh, and the proposal is not written to the database.
            return m_Navrhni(rep, a_sCode, a_iCode, m_XmlSpravy(rep, a_sCode), _kontext.m_Nastavenia(), out a_lstNavrh);
        }

        private EfakturaVysledok m_Navrhni(XmlIoRepository a_rep, string a_sCode, int a_iCode, string a_sXml, Nastavenia a_nas, out IList<RiadokIo2> a_lstNavrh)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            List<RiadokIo2> lst = new List<RiadokIo2>();
            // The out list is assigned before the try block, so callers get a list even when the
            // proposal fails, possibly with some lines already in it.
            a_lstNavrh = lst;
            StringBuilder log = new StringBuilder();
            try
            {
                string[] h = m_Hlavicka(a_sCode);
                // A missing header gives an empty card, which turns off learning from earlier
                // messages and adds a note to the message.
                string sCard = h == null ? "" : h[3];
                string sChyba;
                IList<RiadokIo2> lstRiadky = m_RiadkyIo(a_rep, a_sCode, a_sXml, out sChyba);
                if (sChyba.Length > 0) throw new InvalidOperationException(sChyba);
                Dictionary<int, RiadokZoSpravy> dicSprava = m_RiadkySpravy(a_sXml);
                int iHotove = 0;
                foreach (RiadokIo2 r in lstRiadky)
                {
                    // A positive a_iCode limits the proposal to that one line.
                    if (a_iCode > 0 && r.p_Code != a_iCode) continue;
                    // Deposit lines "Z" are neither proposed nor returned, so m_SpracujPrijate
                    // does not save them again here.
                    if (r.p_Zaloha == "Z") continue;
                    RiadokZoSpravy m;
                    // m stays null when the XML has no matching line; m_Navrh handles that.
                    dicSprava.TryGetValue(r.p_Poradie, out m);
                    m_Navrh(r, m, sCard, a_nas, a_sCode);
                    lst.Add(r);
                    if (r.p_Item.Length > 0 || r.p_Ucet.Length > 0) iHotove++;
                    log.AppendLine("riadok " + r.p_Poradie + ": " + (r.p_Item.Length > 0 ? "položka " + r.p_Item : r.p_Ucet.Length > 0 ? "účet " + r.p_Ucet : "-")
                        + (r.p_Sklad.Length > 0 ? ", sklad " + r.p_Sklad : "") + (r.p_Dph.Length > 0 ? ", DPH " + r.p_Dph : "")
                        + (r.p_Poznamka.Length > 0 ? "   (" + r.p_Poznamka + ")" : ""));
                }
                // OK means every proposed line has an item or an account; with no lines at all
                // this is 0 == 0 and so OK.
                res.p_OK = iHotove == lst.Count;
                res.p_Sprava = "navrhnuté riadky: " + iHotove + " z " + lst.Count + (sCard.Length == 0 ? "   (správa nemá partnera)" : "");
            }
            catch (Exception e)
            {
                res.p_OK = false;
                res.p_Chyba = e.Message;
                res.p_Sprava = "návrh riadkov zlyhal - " + e.Message;
            }
            res.p_Log = log.ToString();
            return res;
        }

        /// <summary>Doplní prázdne hodnoty jedného riadku; diagnostika ide do p_Poznamka.</summary>
        private void m_Navrh(RiadokIo2 a_r, RiadokZoSpravy a_m, string a_sCard, Nastavenia a_nas, string a_sCode)
        {
            List<string> lstPoz = new List<string>();
            // Item search runs only for lines with neither an item nor an account.
            if (a_r.p_Item.Length == 0 && a_r.p_Ucet.Length == 0)
            {
                // Learning from earlier messages runs when m_Poradie gives 'P' a positive position
                // in U_CALLAZA_IUCEN and the card is known.
                if (Nastavenia.m_Poradie(a_nas.p_ImpUcenie, 'P') > 0 && a_sCard.Length > 0)
                {
                    IList<string[]> p = m_Citaj("SelectNavrhZPredoslych", null, "CardCode", a_sCard, "KodD", a_r.p_KodDodavatela,
                        "Ean", a_r.p_Ean, "Popis", a_m == null ? "" : a_m.p_Popis, "Code", a_sCode);
                    if (p.Count > 0)
                    {
                        // The first row wins. Item and account are overwritten, while warehouse,
                        // unit, VAT and cost centre are filled only when empty.
                        a_r.p_Item = p[0][0];
                        if (a_r.p_Sklad.Length == 0) a_r.p_Sklad = p[0][1];
                        if (a_r.p_Mj.Length == 0) a_r.p_Mj = p[0][2];
                        if (a_r.p_Dph.Length == 0 && p[0][3].Length > 0) { a_r.p_Dph = p[0][3]; a_r.p_DphZdroj = "UCENIE"; }
                        a_r.p_Ucet = p[0][4];
                        if (a_r.p_Stredisko.Length == 0) a_r.p_Stredisko = p[0][5];
                        if (a_r.p_Item.Length > 0) a_r.p_ItemZdroj = "UCENIE";
                        lstPoz.Add("podľa predošlej správy partnera");
                    }
                }
                // Keys are tried in the order of their characters, so "KI" tries the supplier code
                // and then the EAN. The loop stops at the first line with an item or account, and
                // unknown characters are skipped.
                foreach (char c in (a_nas.p_ImpKluc ?? "").Trim().ToUpperInvariant())
                {
                    if (a_r.p_Item.Length > 0 || a_r.p_Ucet.Length > 0) break;
                    string sHodnota = c == 'B' ? a_r.p_KodNas : c == 'K' ? a_r.p_KodDodavatela : c == 'I' ? a_r.p_Ean : "";
                    if (sHodnota.Length == 0) continue;
                    IList<string[]> p = m_Citaj("SelectPolozkaNavrh", null, "Kluc", c.ToString(), "Hodnota", sHodnota, "CardCode", a_sCard);
                    // Only a unique match is taken. Several matches are noted and the next key is
                    // tried; no match adds nothing.
                    if (p.Count == 1)
                    {
                        a_r.p_Item = p[0][0];
                        a_r.p_ItemZdroj = c == 'B' ? "KOD_NAS" : c == 'K' ? "KOD_DOD" : "EAN";
                        lstPoz.Add("položka podľa " + a_r.p_ItemZdroj + " " + sHodnota);
                    }
                    else if (p.Count > 1) lstPoz.Add(c + " '" + sHodnota + "' sedí na " + p.Count + " položiek");
                }
                if (a_r.p_Item.Length == 0 && a_r.p_Ucet.Length == 0) lstPoz.Add("položka sa nenašla - doplň položku alebo účet");
            }

            // The item is looked up again by key "B" with its own code to get the unit (column 1)
            // and the item and firm warehouses (columns 2 and 3).
            if (a_r.p_Item.Length > 0 && (a_r.p_Sklad.Length == 0 || a_r.p_Mj.Length == 0))
            {
                IList<string[]> pol = m_Citaj("SelectPolozkaNavrh", null, "Kluc", "B", "Hodnota", a_r.p_Item, "CardCode", a_sCard);
                if (pol.Count > 0)
                {
                    if (a_r.p_Mj.Length == 0) a_r.p_Mj = pol[0][1];
                    if (a_r.p_Sklad.Length == 0)
                    {
                        IList<string[]> lstSklady = m_SkladyKPolozke(a_r.p_Item);
                        // Warehouse rules run in the order of U_CALLAZA_ISKLAD. A candidate counts
                        // only if the item's warehouse list contains it, ignoring case, and the
                        // list's spelling is used.
                        foreach (char c in (a_nas.p_ImpSklad ?? "").Trim().ToUpperInvariant())
                        {
                            // With "IF", the item's warehouse is tried first and the firm's next;
                            // '1' takes the first warehouse in the list.
                            string s = c == 'I' ? pol[0][2] : c == 'F' ? pol[0][3] : c == '1' && lstSklady.Count > 0 ? lstSklady[0][0] : "";
                            foreach (string[] w in lstSklady)
                                if (s.Length > 0 && string.Equals(w[0], s, StringComparison.OrdinalIgnoreCase)) { a_r.p_Sklad = w[0]; break; }
                            if (a_r.p_Sklad.Length > 0) break;
                        }
                        if (a_r.p_Sklad.Length == 0) lstPoz.Add("sklad sa neurčil");
                    }
                }
            }

            decimal dSadzba;
            // A VAT code from the rate is looked up only when none is set and an XML line exists.
            // A comma is read as a decimal point, so "20,5" becomes 20.5, and an unreadable rate
            // is skipped without a note.
            if (a_r.p_Dph.Length == 0 && a_m != null
                && decimal.TryParse((a_m.p_DphPercento ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out dSadzba))
            {
                IList<string[]> p = m_Citaj("SelectDphPodlaSadzby", null, "Sadzba", dSadzba);
                // Only exactly one VAT code for the rate is accepted; none or several are noted.
                if (p.Count == 1) { a_r.p_Dph = p[0][0]; a_r.p_DphZdroj = "SADZBA"; }
                else lstPoz.Add(p.Count == 0 ? "kód DPH so sadzbou " + a_m.p_DphPercento + " % nie je" : "sadzbe " + a_m.p_DphPercento + " % zodpovedá " + p.Count + " kódov DPH");
            }
            // The notes replace any earlier p_Poznamka; when there are none it becomes "".
            a_r.p_Poznamka = string.Join("; ", lstPoz.ToArray());
        }

        /// <summary>Riadky odpočtu zálohy (Z) dostanú náš zálohový doklad partnera podľa čísla zálohy.</summary>
        public EfakturaVysledok m_DoplnZalohy(string a_sCode)
        {
            EfakturaVysledok res = new EfakturaVysledok();
            XmlIoRepository rep = m_Repo();
            string[] h = m_Hlavicka(a_sCode);
            string sCard = h == null ? "" : h[3];
            int iZal = 0, iDopl = 0;
            List<string> lstChyby = new List<string>();
            foreach (RiadokIo2 r in rep.m_Riadky(a_sCode))
            {
                // Only "Z" lines that have a number and no linked document yet are handled, so a
                // rerun skips lines already filled.
                if (r.p_Zaloha != "Z" || r.p_ZalCislo.Length == 0 || r.p_ZalDocEntry > 0) continue;
                iZal++;
                IList<string[]> d = m_Citaj("SelectZalohaPodlaCisla", null, "CardCode", sCard, "Cislo", r.p_ZalCislo, "Vs", "", "Poziadavka", "N");
                // Exactly one matching document is needed; other counts are reported with the
                // number found.
                if (d.Count != 1) { lstChyby.Add("záloha " + r.p_ZalCislo + ": dokladov " + d.Count); continue; }
                // The first column is the DocEntry; the third fills the amount only when it is
                // empty.
                r.p_ZalDocEntry = m_Int(d[0][0]);
                if (r.p_ZalSuma.Length == 0) r.p_ZalSuma = d[0][2];
                string s = rep.m_UlozZalohu(r);
                if (s.Length > 0) lstChyby.Add(s);
                else iDopl++;
            }
            res.p_OK = lstChyby.Count == 0;
            res.p_Chyba = string.Join("; ", lstChyby.ToArray());
            // Without deposit lines the message is "", so the processing log gets no extra text.
            res.p_Sprava = iZal == 0 ? "" : "zálohy doplnené " + iDopl + " z " + iZal + (res.p_OK ? "" : " - " + res.p_Chyba);
            return res;
        }

        // ==========================================================================================
        //  PODKLAD PRE DOKLAD V SAP
        // ==========================================================================================

        /// <summary>Podklad predbežne zadaného / ručne otváraného dokladu z prijatej správy a jej riadkov.</summary>
        public PodkladDokladu m_PodkladDokladu(string a_sCode)
        {
            PodkladDokladu p = new PodkladDokladu();
            try
            {
                string[] h = m_Hlavicka(a_sCode);
                // The checks run in order, and each one returns with p_Chyba set instead of
                // throwing.
                if (h == null) { p.p_Chyba = "Správa " + a_sCode + " sa nenašla."; return p; }
                // Direction "I" is required.
                if (h[0] != "I") { p.p_Chyba = "Správa " + a_sCode + " nie je prijatá."; return p; }
                XmlIoRepository rep = m_Repo();
                string sXml = m_XmlSpravy(rep, a_sCode);
                if (sXml.Length == 0) { p.p_Chyba = "XML správy " + a_sCode + " nie je uložené ani na disku."; return p; }
                if (h[3].Length == 0) { p.p_Chyba = "Správa nemá dodávateľa - dohľadaj ho dvojklikom na Partner."; return p; }

                XmlDocument x = new XmlDocument();
                // Malformed XML throws here, and the catch at the end turns it into p_Chyba.
                x.LoadXml(sXml);
                p.p_Koren = x.DocumentElement.LocalName;
                p.p_CardCode = h[3];
                p.p_ObjTyp = h[1];
                p.p_CisloDodavatela = PostaNastroje.m_HodnotaZXml(sXml, "cbc:ID");
                p.p_DatumDokladu = m_Datum8(PostaNastroje.m_HodnotaZXml(sXml, "cbc:IssueDate"));
                p.p_DatumDph = m_Datum8(PostaNastroje.m_HodnotaZXml(sXml, "cbc:TaxPointDate|cbc:IssueDate"));
                p.p_Splatnost = m_Datum8(PostaNastroje.m_HodnotaZXml(sXml, "cbc:DueDate|cac:PaymentMeans/cbc:PaymentDueDate"));
                p.p_Mena = PostaNastroje.m_HodnotaZXml(sXml, "cbc:DocumentCurrencyCode");
                p.p_Spolu = PostaNastroje.m_HodnotaZXml(sXml, "cac:LegalMonetaryTotal/cbc:PayableAmount");
                p.p_VarSymbol = PostaNastroje.m_HodnotaZXml(sXml, "cac:PaymentMeans/cbc:PaymentID");
                p.p_Poznamka = PostaNastroje.m_HodnotaZXml(sXml, "cbc:Note");
                p.p_Druh = rep.m_Druh(a_sCode);
                p.p_Rezervujuca = rep.m_Rezervujuca(a_sCode);

                string sChyba;
                IList<RiadokIo2> lstRiadky = m_RiadkyIo(rep, a_sCode, sXml, out sChyba);
                if (sChyba.Length > 0) { p.p_Chyba = sChyba; return p; }
                Dictionary<int, RiadokZoSpravy> dicSprava = m_RiadkySpravy(sXml);
                foreach (RiadokIo2 r in lstRiadky)
                {
                    // "Z" lines go to p_Zalohy instead of the document lines.
                    if (r.p_Zaloha == "Z")
                    {
                        p.p_Zalohy.Add(new ZalohaDokladu { p_Cislo = r.p_ZalCislo, p_DocEntry = r.p_ZalDocEntry, p_Suma = r.p_ZalSuma });
                        continue;
                    }
                    RiadokZoSpravy m;
                    if (!dicSprava.TryGetValue(r.p_Poradie, out m)) m = new RiadokZoSpravy();
                    p.p_Riadky.Add(new RiadokDokladu
                    {
                        p_Item = r.p_Item, p_Popis = m.p_Popis, p_Mnozstvo = m.p_Mnozstvo, p_Cena = m.p_Cena, p_Suma = m.p_Suma,
                        p_Dph = r.p_Dph, p_Sklad = r.p_Sklad, p_Mj = r.p_Mj, p_Ucet = r.p_Ucet, p_Stredisko = r.p_Stredisko
                    });
                    // Any line with an item marks the document as item-based. A line with neither
                    // item nor account is kept but noted.
                    if (r.p_Item.Length > 0) p.p_Tovarovy = true;
                    else if (r.p_Ucet.Length == 0) p.p_Poznamky.Add("riadok " + r.p_Poradie + " nemá položku ani účet");
                }

                // For type "204" exactly one paid request matching card, number and VS is needed.
                // Other types fail when they have no lines, while "204" does not.
                if (p.p_ObjTyp == "204")
                {
                    // Zálohová faktúra sa zakladá z našej uhradenej požiadavky na zálohu.
                    IList<string[]> d = m_Citaj("SelectZalohaPodlaCisla", null, "CardCode", p.p_CardCode, "Cislo", p.p_CisloDodavatela, "Vs", p.p_VarSymbol, "Poziadavka", "Y");
                    if (d.Count == 1) p.p_ZalPoziadavka = m_Int(d[0][0]);
                    else p.p_Chyba = "K zálohovej faktúre " + p.p_CisloDodavatela + " sa " + (d.Count == 0 ? "nenašla" : "našlo " + d.Count)
                        + " uhradená požiadavka na zálohu partnera " + p.p_CardCode + ".";
                }
                else if (p.p_Riadky.Count == 0) p.p_Chyba = "Správa " + a_sCode + " nemá riadky dokladu.";
            }
            catch (Exception e)
            {
                // Any exception becomes p_Chyba; whatever was filled before it stays in the
                // object.
                p.p_Chyba = "Podklad zo správy " + a_sCode + " sa nepodarilo zostaviť: " + e.Message;
            }
            return p;
        }

        /// <summary>Hlavička príjemky (OPDN): [CardCode, DocNum, NumAtCard, DocDate, DocType]; null ak nie je.</summary>
        public string[] m_HlavickaPrijemky(int a_iDocEntry)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The table name goes into the SQL text through m_Objekt for the platform and company,
            // while DocEntry is bound as a parameter.
            dic["DocTable"] = SqlSourceProvider.m_Objekt(_kontext.p_Platform, _kontext.p_CompanyDb, "OPDN");
            IList<string[]> lst = m_Citaj("SelectHlavickaDokladu", dic, "DocEntry", a_iDocEntry);
            return lst.Count > 0 ? lst[0] : null;
        }

        /// <summary>Nevyfakturované riadky príjemky (PDN1): [LineNum, ItemCode, LineTotal].</summary>
        public IList<string[]> m_RiadkyPrijemky(int a_iDocEntry)
        {
            return m_RiadkyDokladu("PDN1", a_iDocEntry, "Y");
        }

        /// <summary>Riadky požiadavky na zálohu (DPO1): [LineNum, ItemCode, LineTotal].</summary>
        public IList<string[]> m_RiadkyPoziadavky(int a_iDocEntry)
        {
            return m_RiadkyDokladu("DPO1", a_iDocEntry, "N");
        }

        private IList<string[]> m_RiadkyDokladu(string a_sTabulka, int a_iDocEntry, string a_sLenOtvorene)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["LineTable"] = SqlSourceProvider.m_Objekt(_kontext.p_Platform, _kontext.p_CompanyDb, a_sTabulka);
            // Receipt lines use LenOtvorene "Y" and request lines "N".
            return m_Citaj("SelectRiadkyDokladu", dic, "DocEntry", a_iDocEntry, "LenOtvorene", a_sLenOtvorene);
        }

        // ==========================================================================================
        //  LOGY
        // ==========================================================================================

        /// <summary>Zobrazí log výsledku (p_LogSubor).</summary>
        public void m_ZobrazLog(EfakturaVysledok a_res)
        {
            if (a_res != null) m_ZobrazLogSubor(a_res.p_LogSubor);
        }

        /// <summary>
        /// Otvorí súbor logu, ak ho smie vidieť: nie v službe, a buď @CALLAZA_FSERV.U_CALLAZA_LOGOP
        /// je áno, alebo prihlásený používateľ je v p_UzivateliaLogu.
        /// </summary>
        public void m_ZobrazLogSubor(string a_sSubor)
        {
            // Nothing happens in the service, or when the path is empty or the file is missing.
            if (p_BeziVSluzbe || string.IsNullOrEmpty(a_sSubor) || !File.Exists(a_sSubor)) return;
            if (!Prepinac.m_Ano(_kontext.m_Nastavenia().p_ZobrazitLog)
                && Array.IndexOf(p_UzivateliaLogu ?? new int[0], _kontext.p_Company.UserSignature) < 0) return;
            // Process.Start opens the file with the program the system associates with it.
            Process.Start(a_sSubor);
        }

        /// <summary>Zapíše log importu (a_sNazov_yyyyMMdd_HHmmss.txt) a vráti cestu k nemu.</summary>
        public string m_ZapisLogImportu(string a_sNazov, string a_sText)
        {
            // Empty text writes no file and returns "".
            if (string.IsNullOrEmpty(a_sText)) return "";
            return m_ZapisLog(a_sNazov, a_sText);
        }

        private string m_ZapisLog(string a_sMeno, string a_sText)
        {
            string sDir = (_kontext.m_Nastavenia().p_CestaApiLog ?? "").Trim();
            // Without a configured folder, logs go to CALLAZA_EFAKTURA and the company database
            // name under the temp folder.
            if (sDir.Length == 0) sDir = Path.Combine(Path.Combine(Path.GetTempPath(), "CALLAZA_EFAKTURA"), (_kontext.p_CompanyDb ?? "").Trim());
            Directory.CreateDirectory(sDir);
            // The name is made safe and timed to the second, for example
            // "POSTA_yyyyMMdd_HHmmss.txt". Two logs with the same name in the same second are
            // appended to one file.
            string sSubor = Path.Combine(sDir, PostaNastroje.m_BezpecneMeno(a_sMeno) + "_"
                + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");
            File.AppendAllText(sSubor, a_sText, Encoding.UTF8);
            return sSubor;
        }

        /// <summary>Uloží log úlohy do p_Log a do súboru (ten dostupný pre LogyKSprave) a ohlási výsledok.</summary>
        private void m_Ukonci(EfakturaVysledok a_res, StringBuilder a_log, string a_sMeno)
        {
            a_res.p_Log = a_log.ToString();
            // A failed write does not fail the task: the file path becomes "" and a note is added
            // to p_Log.
            try { a_res.p_LogSubor = m_ZapisLog(a_sMeno, a_res.p_Log); }
            catch (Exception e) { a_res.p_LogSubor = ""; a_res.p_Log += "Log sa nepodarilo zapísať: " + e.Message + Environment.NewLine; }
            // The message is reported as an error exactly when the task failed.
            m_Hlas("eFAKTURA: " + a_res.p_Sprava, !a_res.p_OK);
        }

        // ==========================================================================================
        //  POMOCNÉ
        // ==========================================================================================

        private void m_Hlas(string a_sText, bool a_bChyba)
        {
            // Without a handler, messages are dropped.
            if (p_Hlasenie != null) p_Hlasenie(a_sText, a_bChyba);
        }

        /// <summary>Hlásenie internou poštou SAP - len pri behu v službe, podľa režimu (A vždy, E pri chybe).</summary>
        private void m_Notifikuj(Nastavenia a_nas, string a_sRezim, bool a_bChyba, string a_sPredmet, string a_sText,
            string a_sObjType, int a_iDocEntry, StringBuilder a_log)
        {
            // Mail goes out only in the service and when InternaPosta.m_MaSaPoslat allows it for
            // the mode. An empty return from m_Posli means it was sent.
            if (!p_BeziVSluzbe || !InternaPosta.m_MaSaPoslat(a_sRezim, a_nas.p_NotifUzivatel, a_bChyba)) return;
            string sErr = InternaPosta.m_Posli(_kontext.p_Company, a_nas.p_NotifUzivatel, a_sPredmet, a_sText, a_sObjType, a_iDocEntry);
            a_log.AppendLine("Notifikácia: " + (sErr.Length > 0 ? sErr : "poslaná " + a_nas.p_NotifUzivatel));
        }

        private static string m_Postar(string a_sPostar, string a_sPredvolba)
        {
            string s = (a_sPostar ?? "").Trim();
            if (s.Length == 0) s = (a_sPredvolba ?? "").Trim();
            // The argument wins over the default, and the result is trimmed and upper-cased, so "
            // ab " gives "AB".
            return s.ToUpperInvariant();
        }

        private NastaveniaPostara m_NastaveniaPostara(string a_sKod)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["FirmaDB"] = SqlSourceProvider.m_Prefix(_kontext.p_Platform, _kontext.p_CompanyDb);
            // The code is placed into the SQL text with single quotes doubled, so O'K becomes
            // O''K.
            dic["Kod"] = (a_sKod ?? "").Replace("'", "''");
            return NastaveniaPostara.m_Nacitaj(_kontext.p_Connection, _kontext.m_SqlSource(), dic, a_sKod);
        }

        private XmlIoRepository m_Repo()
        {
            // A new repository is made for each call, so p_PoslednaChyba has to be read on the
            // same instance that ran the call.
            return new XmlIoRepository(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_Platform, _kontext.p_CompanyDb);
        }

        /// <summary>Hlavička správy z @CALLAZA_FXMLIO: [Smer, ObjTyp, DocEntry, CardCode, CardName, Postar]; null ak nie je.</summary>
        private string[] m_Hlavicka(string a_sCode)
        {
            IList<string[]> lst = m_Citaj("SelectXmlIoHlavicka", null, "Code", (a_sCode ?? "").Trim());
            return lst.Count > 0 ? lst[0] : null;
        }

        /// <summary>XML správy - z @CALLAZA_FXMLIO, a keď tam obsah nie je, zo súboru správy.</summary>
        private static string m_XmlSpravy(XmlIoRepository a_rep, string a_sCode)
        {
            XmlIoObsah o = a_rep.m_Obsah(a_sCode);
            if (o == null) return "";
            string s = o.p_XmlOut;
            // Content stored in the table comes first. The file is read only when the table has
            // none and the path exists; no content and no file give "".
            if (string.IsNullOrEmpty(s) && !string.IsNullOrEmpty(o.p_CestaOut) && File.Exists(o.p_CestaOut))
                s = File.ReadAllText(o.p_CestaOut, Encoding.UTF8);
            return s ?? "";
        }

        /// <summary>Uložené riadky správy; ešte nerozložená správa sa najprv rozloží zo XML.</summary>
        private static IList<RiadokIo2> m_RiadkyIo(XmlIoRepository a_rep, string a_sCode, string a_sXml, out string a_sChyba)
        {
            IList<RiadokIo2> lst = a_rep.m_Riadky(a_sCode);
            a_sChyba = a_rep.p_PoslednaChyba ?? "";
            // Lines are decomposed only when none are stored, no error is pending and there is
            // XML.
            if (lst.Count > 0 || a_sChyba.Length > 0 || string.IsNullOrEmpty(a_sXml)) return lst;
            a_sChyba = a_rep.m_RozoberRiadky(a_sCode, a_sXml);
            lst = a_rep.m_Riadky(a_sCode);
            // An error from decomposition takes priority over p_PoslednaChyba.
            if (a_sChyba.Length == 0) a_sChyba = a_rep.p_PoslednaChyba ?? "";
            return lst;
        }

        private static Dictionary<int, RiadokZoSpravy> m_RiadkySpravy(string a_sXml)
        {
            Dictionary<int, RiadokZoSpravy> dic = new Dictionary<int, RiadokZoSpravy>();
            if (string.IsNullOrEmpty(a_sXml)) return dic;
            // When two XML lines share a p_Poradie, the later one overwrites the earlier.
            foreach (RiadokZoSpravy r in RiadkyZoSpravy.m_Rozober(a_sXml)) dic[r.p_Poradie] = r;
            return dic;
        }

        /// <summary>
        /// Riadky príkazu a_sUid ako texty v poradí stĺpcov. Hodnoty idú ako parametre
        /// (pary meno, hodnota; v SQL @meno na MS SQL, :meno na HANA).
        /// </summary>
        private IList<string[]> m_Citaj(string a_sUid, IDictionary<string, string> a_dicMiesta, params object[] a_aParametre)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // FirmaDB is always filled, and a_dicMiesta can override it with the same key.
            dic["FirmaDB"] = SqlSourceProvider.m_Prefix(_kontext.p_Platform, _kontext.p_CompanyDb);
            if (a_dicMiesta != null) foreach (KeyValuePair<string, string> kv in a_dicMiesta) dic[kv.Key] = kv.Value;

            List<string[]> lst = new List<string[]>();
            using (IDbCommand cmd = _kontext.p_Connection.CreateCommand())
            {
                cmd.CommandText = _kontext.m_SqlSource().m_GetSelect(a_sUid, dic);
                // Each select may run for up to 30 seconds.
                cmd.CommandTimeout = 30;
                // Parameters come as name and value pairs; a trailing odd element is ignored, and
                // a name that is not a string throws InvalidCastException.
                for (int i = 0; i + 1 < a_aParametre.Length; i += 2)
                    DbTovaren.m_Parameter(cmd, (string)a_aParametre[i], a_aParametre[i + 1]);
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        string[] r = new string[rd.FieldCount];
                        for (int j = 0; j < r.Length; j++)
                            r[j] = rd.IsDBNull(j) ? "" : Convert.ToString(rd.GetValue(j), CultureInfo.InvariantCulture).Trim();
                        lst.Add(r);
                    }
                }
            }
            return lst;
        }

        private static int m_Int(string a_s)
        {
            decimal d;
            // Decimals are cut toward zero, and thousands separators are accepted, so "1,234.9"
            // gives 1234. Empty or non-numeric text gives 0.
            return decimal.TryParse((a_s ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
        }

        /// <summary>Dátum UBL (yyyy-MM-dd) ako yyyyMMdd; iný tvar dá prázdne.</summary>
        private static string m_Datum8(string a_s)
        {
            DateTime d;
            // Only the exact yyyy-MM-dd form is accepted; a value with a time part or slashes
            // returns "".
            return DateTime.TryParseExact((a_s ?? "").Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                ? d.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : "";
        }
    }
}
