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
    public partial class ReceiveFlow
    {
        /// <summary>Cislo spravy pre vstupnu hlavicku.</summary>
        private const string c_sCisloSpravy = "cac:PaymentMeans/cbc:PaymentID|cbc:ID";

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly IKurierApiClient _kurier;
        private readonly DbPlatform _platform;
        private readonly string _sCompanyDb;

        private Nastavenia _nasPreDohladanie;
        private bool _bNasNacitane;

        /// <summary>Kod postara pre spravy prevzate z disku.</summary>
        public const string c_sPostarDisk = "FILE";

        /// <summary>Skupina prevodu InvoiceTypeCode na typ SAP dokladu.</summary>
        public const string c_sSkupinaTyp = "PEPPOL_TYP";

        public ReceiveFlow(IDbConnection a_con,
            SqlSourceProvider a_sql,
            IKurierApiClient a_kurier,
            DbPlatform a_platform,
            string a_sCompanyDb)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_kurier == null) { throw new ArgumentNullException("a_kurier"); }

            _con = a_con;
            _sql = a_sql;
            _kurier = a_kurier;
            _platform = a_platform;
            // A null company database becomes empty, so later calls and concatenations never see
            // null.
            _sCompanyDb = a_sCompanyDb ?? "";

            p_NazovId = "MsgId";
            p_NazovStav = "MsgStatus";
            p_NazovOdosielatel = "MsgSenderName";
            p_NazovOdosielatelId = "MsgSenderId";
            p_NazovOdosielatelIc = "MsgSenderVat";
            p_NazovCas = "MsgTime";
            p_NazovSubor = "MsgFile";
            p_NazovPayload = "MsgPayload";

            // Defaults. A p_MaxSprav of zero or less disables the per-run limit, and p_MaxDielu
            // caps each mask part.
            p_MaxSprav = 50;
            p_ObsahRezim = "V";
            p_Protokol = "L";

            p_MaskaNazvu = "{cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode}_{cac:PaymentMeans/cbc:PaymentID|cbc:ID}_{cbc:RegistrationName}.xml";
            p_MaskaOdpoved = "MLR_{cac:DocumentReference/cbc:ID}_{cbc:ResponseCode}.xml";
            p_MaxDielu = 20;

            // p_SftSuborId is resolved under the state directory. An empty p_SftRucneId means
            // there are no fallback IDs.
            p_SftSuborId = "SFT_ID.txt";
            p_SftRucneId = "";
        }

        /// <summary>Rezim (cast nazvu scenara RECEIVE_/ACK_/DETAIL_).</summary>
        public string p_Mod { get; set; }

        /// <summary>Spolocna databaza s konfiguraciou scenarov.</summary>
        public string p_CommonDb { get; set; }

        /// <summary>Priznak lokalnej instalacie, predava sa scenaru.</summary>
        public bool p_LokalnaInstalacia { get; set; }

        /// <summary>Priznak ukoncenia expedicie, predava sa scenaru.</summary>
        public bool p_ExpediciaEnd { get; set; }

        /// <summary>Nazov polozky s identifikatorom spravy.</summary>
        public string p_NazovId { get; set; }

        /// <summary>Nazov polozky so ziskanym stavom tranzakcie.</summary>
        public string p_NazovStav { get; set; }

        /// <summary>Nazov polozky so ziskanym menom odosielatela.</summary>
        public string p_NazovOdosielatel { get; set; }

        /// <summary>Nazov polozky s identifikatorom odosielatela.</summary>
        public string p_NazovOdosielatelId { get; set; }

        /// <summary>Nazov polozky s IC DPH odosielatela.</summary>
        public string p_NazovOdosielatelIc { get; set; }

        /// <summary>Nazov polozky s casom vytvorenia tranzakcie.</summary>
        public string p_NazovCas { get; set; }

        /// <summary>Nazov polozky s menom suboru spravy.</summary>
        public string p_NazovSubor { get; set; }

        /// <summary>Nazov polozky s obsahom spravy (EDITEL vracia obsah priamo v odpovedi).</summary>
        public string p_NazovPayload { get; set; }

        /// <summary>Adresar pre stiahnute XML.</summary>
        public string p_InputPath { get; set; }

        /// <summary>Adresar pre UTID a subor s ID. Prazdny = p_InputPath.</summary>
        public string p_StavPath { get; set; }

        /// <summary>Cielovy adresar pre prilohy. Prazdny = prilohy sa nestahuju.</summary>
        public string p_AttachPath { get; set; }

        /// <summary>Maximum sprav v jednom behu.</summary>
        public int p_MaxSprav { get; set; }

        /// <summary>Co sa uklada do @CALLAZA_FXMLIO.</summary>
        public string p_ObsahRezim { get; set; }

        /// <summary>Maska nazvu ulozeneho suboru - zlozene zastupne znaky, napr.
        /// "{cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode}_{cac:PaymentMeans/cbc:PaymentID|cbc:ID}_{cbc:RegistrationName}.xml".</summary>
        public string p_MaskaNazvu { get; set; }

        /// <summary>Maska nazvu suboru MLR potvrdenia.</summary>
        public string p_MaskaOdpoved { get; set; }

        /// <summary>Najvacsia dlzka jednej casti nazvu z masky.</summary>
        public int p_MaxDielu { get; set; }

        /// <summary>Subor, v ktorom su rucne zadane Idecka SFT - jedno na riadok alebo oddelene ciarkou.</summary>
        public string p_SftSuborId { get; set; }

        /// <summary>Idecka zadane priamo v parametroch, oddelene ciarkou. Pouziva sa, ak p_SftSuborId nie je
        /// nastavene alebo subor neexistuje.</summary>
        public string p_SftRucneId { get; set; }

        /// <summary>Zapis prevzatia do ECM2 k odoslanym fakturam.</summary>
        public IEDocTracker p_Tracker { get; set; }

        /// <summary>DOCTYPE ECM2.ECDOC. Pre sparovanie s odoslanymi fakturami.</summary>
        public string p_Protokol { get; set; }

        /// <summary>Prijme spravy na vsetkych postaroch so scenarom prijmu pre dany rezim.</summary>
        public IList<ReceiveResult> m_NacitajVsetko()
        {
            // m_Nacitaj turns call failures into warnings, so one failing postar does not stop the
            // others.
            List<ReceiveResult> a = new List<ReceiveResult>();
            foreach (string s in m_PostariSPrijmom())
            {
                a.Add(m_Nacitaj(s));
            }
            return a;
        }

        /// <summary>Zavola scenar RECEIVE_<postar>_<rezim> a spracuje zoznam sprav, ktory vrati API.</summary>
        public ReceiveResult m_Nacitaj(string a_sPostar)
        {
            ReceiveResult res = new ReceiveResult();
            res.p_Postar = a_sPostar;
            res.p_Scenar = m_MenoScenara(a_sPostar);

            if (string.IsNullOrEmpty(res.p_Scenar))
            {
                res.p_Varovania.Add("Chyba postar alebo rezim.");
                return res;
            }

            KurierApiResult kur;
            try
            {
                kur = _kurier.m_Run(res.p_Scenar, _sCompanyDb, 0, "", "", 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", "");
            }
            catch (Exception ex)
            {
                res.p_Varovania.Add("Volanie " + res.p_Scenar + " zlyhalo: " + ex.Message);
                return res;
            }

            res.p_Raw = kur.p_Raw;
            res.p_Odpovedal = kur.p_IsJson;

            // A non-JSON reply has no lists to read, so only p_Raw is kept.
            if (!kur.p_IsJson)
            {
                res.p_Varovania.Add("Epostar nevratil JSON.");
                return res;
            }

            res.p_ErrorCode = kur.p_ErrorCode;
            res.p_ErrorMsg = kur.p_ErrorMsg;
            if (!string.IsNullOrEmpty(res.p_ErrorCode))
            {
                res.p_Varovania.Add("Epostar vratil chybu " + res.p_ErrorCode + ": " + res.p_ErrorMsg);
                return res;
            }

            m_NacitajSpravy(kur, res);
            return res;
        }

        private void m_NacitajSpravy(KurierApiResult a_kur, ReceiveResult a_res)
        {
            // Scenar vratil zoznam skutocne najdenych sprav; ak API k niektorej
            // chybajucej polozke vrati jeden prazdny prvok, orezeme len cele chvost.
            IList<string> ids = a_kur.m_GetList(p_NazovId);
            if (ids.Count == 0)
            {
                return;
            }

            IList<string> stavy = a_kur.m_GetList(p_NazovStav);
            IList<string> odo = a_kur.m_GetList(p_NazovOdosielatel);
            IList<string> odoId = a_kur.m_GetList(p_NazovOdosielatelId);
            IList<string> odoIc = a_kur.m_GetList(p_NazovOdosielatelIc);
            IList<string> casy = a_kur.m_GetList(p_NazovCas);
            IList<string> subory = a_kur.m_GetList(p_NazovSubor);

            // The count comes from ids alone. The other lists are read at the same positions and
            // must line up with ids.
            int pocet = m_BezKoncovychPrazdnych(ids);

            for (int i = 0; i < pocet; i++)
            {
                // An empty ID inside the list is skipped. The warning number is the 1-based
                // position in the response.
                if (string.IsNullOrEmpty(ids[i]))
                {
                    // fail-closed: bez ID sa sprava nedokaze zapisat ani potvrdit, preskocime.
                    a_res.p_Varovania.Add("Sprava c. "
                        + (i + 1).ToString() + " nema identifikator - preskocena, neda sa potvrdit.");
                    continue;
                }

                PrijataSprava s = new PrijataSprava();
                s.p_Postar = a_res.p_Postar;
                s.p_Id = ids[i];
                s.p_Stav = m_Prvok(stavy, i);
                s.p_Odosielatel = m_Prvok(odo, i);
                s.p_OdosielatelId = m_Prvok(odoId, i);
                s.p_OdosielatelIc = m_Prvok(odoIc, i);
                s.p_Cas = m_Prvok(casy, i);
                s.p_Subor = m_Prvok(subory, i);
                a_res.p_Spravy.Add(s);
            }
        }

        /// <summary>Meno scenara ACK_<postar>_<rezim> - spolu s RECEIVE_.</summary>
        private string m_MenoAck(string a_sPostar)
        {
            // A null postar or mode becomes empty. Example: postar " ABC " with mode "T" gives
            // "ACK_ABC_T".
            return "ACK_" + (a_sPostar ?? "").Trim() + "_" + (p_Mod ?? "").Trim();
        }

        /// <summary>Ma tento postar scenar na potvrdenie?</summary>
        public bool m_MaPotvrdenie(string a_sPostar)
        {
            return m_ScenarExistuje(m_MenoAck(a_sPostar));
        }

        /// <summary>Potvrdi prevzatie jednej spravy scenarom ACK_<postar>_<rezim>.</summary>
        public bool m_Potvrd(PrijataSprava a_sprava, out string a_sChyba)
        {
            a_sChyba = "";
            if (a_sprava == null || string.IsNullOrEmpty(a_sprava.p_Id))
            {
                a_sChyba = "Sprava nema identifikator.";
                return false;
            }
            return m_Potvrd(a_sprava.p_Postar, a_sprava.p_Id, out a_sChyba);
        }

        public bool m_Potvrd(string a_sPostar, string a_sId, out string a_sChyba)
        {
            a_sChyba = "";
            if (string.IsNullOrEmpty(a_sId))
            {
                a_sChyba = "Sprava nema identifikator.";
                return false;
            }

            string sScenar = m_MenoAck(a_sPostar);
            // Here a missing ACK scenario is an error. m_PotvrdPrevzatie checks m_MaPotvrdenie
            // first and skips silently instead.
            if (!m_ScenarExistuje(sScenar))
            {
                a_sChyba = "Scenar " + sScenar + " v konfiguracii nie je.";
                return false;
            }

            try
            {
                // The message id goes in the fourth argument, where receiving passes p_InputPath.
                KurierApiResult kur = _kurier.m_Run(sScenar, _sCompanyDb, 0, a_sId, "", 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", "");
                // Only a non-empty error code counts as failure; an error message alone still
                // returns true.
                if (!string.IsNullOrEmpty(kur.p_ErrorCode))
                {
                    a_sChyba = kur.p_ErrorCode + ": " + kur.p_ErrorMsg;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                a_sChyba = ex.Message;
                return false;
            }
        }
        /// <summary>Dohlada partnera podla udajov v sprave a zapise ho k zaznamu @CALLAZA_FXMLIO.
        /// Cez _nasPreDohladanie sa nastavenia nacitaju uz len raz za beh, nie za kazdu spravu.</summary>
        private void m_DohladajPartnera(XmlIoRepository a_clsIo, string a_sCode, string a_sXml, SpracovanaPosta a_res)
        {
            // With no record code or no XML, nothing is looked up and no line is logged.
            if (string.IsNullOrEmpty(a_sCode) || string.IsNullOrEmpty(a_sXml)) { return; }
            try
            {
                // The flag is set before loading, so a failed load is not retried for every
                // message. Dodavatel.m_Zisti then receives null settings.
                if (!_bNasNacitane)
                {
                    _bNasNacitane = true;
                    // Nastavenia sa nacitaju len raz za beh.
                    try { _nasPreDohladanie = Nastavenia.m_Nacitaj(_con, _sql, _platform, _sCompanyDb); }
                    catch { _nasPreDohladanie = null; }
                }

                DodavatelZoSpravy z = Dodavatel.m_Zisti(_con, _sql, _sCompanyDb, _nasPreDohladanie, a_sXml);
                // No sender data found leaves the record unchanged and logs nothing.
                if (z == null) { return; }

                string sChyba = a_clsIo.m_SetPartner(a_sCode, z.p_CardCode, z.p_Nazov);
                if (!string.IsNullOrEmpty(sChyba)) { a_res.p_Riadky.Add("      " + sChyba); return; }

                a_res.p_Riadky.Add("      partner: " + (string.IsNullOrEmpty(z.p_CardCode)
                    ? "nenašiel sa, zapísaný len názov \"" + z.p_Nazov + "\""
                        : z.p_CardCode + " " + z.p_CardName
                            + (z.p_PocetKandidatov > 1 ? "  (kandidátov " + z.p_PocetKandidatov.ToString() + ")" : "")));
            }
            catch (Exception ex) { a_res.p_Riadky.Add("      partnera sa dohľadať nepodarilo: " + ex.Message); }
        }

        /// <summary>Potvrdi prevzatie spravy, ale len ak existuje scenar ACK_<postar>_<rezim>.</summary>
        private void m_PotvrdPrevzatie(string a_sPostar, string a_sId, SpracovanaPosta a_res)
        {
            if (string.IsNullOrEmpty(a_sId)) { return; }
            // Scenar na potvrdenie nemusi existovat - potvrdenie sa potom ticho preskoci.
            if (!m_MaPotvrdenie(a_sPostar)) { return; }

            string sChyba;
            // Odstranime zo zoznamu novych prijatych sprav.
            if (!m_Potvrd(a_sPostar, a_sId, out sChyba))
            {
                a_res.p_Riadky.Add("      potvrdenie prevzatia zlyhalo: " + sChyba + " Sprava pride znova.");
            }
        }

        public SpracovanaPosta m_Spracuj(string a_sPostar)
        {
            return m_Spracuj(a_sPostar, "");
        }

        /// <summary>Spracuje postu jedneho postara - zavola scenar RECEIVE_<postar>_<rezim>, ulozi kazdy
        /// dokument do p_InputPath, zapise @CALLAZA_FXMLIO aj prilohy, dohlada odosielatela
        /// a prevzatie spravy potvrdi.</summary>
        public SpracovanaPosta m_Spracuj(string a_sPostar, string a_sNazovPostara)
        {
            // The trimmed code is used for the scenario name, the UTID file and the record's
            // p_Postman.
            string s = (a_sPostar ?? "").Trim();
            SpracovanaPosta res = new SpracovanaPosta();
            res.p_Postar = s;
            res.p_Scenar = m_MenoScenara(s);

            if (string.IsNullOrEmpty(res.p_Scenar))
            {
                res.p_Riadky.Add("  Chyba epostar alebo rezim.");
                return res;
            }

            // Checked before any directory, UTID or call, so nothing is fetched when there is
            // nowhere to save it.
            if (string.IsNullOrEmpty(p_InputPath))
            {
                res.p_Riadky.Add("  Nie je nastaveny p_InputPath - nie je kam ulozit prijate XML.");
                return res;
            }

            // Ak nie je nastaveny, stava sa v tom istom adresari.
            string sStav = string.IsNullOrEmpty(p_StavPath) ? p_InputPath : p_StavPath;

            try
            {
                if (!Directory.Exists(p_InputPath)) { Directory.CreateDirectory(p_InputPath); }
                if (!Directory.Exists(sStav)) { Directory.CreateDirectory(sStav); }
            }
            catch (Exception ex)
            {
                res.p_Riadky.Add("  Adresar sa neda vytvorit: " + ex.Message);
                return res;
            }

            // UTID: EDITEL len oznaci spravu ako uz prevzatu a druhykrat uz neodosle nic. Ulozi sa ESTE
            // PRED volanim - ak by sme niekde pred zapisanim spadli, pri znovustahnuti pride UTIDREUSED.
            string sUtidSubor = Path.Combine(sStav, "UTID_" + s + ".txt");
            string sUtid = "";
            // Only the m_JeEditel postar uses a UTID; the others pass an empty one.
            if (m_JeEditel(s))
            {
                try
                {
                    if (File.Exists(sUtidSubor))
                    {
                        // A whitespace-only file counts as having no UTID, and a new one is
                        // written.
                        sUtid = File.ReadAllText(sUtidSubor).Trim();
                        if (sUtid.Length > 0)
                        {
                            res.p_Riadky.Add("  UTID   : " + sUtid + "   (z predchadzajuceho nedokonceneho behu - ocakava sa UTIDREUSED)");
                        }
                    }
                    if (string.IsNullOrEmpty(sUtid))
                    {
                        // Format "N" gives 32 hex digits without hyphens.
                        sUtid = Guid.NewGuid().ToString("N");
                        File.WriteAllText(sUtidSubor, sUtid);
                        res.p_Riadky.Add("  UTID   : " + sUtid + "   (novy)");
                    }
                }
                catch (Exception ex)
                {
                    res.p_Riadky.Add("  UTID sa neda ulozit: " + ex.Message);
                    res.p_Riadky.Add("  Bez neho je prvy pad rovny strate posty - spracovanie zastavene.");
                    return res;
                }
            }

            KurierApiResult kur;
            try
            {
                kur = _kurier.m_Run(res.p_Scenar, _sCompanyDb, 0, p_InputPath, sUtid, 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", "");
            }
            catch (Exception ex)
            {
                res.p_Chyb++;
                res.p_Riadky.Add("  CHYBA volania: " + ex.Message);
                return res;
            }

            // Set even when the reply carries an error, which is handled below.
            res.p_Odpovedal = true;
            res.p_Raw = kur.p_Raw;
            res.p_ErrorCode = kur.p_ErrorCode;
            res.p_ErrorMsg = kur.p_ErrorMsg;

            IList<string> ids = kur.m_GetList(p_NazovId);
            IList<string> pubd = kur.m_GetList(p_NazovCas);
            IList<string> stavy = kur.m_GetList(p_NazovStav);
            IList<string> odoId = kur.m_GetList(p_NazovOdosielatelId);
            IList<string> odo = kur.m_GetList(p_NazovOdosielatel);
            IList<string> odoIc = kur.m_GetList(p_NazovOdosielatelIc);
            IList<string> payloady = kur.m_GetList(p_NazovPayload);

            // n is the trimmed count. The mismatch checks below use the untrimmed ids.Count.
            int n = m_BezKoncovychPrazdnych(ids);

            res.p_Riadky.Add("  polia  : " + string.Join(", ", m_Pole(kur.m_GetNames())));
            foreach (string sNazov in kur.m_GetNames())
            {
                // Pole s viacerymi hodnotami sa nevypisuje.
                IList<string> l = kur.m_GetList(sNazov);
                if (l != null && l.Count > 1)
                {
                    continue;
                }
                string sVal = kur.m_GetString(sNazov);
                if (string.IsNullOrEmpty(sVal)) { sVal = "(prazdne)"; }
                else if (KurierApiResult.m_JeTajomstvo(sNazov)) { sVal = KurierApiResult.m_Skrat(sVal); }
                // Iba logovanie do protokolu transakcie
                res.p_Riadky.Add("           " + sNazov.PadRight(20) + " = " + sVal);
            }

            // Hlavny pocet sa NEZMIXUJE s kontrolnym: ak paralelny scenar vrati polia inej dlzky v TOM ISTOM
            // vystupnom objekte, je to chybna integracia - nenechame ju prebublat do SQL, kde by sa nedala odladit.
            res.p_Riadky.Add("  sprav  : " + n.ToString()
                + (n == ids.Count ? "" : "   (v odpovedi " + ids.Count.ToString() + ", koncove prazdne odrezane)"));

            if (!string.IsNullOrEmpty(kur.p_ErrorCode) || !string.IsNullOrEmpty(kur.p_ErrorMsg))
            {
                res.p_Riadky.Add("  CHYBA  : " + kur.p_ErrorCode + " " + kur.p_ErrorMsg);
            }

            // Each list's length is compared with the untrimmed ids.Count.
            string sNerovne = "";
            sNerovne = m_PridajNerovne(sNerovne, p_NazovCas, pubd, ids.Count);
            sNerovne = m_PridajNerovne(sNerovne, p_NazovStav, stavy, ids.Count);
            sNerovne = m_PridajNerovne(sNerovne, p_NazovOdosielatelId, odoId, ids.Count);
            sNerovne = m_PridajNerovne(sNerovne, p_NazovOdosielatel, odo, ids.Count);
            sNerovne = m_PridajNerovne(sNerovne, p_NazovOdosielatelIc, odoIc, ids.Count);
            sNerovne = m_PridajNerovne(sNerovne, p_NazovPayload, payloady, ids.Count);

            // A length mismatch stops the run only when there are messages. It returns before the
            // UTID is deleted, so the UTID file stays for the next run.
            if (n > 0 && sNerovne.Length > 0)
            {
                res.p_Chyb++;
                res.p_Riadky.Add("  POZOR: polia sa rozisli - spracovanie zastavene.");
                res.p_Riadky.Add("  " + p_NazovId + "=" + ids.Count.ToString() + ", ale " + sNerovne);
                res.p_Riadky.Add("  Skontroluj, ci bezi DLL so zmenou (125).");
                res.p_Riadky.Add("  a_sOut: " + kur.p_Raw);
                return res;
            }

            // Ak SFT ohlasi "ziadna posta", stahuje sa podla rucne zadanych ID.
            string sSftSubor = "";
            // Manual mode applies only when the listing returned no messages and the postar is
            // m_JeSoftip. A readable file in the state directory takes precedence over
            // p_SftRucneId. An unreadable or missing file falls back to p_SftRucneId, and
            // sSftSubor is cleared so it is never renamed.
            if (n == 0 && m_JeSoftip(s))
            {
                string sIds = p_SftRucneId;
                if (!string.IsNullOrEmpty(p_SftSuborId))
                {
                    sSftSubor = Path.Combine(sStav, p_SftSuborId);
                    if (File.Exists(sSftSubor))
                    {
                        try
                        {
                            // CR, LF, semicolon and tab all become commas. Empty parts are skipped
                            // by the split loop. Example: "12\r\n34;56" gives 12, 34 and 56.
                            sIds = File.ReadAllText(sSftSubor)
                                .Replace("\r", ",").Replace("\n", ",").Replace(";", ",").Replace("\t", ",");
                            res.p_Riadky.Add("  Zoznam ID zo suboru: " + sSftSubor);
                        }
                        catch (Exception ex)
                        {
                            res.p_Riadky.Add("  Subor s ID sa neda precitat: " + ex.Message);
                            sSftSubor = "";
                        }
                    }
                    else
                    {
                        sSftSubor = "";
                    }
                }

                List<string> rucne = new List<string>();
                foreach (string sCasti in (sIds ?? "").Split(','))
                {
                    string sId = sCasti.Trim();
                    if (sId.Length == 0) { continue; }
                    bool bCislo = true;
                    // Only all-digit entries are kept. char.IsDigit also accepts non-ASCII decimal
                    // digits.
                    for (int k = 0; k < sId.Length; k++) { if (!char.IsDigit(sId[k])) { bCislo = false; break; } }
                    if (bCislo) { rucne.Add(sId); } else { res.p_Riadky.Add("  preskocene (nie je cislo): " + sId); }
                }

                // If no valid ID remains, n stays 0 and the run continues as "no new mail".
                if (rucne.Count > 0)
                {
                    // Only ids is replaced. The sender, status and time lists still come from the
                    // empty response, so those columns are empty for manually given IDs.
                    ids = rucne;
                    n = rucne.Count;
                    res.p_Riadky.Add("  RUCNY REZIM: API vratilo nulu, stahuje sa podla zadanych ID - " + n.ToString() + " ks.");
                    res.p_Riadky.Add("  " + string.Join(", ", rucne.ToArray()));
                }
            }

            if (n == 0)
            {
                // Only a genuine "no mail" answer deletes the UTID. An error with zero messages
                // keeps it for the next run.
                if (!string.IsNullOrEmpty(kur.p_ErrorCode) || !string.IsNullOrEmpty(kur.p_ErrorMsg))
                {
                    // Chyba volania nie je to iste co ziadna posta.
                    res.p_Chyb++;
                    res.p_Riadky.Add("  NEPODARILO SA SPYTAT - posta u tohto epostara moze lezat a nevieme o nej.");
                }
                else
                {
                    res.p_Riadky.Add("  Ziadna nova posta.");
                    res.p_Riadky.Add("  a_sOut : " + kur.p_Raw);

                    m_ZmazUtid(s, sUtidSubor, res);
                }
                return res;
            }

            // Recorded before the p_MaxSprav limit is applied.
            res.p_Sprav = n;
            for (int iR = 0; iR < n; iR++)
            {
                // ak transakcia nevrati polozku, prazdny text je lepsi ako zastavenie celeho spracovania posty.
                string sOd = m_Prvok(odo, iR);
                string sOdId = m_Prvok(odoId, iR);
                // The id falls back to the VAT number. Example: name "X", empty id, VAT "123"
                // gives "X (123)".
                if (string.IsNullOrEmpty(sOdId)) { sOdId = m_Prvok(odoIc, iR); }
                string sKto;
                if (!string.IsNullOrEmpty(sOd))
                {
                    sKto = sOd + (string.IsNullOrEmpty(sOdId) ? "" : " (" + sOdId + ")");
                }
                else
                {
                    sKto = string.IsNullOrEmpty(sOdId) ? "(neuvedeny)" : sOdId;
                }
                res.p_Riadky.Add("    " + ids[iR] + "  | od " + sKto
                    + "  | " + m_Prvok(stavy, iR) + " " + m_Prvok(pubd, iR));
            }

            // --- obsah: postar-specificky ---
            string sSftUrl = "";
            string sSftKluc = "";
            // Built for every postar, but only the m_JeFlowis branch calls it.
            string sEdiScenar = "DETAIL_" + s + "_" + (p_Mod ?? "").Trim();
            string sZdroj = "";
            // Branches are checked in order: m_JeSoftip, m_JeEditel, m_JeFlowis. Any other postar
            // stops after listing, without downloading.
            if (m_JeSoftip(s))
            {
                sSftUrl = m_UrlPrijmu(s);
                if (string.IsNullOrEmpty(sSftUrl))
                {
                    res.p_Chyb++;
                    res.p_Riadky.Add("  CHYBA: nenasla sa URL pre prijem posty.");
                    return res;
                }
                // A missing key stops the run before any download.
                sSftKluc = m_TajnyPostara(s);
                if (string.IsNullOrEmpty(sSftKluc))
                {
                    res.p_Chyb++;
                    res.p_Riadky.Add("  CHYBA: v @CALLAZA_FPOSTAR firmy " + _sCompanyDb + " nie je vyplneny U_CALLAZA_PWD pre epostara " + s + ".");
                    return res;
                }
                sZdroj = "GET /api/v1/in-transaction/download-doc/{MsgId}  (X-API-KEY)";
            }
            else if (m_JeEditel(s))
            {
                // The whole run stops. The raw output is logged because the listing has already
                // marked the messages as received.
                if (payloady == null || payloady.Count == 0)
                {
                    res.p_Chyb++;
                    res.p_Riadky.Add("  CHYBA: odpoved neobsahuje " + p_NazovPayload + ".");
                    res.p_Riadky.Add("  Spravy su uz oznacene ako prevzate a druhykrat neprijdu.");
                    res.p_Riadky.Add("  Skontroluj parameter s VystupParam='" + p_NazovPayload + "' na WS receiveInterchange (Opak='Y', Code64='D').");
                    res.p_Riadky.Add("  a_sOut: " + kur.p_Raw);
                    return res;
                }
                sZdroj = p_NazovPayload + " priamo z odpovede receiveInterchange (base64 uz dekodovany)";
            }
            else if (m_JeFlowis(s))
            {
                // FLW: XML nie je v odpovedi - odkaz na neho (MsgXmlUrl) vrati scenar DETAIL_.
                if (!m_ScenarExistuje(sEdiScenar))
                {
                    res.p_Chyb++;
                    res.p_Riadky.Add("  CHYBA: scenar " + sEdiScenar + " v konfiguracii nie je.");
                    res.p_Riadky.Add("  Bez neho sa odkaz na XML nema odkial vziat.");
                    return res;
                }
                // The key is optional here; the download sends an empty Authorization value when
                // it is missing.
                sSftKluc = m_TajnyPostara(s);
                if (string.IsNullOrEmpty(sSftKluc))
                {
                    res.p_Riadky.Add("  POZOR: v @CALLAZA_FPOSTAR firmy " + _sCompanyDb + " nie je vyplneny U_CALLAZA_PWD pre epostara " + s
                        + " - XML sa stiahne bez hlavicky Authorization a od 1.12.2026 to zlyha na 401.");
                }
                sZdroj = sEdiScenar + " -> MsgXmlUrl -> GET" + (string.IsNullOrEmpty(sSftKluc) ? "  (BEZ Authorization)" : "  (Authorization: Bearer)");
            }
            else
            {
                res.p_Chyb++;
                res.p_Riadky.Add("  Stahovanie pre " + s + " nie je implementovane.");
                return res;
            }
            res.p_Riadky.Add("  obsah  : " + sZdroj);
            XmlIoRepository clsIo = new XmlIoRepository(_con, _sql, _platform, _sCompanyDb);
            clsIo.p_ObsahRezim = p_ObsahRezim;

            int iOk = 0;
            int iChyb = 0;
            int iUzMa = 0;
            int iPotv = 0;
            int iZapisanych = 0;
            int iNesparovanych = 0;

            {
                // p_MaxSprav of zero or less means no limit. Example: n = 120 with limit 50
                // processes the first 50. The other 70 are neither processed nor counted as
                // errors. EDI is not limited, because all its messages are already handed over
                // in this reply, nor is an ID file, which is renamed after the run.
                int iPocet = Math.Min(n, (p_MaxSprav > 0 && !m_JeEditel(s) && sSftSubor.Length == 0 ? p_MaxSprav : n));
                for (int i = 0; i < iPocet; i++)
                {
                    // A whitespace-only ID counts as empty and is counted as an error.
                    string trId = (ids[i] ?? "").Trim();
                    if (string.IsNullOrEmpty(trId))
                    {
                        iChyb++;
                        res.p_Riadky.Add("  [" + i.ToString() + "] prazdne " + p_NazovId + " - preskocene");
                        continue;
                    }

                    // Uz stiahnute nestahujeme ani neukladame znova: inak by sa pri oneskorenom
                    // potvrdeni zapisal duplicitny zaznam @CALLAZA_FXMLIO.
                    string sUz = m_UzStiahnute(s, trId);
                    if (sUz.Length > 0)
                    {
                        iUzMa++;
                        res.p_Riadky.Add("  " + trId + " : uz stiahnute | @CALLAZA_FXMLIO " + sUz);
                        continue;
                    }

                    try
                    {
                        string sOut = "";
                        string sContent = "";
                        string sTyp = "(ziadny)";
                        string sNazov = "";
                        // Filled only on success, when the returned text is empty: [0] content,
                        // [1] type, [2] file name. Non-empty returned text is the error.
                        string[] aMeta = new string[3];
                        if (m_JeSoftip(s))
                        {
                            sOut = PostaNastroje.m_Stiahni(
                                sSftUrl + "/api/v1/in-transaction/download-doc/" + trId,
                                sSftKluc, aMeta);
                            if (string.IsNullOrEmpty(sOut)) { sContent = aMeta[0]; sTyp = aMeta[1]; sNazov = aMeta[2]; }
                        }
                        else if (m_JeEditel(s))
                        {
                            // Obsah spravy je priamo v odpovedi receiveInterchange, uz dekodovany.
                            sContent = m_Prvok(payloady, i);
                            sTyp = "payload/receiveInterchange";
                            if (string.IsNullOrEmpty(sContent))
                            {
                                sOut = p_NazovPayload + " je prazdny. Sprava je uz oznacena ako prevzata a EDITEL ju nevrati.";
                            }
                        }
                        else // FLW - XML sa stiahne podla odkazu zo scenara DETAIL_.
                        {
                            KurierApiResult kDet = _kurier.m_Run(sEdiScenar, _sCompanyDb, 0, trId, "", 0, 0, p_LokalnaInstalacia, p_ExpediciaEnd, "", "");
                            string sUrl = (kDet.m_GetString("MsgXmlUrl") ?? "").Trim();
                            // An error from DETAIL_ takes precedence over any URL it returned.
                            if (!string.IsNullOrEmpty(kDet.p_ErrorCode) || !string.IsNullOrEmpty(kDet.p_ErrorMsg))
                            {
                                sOut = sEdiScenar + ": " + kDet.p_ErrorCode + " " + kDet.p_ErrorMsg;
                            }
                            else if (string.IsNullOrEmpty(sUrl))
                            {
                                sOut = sEdiScenar + " nevratil MsgXmlUrl." + Environment.NewLine + "      a_sOut: " + kDet.p_Raw;
                            }
                            else
                            {
                                sOut = PostaNastroje.m_Stiahni(sUrl, "Authorization",
                                    string.IsNullOrEmpty(sSftKluc) ? "" : "Bearer " + sSftKluc, aMeta);
                                if (string.IsNullOrEmpty(sOut))
                                {
                                    sContent = aMeta[0]; sTyp = aMeta[1]; sNazov = aMeta[2];
                                    if (string.IsNullOrEmpty(sNazov))
                                    {
                                        // Fallback name from the unescaped last path segment.
                                        // Example: ".../inv%201.xml" gives "inv 1.xml". A
                                        // malformed URL leaves the name empty.
                                        try { sNazov = Uri.UnescapeDataString(Path.GetFileName(new Uri(sUrl).AbsolutePath)); }
                                        catch { }
                                    }
                                }
                            }
                        }

                        // Failed messages are not acknowledged.
                        if (!string.IsNullOrEmpty(sOut))
                        {
                            iChyb++;
                            res.p_Riadky.Add("  " + trId + " : " + sOut);
                            continue;
                        }

                        if (string.IsNullOrEmpty(sContent))
                        {
                            iChyb++;
                            res.p_Riadky.Add("  " + trId + " : prazdna odpoved | " + sTyp);
                            continue;
                        }

                        // A mask name takes precedence over the provider's name. Sanitizing is
                        // applied after either is chosen.
                        string sNazovOdMasky = PostaNastroje.m_MenoZMasky(sContent, p_MaskaNazvu, p_MaskaOdpoved, p_MaxDielu);
                        if (!string.IsNullOrEmpty(sNazovOdMasky)) { sNazov = sNazovOdMasky; }
                        sNazov = PostaNastroje.m_BezpecneMeno(sNazov);

                        if (string.IsNullOrEmpty(sNazov))
                        {
                            // Example: postar "ABC", id "77", content starting with "<" after
                            // leading whitespace gives "ABC_77.xml"; otherwise "ABC_77.txt".
                            sNazov = s + "_" + PostaNastroje.m_BezpecneMeno(trId) + (sContent.TrimStart().StartsWith("<", StringComparison.Ordinal) ? ".xml" : ".txt");
                        }

                        string sPath = Path.Combine(p_InputPath, sNazov);
                        // Rovnaky nazov s inym obsahom neprepise povodny subor; identicky obsah sa zapise na to iste miesto.
                        for (int iDup = 2; iDup <= 50 && File.Exists(sPath); iDup++)
                        {
                            try { if (string.Equals(File.ReadAllText(sPath, Encoding.UTF8), sContent, StringComparison.Ordinal)) { break; } }
                            catch { }
                            sPath = Path.Combine(p_InputPath, Path.GetFileNameWithoutExtension(sNazov) + "_" + iDup.ToString() + Path.GetExtension(sNazov));
                        }
                        // Keeps the final, possibly suffixed, name for the attachment prefix, the
                        // MLR and the log.
                        sNazov = Path.GetFileName(sPath);

                        // Written as UTF-8 without BOM before any database insert. If the insert
                        // fails, the file remains. A retry with identical content then lands on
                        // the same path through the loop above.
                        File.WriteAllText(sPath, sContent, new UTF8Encoding(false));

                        // MLR potvrdenie sa nezapisuje do @CALLAZA_FXMLIO, ale k odoslanemu dokladu.
                        string[] aMlr = new string[6];
                        // Slots as used below: [0] log data key, [1] number of the referenced sent
                        // document, [2] response code, [3] reason, [4] extra text, [5] sender. A
                        // non-empty [2] marks the document as an MLR. A null slot would throw here
                        // and be counted by the catch as an error.
                        PostaNastroje.m_PotvrdenieZXml(sContent, aMlr);
                        if (aMlr[2].Length > 0)
                        {
                            iPotv++;
                            m_SpracujPotvrdenie(aMlr, trId, sNazov, res, ref iZapisanych, ref iNesparovanych);
                            // The return value of m_SpracujPotvrdenie is ignored. An unmatched or
                            // unrecorded MLR is still acknowledged and is not counted in iChyb.
                            m_PotvrdPrevzatie(s, trId, res);
                            continue;
                        }

                        // Prilohy sa ulozia do p_AttachPath.
                        int iPrijKb = 0;
                        int iPocetPriloh = 0;
                        string sPriloh = "";
                        List<string> lstPrilohy = new List<string>();
                        List<bool> lstPrilohyTaj = new List<bool>();
                        if (!string.IsNullOrEmpty(p_AttachPath))
                        {
                            // The single slot returns the total size. The two lists are filled in
                            // parallel.
                            int[] aKb = new int[1];
                            sPriloh = PostaNastroje.m_UlozPrilohy(sContent, p_AttachPath,
                                Path.GetFileNameWithoutExtension(sNazov), aKb, lstPrilohy, lstPrilohyTaj);
                            iPrijKb = aKb[0];
                            if (sPriloh.Length > 0)
                            {
                                iPocetPriloh = 1;
                                // The count is the number of semicolons plus one, ignoring a
                                // separator in the last position. Example: "a.pdf;b.png" gives 2,
                                // and "a.pdf;b.png;" also gives 2.
                                for (int i2 = 0; i2 < sPriloh.Length - 1; i2++) { if (sPriloh[i2] == ';') { iPocetPriloh++; } }
                            }
                        }

                        XmlIoRecord clsZaznam = new XmlIoRecord();
                        clsZaznam.p_Smer = "I";
                        clsZaznam.p_ObjType = m_SapTyp(PostaNastroje.m_HodnotaZXml(sContent, "cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode"));
                        clsZaznam.p_DocEntry = 0; // doklad v SAP este neexistuje - uzivatel ho vyberie z ponuky
                        // c_sCisloSpravy takes PaymentID, or ID when PaymentID is missing.
                        clsZaznam.p_DocNum = m_CisloZId(PostaNastroje.m_HodnotaZXml(sContent, c_sCisloSpravy));
                        clsZaznam.p_Postman = s;
                        clsZaznam.p_Stav = "N";
                        clsZaznam.p_PathOut = sPath;
                        clsZaznam.p_PocetPriloh = iPocetPriloh;
                        clsZaznam.p_PrilohyKb = iPrijKb;
                        clsZaznam.p_XmlOut = sContent;

                        // Z odpovede transakcie; ak postar meno ani ic nevratil, doplni sa z XML.
                        {
                            string sNazovOd = m_Prvok(odo, i);
                            string sIcOd = m_Prvok(odoId, i);
                            if (string.IsNullOrEmpty(sIcOd)) { sIcOd = m_Prvok(odoIc, i); }
                            // Provider values come first; the XML fills only the missing one.
                            if (string.IsNullOrEmpty(sNazovOd) || string.IsNullOrEmpty(sIcOd))
                            {
                                string[] aKto = new string[2];
                                PostaNastroje.m_OdosielatelZXml(sContent, aKto);
                                if (string.IsNullOrEmpty(sNazovOd)) { sNazovOd = aKto[0]; }
                                if (string.IsNullOrEmpty(sIcOd)) { sIcOd = aKto[1]; }
                            }
                            clsZaznam.p_Nazov = sNazovOd;
                            clsZaznam.p_Zmeny = "Prijate od " + (string.IsNullOrEmpty(sNazovOd) ? "(neuvedeny)" : sNazovOd)
                                + (string.IsNullOrEmpty(sIcOd) ? "" : " (" + sIcOd + ")") + ", transakcia " + trId;
                        }

                        // The record comes first because attachments are tied to its code sXmlIo.
                        string sXmlIo = clsIo.m_Insert(clsZaznam);

                        // Prilohy sa zapisu az po @CALLAZA_FXMLIO.
                        if (lstPrilohy.Count > 0)
                        {
                            string sPriChyba = clsIo.m_InsertPrilohy(sXmlIo, lstPrilohy, null, lstPrilohyTaj, false);
                            if (!string.IsNullOrEmpty(sPriChyba)) { res.p_Riadky.Add("      " + sPriChyba); }
                        }
                        // The partner lookup and the acknowledgement catch their own errors, so
                        // past this point the message counts as OK.
                        clsIo.m_SetPrijate(sXmlIo, trId);
                        m_DohladajPartnera(clsIo, sXmlIo, sContent, res);
                        m_PotvrdPrevzatie(s, trId, res);
                        iOk++;
                        res.p_Riadky.Add("  " + trId + " : OK | " + sTyp + " | " + sContent.Length.ToString() + " zn. | " + sNazov + " | @CALLAZA_FXMLIO " + sXmlIo);
                        if (sPriloh.Length > 0) { res.p_Riadky.Add("      prilohy: " + sPriloh); }
                    }
                    catch (Exception ex)
                    {
                        iChyb++;
                        // Only one level of inner exception is unwrapped.
                        Exception clsPovod = (ex.InnerException == null ? ex : ex.InnerException);
                        res.p_Riadky.Add("  " + trId + " : CHYBA - " + clsPovod.Message);
                    }
                }
            }

            res.p_Stiahnutych = iOk;
            res.p_Chyb += iChyb;
            res.p_UzStiahnutych = iUzMa;
            res.p_Potvrdeni = iPotv;
            res.p_PotvrdeniZapisanych = iZapisanych;
            res.p_PotvrdeniNesparovanych = iNesparovanych;

            // Spracovany subor s ID sa premenuje - inak by sa pri dalsom behu vsetko stiahlo znova.
            if (sSftSubor.Length > 0 && iChyb == 0 && iOk + iPotv > 0)
            {
                try
                {
                    File.Move(sSftSubor, sSftSubor + ".hotovo_"
                        + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".txt");
                    res.p_Riadky.Add("  Subor s ID premenovany - pri dalsom behu sa uz nepouzije.");
                }
                catch (Exception ex)
                {
                    res.p_Riadky.Add("  Subor s ID sa nepodarilo premenovat: " + ex.Message);
                    res.p_Riadky.Add("  Zmaz ho rucne, inak sa stiahnutie zopakuje.");
                }
            }

            // Bez chyb uz UTID netreba.
            if (iChyb == 0)
            {
                m_ZmazUtid(s, sUtidSubor, res);
            }

            res.p_Riadky.Add("  Spracovanych: " + iOk.ToString() + " OK, " + iChyb.ToString() + " chyb"
                + (iUzMa > 0 ? ", " + iUzMa.ToString() + " uz stiahnutych" : "")
                + (iPotv > 0 ? ", " + iPotv.ToString() + " potvrdeni ("
                    + iZapisanych.ToString() + " zapisanych, " + iNesparovanych.ToString() + " nesparovanych)" : "")
                + ", zo " + n.ToString() + " sprav.");

            // The next page token is only logged; further pages are not fetched.
            string sNextToken = kur.m_GetString("NextPageToken");
            if (!string.IsNullOrEmpty(sNextToken))
            {
                res.p_Riadky.Add("  Dalsia strana: " + sNextToken);
            }

            return res;
        }

        /// <summary>Adresar, z ktoreho sa spravy preberaju z disku.</summary>
        public string p_PodstrcenePath { get; set; }

        /// <summary>Adresar pre doklady, ktore uz v PEPPOL_INPUT existuju. Prazdny = subor zostane na mieste
        /// a pri dalsom behu sa znova spracuje.</summary>
        public string p_DuplPath { get; set; }

        /// <summary>Prevezme spravy zo suborov v p_PodstrcenePath, presunie ich do p_InputPath a zapise do @CALLAZA_FXMLIO.</summary>
        public SpracovanaPosta m_PrevezmiZDisku()
        {
            SpracovanaPosta res = new SpracovanaPosta();
            res.p_Postar = c_sPostarDisk;
            res.p_Scenar = "(z disku)";
            res.p_Odpovedal = true;

            if (string.IsNullOrEmpty(p_PodstrcenePath))
            {
                res.p_Riadky.Add("  Nie je nastaveny adresar PEPPOL_INPUT_FILE.");
                return res;
            }
            if (string.IsNullOrEmpty(p_InputPath))
            {
                res.p_Riadky.Add("  Nie je nastaveny p_InputPath - nie je kam spravy presunut.");
                return res;
            }

            string[] aSubory;
            try
            {
                if (!Directory.Exists(p_PodstrcenePath)) { Directory.CreateDirectory(p_PodstrcenePath); }
                if (!Directory.Exists(p_InputPath)) { Directory.CreateDirectory(p_InputPath); }
            }
            catch (Exception ex)
            {
                res.p_Riadky.Add("  Adresar sa neda vytvorit: " + ex.Message);
                return res;
            }
            try
            {
                aSubory = Directory.GetFiles(p_PodstrcenePath);
            }
            catch (Exception ex)
            {
                res.p_Riadky.Add("  Adresar sa neda precitat: " + ex.Message);
                return res;
            }

            // Poradie podla nazvu, nie podla poradia v adresari.
            Array.Sort(aSubory, StringComparer.OrdinalIgnoreCase);

            res.p_Riadky.Add("Adresar : " + p_PodstrcenePath);
            res.p_Riadky.Add("Suborov : " + aSubory.Length.ToString());

            if (aSubory.Length == 0)
            {
                res.p_Riadky.Add("  Niet co prevziat.");
                return res;
            }

            XmlIoRepository clsIo = new XmlIoRepository(_con, _sql, _platform, _sCompanyDb);
            clsIo.p_ObsahRezim = p_ObsahRezim;

            int iOk = 0;
            int iChyb = 0;
            int iDuplicity = 0;
            int iPotv = 0;
            int iZapisanych = 0;
            int iNesparovanych = 0;

            foreach (string sZdroj in aSubory)
            {
                string sMeno = Path.GetFileName(sZdroj);
                try
                {
                    string sObsah = File.ReadAllText(sZdroj, Encoding.UTF8);

                    // An empty or whitespace-only file counts as an error and stays in place, so
                    // it shows up again next run.
                    if (string.IsNullOrEmpty(sObsah) || sObsah.Trim().Length == 0)
                    {
                        iChyb++;
                        res.p_Riadky.Add("  " + sMeno + " : prazdny subor");
                        continue;
                    }

                    // Subor, ktory uz v PEPPOL_INPUT lezi, sa druhy raz nezapise.
                    string sNazov = PostaNastroje.m_MenoZMasky(sObsah, p_MaskaNazvu, p_MaskaOdpoved, p_MaxDielu);
                    if (string.IsNullOrEmpty(sNazov)) { sNazov = sMeno; }
                    sNazov = PostaNastroje.m_BezpecneMeno(sNazov);
                    // If sanitizing empties the name, the original file name is used unchanged.
                    if (string.IsNullOrEmpty(sNazov)) { sNazov = sMeno; }

                    string sCiel = Path.Combine(p_InputPath, sNazov);
                    // Unlike the download path, any existing file with the target name counts as a
                    // duplicate regardless of content. It increments both the duplicate and the
                    // error counters.
                    if (File.Exists(sCiel))
                    {
                        iDuplicity++;
                        iChyb++;
                        res.p_Riadky.Add("  " + sMeno + " : CHYBA - duplicita, v PEPPOL_INPUT uz lezi " + sNazov + m_OdlozDuplicitu(sZdroj, sMeno, res));
                        continue;
                    }

                    string[] aMlr = new string[6];
                    PostaNastroje.m_PotvrdenieZXml(sObsah, aMlr);
                    File.WriteAllText(sCiel, sObsah, new UTF8Encoding(false));

                    if (aMlr[2].Length > 0)
                    {
                        iPotv++;
                        m_SpracujPotvrdenie(aMlr, sMeno, sNazov, res, ref iZapisanych, ref iNesparovanych);
                        // The source is deleted even when the MLR stays unmatched.
                        m_ZmazZdroj(sZdroj, sMeno, res);
                        continue;
                    }

                    // Prilohy sa ulozia do p_AttachPath.
                    int iPrijKb = 0;
                    int iPocetPriloh = 0;
                    string sPriloh = "";
                    List<string> lstPrilohy = new List<string>();
                    List<bool> lstPrilohyTaj = new List<bool>();
                    if (!string.IsNullOrEmpty(p_AttachPath))
                    {
                        int[] aKb = new int[1];
                        sPriloh = PostaNastroje.m_UlozPrilohy(sObsah, p_AttachPath,
                            Path.GetFileNameWithoutExtension(sNazov), aKb, lstPrilohy, lstPrilohyTaj);
                        iPrijKb = aKb[0];
                        if (sPriloh.Length > 0)
                        {
                            iPocetPriloh = 1;
                            for (int i = 0; i < sPriloh.Length - 1; i++) { if (sPriloh[i] == ';') { iPocetPriloh++; } }
                        }
                    }

                    XmlIoRecord clsZaznam = new XmlIoRecord();
                    clsZaznam.p_Smer = "I";
                    clsZaznam.p_ObjType = m_SapTyp(PostaNastroje.m_HodnotaZXml(sObsah, "cbc:InvoiceTypeCode|cbc:CreditNoteTypeCode"));
                    clsZaznam.p_DocEntry = 0; // doklad v SAP este neexistuje - uzivatel ho vyberie z ponuky
                    clsZaznam.p_DocNum = m_CisloZId(PostaNastroje.m_HodnotaZXml(sObsah, c_sCisloSpravy));
                    clsZaznam.p_Postman = c_sPostarDisk;
                    clsZaznam.p_Stav = "N";
                    clsZaznam.p_PathOut = sCiel;
                    clsZaznam.p_PocetPriloh = iPocetPriloh;
                    clsZaznam.p_PrilohyKb = iPrijKb;
                    clsZaznam.p_XmlOut = sObsah;

                    string[] aKto = new string[2];
                    PostaNastroje.m_OdosielatelZXml(sObsah, aKto);
                    clsZaznam.p_Nazov = aKto[0];
                    clsZaznam.p_Zmeny = "Prevzate zo suboru " + sMeno + ", odosielatel " + (string.IsNullOrEmpty(aKto[0]) ? "(neuvedeny)" : aKto[0])
                        + (string.IsNullOrEmpty(aKto[1]) ? "" : " (" + aKto[1] + ")");

                    string sXmlIo = clsIo.m_Insert(clsZaznam);

                    // Prilohy az po @CALLAZA_FXMLIO.
                    if (lstPrilohy.Count > 0)
                    {
                        string sPriChyba = clsIo.m_InsertPrilohy(sXmlIo, lstPrilohy, null, lstPrilohyTaj, false);
                        if (!string.IsNullOrEmpty(sPriChyba)) { res.p_Riadky.Add("      " + sPriChyba); }
                    }
                    // The source file name stands in place of a transaction id.
                    clsIo.m_SetPrijate(sXmlIo, sMeno);
                    m_DohladajPartnera(clsIo, sXmlIo, sObsah, res);
                    // Az po uspesnom zapise.
                    m_ZmazZdroj(sZdroj, sMeno, res);
                    iOk++;
                    res.p_Riadky.Add("  " + sMeno + " : OK | " + sObsah.Length.ToString() + " zn. | " + sNazov + " | @CALLAZA_FXMLIO " + sXmlIo);
                    if (sPriloh.Length > 0) { res.p_Riadky.Add("      prilohy: " + sPriloh); }
                }
                catch (Exception ex)
                {
                    iChyb++;
                    Exception clsPovod = (ex.InnerException == null ? ex : ex.InnerException);
                    res.p_Riadky.Add("  " + sMeno + " : CHYBA - " + clsPovod.Message);
                }
            }

            res.p_Stiahnutych = iOk;
            res.p_Chyb += iChyb;
            res.p_Potvrdeni = iPotv;
            res.p_PotvrdeniZapisanych = iZapisanych;
            res.p_PotvrdeniNesparovanych = iNesparovanych;
            res.p_Riadky.Add("  Prevzatych: " + iOk.ToString() + " OK, " + iChyb.ToString() + " chyb"
                + (iDuplicity > 0 ? " (z toho " + iDuplicity.ToString() + " duplicit)" : "")
                + (iPotv > 0 ? ", " + iPotv.ToString() + " potvrdeni ("
                    + iZapisanych.ToString() + " zapisanych, " + iNesparovanych.ToString() + " nesparovanych)" : "")
                + ", zo " + aSubory.Length.ToString() + " suborov.");
            return res;
        }

        /// <summary>Presunie duplicitny doklad z podstrceneho adresara. Vraci text doplnajuci riadok.</summary>
        private string m_OdlozDuplicitu(string a_sZdroj, string a_sPovodne, SpracovanaPosta a_res)
        {
            if (string.IsNullOrEmpty(p_DuplPath))
            {
                return "; subor zostal na mieste (PEPPOL_INPUT_DUPL nie je nastaveny)";
            }
            try
            {
                if (!Directory.Exists(p_DuplPath)) { Directory.CreateDirectory(p_DuplPath); }
                string sCiel = Path.Combine(p_DuplPath, a_sPovodne);
                // A timestamp suffix avoids name clashes. A clash within the same second makes
                // Move throw, which is caught below.
                if (File.Exists(sCiel))
                {
                    sCiel = Path.Combine(p_DuplPath,
                        Path.GetFileNameWithoutExtension(a_sPovodne) + "_"
                        + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + Path.GetExtension(a_sPovodne));
                }
                File.Move(a_sZdroj, sCiel);
                return "; odlozene do PEPPOL_INPUT_DUPL";
            }
            catch (Exception ex)
            {
                a_res.p_Riadky.Add("      duplicitu sa nepodarilo odlozit: " + ex.Message);
                return "; subor zostal na mieste";
            }
        }

        /// <summary>Zmaze spracovany zdrojovy subor. Bez toho by zostal v podstrcenom adresari a pri dalsom
        /// prevzati z disku by sa oznacil za duplicitu.</summary>
        private static void m_ZmazZdroj(string a_sZdroj, string a_sPovodne, SpracovanaPosta a_res)
        {
            try
            {
                File.Delete(a_sZdroj);
            }
            catch (Exception ex)
            {
                // Nie je to chyba spracovania - zapisovanie uz prebehlo.
                a_res.p_Riadky.Add("      " + a_sPovodne + " sa nepodarilo zmazat z PEPPOL_INPUT_FILE: " + ex.Message
                    + " - pri dalsom behu ho to oznaci za duplicitu.");
            }
        }

#if RECEIVEFLOW_STARY // the full m_SpracujPotvrdenie stands in ReceiveFlow.2.cs
        /// <summary>Zapise potvrdenie prevzatia (MLR) do ECM2 k dokladu, ku ktoremu patri. Dohlada ho podla
        /// cisla uz odoslaneho dokladu z XML.</summary>
        private bool m_SpracujPotvrdenie(string[] a_aMlr, string a_sTrId, string a_sFileName,
            SpracovanaPosta a_res, ref int a_iZapisanych, ref int a_iNesparovanych)
        {
            // Upper-cased for the translation lookup and the log.
            string sKod = a_aMlr[2].Trim().ToUpperInvariant();
            string sCislo = a_aMlr[1]; // to iste cislo, ktore mal povodny doklad

            // Prevod kodu odpovede na stav a typ zaznamu.
            string[] aPrevod = new string[4];
            // The code is translated through the common database. Slots as used: [0] new document
            // status, [1] log type code, [2] description.
            PostaNastroje.m_Chybnik(_con, _sql, p_CommonDb, "*", "RECEIVE",
                sKod, "", a_aMlr[3], aPrevod);
            string sIdDokl = aPrevod[0];
            string sPopis = (aPrevod[2].Length > 0 ? aPrevod[2] : "neznamy kod");
            // A code with no translated log type falls back to Receive.
            EDocLogType eTyp = EfmCodes.m_LogTypeFromEfm(aPrevod[1], EDocLogType.Receive);

            string clsStav = "  " + a_sTrId + " : MLR " + sKod + " (" + sPopis + ") k dokladu "
                + (sCislo.Length > 0 ? sCislo : "(bez cisla)") + " | " + a_sFileName;

            // Without a tracker nothing is looked up, and the MLR counts as unmatched.
            if (p_Tracker == null)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(clsStav);
                a_res.p_Riadky.Add("      NEZAPISANE - nie je nastaveny p_Tracker, na ECM2/ECM3 sa nesiahlo.");
                return false;
            }

            string[] aNajdene = new string[4];
            // Slots as used: [0] document key, [1] DocEntry text, [2] match count, [3] match
            // details. An empty [0] with [2] = "0" means no match; any other count means the match
            // was ambiguous.
            PostaNastroje.m_NajdiOdoslany(_con, _sql, _sCompanyDb, sCislo, aNajdene);
            if (aNajdene[0].Length == 0)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(clsStav);
                a_res.p_Riadky.Add("      NESPAROVANE - " + (aNajdene[2] == "0"
                    ? "odoslany doklad s tymto cislom sa nenasiel"
                    : "zhod je " + aNajdene[2] + ": " + aNajdene[3]));
                if (a_aMlr[3].Length > 0) { a_res.p_Riadky.Add("      dovod: " + a_aMlr[3]); }
                return false;
            }

            int iDocEntry;
            // NumberStyles.Any with invariant culture accepts e.g. "1,234" as 1234.
            if (!int.TryParse(aNajdene[1], NumberStyles.Any, CultureInfo.InvariantCulture, out iDocEntry))
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(clsStav);
                a_res.p_Riadky.Add("      NESPAROVANE - DocEntry '" + aNajdene[1] + "' nie je cislo.");
                return false;
            }

            EDocEntry clsEntry = p_Tracker.m_FindByDocument(_sCompanyDb, p_Protokol, aNajdene[0], iDocEntry);
            if (clsEntry == null)
            {
                a_iNesparovanych++;
                a_res.p_Riadky.Add(clsStav);
                a_res.p_Riadky.Add("      NESPAROVANE - doklad " + aNajdene[0] + "/" + aNajdene[1] + " nema zaznam v ECM2.");
                return false;
            }

            // Rovnaky MLR sa druhy raz nezapisuje.
            string sData = a_aMlr[0];
            if (sData.Length == 0) { sData = sKod + "/" + sCislo + "/" + a_aMlr[4]; }

            bool bUzMa = false;
            foreach (EDocLog clsRiadok in p_Tracker.m_GetLogs(_sCompanyDb, clsEntry.p_ActionId))
            {
                string sD = (clsRiadok.p_Data ?? "").Trim();
                // Stored data may carry a "txt:" prefix. It is stripped, and the comparison
                // ignores case, so "txt:AB/123/x" matches "ab/123/x".
                if (sD.StartsWith("txt:", StringComparison.OrdinalIgnoreCase)) { sD = sD.Substring(4); }
                if (string.Equals(sD, sData, StringComparison.OrdinalIgnoreCase)) { bUzMa = true; break; }
            }
            if (bUzMa)
            {
                // An already recorded MLR counts neither as written nor as unmatched.
                a_res.p_Riadky.Add(clsStav + "  (uz zapisane)");
                return false;
            }

            string sText = "Potvrdenie " + sKod + " - " + sPopis
                + (a_aMlr[5].Length > 0 ? " | od " + a_aMlr[5] : "")
                + (a_aMlr[4].Length > 0 ? " | " + a_aMlr[4] : "")
                + (a_aMlr[3].Length > 0 ? " | " + a_aMlr[3] : "");
            // The log text is capped at 254 characters.
            if (sText.Length > 254) { sText = sText.Substring(0, 254); }

            p_Tracker.m_AddLog(_sCompanyDb, clsEntry.p_ActionId, eTyp, sText, sData);

            // Stav dokladu sa meni len ak prevod kodu urcil novy stav.
            string sStav = "stav sa nemenil";
            if (sIdDokl.Length > 0)
            {
                IEDocStatusHolder.Nothing();
            }
            return true;
        }
#endif
    }
}
