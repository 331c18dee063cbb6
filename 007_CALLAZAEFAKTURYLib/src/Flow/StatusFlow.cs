using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Kurier;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Jedna udalost zo statusu - identifikator, typ a cas.
    /// </summary>
    public class StatusUdalost
    {
        /// <summary>
        /// p_Id decides whether an event is kept: events without one are skipped while reading, and
        /// the fallback event takes the document identifier.
        /// </summary>
        public string p_Id { get; set; }
        public string p_Stav { get; set; }
        public string p_Cas { get; set; }
        public string p_Zavaznost { get; set; }

        public override string ToString()
        {
            // Time and state are joined by two spaces, and the id in brackets is added only when
            // present: time "T", state "S", id "7" gives "T  S  [7]", and with no id gives "T  S".
            return p_Cas + "  " + p_Stav + (String.IsNullOrEmpty(p_Id) ? "" : "  [" + p_Id + "]");
        }
    }

    /// <summary>
    /// Vysledok zistovania stavu. Pole udalosti obsahuje vsetky udalosti naraz.
    /// </summary>
    public class StatusResult
    {
        /// <summary>
        /// Both lists exist from construction and have private setters, so m_Status and
        /// m_NacitajUdalosti can add to them without null checks.
        /// </summary>
        public StatusResult()
        {
            p_Udalosti = new List<StatusUdalost>();
            p_Varovania = new List<string>();
        }

        /// <summary>
        /// Epostar na prikaz ODPOVEDAL. Ak nie, znamena to ze spojenie nie je, NIE ze je faktura bez udalosti.
        /// </summary>
        public bool p_Odpovedal { get; set; }

        /// <summary>
        /// Vsetky udalosti zo statusu. Moze ich byt viac pri jednom doklade.
        /// </summary>
        public IList<StatusUdalost> p_Udalosti { get; private set; }

        /// <summary>
        /// Celkovy stav faktury v konektore.
        /// </summary>
        public string p_EfmStatus { get; set; }

        /// <summary>
        /// Sprava k stavu - text chyby, ktory uzivatel potrebuje.
        /// </summary>
        public string p_Sprava { get; set; }

        /// <summary>
        /// Stav dokladu, ako ho vratil Epostar.
        /// </summary>
        public string p_StavPostara { get; set; }

        /// <summary>
        /// Filled only when the reply was JSON; every earlier return leaves them null.
        /// </summary>
        public string p_ErrorCode { get; set; }
        public string p_ErrorMsg { get; set; }

        /// <summary>
        /// Every early return in m_Status leaves its reason here, so an empty event list with no
        /// warning means the reply simply had no events.
        /// </summary>
        public IList<string> p_Varovania { get; private set; }
        /// <summary>
        /// Set as soon as the scenario call returns, even when the reply is not JSON.
        /// </summary>
        public string p_Raw { get; set; }

        /// <summary>
        /// Meno Epostar scenara, ktorym sa stav zistoval.
        /// </summary>
        public string p_Scenar { get; set; }
    }

    /// <summary>
    /// Zistovanie stavu faktury pri JEDNOM doklade.
    ///
    /// <para>Tato faza NEZAPISUJE do SAPu. Vsetko co zistila len vrati (StatusResult).</para>
    /// </summary>
    public class StatusFlow
    {
        /// <summary><paramref name="a_con"/> je SAP spojenie.</summary>
        public StatusFlow(IDbConnection a_con, SqlSourceProvider a_sql, IKurierApiClient a_kurier,
            DbPlatform a_platform, string a_sCompanyDb)
        {
            // The company database may be null and is passed on as an empty string.
            if (a_con == null) { throw new ArgumentNullException("a_con"); }
            if (a_sql == null) { throw new ArgumentNullException("a_sql"); }
            if (a_kurier == null) { throw new ArgumentNullException("a_kurier"); }

            _con = a_con;
            _sql = a_sql;
            _kurier = a_kurier;
            _platform = a_platform;
            _sCompanyDb = a_sCompanyDb ?? "";

            // default nazvy, hotove integracie si ich mozu prepisat
            p_NazovId = "MsgId";
            p_NazovStav = "MsgStatus";
            p_NazovCas = "MsgTime";
            p_NazovZavaznost = "MsgSeverity";
            p_NazovEfmStatus = "EFM_Status";
            p_NazovSprava = "EFM_Message";
        }

        /// <summary>
        /// Rezim - posledna cast mena scenara.
        /// </summary>
        public string p_Mod { get; set; }

        /// <summary>
        /// Spolocna DB so scenarmi. Ak je prazdna, pouzije sa bez prefixu.
        /// </summary>
        public string p_CommonDb { get; set; }

        /// <summary>
        /// EPOSTAR je nainstalovany lokalne.
        /// </summary>
        public bool p_LokalnaInstalacia { get; set; }

        /// <summary>
        /// Priznak odovzdany EPOSTARU pri spusteni scenara.
        /// </summary>
        public bool p_ExpediciaEnd { get; set; }

        /// <summary>
        /// Meno Epostar scenara priamo. Ak je zadane, p_Mod sa nepouzije.
        /// </summary>
        public string p_Scenar { get; set; }

        /// <summary>
        /// Nazvy poli v odpovedi so stavom.
        /// </summary>
        public string p_NazovId { get; set; }
        public string p_NazovStav { get; set; }
        public string p_NazovCas { get; set; }
        public string p_NazovZavaznost { get; set; }
        public string p_NazovEfmStatus { get; set; }
        public string p_NazovSprava { get; set; }

        /// <summary>
        /// Zistovanie stavu pri jednom doklade.
        /// </summary>
        public StatusResult m_Status(DocumentContext a_doc)
        {
            if (a_doc == null) { throw new ArgumentNullException("a_doc"); }

            StatusResult o_res = new StatusResult();

            // Without a scenario name nothing is run and p_Odpovedal stays false, the same as "no
            // connection".
            o_res.p_Scenar = m_MenoScenara(a_doc);
            if (String.IsNullOrEmpty(o_res.p_Scenar))
            {
                o_res.p_Varovania.Add("Pre postara '" + a_doc.p_Postman + "' nie je scenar zistovania stavu.");
                return o_res;
            }

            // A failed existence query counts as "exists", so the call is still attempted.
            if (!m_ScenarExistuje(o_res.p_Scenar))
            {
                o_res.p_Varovania.Add("Scenar " + o_res.p_Scenar + " v konfiguracii nie je.");
                return o_res;
            }

            // Keys are looked up only for a document without a number; any failure is swallowed
            // and the call goes ahead with an empty number.
            if (a_doc.p_DocNum <= 0)
            {
                // doklad bez cisla - skusime doplnit kluce dokladu, chyba zistovanie nerusi
                try { new FextsppRepository(_con, _sql, _sCompanyDb).m_FillKeys(a_doc); } catch { }
            }

            KurierApiResult o_kur;
            try
            {
                // The document number goes as invariant-culture text only when positive, otherwise
                // as an empty string.
                o_kur = _kurier.m_Run(o_res.p_Scenar, _sCompanyDb, a_doc.p_DocEntry, "", "", 0, 0,
                    p_LokalnaInstalacia, p_ExpediciaEnd,
                    a_doc.p_ObjType, a_doc.p_DocNum > 0 ? a_doc.p_DocNum.ToString(CultureInfo.InvariantCulture) : "");
            }
            catch (Exception e_Ex)
            {
                // A thrown call becomes a warning; p_Odpovedal stays false.
                o_res.p_Varovania.Add("Volanie " + o_res.p_Scenar + " zlyhalo: " + e_Ex.Message);
                return o_res;
            }

            o_res.p_Raw = o_kur.p_Raw;
            // A non-JSON reply counts as no answer, even though p_Raw keeps the text for
            // diagnosis.
            o_res.p_Odpovedal = o_kur.p_IsJson;
            if (!o_kur.p_IsJson)
            {
                o_res.p_Varovania.Add("Epostar nevratil JSON.");
                return o_res;
            }

            o_res.p_ErrorCode = o_kur.p_ErrorCode;
            o_res.p_ErrorMsg = o_kur.p_ErrorMsg;

            // sprava - ideme od najpodrobnejsej
            o_res.p_Sprava = o_kur.m_GetString(p_NazovSprava);
            if (String.IsNullOrEmpty(o_res.p_Sprava))
            {
                // With no message field, the message falls back to the document status, so
                // p_Sprava and p_StavPostara may be equal.
                o_res.p_Sprava = o_kur.p_StatusDoklad;
            }

            o_res.p_StavPostara = o_kur.p_StatusDoklad;

            o_res.p_EfmStatus = o_kur.m_GetString(p_NazovEfmStatus);

            m_NacitajUdalosti(o_kur, o_res);

            return o_res;
        }

        #region private

        // udalosti prichadzaju ako polia - kazdy index je jedna udalost
        private void m_NacitajUdalosti(KurierApiResult a_kur, StatusResult a_res)
        {
            // The lists are parallel: index i in each belongs to event i, and the id list sets the
            // event count.
            IList<string> o_id = a_kur.m_GetList(p_NazovId);
            IList<string> o_stav = a_kur.m_GetList(p_NazovStav);
            IList<string> o_cas = a_kur.m_GetList(p_NazovCas);
            IList<string> o_zav = a_kur.m_GetList(p_NazovZavaznost);

            // Without an id list there is at most one event, with no time or severity; an empty
            // document status gives no event at all.
            if (o_id.Count == 0)
            {
                // bez pola udalosti - zapise sa jeden riadok so stavom dokladu
                string o_sStav = a_kur.p_StatusDoklad;
                if (!String.IsNullOrEmpty(o_sStav))
                {
                    StatusUdalost o_u = new StatusUdalost();
                    o_u.p_Stav = o_sStav;
                    // IDdoklad dava Epostar - je to identifikator faktury v konektore
                    o_u.p_Id = a_kur.p_IDdoklad;
                    a_res.p_Udalosti.Add(o_u);
                }
                return;
            }

            // Vypustame len chvostove prazdne.
            int o_iPocet = o_id.Count;
            while (o_iPocet > 0 && String.IsNullOrEmpty(o_id[o_iPocet - 1]))
            {
                o_iPocet--;
            }

            for (int o_i = 0; o_i < o_iPocet; o_i++)
            {
                // identifikator je JEDINY dovod preskocenia udalosti - ktora by sa inak zapisovala opakovane
                if (String.IsNullOrEmpty(o_id[o_i]))
                {
                    a_res.p_Varovania.Add("Udalost c. " + (o_i + 1) + " nema identifikator - preskocena, inak by sa zapisovala opakovane.");
                    continue;
                }

                StatusUdalost o_u = new StatusUdalost();
                o_u.p_Id = o_id[o_i];
                // Shorter state, time or severity lists yield "" instead of an out-of-range error.
                o_u.p_Stav = m_Prvok(o_stav, o_i);
                o_u.p_Cas = m_Prvok(o_cas, o_i);
                o_u.p_Zavaznost = m_Prvok(o_zav, o_i);

                a_res.p_Udalosti.Add(o_u);
            }
        }

        /// <summary>
        /// A null list or an index past its end gives "".
        /// </summary>
        private static string m_Prvok(IList<string> a_lst, int a_i)
        {
            return (a_lst == null || a_i >= a_lst.Count) ? "" : a_lst[a_i];
        }

        private string m_MenoScenara(DocumentContext a_doc)
        {
            // An explicit scenario name wins over the postman and mode.
            if (!String.IsNullOrEmpty(p_Scenar))
            {
                return p_Scenar;
            }
            string o_sPost = (a_doc.p_Postman ?? "").Trim();
            string o_sMod = (p_Mod ?? "").Trim();
            // Both parts are trimmed and both are required: postman "P" with mode "M" gives
            // "STATUS_P_M".
            if (o_sPost.Length == 0 || o_sMod.Length == 0)
            {
                return "";
            }
            // STATUS_<postman>_<mod>
            return "STATUS_" + o_sPost + "_" + o_sMod;
        }

        /// <summary>
        /// Je scenar v konfiguracii?
        /// </summary>
        private bool m_ScenarExistuje(string a_sNazov)
        {
            try
            {
                Dictionary<string, string> o_dic = new Dictionary<string, string>();
                // An empty common DB leaves the table name unqualified; Hana gets "\"DB\".", other
                // platforms "[DB].dbo.".
                o_dic["CommonDB"] = String.IsNullOrEmpty(p_CommonDb) ? ""
                    : (_platform == DbPlatform.Hana ? "\"" + p_CommonDb + "\"." : "[" + p_CommonDb + "].dbo.");
                // Single quotes are doubled because the name is placed into the SQL text.
                o_dic["Nazov"] = (a_sNazov ?? "").Replace("'", "''");

                using (IDbCommand o_cmd = _con.CreateCommand())
                {
                    o_cmd.CommandText = _sql.m_GetSelect("SelectScenarExistuje", o_dic);
                    o_cmd.CommandTimeout = 30;
                    // A null scalar converts to 0, which means "does not exist".
                    return Convert.ToInt32(o_cmd.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
                }
            }
            catch
            {
                // chyba detekcie nema rusit zistovanie stavu - radsej vyskusat
                return true;
            }
        }

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly IKurierApiClient _kurier;
        private readonly DbPlatform _platform;
        private readonly string _sCompanyDb;

        #endregion
    }
}
