using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Sap;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Prijmovy tok vzoru Flow.
    ///
    /// Co robi
    /// -------
    /// Stiahne prijate spravy od epostara, kazdu ulozi ako XML subor do p_InputPath
    /// a zapise ju do @CALLAZA_FXMLIO. Prilohy ulozi do p_AttachPath. Prijate potvrdenie
    /// (ApplicationResponse) sa zapise k odoslanemu dokladu v ECM2.
    ///
    /// Chod jednej posty
    /// ------------------
    ///   1. Scenar RECEIVE_{postar}_{mod} vrati zoznam sprav s ID.
    ///   2. Pre kazdy ID sa ziska samotne XML - podla kuriera inak:
    ///        SFT  GET /api/v1/in-transaction/download-doc/{id}  s X-API-KEY
    ///        EDI  obsah priamo v odpovedi receiveInterchange
    ///        FLW  scenar DETAIL_{postar}_{mod} -> MsgXmlUrl -> GET na podpisany odkaz
    ///   3. Ak existuje scenar ACK_{postar}_{mod}, prevzatie sa potvrdi.
    ///
    /// UTID
    /// ----
    /// Pre EDI sa UTID drzi v subore v p_StavPath. Ak spracovanie skonci s chybou,
    /// subor zostane a dalsi beh sa spyta s tym istym UTID.
    /// </summary>
    public partial class ReceiveFlow
    {
#if RECEIVEFLOW_STARY // older copy of what ReceiveFlow.cs holds
        private readonly IDbConnection              _con;
        private readonly SqlSourceProvider          _sql;
        private readonly IKurierApiClient           _kurier;
        private readonly DbPlatform               _platform;
        private readonly string                    _sCompanyDb;
        private Nastavenia                         _nasPreDohladanie;
        private bool                              _bNasNacitane;

        public ReceiveFlow(IDbConnection a_con, SqlSourceProvider a_sql, IKurierApiClient a_kurier,
                           DbPlatform a_platform, string a_sCompanyDb)
        {
            if (a_con    == null) throw new ArgumentNullException("a_con");
            if (a_sql    == null) throw new ArgumentNullException("a_sql");
            if (a_kurier == null) throw new ArgumentNullException("a_kurier");
            _con = a_con; _sql = a_sql; _kurier = a_kurier; _platform = a_platform; _sCompanyDb = a_sCompanyDb ?? "";
            p_NazovId           = "MsgId";              p_NazovStav = "MsgStatus";
            p_NazovOdosielatel  = "MsgSenderName";      p_NazovOdosielatelId = "MsgSenderId";
            p_NazovOdosielatelIc= "MsgSenderVat";       p_NazovCas   = "MsgTime";
            p_NazovSubor        = "MsgFile";            p_NazovPayload = "MsgPayload";
            // Defaults: field names of the provider reply, at most 50 messages per run, content
            // kept in the record only, and at most 20 parts for equal file names.
            p_MaxSprav          = 50;                   p_ObsahRezim = "V";
            p_Protokol          = "L";
            p_MaskaNazvu        = "{cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode}_{cbc:ID}_{cbc:RegistrationName}.xml";
            p_MaskaOdpoved      = "MLR_{cac:DocumentReference/cbc:ID}_{cbc:ResponseCode}.xml";
            p_MaxDielu          = 20;
            p_SftSuborId        = "SFT_ID.txt";         p_SftRucneId = "";
        }

        public string p_Mod { get; set; }
        public string p_CommonDb { get; set; }
        public bool   p_LokalnaInstalacia { get; set; }
        public bool   p_ExpediciaEnd { get; set; }

        /// <summary>Nazvy poli v odpovedi epostara.</summary>
        public string p_NazovId            { get; set; }
        public string p_NazovStav          { get; set; }
        public string p_NazovOdosielatel   { get; set; }
        public string p_NazovOdosielatelId { get; set; }
        public string p_NazovOdosielatelIc { get; set; }
        public string p_NazovCas           { get; set; }
        public string p_NazovSubor         { get; set; }
        public string p_NazovPayload       { get; set; }

        /// <summary>Kam uklada prijate XML. Prazdne = prijem sa nerobi.</summary>
        public string p_InputPath  { get; set; }
        /// <summary>Priecinok pre UTID a subor s ID. Prazdne = InputPath.</summary>
        public string p_StavPath   { get; set; }
        /// <summary>Prijaté prílohy a payloady. Prázdne = nepísať na disk.</summary>
        public string p_AttachPath { get; set; }
        /// <summary>Najviac sprav spracovanych v jednom behu. 0 = bez limitu.</summary>
        public int    p_MaxSprav { get; set; }
        /// <summary>K = uloz na disk, V = len do XmlOut (preferovane), N = nikam.</summary>
        public string p_ObsahRezim { get; set; }
        /// <summary>Maska nazvu ulozeneho XML.</summary>
        public string p_MaskaNazvu   { get; set; }
        /// <summary>Maska nazvu pre potvrdenia (cbc:ResponseCode).</summary>
        public string p_MaskaOdpoved { get; set; }
        /// <summary>Najviac dielov pri rovnakom mene suboru.</summary>
        public int    p_MaxDielu     { get; set; }

        /// <summary>Subor s ID sprav pre rucny rezim SOFTIP, v p_StavPath (alebo p_InputPath).
        /// Prazdne = subor sa nepouziva.</summary>
        public string p_SftSuborId   { get; set; }

        /// <summary>RUCNY REZIM pre SOFTIP: ID sprav oddelene ciarkou, ktore sa stiahnu,
        /// ked API nevrati ziadnu spravu.</summary>
        public string p_SftRucneId   { get; set; }

        public IEDocTracker p_Tracker { get; set; }
        public string       p_Protokol { get; set; }

        // ============================================================================
        // VSETKY POSTY
        // ============================================================================

        /// <summary>Nacita vsetky posty s nakonfigurovanym prijmom.</summary>
        public IList<ReceiveResult> m_NacitajVsetko()
        {
            List<ReceiveResult> lst = new List<ReceiveResult>();
            foreach (string sPostar in m_PostariSPrijmom()) lst.Add(m_Nacitaj(sPostar));
            return lst;
        }

        public ReceiveResult m_Nacitaj(string a_sPostar)
        {
            ReceiveResult res = new ReceiveResult();
            res.p_Postar = a_sPostar;
            res.p_Scenar = m_MenoScenara(a_sPostar);
            if (String.IsNullOrEmpty(res.p_Scenar)) { res.p_Varovania.Add("Chyba postar alebo rezim."); return res; }

            KurierApiResult kur;
            // Listing only; nothing is saved here. m_Spracuj does the download.
            try { kur = _kurier.m_Run(res.p_Scenar, _sCompanyDb, 0, "", "", 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", ""); }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Volanie " + res.p_Scenar + " zlyhalo: " + ex.Message);
                return res;
            }
            res.p_Raw = kur.p_Raw;
            res.p_Odpovedal = kur.p_IsJson;
            if (!kur.p_IsJson) { res.p_Varovania.Add("Epostar nevratil JSON."); return res; }
            res.p_ErrorCode = kur.p_ErrorCode;
            res.p_ErrorMsg  = kur.p_ErrorMsg;
            if (!String.IsNullOrEmpty(res.p_ErrorCode))
                res.p_Varovania.Add("Epostar vratil chybu " + res.p_ErrorCode + ": " + res.p_ErrorMsg);
            else m_NacitajSpravy(kur, res);
            return res;
        }

        private void m_NacitajSpravy(KurierApiResult a_kur, ReceiveResult a_res)
        {
            IList<string> lstId = a_kur.m_GetList(p_NazovId);
            if (lstId.Count == 0) return;
            IList<string> lstStav = a_kur.m_GetList(p_NazovStav);
            IList<string> lstOd   = a_kur.m_GetList(p_NazovOdosielatel);
            IList<string> lstOdId = a_kur.m_GetList(p_NazovOdosielatelId);
            IList<string> lstOdIc = a_kur.m_GetList(p_NazovOdosielatelIc);
            IList<string> lstCas  = a_kur.m_GetList(p_NazovCas);
            IList<string> lstSub  = a_kur.m_GetList(p_NazovSubor);
            // Unlike m_Spracuj, an empty ID here only produces a warning, since such a message
            // cannot be acknowledged.
            int n = m_BezKoncovychPrazdnych(lstId);
            for (int i = 0; i < n; i++)
            {
                if (String.IsNullOrEmpty(lstId[i]))
                {
                    a_res.p_Varovania.Add("Sprava c. " + (i + 1) + " nema identifikator - preskocena, neda sa potvrdit.");
                    continue;
                }
                PrijataSprava p = new PrijataSprava();
                p.p_Postar          = a_res.p_Postar;
                p.p_Id              = lstId[i];
                p.p_Stav            = m_Prvok(lstStav, i);
                p.p_Odosielatel     = m_Prvok(lstOd, i);
                p.p_OdosielatelId   = m_Prvok(lstOdId, i);
                p.p_OdosielatelIc   = m_Prvok(lstOdIc, i);
                p.p_Cas             = m_Prvok(lstCas, i);
                p.p_Subor           = m_Prvok(lstSub, i);
                a_res.p_Spravy.Add(p);
            }
        }

        // ------------------------------------------------------------------------

        /// <summary>Meno scenara potvrdenia = ACK_{postar}_{mod}.</summary>
        private string m_MenoAck(string a_sPostar)
        {
            return "ACK_" + (a_sPostar ?? "").Trim() + "_" + (p_Mod ?? "").Trim();
        }

        public bool m_MaPotvrdenie(string a_sPostar)
        {
            return m_ScenarExistuje(m_MenoAck(a_sPostar));
        }

        /// <summary>Potvrdi prevzatie jednej spravy.</summary>
        public bool m_Potvrd(PrijataSprava a_sprava, out string a_sChyba)
        {
            a_sChyba = "";
            if (a_sprava == null || String.IsNullOrEmpty(a_sprava.p_Id))
            { a_sChyba = "Sprava nema identifikator."; return false; }
            return m_Potvrd(a_sprava.p_Postar, a_sprava.p_Id, out a_sChyba);
        }

        /// <summary>Potvrdi prevzatie priamo podľa identifikátora správy.</summary>
        public bool m_Potvrd(string a_sPostar, string a_sId, out string a_sChyba)
        {
            a_sChyba = "";
            if (String.IsNullOrEmpty(a_sId)) { a_sChyba = "Sprava nema identifikator."; return false; }
            string sScenar = m_MenoAck(a_sPostar);
            if (!m_ScenarExistuje(sScenar))
            {
                a_sChyba = "Scenar " + sScenar + " v konfiguracii nie je.";
                return false;
            }
            try
            {
                // p_LokalnaInstalacia is passed in both flag positions here, whereas the other
                // calls pass p_ExpediciaEnd as the second flag.
                KurierApiResult kur = _kurier.m_Run(sScenar, _sCompanyDb, 0,
                                                    a_sId, "",
                                                    0, 0, p_LokalnaInstalacia, p_LokalnaInstalacia, "", "");
                if (!String.IsNullOrEmpty(kur.p_ErrorCode)) { a_sChyba = kur.p_ErrorCode + ": " + kur.p_ErrorMsg; return false; }
                // Any error code in the reply counts as failure; the ACK reply needs no other
                // content.
                return true;
            }
            catch (Exception ex) { a_sChyba = ex.Message; return false; }
        }

        // ============================================================================
        // DOHLADANIE PARTNERA
        // ============================================================================

        /// <summary>Dohlada partnera zo spravy a zapise ho do @CALLAZA_FXMLIO.</summary>
        private void m_DohladajPartnera(XmlIoRepository a_clsIo, string a_sCode, string a_sXml, SpracovanaPosta a_res)
        {
            if (String.IsNullOrEmpty(a_sCode) || String.IsNullOrEmpty(a_sXml)) return;
            try
            {
                // Settings are loaded at most once per instance. If loading fails, the flag still
                // stays set and null is passed on, so the lookup runs without settings rather than
                // retrying on every message.
                if (!_bNasNacitane)
                {
                    _bNasNacitane = true;
                    try { _nasPreDohladanie = Nastavenia.m_Nacitaj(_con, _sql, _platform, _sCompanyDb); }
                    catch { _nasPreDohladanie = null; }
                }
                DodavatelZoSpravy dod = Dodavatel.m_Zisti(_con, _sql, _sCompanyDb, _nasPreDohladanie, a_sXml);
                if (dod == null) return;

                string sUlozene = a_clsIo.m_SetPartner(a_sCode, dod.p_CardCode, dod.p_Nazov);
                // A non-empty result from m_SetPartner is reported as is and replaces the usual
                // partner line.
                if (!String.IsNullOrEmpty(sUlozene))
                {
                    a_res.p_Riadky.Add("      " + sUlozene);
                    return;
                }
                a_res.p_Riadky.Add("      partner: " + (String.IsNullOrEmpty(dod.p_CardCode)
                    ? "nenašiel sa, zapísaný len názov \"" + dod.p_Nazov + "\""
                    : dod.p_CardCode + " " + dod.p_CardName +
                      (dod.p_PocetKandidatov > 1 ? "  (kandidátov " + dod.p_PocetKandidatov + ")" : "")));
            }
            catch (Exception ex)
            {
                a_res.p_Riadky.Add("      partnera sa dohľadať nepodarilo: " + ex.Message);
            }
        }

        private void m_PotvrdPrevzatie(string a_sPostar, string a_sId, SpracovanaPosta a_res)
        {
            if (String.IsNullOrEmpty(a_sId)) return;
            // Without an ACK scenario nothing is acknowledged; providers that need no
            // acknowledgement simply skip this step.
            if (!m_MaPotvrdenie(a_sPostar)) return;
            string sChyba;
            if (!m_Potvrd(a_sPostar, a_sId, out sChyba))
                a_res.p_Riadky.Add("      potvrdenie prevzatia zlyhalo: " + sChyba +
                                   " Sprava pride znova.");
        }

        public SpracovanaPosta m_Spracuj(string a_sPostar)
        {
            return m_Spracuj(a_sPostar, "");
        }

        /// <summary>Stiahnutie a ulozenie XML pre jednu postu.</summary>
        public SpracovanaPosta m_Spracuj(string a_sPostar, string a_sNazovPostara)
        {
            string sKurier = (a_sPostar ?? "").Trim();
            SpracovanaPosta res = new SpracovanaPosta();
            res.p_Postar = sKurier;
            res.p_Scenar = m_MenoScenara(sKurier);
            if (String.IsNullOrEmpty(res.p_Scenar)) { res.p_Riadky.Add("  Chyba epostar alebo rezim."); return res; }
            if (String.IsNullOrEmpty(p_InputPath))  { res.p_Riadky.Add("  Nie je nastaveny p_InputPath - nie je kam ulozit prijate XML."); return res; }

            string sStav = String.IsNullOrEmpty(p_StavPath) ? p_InputPath : p_StavPath;
            try
            {
                if (!Directory.Exists(p_InputPath)) Directory.CreateDirectory(p_InputPath);
                if (!Directory.Exists(sStav))       Directory.CreateDirectory(sStav);
            }
            catch (Exception ex) { res.p_Riadky.Add("  Adresar sa neda vytvorit: " + ex.Message); return res; }

            // UTID pre EDI - nedokonceny beh sa opakuje s tym istym UTID.
            string sUtidSub = Path.Combine(sStav, "UTID_" + sKurier + ".txt");
            string sUtid    = "";
            if (m_JeEditel(sKurier))
            {
                try
                {
                    if (File.Exists(sUtidSub))
                    {
                        sUtid = File.ReadAllText(sUtidSub).Trim();
                        if (sUtid.Length > 0)
                            res.p_Riadky.Add("  UTID   : " + sUtid + "   (z predchadzajuceho nedokonceneho behu - ocakava sa UTIDREUSED)");
                    }
                    // The UTID file is written before the provider is asked for messages. If the
                    // process stops after EDI has handed messages over, the next run sends the
                    // same UTID instead of losing them.
                    if (String.IsNullOrEmpty(sUtid))
                    {
                        sUtid = Guid.NewGuid().ToString("N");
                        File.WriteAllText(sUtidSub, sUtid);
                        res.p_Riadky.Add("  UTID   : " + sUtid + "   (novy)");
                    }
                }
                catch (Exception ex)
                {
                    res.p_Riadky.Add("  UTID sa neda ulozit: " + ex.Message);
                    // If the UTID cannot be persisted, the run stops here without calling the
                    // provider. A crash after EDI marks messages as taken would otherwise lose
                    // them.
                    res.p_Riadky.Add("  Bez neho je prvy pad rovny strate posty - spracovanie zastavene.");
                    return res;
                }
            }

            KurierApiResult kur;
            // p_InputPath and the UTID go to the scenario; for EDI the UTID lets the provider
            // recognise a repeated request.
            try { kur = _kurier.m_Run(res.p_Scenar, _sCompanyDb, 0, p_InputPath, sUtid, 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", ""); }
            catch (Exception ex) { res.p_Chyb++; res.p_Riadky.Add("  CHYBA volania: " + ex.Message); return res; }

            res.p_Odpovedal = true;
            res.p_Raw       = kur.p_Raw;
            res.p_ErrorCode = kur.p_ErrorCode;
            res.p_ErrorMsg  = kur.p_ErrorMsg;

            IList<string> lstId     = kur.m_GetList(p_NazovId);
            IList<string> lstCas   = kur.m_GetList(p_NazovCas);
            IList<string> lstStav  = kur.m_GetList(p_NazovStav);
            IList<string> lstOdId  = kur.m_GetList(p_NazovOdosielatelId);
            IList<string> lstOd    = kur.m_GetList(p_NazovOdosielatel);
            IList<string> lstOdIc  = kur.m_GetList(p_NazovOdosielatelIc);
            IList<string> lstPayl  = kur.m_GetList(p_NazovPayload);
            // Only trailing empty IDs are trimmed. An empty ID in the middle keeps its index, so
            // the other lists stay aligned, and it is reported later as skipped.
            int n = m_BezKoncovychPrazdnych(lstId);
            res.p_Riadky.Add("  polia  : " + String.Join(", ", m_Pole(kur.m_GetNames())));
            // Jednohodnotove polia odpovede do protokolu, tajne hodnoty skryte.
            foreach (string sNazov in kur.m_GetNames())
            {
                IList<string> lstNazov = kur.m_GetList(sNazov);
                if (lstNazov != null && lstNazov.Count > 1) continue;
                string sHodnota = kur.m_GetString(sNazov);
                if (String.IsNullOrEmpty(sHodnota)) sHodnota = "(prazdne)";
                else if (sNazov.IndexOf("Tajny", StringComparison.OrdinalIgnoreCase) >= 0
                      || sNazov.IndexOf("Token", StringComparison.OrdinalIgnoreCase) >= 0
                      || sNazov.IndexOf("Key",   StringComparison.OrdinalIgnoreCase) >= 0
                      || sNazov.IndexOf("Pwd",   StringComparison.OrdinalIgnoreCase) >= 0)
                    sHodnota = "*** (" + sHodnota.Length + " zn.)";
                res.p_Riadky.Add(String.Format(CultureInfo.InvariantCulture, "           {0} = {1}",
                                 sNazov.PadRight(20), sHodnota));
            }
            res.p_Riadky.Add("  sprav  : " + n + (n == lstId.Count ? "" : "   (v odpovedi " + lstId.Count + ", koncove prazdne odrezane)"));
            if (!String.IsNullOrEmpty(kur.p_ErrorCode) || !String.IsNullOrEmpty(kur.p_ErrorMsg))
                res.p_Riadky.Add("  CHYBA  : " + kur.p_ErrorCode + " " + kur.p_ErrorMsg);

            // Vyplnene zoznamy musia mat rovnaky pocet ako zoznam ID.
            string sRozdelene = "";
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovCas,         lstCas,  lstId.Count);
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovStav,        lstStav, lstId.Count);
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovOdosielatelId, lstOdId, lstId.Count);
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovOdosielatel, lstOd,   lstId.Count);
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovOdosielatelIc, lstOdIc, lstId.Count);
            sRozdelene = m_PridajNerovne(sRozdelene, p_NazovPayload,     lstPayl, lstId.Count);
            // Value lists are matched to IDs by index, so one list of a different length would
            // pair senders and payloads with the wrong message. An empty list counts as absent and
            // is not checked.
            if (n > 0 && sRozdelene.Length > 0)
            {
                res.p_Chyb++;
                res.p_Riadky.Add("  POZOR: polia sa rozisli - spracovanie zastavene.");
                res.p_Riadky.Add("  " + p_NazovId + "=" + lstId.Count + ", ale " + sRozdelene);
                res.p_Riadky.Add("  Skontroluj, ci bezi DLL so zmenou (125).");
                res.p_Riadky.Add("  a_sOut: " + kur.p_Raw);
                return res;
            }

            // RUCNY REZIM pre SOFTIP - ak API nevratilo ziadnu spravu, stiahnu sa zadane ID
            // zo suboru alebo z p_SftRucneId.
            string sAcceptNon = "";
            // Manual mode runs only for SFT and only when the API returned no messages. IDs come
            // from the file when it exists and can be read, otherwise from p_SftRucneId.
            if (n == 0 && m_JeSoftip(sKurier))
            {
                string sAcceptFu = p_SftRucneId;
                if (!String.IsNullOrEmpty(p_SftSuborId))
                {
                    sAcceptNon = Path.Combine(sStav, p_SftSuborId);
                    if (File.Exists(sAcceptNon))
                    {
                        try
                        {
                            // Line breaks, semicolons and tabs are all turned into commas, so the
                            // file may list one ID per line or mix separators.
                            sAcceptFu = File.ReadAllText(sAcceptNon)
                                      .Replace("\r", ",").Replace("\n", ",").Replace(";", ",").Replace("\t", ",");
                            res.p_Riadky.Add("  Zoznam ID zo suboru: " + sAcceptNon);
                        }
                        catch (Exception exNazov) { res.p_Riadky.Add("  Subor s ID sa neda precitat: " + exNazov.Message); sAcceptNon = ""; }
                    }
                    else sAcceptNon = "";
                }

                List<string> lstZadane = new List<string>();
                foreach (string sSurov in (sAcceptFu ?? "").Split(','))
                {
                    string sBezi = sSurov.Trim();
                    if (sBezi.Length == 0) continue;
                    bool bLen = true;
                    for (int i = 0; i < sBezi.Length; i++)
                        if (!Char.IsDigit(sBezi[i])) { bLen = false; break; }
                    if (bLen) lstZadane.Add(sBezi);
                    else res.p_Riadky.Add("  preskocene (nie je cislo): " + sBezi);
                }
                if (lstZadane.Count > 0)
                {
                    lstId = lstZadane; n = lstZadane.Count;
                    res.p_Riadky.Add("  RUCNY REZIM: API vratilo nulu, stahuje sa podla zadanych ID - " + n + " ks.");
                    res.p_Riadky.Add("  " + String.Join(", ", lstZadane.ToArray()));
                }
            }

            // With no messages and no provider error, an EDI run is finished, so its UTID is
            // released. With an error, the UTID is kept and the run is counted as failed.
            if (n == 0)
            {
                if (!String.IsNullOrEmpty(kur.p_ErrorCode) || !String.IsNullOrEmpty(kur.p_ErrorMsg))
                { res.p_Chyb++; res.p_Riadky.Add("  NEPODARILO SA SPYTAT - posta u tohto epostara moze lezat a nevieme o nej."); }
                else
                {
                    res.p_Riadky.Add("  Ziadna nova posta.");
                    res.p_Riadky.Add("  a_sOut : " + kur.p_Raw);
                    m_ZmazUtid(sKurier, sUtidSub, res);
                }
                return res;
            }

            res.p_Sprav = n;
            for (int i = 0; i < n; i++)
            {
                string sNaz = m_Prvok(lstOd, i);
                string sIc  = m_Prvok(lstOdId, i);
                if (String.IsNullOrEmpty(sIc)) sIc = m_Prvok(lstOdIc, i);
                string sKto = !String.IsNullOrEmpty(sNaz)
                            ? sNaz + (String.IsNullOrEmpty(sIc) ? "" : " (" + sIc + ")")
                            : (String.IsNullOrEmpty(sIc) ? "(neuvedeny)" : sIc);
                res.p_Riadky.Add("    " + lstId[i] + "  | od " + sKto + "  | " + m_Prvok(lstStav, i) + " " + m_Prvok(lstCas, i));
            }

            // --- Odkial sa ziska samotne XML ---
            string sUrlPrijmu = "";
            string sTajny     = "";
            string sScenDetal = "DETAIL_" + sKurier + "_" + (p_Mod ?? "").Trim();
            if (m_JeSoftip(sKurier))
            {
                sUrlPrijmu = m_UrlPrijmu(sKurier);
                if (String.IsNullOrEmpty(sUrlPrijmu)) { res.p_Chyb++; res.p_Riadky.Add("  CHYBA: nenasla sa URL pre prijem posty."); return res; }
                sTajny = m_TajnyPostara(sKurier);
                if (String.IsNullOrEmpty(sTajny)) { res.p_Chyb++; res.p_Riadky.Add("  CHYBA: v @CALLAZA_FPOSTAR firmy " + _sCompanyDb + " nie je vyplneny U_CALLAZA_PWD pre epostara " + sKurier + "."); return res; }
            }
            string sPopis = "";
            if (m_JeSoftip(sKurier))
            {
                sPopis = "GET /api/v1/in-transaction/download-doc/{MsgId}  (X-API-KEY)";
            }
            else if (m_JeEditel(sKurier))
            {
                // For EDI the message content arrives only in this payload list. Without it
                // nothing can be saved, and the messages are already marked as taken on the
                // provider side.
                if (lstPayl == null || lstPayl.Count == 0)
                {
                    res.p_Chyb++;
                    res.p_Riadky.Add("  CHYBA: odpoved neobsahuje " + p_NazovPayload + ".");
                    res.p_Riadky.Add("  Spravy su uz oznacene ako prevzate a druhykrat neprijdu.");
                    res.p_Riadky.Add("  Skontroluj parameter s VystupParam='" + p_NazovPayload +
                                     "' na WS receiveInterchange (Opak='Y', Code64='D').");
                    res.p_Riadky.Add("  a_sOut: " + kur.p_Raw);
                    return res;
                }
                sPopis = p_NazovPayload + " priamo z odpovede receiveInterchange (base64 uz dekodovany)";
            }
            else if (m_JeFlowis(sKurier))
            {
                if (!m_ScenarExistuje(sScenDetal))
                { res.p_Chyb++; res.p_Riadky.Add("  CHYBA: scenar " + sScenDetal + " v konfiguracii nie je."); res.p_Riadky.Add("  Bez neho sa odkaz na XML nema odkial vziat."); return res; }
                sPopis = sScenDetal + " -> MsgXmlUrl -> GET (podpisany odkaz)";
            }
            else { res.p_Chyb++; res.p_Riadky.Add("  Stahovanie pre " + sKurier + " nie je implementovane."); return res; }
            res.p_Riadky.Add("  obsah  : " + sPopis);

            XmlIoRepository xio = new XmlIoRepository(_con, _sql, _platform, _sCompanyDb);
            xio.p_ObsahRezim = p_ObsahRezim;
            int iStiahnute = 0, iChyb = 0, iUzBolo = 0, iPotvrdene = 0, iZapisane = 0, iNesparovane = 0;
            // p_MaxSprav of 0 or less means no limit. For example, n=120 with p_MaxSprav=50
            // processes the first 50 and leaves the rest for later runs. EDI is not limited,
            // because all its messages are already handed over in this reply.
            int nLimit = Math.Min(n, p_MaxSprav > 0 && !m_JeEditel(sKurier) ? p_MaxSprav : n);
            for (int i = 0; i < nLimit; i++)
            {
                string sTrId = (lstId[i] ?? "").Trim();
                if (String.IsNullOrEmpty(sTrId)) { iChyb++; res.p_Riadky.Add("  [" + i + "] prazdne " + p_NazovId + " - preskocene"); continue; }

                // This is the guard against a redelivered message being stored twice. A lookup
                // failure returns empty and the message is downloaded again.
                string sStenSpr = m_UzStiahnute(sKurier, sTrId);
                if (sStenSpr.Length > 0) { iUzBolo++; res.p_Riadky.Add("  " + sTrId + " : uz stiahnute | @CALLAZA_FXMLIO " + sStenSpr); continue; }

                try
                {
                    string sXml = "";
                    string sMeno = "(ziadny)";
                    string sZdroj = "";
                    string sError = "";
                    string[] aDod = new string[3];
                    if (m_JeSoftip(sKurier))
                    {
                        sError = PostaNastroje.m_Stiahni(sUrlPrijmu + "/api/v1/in-transaction/download-doc/" + sTrId, sTajny, aDod);
                        if (String.IsNullOrEmpty(sError)) { sXml = aDod[0]; sMeno = aDod[1]; sZdroj = aDod[2]; }
                    }
                    else if (m_JeEditel(sKurier))
                    {
                        sXml  = m_Prvok(lstPayl, i);
                        sMeno = "payload/receiveInterchange";
                        if (String.IsNullOrEmpty(sXml))
                            sError = p_NazovPayload + " je prazdny. Sprava je uz oznacena ako prevzata a EDITEL ju nevrati.";
                    }
                    else
                    {
                        KurierApiResult dok = _kurier.m_Run(sScenDetal, _sCompanyDb, 0,
                                                            sTrId, "",
                                                            0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", "");
                        // FLW gives a signed link in MsgXmlUrl. It is fetched without the API key;
                        // the link's signature carries the access.
                        string sUrlXml = (dok.m_GetString("MsgXmlUrl") ?? "").Trim();
                        if (!String.IsNullOrEmpty(dok.p_ErrorCode) || !String.IsNullOrEmpty(dok.p_ErrorMsg))
                            sError = sScenDetal + ": " + dok.p_ErrorCode + " " + dok.p_ErrorMsg;
                        else if (String.IsNullOrEmpty(sUrlXml))
                            sError = sScenDetal + " nevratil MsgXmlUrl." + Environment.NewLine + "      a_sOut: " + dok.p_Raw;
                        else
                        {
                            sError = PostaNastroje.m_Stiahni(sUrlXml, "", aDod);
                            if (String.IsNullOrEmpty(sError))
                            {
                                sXml = aDod[0]; sMeno = aDod[1]; sZdroj = aDod[2];
                                if (String.IsNullOrEmpty(sZdroj))
                                {
                                    // Nazov suboru z cesty URL
                                    try { sZdroj = Uri.UnescapeDataString(Path.GetFileName(new Uri(sUrlXml).AbsolutePath)); }
                                    catch { }
                                }
                            }
                        }
                    }
                    if (!String.IsNullOrEmpty(sError)) { iChyb++; res.p_Riadky.Add("  " + sTrId + " : " + sError); continue; }
                    if (String.IsNullOrEmpty(sXml))    { iChyb++; res.p_Riadky.Add("  " + sTrId + " : prazdna odpoved | " + sMeno); continue; }

                    // A name built from the mask wins over the provider's name. Either is then
                    // cleaned for use as a file name.
                    string sMasked = PostaNastroje.m_MenoZMasky(sXml, p_MaskaNazvu, p_MaskaOdpoved, p_MaxDielu);
                    if (!String.IsNullOrEmpty(sMasked)) sZdroj = sMasked;
                    sZdroj = PostaNastroje.m_BezpecneMeno(sZdroj);
                    // Fallback name used when neither the mask nor the provider gave a usable
                    // name. For example, SFT with ID 123 and XML content gives "SFT_123.xml".
                    if (String.IsNullOrEmpty(sZdroj)) sZdroj = sKurier + "_" + PostaNastroje.m_BezpecneMeno(sTrId) + (sXml.TrimStart().StartsWith("<", StringComparison.Ordinal) ? ".xml" : ".txt");

                    string sCesta = Path.Combine(p_InputPath, sZdroj);
                    // Up to 49 numbered variants are tried (_2 to _50). If an existing file
                    // already holds exactly this XML, that path is reused and overwritten with the
                    // same text rather than duplicated. Once all 49 are taken, the last candidate
                    // is overwritten.
                    for (int iPoradi = 2; iPoradi <= 50 && File.Exists(sCesta); iPoradi++)
                    {
                        bool bSameContent = false;
                        try { bSameContent = String.Equals(File.ReadAllText(sCesta, Encoding.UTF8), sXml, StringComparison.Ordinal); }
                        catch { }
                        if (bSameContent) break;
                        sCesta = Path.Combine(p_InputPath, Path.GetFileNameWithoutExtension(sZdroj) + "_" + iPoradi + Path.GetExtension(sZdroj));
                    }
                    sZdroj = Path.GetFileName(sCesta);
                    // Written as UTF-8 without a BOM, so the bytes start directly with the XML
                    // declaration or root element.
                    File.WriteAllText(sCesta, sXml, new UTF8Encoding(false));

                    // Potvrdenie (ApplicationResponse) sa zapise k odoslanemu dokladu
                    string[] aMlr = new string[6];
                    PostaNastroje.m_PotvrdenieZXml(sXml, aMlr);
                    // A document carrying a response code is treated as a response to a sent
                    // invoice. It is not written to @CALLAZA_FXMLIO and gets no attachments; it is
                    // logged against the sent document and acknowledged, and the loop moves on.
                    if (aMlr[2].Length > 0)
                    {
                        iPotvrdene++;
                        m_SpracujPotvrdenie(aMlr, sTrId, sZdroj, res, ref iZapisane, ref iNesparovane);
                        // Acknowledgement happens even when the response could not be matched or
                        // written, so an unmatched response is not offered again by the provider.
                        m_PotvrdPrevzatie(sKurier, sTrId, res);
                        continue;
                    }

                    // --- Prilohy do p_AttachPath ---
                    int iAtt = 0, nPocPril = 0;
                    string sUlozeneP = "";
                    List<string> lstNaz = new List<string>();
                    List<bool>   lstKap = new List<bool>();
                    if (!String.IsNullOrEmpty(p_AttachPath))
                    {
                        int[] aKb = new int[1];
                        sUlozeneP = PostaNastroje.m_UlozPrilohy(sXml, p_AttachPath,
                                       Path.GetFileNameWithoutExtension(sZdroj),
                                       aKb, lstNaz, lstKap);
                        iAtt      = aKb[0];
                        if (sUlozeneP.Length > 0)
                        {
                            nPocPril = 1;
                            // The attachment count is the number of ';' separators plus one. A ';'
                            // in the last character is not counted, so a trailing separator does
                            // not add an empty entry.
                            for (int i2 = 0; i2 < sUlozeneP.Length - 1; i2++) if (sUlozeneP[i2] == ';') nPocPril++;
                        }
                    }

                    // --- Zapis do @CALLAZA_FXMLIO ---
                    XmlIoRecord rec = new XmlIoRecord();
                    rec.p_Smer      = "I";
                    rec.p_ObjType   = m_SapTyp(PostaNastroje.m_HodnotaZXml(sXml, "cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode"));
                    rec.p_DocEntry  = 0;
                    // Only a plain unsigned integer document ID is stored. "2024-15" or " -5"
                    // gives 0.
                    rec.p_DocNum    = m_CisloZId(PostaNastroje.m_HodnotaZXml(sXml, "cbc:ID"));
                    rec.p_Postman   = sKurier;
                    rec.p_Stav      = "N";
                    rec.p_PathOut   = sCesta;
                    rec.p_PocetPriloh = nPocPril;
                    rec.p_PrilohyKb = iAtt;
                    rec.p_XmlOut    = sXml;

                    string sNazOd = m_Prvok(lstOd, i);
                    // The sender ID is taken first; the VAT field is used only when the ID is
                    // empty. The XML fills in only the values that are still missing.
                    string sIc    = m_Prvok(lstOdId, i); if (String.IsNullOrEmpty(sIc)) sIc = m_Prvok(lstOdIc, i);
                    if (String.IsNullOrEmpty(sNazOd) || String.IsNullOrEmpty(sIc))
                    {
                        string[] aKto = new string[2];
                        PostaNastroje.m_OdosielatelZXml(sXml, aKto);
                        if (String.IsNullOrEmpty(sNazOd)) sNazOd = aKto[0];
                        if (String.IsNullOrEmpty(sIc))    sIc    = aKto[1];
                    }
                    rec.p_Nazov = sNazOd;
                    rec.p_Zmeny = "Prijate od " + (String.IsNullOrEmpty(sNazOd) ? "(neuvedeny)" : sNazOd)
                                + (String.IsNullOrEmpty(sIc) ? "" : " (" + sIc + ")")
                                + ", transakcia " + sTrId;

                    // The record is inserted before attachments and the received mark, because
                    // both need the returned DocEntry.
                    string sDocEntry = xio.m_Insert(rec);

                    // --- Prilohy k zaznamu v @CALLAZA_FXMLIO ---
                    if (lstNaz.Count > 0)
                    {
                        string sPrebube = xio.m_InsertPrilohy(sDocEntry, lstNaz, null, lstKap, false);
                        if (!String.IsNullOrEmpty(sPrebube)) res.p_Riadky.Add("      " + sPrebube);
                    }

                    xio.m_SetPrijate(sDocEntry, sTrId);
                    m_DohladajPartnera(xio, sDocEntry, sXml, res);

                    // Acknowledgement comes only after the insert, the attachments and the
                    // received mark have succeeded. If any of them throws, the catch skips it and
                    // the provider sends the message again on the next run.
                    m_PotvrdPrevzatie(sKurier, sTrId, res);
                    iStiahnute++;
                    res.p_Riadky.Add("  " + sTrId + " : OK | " + sMeno + " | " + sXml.Length + " zn. | " + sZdroj + " | @CALLAZA_FXMLIO " + sDocEntry);
                    if (sUlozeneP.Length > 0) res.p_Riadky.Add("      prilohy: " + sUlozeneP);
                }
                catch (Exception ex)
                {
                    iChyb++;
                    // The inner exception is reported when there is one, because wrapped call
                    // failures carry their real message there.
                    Exception srPom = ex.InnerException != null ? ex.InnerException : ex;
                    res.p_Riadky.Add("  " + sTrId + " : CHYBA - " + srPom.Message);
                }
            }

            res.p_Stiahnutych      = iStiahnute;
            res.p_Chyb             += iChyb;
            res.p_UzStiahnutych    = iUzBolo;
            res.p_Potvrdeni            = iPotvrdene;
            res.p_PotvrdeniZapisanych  = iZapisane;
            res.p_PotvrdeniNesparovanych = iNesparovane;

            // Subor s ID sa po uspesnom stiahnuti premenuje, aby sa znova nepouzil.
            if (sAcceptNon.Length > 0 && iChyb == 0 && (iStiahnute + iPotvrdene) > 0)
            {
                try
                {
                    File.Move(sAcceptNon, sAcceptNon + ".hotovo_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");
                    res.p_Riadky.Add("  Subor s ID premenovany - pri dalsom behu sa uz nepouzije.");
                }
                catch (Exception ex) { res.p_Riadky.Add("  Subor s ID sa nepodarilo premenovat: " + ex.Message); res.p_Riadky.Add("  Zmaz ho rucne, inak sa stiahnutie zopakuje."); }
            }
            // The UTID file is deleted only when no message failed. Any error keeps it, so the
            // next run repeats the request with the same UTID.
            if (iChyb == 0)
            {
                m_ZmazUtid(sKurier, sUtidSub, res);
            }
            res.p_Riadky.Add("  Spracovanych: " + iStiahnute + " OK, " + iChyb + " chyb" +
                             (iUzBolo > 0 ? ", " + iUzBolo + " uz stiahnutych" : "") +
                             (iPotvrdene > 0 ? ", " + iPotvrdene + " potvrdeni (" + iZapisane + " zapisanych, " + iNesparovane + " nesparovanych)" : "") +
                             ", zo " + n + " sprav.");
            // Only the next page token is reported; further pages are not fetched in this run.
            string sNext = kur.m_GetString("NextPageToken");
            if (!String.IsNullOrEmpty(sNext)) res.p_Riadky.Add("  Dalsia strana: " + sNext);
            return res;
        }

