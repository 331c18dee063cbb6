/*
 * Runs a status scenario through the _kurier client for one document and turns the JSON reply into
 * a StatusResult holding events and warnings. StatusFlow first picks the scenario name, either
 * forced through p_Scenar or built from the document's postman and p_Mod. It then checks that the
 * name exists in the configuration table through a SQL template and fills missing document keys
 * from the repository. Finally it calls the client and reads the event lists, whose field names
 * are set by the p_Nazov* properties. No failure escapes m_Status: each one ends the run early
 * with a warning in p_Varovania.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Jedna udalost zo stavovej odpovede Epostara.
    /// </summary>
    public class StatusUdalost
    {
        /// <summary>
        /// Formats an event as time, state and, only when an id is present, the id in brackets;
        /// e.g. time "10:00", state "OK" and id "7" give "10:00  OK  [7]".
        /// </summary>
        public override string ToString()
        {
            return p_Cas + "  " + p_Stav + (string.IsNullOrEmpty(p_Id) ? "" : "  [" + p_Id + "]");
        }

        /// <summary>Id udalosti z Epostara.</summary>
        public string p_Id { get; set; }
        /// <summary>Stav udalosti.</summary>
        public string p_Stav { get; set; }
        /// <summary>Cas udalosti, tak ako ho vratil Epostar.</summary>
        public string p_Cas { get; set; }
        /// <summary>Zavaznost udalosti.</summary>
        public string p_Zavaznost { get; set; }
    }

    /// <summary>
    /// Vysledok zistovania stavu - pre jeden doklad.
    /// </summary>
    public class StatusResult
    {
        /// <summary>
        /// True only when the reply parsed as JSON; it is copied from p_IsJson before the non-JSON
        /// early return, so it is false in that case.
        /// </summary>
        public bool p_Odpovedal { get; set; }
        /// <summary>
        /// Events in the order the reply lists them; the constructor creates the list, so callers
        /// never see null.
        /// </summary>
        public IList<StatusUdalost> p_Udalosti { get; private set; }
        public string p_EfmStatus { get; set; }
        public string p_Sprava { get; set; }
        /// <summary>Aktualny stav dokladu v Epostari.</summary>
        public string p_StavPostara { get; set; }
        public string p_ErrorCode { get; set; }
        public string p_ErrorMsg { get; set; }
        /// <summary>
        /// Problems are collected here instead of being thrown; every early return in m_Status
        /// leaves at least one entry.
        /// </summary>
        public IList<string> p_Varovania { get; private set; }
        /// <summary>
        /// Raw reply text, kept even when it is not JSON.
        /// </summary>
        public string p_Raw { get; set; }
        /// <summary>
        /// Scenario name actually tried; it is set before any check, so a failed run still shows
        /// which name was used.
        /// </summary>
        public string p_Scenar { get; set; }

        /// <summary>
        /// Both lists are created here because their setters are private; the flow only adds to
        /// them.
        /// </summary>
        public StatusResult()
        {
            p_Udalosti = new List<StatusUdalost>();
            p_Varovania = new List<string>();
        }
    }

    /// <summary>
    /// Zistovanie stavu odoslanych dokladov z Epostara.
    /// </summary>
    public class StatusFlow
    {
        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly IKurierApiClient _kurier;
        /// <summary>
        /// Chooses the identifier quoting used for the CommonDB qualifier in m_ScenarExistuje.
        /// </summary>
        private readonly DbPlatform _platform;
        /// <summary>
        /// Company database passed to the client and to the repository; null is stored as an empty
        /// string.
        /// </summary>
        private readonly string _sCompanyDb;

        /// <summary>Nazvy poli v odpovedi Epostara.</summary>
        public string p_NazovId { get; set; }
        /// <summary>
        /// Each p_Nazov* property is a key looked up in the reply by m_GetList or m_GetString;
        /// callers may change them before calling m_Status.
        /// </summary>
        public string p_NazovStav { get; set; }
        public string p_NazovCas { get; set; }
        public string p_NazovZavaznost { get; set; }
        public string p_NazovEfmStatus { get; set; }
        public string p_NazovSprava { get; set; }

        /// <summary>
        /// Vynuti konkretny scenar zistovania stavu. Prazdne sa scenar
        /// odvodi z postara a rezimu - STATUS_&lt;Postar&gt;_&lt;Rezim&gt;.
        /// </summary>
        public string p_Scenar { get; set; }

        /// <summary>
        /// Rezim sluzby - cast nazvu odvodeneho scenara.
        /// </summary>
        public string p_Mod { get; set; }

        /// <summary>Common DB, v ktorej sa overuje existencia scenara.</summary>
        public string p_CommonDb { get; set; }
        /// <summary>Priepustny parameter lokalnej instalacie.</summary>
        public bool p_LokalnaInstalacia { get; set; }
        /// <summary>Priepustny parameter ukoncenia expedicie.</summary>
        public bool p_ExpediciaEnd { get; set; }

        /// <summary>
        /// a_platform and a_sCompanyDb are not checked; only the connection, the SQL provider and
        /// the client must be non-null.
        /// </summary>
        public StatusFlow(IDbConnection a_con, SqlSourceProvider a_sql, IKurierApiClient a_kurier,
            DbPlatform a_platform, string a_sCompanyDb)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_kurier == null) { throw new ArgumentNullException("a_kurier"); }

            _con = a_con;
            _sql = a_sql;
            _kurier = a_kurier;
            _platform = a_platform;
            _sCompanyDb = a_sCompanyDb ?? "";

            // Defaults for the reply keys; if the id key does not match the reply,
            // m_NacitajUdalosti finds no list and takes the single-state path.
            p_NazovId = "MsgId";
            p_NazovStav = "MsgStatus";
            p_NazovCas = "MsgTime";
            p_NazovZavaznost = "MsgSeverity";
            p_NazovEfmStatus = "EFM_Status";
            p_NazovSprava = "EFM_Message";
        }

        /// <summary>
        /// Zistovanie stavu odoslaneho dokladu - zavola stavovy scenar a nacita z odpovede udalosti.
        /// </summary>
        /// <param name="a_doc">Doklad. Scenar vyzaduje p_ObjType, p_DocEntry a p_DocNum.</param>
        public StatusResult m_Status(DocumentContext a_doc)
        {
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }

            StatusResult lokRes = new StatusResult();
            // An empty name here means that neither p_Scenar nor both postman and mode are set.
            lokRes.p_Scenar = m_MenoScenara(a_doc);

            if (string.IsNullOrEmpty(lokRes.p_Scenar))
            {
                lokRes.p_Varovania.Add("Pre postara '" + a_doc.p_Postman + "' nie je scenar zistovania stavu.");
                return lokRes;
            }
            // The existence check answers true when it fails itself, so only a definite zero count
            // stops the run here.
            if (!m_ScenarExistuje(lokRes.p_Scenar))
            {
                lokRes.p_Varovania.Add("Scenar " + lokRes.p_Scenar + " v konfiguracii nie je.");
                return lokRes;
            }

            // Keys are filled only when DocNum is not positive; any error there is swallowed and
            // the call goes on with whatever keys the document already holds.
            if (a_doc.p_DocNum <= 0)
            {
                try
                { new FextsppRepository(_con, _sql, _sCompanyDb).m_FillKeys(a_doc); }
                catch { }
            }

            KurierApiResult lokRaw;
            try
            {
                // DocNum is sent as invariant-culture text, e.g. 1024 becomes "1024", or as empty
                // text when it is still zero or negative.
                lokRaw = _kurier.m_Run(lokRes.p_Scenar, _sCompanyDb,
                    a_doc.p_DocEntry, "", "",
                    0, 0, p_LokalnaInstalacia, p_ExpediciaEnd,
                    a_doc.p_ObjType, a_doc.p_DocNum > 0 ? a_doc.p_DocNum.ToString(CultureInfo.InvariantCulture) : "");
            }
            catch (Exception exc)
            {
                lokRes.p_Varovania.Add("Volanie " + lokRes.p_Scenar + " zlyhalo: " + exc.Message);
                return lokRes;
            }

            lokRes.p_Raw = lokRaw.p_Raw;
            lokRes.p_Odpovedal = lokRaw.p_IsJson;

            if (!lokRaw.p_IsJson)
            {
                lokRes.p_Varovania.Add("Epostar nevratil JSON.");
                return lokRes;
            }

            lokRes.p_ErrorCode = lokRaw.p_ErrorCode;
            lokRes.p_ErrorMsg = lokRaw.p_ErrorMsg;
            // The message field is preferred, with the document status as fallback, so p_Sprava
            // and p_StavPostara can hold the same text.
            lokRes.p_Sprava = lokRaw.m_GetString(p_NazovSprava);
            if (string.IsNullOrEmpty(lokRes.p_Sprava))
            {
                lokRes.p_Sprava = lokRaw.p_StatusDoklad;
            }
            lokRes.p_StavPostara = lokRaw.p_StatusDoklad;
            lokRes.p_EfmStatus = lokRaw.m_GetString(p_NazovEfmStatus);

            // Events are read last and are added to the same result as the scalar fields.
            m_NacitajUdalosti(lokRaw, lokRes);
            return lokRes;
        }

        private void m_NacitajUdalosti(KurierApiResult a_kur, StatusResult a_res)
        {
            // The four lists are read independently; the id list decides how many events exist,
            // and m_Prvok pads shorter state, time or severity lists with "".
            IList<string> lstId = a_kur.m_GetList(p_NazovId);
            IList<string> lstStav = a_kur.m_GetList(p_NazovStav);
            IList<string> lstCas = a_kur.m_GetList(p_NazovCas);
            IList<string> lstZav = a_kur.m_GetList(p_NazovZavaznost);

            // With no ids the reply is treated as one current state; nothing is added when that
            // state is empty as well.
            if (lstId.Count == 0)
            {
                // jediny stav bez historie
                string lokStav = a_kur.p_StatusDoklad;
                if (!string.IsNullOrEmpty(lokStav))
                {
                    StatusUdalost lokUd = new StatusUdalost();
                    lokUd.p_Stav = lokStav;
                    lokUd.p_Id = a_kur.p_IDdoklad;
                    a_res.p_Udalosti.Add(lokUd);
                }
                return;
            }

            // prazdne identifikatory na konci zoznamu sa vynechaju
            int lokPocet = lstId.Count;
            // E.g. ids ["a", "", "b", "", ""] trim to a count of 3, so trailing blanks are dropped
            // quietly while the blank in the middle draws a warning.
            while (lokPocet > 0 && string.IsNullOrEmpty(lstId[lokPocet - 1])) { lokPocet--; }

            for (int i = 0; i < lokPocet; i++)
            {
                if (string.IsNullOrEmpty(lstId[i]))
                {
                    // chybajuci id by sa pri kazdom zistovani zapisal odznova - vynechat a upozornit
                    a_res.p_Varovania.Add("Udalost c. " + (i + 1) + " nema identifikator - preskocena, inak by sa zapisovala opakovane.");
                    continue;
                }
                StatusUdalost lokUd = new StatusUdalost();
                lokUd.p_Id = lstId[i];
                lokUd.p_Stav = m_Prvok(lstStav, i);
                lokUd.p_Cas = m_Prvok(lstCas, i);
                lokUd.p_Zavaznost = m_Prvok(lstZav, i);
                a_res.p_Udalosti.Add(lokUd);
            }
        }

        /// <summary>
        /// Returns "" for a null list or an index past its end, so ragged lists never throw; a null
        /// element inside the list is returned as null.
        /// </summary>
        private static string m_Prvok(IList<string> a_lst, int a_i)
        {
            if (a_lst == null || a_i >= a_lst.Count) { return ""; }
            return a_lst[a_i];
        }

        private string m_MenoScenara(DocumentContext a_doc)
        {
            // A forced scenario is used exactly as given, without trimming, and the postman and
            // mode are ignored.
            if (!string.IsNullOrEmpty(p_Scenar)) { return p_Scenar; }

            string lokPostar = (a_doc.p_Postman ?? "").Trim();
            string lokMod = (p_Mod ?? "").Trim();
            if (lokPostar.Length == 0 || lokMod.Length == 0) { return ""; }
            // E.g. postman " ABC " and mode "PROD" give "STATUS_ABC_PROD".
            return "STATUS_" + lokPostar + "_" + lokMod;
        }

        private bool m_ScenarExistuje(string a_sNazov)
        {
            try
            {
                Dictionary<string, string> lokParams = new Dictionary<string, string>();
                // The database qualifier is "\"X\"." on the Hana platform and "[X].dbo."
                // otherwise; it is left empty when no common DB is set.
                lokParams["CommonDB"] = string.IsNullOrEmpty(p_CommonDb) ? ""
                    : (_platform == DbPlatform.Hana ? "\"" + p_CommonDb + "\"." : "[" + p_CommonDb + "].dbo.");
                // Single quotes are doubled so the name can sit inside a quoted literal in the SQL
                // text.
                lokParams["Nazov"] = (a_sNazov ?? "").Replace("'", "''");

                using (IDbCommand lokCmd = _con.CreateCommand())
                {
                    lokCmd.CommandText = _sql.m_GetSelect("SelectScenarExistuje", lokParams);
                    lokCmd.CommandTimeout = 30;
                    // Any count above zero means the scenario exists; a null scalar converts to 0,
                    // while a conversion error goes to the catch below.
                    return Convert.ToInt32(lokCmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                }
            }
            catch
            {
                // pri chybe overenia sa zistovanie neodmieta
                return true;
            }
        }
    }
}