#endif
        /// <summary>Prijate potvrdenie sa zapise do logu ECM2 k odoslanemu dokladu
        /// a podla kodu sa zmeni stav dokladu.</summary>
        private bool m_SpracujPotvrdenie(string[] a_aMlr, string a_sTrId, string a_sFileName,
                                          SpracovanaPosta a_res, ref int a_iZapisanych, ref int a_iNesparovanych)
        {
            string sKod  = a_aMlr[2].Trim().ToUpperInvariant();
            string sVaha = a_aMlr[1];
            string[] aRoz = new string[4];
            PostaNastroje.m_Chybnik(_con, _sql, p_CommonDb, "*", "RECEIVE", sKod, "", a_aMlr[3], aRoz);
            string sEfm    = aRoz[0];
            // aRoz[0] is the status code that drives the status change, aRoz[1] the log type, and
            // aRoz[2] the description. An unknown code still gets logged, with a placeholder
            // description.
            string sPopis0 = aRoz[2].Length > 0 ? aRoz[2] : "neznamy kod";
            EDocLogType typ = EfmCodes.m_LogTypeFromEfm(aRoz[1], EDocLogType.Receive);

            string sZaciatok = "  " + a_sTrId + " : MLR " + sKod + " (" + sPopis0 + ") k dokladu " + (sVaha.Length > 0 ? sVaha : "(bez cisla)") + " | " + a_sFileName;

            if (p_Tracker == null)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(sZaciatok);
                a_res.p_Riadky.Add("      NEZAPISANE - nie je nastaveny p_Tracker, na ECM2/ECM3 sa nesiahlo.");
                return false;
            }

            string[] aNasiel = new string[4];
            PostaNastroje.m_NajdiOdoslany(_con, _sql, _sCompanyDb, sVaha, aNasiel);
            // A response is written only when exactly one sent document matches. aNasiel[2] holds
            // the match count, and "0" means none was found.
            if (aNasiel[0].Length == 0)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(sZaciatok);
                string sDovod = aNasiel[2] == "0"
                    ? "odoslany doklad s tymto cislom sa nenasiel"
                    : "zhod je " + aNasiel[2] + ": " + aNasiel[3];
                a_res.p_Riadky.Add("      NESPAROVANE - " + sDovod);
                if (a_aMlr[3].Length > 0) a_res.p_Riadky.Add("      dovod: " + a_aMlr[3]);
                return false;
            }

            int nDoc;
            if (!Int32.TryParse(aNasiel[1], NumberStyles.Any, CultureInfo.InvariantCulture, out nDoc))
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(sZaciatok);
                a_res.p_Riadky.Add("      NESPAROVANE - DocEntry '" + aNasiel[1] + "' nie je cislo.");
                return false;
            }
            EDocEntry rek = p_Tracker.m_FindByDocument(_sCompanyDb, p_Protokol, aNasiel[0], nDoc);
            if (rek == null)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(sZaciatok);
                a_res.p_Riadky.Add("      NESPAROVANE - doklad " + aNasiel[0] + "/" + aNasiel[1] + " nema zaznam v ECM2.");
                return false;
            }

            // This key detects an already logged response. When the response has no own ID, it is
            // built from code, document number and aMlr[4].
            string sTlac = a_aMlr[0];
            if (sTlac.Length == 0) sTlac = sKod + "/" + sVaha + "/" + a_aMlr[4];

            // To iste potvrdenie sa nezapisuje dvakrat.
            bool bUzTam = false;
            foreach (EDocLog zazn in p_Tracker.m_GetLogs(_sCompanyDb, rek.p_ActionId))
            {
                string sCo = (zazn.p_Data ?? "").Trim();
                // Stored log data may carry a "txt:" prefix; it is removed before comparing with
                // the key.
                if (sCo.StartsWith("txt:", StringComparison.OrdinalIgnoreCase)) sCo = sCo.Substring(4);
                if (String.Equals(sCo, sTlac, StringComparison.OrdinalIgnoreCase)) { bUzTam = true; break; }
            }
            if (bUzTam)
            {
                a_res.p_Riadky.Add(sZaciatok + "  (uz zapisane)");
                return false;
            }

            string sText = "Potvrdenie " + sKod + " - " + sPopis0;
            if (a_aMlr[5].Length > 0) sText += " | od " + a_aMlr[5];
            if (a_aMlr[4].Length > 0) sText += " | " + a_aMlr[4];
            if (a_aMlr[3].Length > 0) sText += " | " + a_aMlr[3];
            // The log text is cut to 254 characters.
            if (sText.Length > 254) sText = sText.Substring(0, 254);

            p_Tracker.m_AddLog(_sCompanyDb, rek.p_ActionId, typ, sText, sTlac);

            // Stav sa meni podla kodu; zamietnutie sa neprepisuje.
            string sStav = "stav sa nemenil";
            // With no status code from the table, the response is logged but the status is left
            // alone.
            if (sEfm.Length > 0)
            {
                EDocStatus noveho  = EfmCodes.m_StatusFromEfm(sEfm, rek.p_Status);
                // Once a document is rejected or in error, only another rejection or error may
                // change its status; an accepting response cannot undo it.
                bool bUzZamietnut  = rek.p_Status == EDocStatus.DocError || rek.p_Status == EDocStatus.Rejected;
                bool bPriekazuje   = noveho == EDocStatus.DocError || noveho == EDocStatus.Rejected;
                if (bUzZamietnut && !bPriekazuje)
                    sStav = "stav ostava " + rek.p_Status + " (zamietnutie sa neprepisuje)";
                else if (noveho == rek.p_Status)
                {
                    // Rovnaky stav, iny text = aktualizácia textu
                    if (!String.Equals(sText, rek.p_Message, StringComparison.Ordinal))
                    { p_Tracker.m_UpdateStatus(_sCompanyDb, rek.p_ActionId, noveho, sText); sStav = "stav uz je " + noveho + ", text aktualizovany"; }
                    else sStav = "stav uz je " + noveho;
                }
                else
                { p_Tracker.m_UpdateStatus(_sCompanyDb, rek.p_ActionId, noveho, sText); sStav = rek.p_Status + " -> " + noveho; }
            }

            a_iZapisanych++;
            a_res.p_Riadky.Add(sZaciatok);
            a_res.p_Riadky.Add("      doklad " + aNasiel[0] + "/" + aNasiel[1] + "   ECM2 ActionID " + rek.p_ActionId + "   " + sStav);
            if (a_aMlr[3].Length > 0) a_res.p_Riadky.Add("      dovod: " + a_aMlr[3]);
            return true;
        }

        private static bool m_JeSoftip(string a_s) { return String.Equals(a_s, "SFT", StringComparison.OrdinalIgnoreCase); }
        private static bool m_JeEditel(string a_s) { return String.Equals(a_s, "EDI", StringComparison.OrdinalIgnoreCase); }
        private static bool m_JeFlowis(string a_s) { return String.Equals(a_s, "FLW", StringComparison.OrdinalIgnoreCase); }

        private static string[] m_Pole(IList<string> a_lst)
        {
            if (a_lst == null) return new string[0];
            string[] aPom = new string[a_lst.Count];
            a_lst.CopyTo(aPom, 0);
            return aPom;
        }

        private static string m_PridajNerovne(string a_sDoteraz, string a_sMeno, IList<string> a_lst, int a_iOcakavany)
        {
            if (a_lst == null || a_lst.Count == 0) return a_sDoteraz;
            if (a_lst.Count == a_iOcakavany) return a_sDoteraz;
            return a_sDoteraz + (a_sDoteraz.Length > 0 ? ", " : "") + a_sMeno + "=" + a_lst.Count;
        }

        private void m_ZmazUtid(string a_sKurier, string a_sSubor, SpracovanaPosta a_res)
        {
            if (!m_JeEditel(a_sKurier)) return;
            try { if (File.Exists(a_sSubor)) File.Delete(a_sSubor); }
            catch (Exception ex)
            {
                a_res.p_Riadky.Add("  POZOR: UTID sa nepodarilo zmazat (" + ex.Message + ").");
                a_res.p_Riadky.Add("  Zmaz ho rucne: " + a_sSubor);
            }
        }

        // ============================================================================
        // POMOCNE
        // ============================================================================

        /// <summary>Ci tato sprava uz bola stiahnuta.</summary>
        private string m_UzStiahnute(string a_sKurier, string a_sTrId)
        {
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    Dictionary<string, string> dic = m_Dic(_sCompanyDb, null);
                    dic["Kod"]     = m_Hodnota(a_sKurier);
                    dic["IdDokl"]  = m_Hodnota(a_sTrId);
                    cmd.CommandText = _sql.m_GetSelect("SelectSpravaUzStiahnuta", dic);
                    cmd.CommandTimeout = 30;
                    object o = cmd.ExecuteScalar();
                    return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim();
                }
            }
            catch { return ""; }
        }

        private string m_UrlPrijmu(string a_sKurier)
        {
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    Dictionary<string, string> dic = m_Dic(null, p_CommonDb);
                    dic["Kod"]   = m_Hodnota(a_sKurier);
                    dic["Cesta"] = "/api/v1/in-transaction/%";
                    cmd.CommandText = _sql.m_GetSelect("SelectUrlPrijmu", dic);
                    cmd.CommandTimeout = 30;
                    object o = cmd.ExecuteScalar();
                    // A trailing slash is removed because the download path starting with "/" is
                    // appended to this URL.
                    return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim().TrimEnd('/');
                }
            }
            catch { return ""; }
        }

        private string m_TajnyPostara(string a_sKurier)
        {
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    Dictionary<string, string> dic = m_Dic(_sCompanyDb, null);
                    dic["Kod"] = m_Hodnota(a_sKurier);
                    cmd.CommandText = _sql.m_GetSelect("SelectPostarTajne", dic);
                    cmd.CommandTimeout = 30;
                    object o = cmd.ExecuteScalar();
                    return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim();
                }
            }
            catch { return ""; }
        }

        private string m_Tab(string a_sDb, string a_sTab)
        {
            // Identifier quoting depends on the platform: brackets with dbo schema for SQL Server,
            // double quotes for HANA.
            if (_platform != DbPlatform.Hana) return "[" + a_sDb + "].dbo.[" + a_sTab + "]";
            return "\"" + a_sDb + "\".\"" + a_sTab + "\"";
        }

        private string m_Prefix(string a_sDb)
        {
            // With no database name the prefix is empty, and the query uses the connection's
            // current database.
            if (String.IsNullOrEmpty(a_sDb)) return "";
            if (_platform != DbPlatform.Hana) return "[" + a_sDb + "].dbo.";
            return "\"" + a_sDb + "\".";
        }

        private Dictionary<string, string> m_Dic(string a_sFirma, string a_sCommon)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (a_sFirma  != null) dic["FirmaDB"]  = m_Prefix(a_sFirma);
            if (a_sCommon != null) dic["CommonDB"] = m_Prefix(a_sCommon);
            return dic;
        }

        private static string m_Hodnota(string a_s)
        {
            return (a_s ?? "").Replace("'", "''");
        }

        // ============================================================================
        // KONFIGURACIA
        // ============================================================================

        /// <summary>Postary s nakonfigurovanym prijmom v zvolenom rezime.</summary>
        public IList<string> m_PostariSPrijmom()
        {
            List<string> lst = new List<string>();
            string sMod = (p_Mod ?? "").Trim();
            if (sMod.Length == 0) return lst;
            try
            {
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    Dictionary<string, string> dic = m_Dic(null, p_CommonDb);
                    dic["Mod"] = m_Hodnota(sMod);
                    cmd.CommandText = _sql.m_GetSelect("SelectPostariSoScenaromPrijmu", dic);
                    cmd.CommandTimeout = 30;
                    using (IDataReader rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            string sPos = Convert.ToString(rd.GetValue(0)).Trim();
                            // Duplicates are skipped so each provider is received only once per
                            // run.
                            if (sPos.Length > 0 && !lst.Contains(sPos)) lst.Add(sPos);
                        }
                }
            }
            catch { }
            return lst;
        }

        private string m_MenoScenara(string a_sPostar)
        {
            string sKurier = (a_sPostar ?? "").Trim();
            string sMod    = (p_Mod ?? "").Trim();
            if (sKurier.Length == 0 || sMod.Length == 0) return "";
            return "RECEIVE_" + sKurier + "_" + sMod;
        }

        private static string m_Prvok(IList<string> a_lst, int a_i)
        {
            // A missing or too short list gives an empty value, so optional fields need not be
            // present in the reply.
            if (a_lst == null || a_i >= a_lst.Count) return "";
            return a_lst[a_i];
        }

        // Prevod typu dokladu na typ objektu SAP. Tabulka @CALLAZA_FPREVOD, skupina PEPPOL_TYP.
        // Bez zaznamu sa pouziju predvolene kody.
#if RECEIVEFLOW_STARY // stands in ReceiveFlow.cs
        public const string c_sSkupinaTyp = "PEPPOL_TYP";
#endif

        private string m_SapTyp(string a_sKod)
        {
            string sZdroj = (a_sKod ?? "").Trim();
            if (sZdroj.Length == 0) return "";
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["Skupina"]   = c_sSkupinaTyp.Replace("'", "''");
                dic["Zdroj"]     = sZdroj.Replace("'", "''");
                dic["CardCode"]  = "";
                dic["GroupCode"] = "";
                dic["DIC"]       = "";
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectPrevod", dic);
                    cmd.CommandTimeout = 15;
                    object o = cmd.ExecuteScalar();
                    if (o != null && o != DBNull.Value)
                    {
                        string sCiel = Convert.ToString(o).Trim();
                        if (sCiel.Length > 0) return sCiel;
                    }
                }
            }
            catch { /* ziadna tabulka alebo skupina = predvolene kody */ }
            // Fallback when @CALLAZA_FPREVOD has no row or cannot be read. Unknown codes give an
            // empty object type.
            switch (sZdroj)
            {
                case "380": return "18";
                case "383": return "18";
                case "388": return "18";
                case "381": return "19";
                case "384": return "163";
                case "386": return "204";          // zalohova
                default:    return "";
            }
        }

        private static int m_CisloZId(string a_sId)
        {
            int n;
            if (!Int32.TryParse((a_sId ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n)) return 0;
            return n;
        }

        /// <summary>Pocet prvkov po odstraneni prazdnych na konci.</summary>
        private static int m_BezKoncovychPrazdnych(IList<string> a_lst)
        {
            if (a_lst == null) return 0;
            int n = a_lst.Count;
            while (n > 0 && String.IsNullOrEmpty(a_lst[n - 1])) n--;
            return n;
        }

        private bool m_ScenarExistuje(string a_sNazov)
        {
            try
            {
                Dictionary<string, string> dic = m_Dic(null, p_CommonDb);
                dic["Nazov"] = m_Hodnota(a_sNazov);
                using (IDbCommand cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectScenarExistuje", dic);
                    cmd.CommandTimeout = 30;
                    return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                }
            }
            catch { return true; }
        }
    }
}
