// Replacement of the maker's add-on framework (CALLAZA.Base.MainAddOn): the main add-on that the
// ERP client starts and that creates the segments. It holds the client's application and the
// company connection, the company-wide values (local currency, country, rate direction) read from
// the company, the language, the run mode and the debug log, and the segments' version records:
// its version table per segment table prefix (<prefix>SEGM<nn>, a user table created through the
// DI API) and the upgrade that brings a segment's record to the segment's versions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;

namespace CALLAZA.Base.MainAddOn
{
    public class CALLAZA_MainAddOn
    {
        /// <param name="callaza_a_sboApplication">the client's application</param>
        /// <param name="callaza_a_sboCompany">the connected company</param>
        /// <param name="callaza_a_sAddOnName">the main add-on's name (shown in messages)</param>
        /// <param name="callaza_a_sApplicationMode">run mode: "DEBUGDF" (log to callaza_a_sLogPath), "RELEASE" (encrypted resources), other = plain</param>
        /// <param name="callaza_a_sCLCReq">the country localisation code the segments require (e.g. "SK")</param>
        /// <param name="callaza_a_sImagesDirectoryPath">folder of the menu images</param>
        /// <param name="callaza_a_sMessagesLng">language of messages, menus and modules (e.g. "SK")</param>
        /// <param name="callaza_a_sLogPath">log file of the DEBUGDF mode</param>
        public CALLAZA_MainAddOn(SAPbouiCOM.Application callaza_a_sboApplication, SAPbobsCOM.Company callaza_a_sboCompany,
            string callaza_a_sAddOnName, string callaza_a_sApplicationMode, string callaza_a_sCLCReq,
            string callaza_a_sImagesDirectoryPath, string callaza_a_sMessagesLng, string callaza_a_sLogPath)
        {
            CALLAZA_p_SboApplication = callaza_a_sboApplication;
            CALLAZA_p_SboCompany = callaza_a_sboCompany;
            CALLAZA_p_AddOnName = callaza_a_sAddOnName ?? "";
            CALLAZA_p_ApplicationMode = callaza_a_sApplicationMode ?? "";
            CALLAZA_p_CLCReq = callaza_a_sCLCReq ?? "";
            CALLAZA_p_ImagesDirectoryPath = m_Adresar(callaza_a_sImagesDirectoryPath);
            CALLAZA.Base.CALLAZA_Lang.CALLAZA_p_MessagesLng = callaza_a_sMessagesLng;
            CALLAZA_p_AllSegmentsUpgraded = true;
            CALLAZA_p_UpgradeNotCompleted = false;

            if (CALLAZA_p_ApplicationMode == "DEBUGDF" && !string.IsNullOrEmpty(callaza_a_sLogPath))
            {
                CALLAZA_p_LogDEBUGDF = new StreamWriter(callaza_a_sLogPath, true);
            }

            // The client runs a data table's query in the company database; the stand-in client
            // gets the way from here when nobody gave it one.
            SAPbouiCOM.ApplicationClass app = callaza_a_sboApplication as SAPbouiCOM.ApplicationClass;
            if (app != null && app.p_Dotaz == null)
            {
                app.p_Dotaz = delegate (string a_sSql) { return CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Tabulka(CALLAZA_p_SboCompany, a_sSql); };
            }

            m_FiremneUdaje();
            CALLAZA_p_AddOnAllOK = CALLAZA_p_SboCompany != null && CALLAZA_p_SboCompany.Connected;
        }

        public SAPbouiCOM.Application CALLAZA_p_SboApplication { get; private set; }
        public SAPbobsCOM.Company CALLAZA_p_SboCompany { get; private set; }
        public string CALLAZA_p_AddOnName { get; private set; }
        public string CALLAZA_p_ApplicationMode { get; private set; }
        public TextWriter CALLAZA_p_LogDEBUGDF { get; private set; }
        public string CALLAZA_p_CLCReq { get; private set; }
        public string CALLAZA_p_ImagesDirectoryPath { get; private set; }

        /// <summary>The main add-on itself is ready: the client and the company are connected.</summary>
        public bool CALLAZA_p_AddOnAllOK { get; private set; }

        /// <summary>Every segment created so far passed its version tests (each segment clears it when it fails).</summary>
        public bool CALLAZA_p_AllSegmentsUpgraded { get; set; }

        /// <summary>A segment that was active fails its version tests now.</summary>
        public bool CALLAZA_p_UpgradeNotCompleted { get; set; }

        public bool CALLAZA_p_DirectRate { get; private set; }
        public string CALLAZA_p_LocalCurrency { get; private set; }
        public string CALLAZA_p_HomeCountry { get; private set; }

        /// <summary>The company runs on a release with the 8.8 functions (every supported release).</summary>
        public bool CALLAZA_p_Functionality88 { get; private set; }

        /// <summary>
        /// Brings a segment's version record to the versions the segment carries: runs the
        /// statements of its stored-procedure resource, then writes the record (add-on, SP, OB,
        /// UP, CL, CLC versions, active flag) into the version table, creating the table when it
        /// is missing. Refused while the segment's company structures are not in place. The
        /// segment reads the record when it is created the next time.
        /// </summary>
        public bool CALLAZA_m_UpgradeSegment(CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_a_clsSegment, out string callaza_a_sErrMsg)
        {
            callaza_a_sErrMsg = "";
            if (!callaza_a_clsSegment.CALLAZA_p_CompanyTestOK)
            {
                callaza_a_sErrMsg = callaza_a_clsSegment.CALLAZA_p_AddOnCode + ": company structures are not in place.";
                return false;
            }
            CALLAZA.Base.Bussiness.CALLAZA_Bussiness bus = callaza_a_clsSegment.CALLAZA_p_Bussiness;
            DataSet dsSP = callaza_a_clsSegment.CALLAZA_p_SPDataset;
            if (dsSP != null && dsSP.Tables.Contains("Table"))
            {
                foreach (DataRow r in dsSP.Tables["Table"].Rows)
                {
                    string sErr = "";
                    if (!bus.CALLAZA_m_ExecSQLCommand(r["sql"].ToString(), ref sErr))
                    {
                        callaza_a_sErrMsg = callaza_a_clsSegment.CALLAZA_p_AddOnCode + ": " + r["name"] + ": " + sErr;
                        return false;
                    }
                }
            }
            string sTabulka = callaza_a_clsSegment.CALLAZA_p_TableSEGMXX;
            if (!CALLAZA.Base.Bussiness.CALLAZA_Struktura.m_VerziovaTabulka(CALLAZA_p_SboCompany, sTabulka, true, out callaza_a_sErrMsg)) return false;

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["U_AD"] = callaza_a_clsSegment.CALLAZA_p_AddOnVersion;
            dic["U_SP"] = callaza_a_clsSegment.CALLAZA_p_CompanySPFileVersion;
            dic["U_OB"] = callaza_a_clsSegment.CALLAZA_p_CompanyOBFileVersion;
            dic["U_UP"] = callaza_a_clsSegment.CALLAZA_p_CompanyUPFileVersion;
            dic["U_TDB"] = callaza_a_clsSegment.CALLAZA_p_CompanyTDBFileVersion;
            dic["U_CL"] = callaza_a_clsSegment.CALLAZA_p_CompanyCLVersionReq;
            dic["U_CLC"] = CALLAZA_p_CLCReq;
            dic["U_AKT"] = "Y";
            return CALLAZA.Base.Bussiness.CALLAZA_Struktura.m_ZapisZaznam(CALLAZA_p_SboCompany, sTabulka, callaza_a_clsSegment.CALLAZA_p_AddOnCode, dic, out callaza_a_sErrMsg);
        }

        /// <summary>
        /// Local currency, country and rate direction of the company (OADM: MainCurncy, Country,
        /// DirectRate; a company table without DirectRate quotes rates indirectly).
        /// </summary>
        private void m_FiremneUdaje()
        {
            CALLAZA_p_LocalCurrency = "";
            CALLAZA_p_HomeCountry = "";
            CALLAZA_p_Functionality88 = true;
            if (CALLAZA_p_SboCompany == null || !CALLAZA_p_SboCompany.Connected) return;
            using (System.Data.DataTable dt = CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Tabulka(CALLAZA_p_SboCompany, "SELECT * FROM \"OADM\""))
            {
                if (dt.Rows.Count == 0) return;
                DataRow r = dt.Rows[0];
                if (dt.Columns.Contains("MainCurncy")) CALLAZA_p_LocalCurrency = r["MainCurncy"].ToString().Trim();
                if (dt.Columns.Contains("Country")) CALLAZA_p_HomeCountry = r["Country"].ToString().Trim();
                CALLAZA_p_DirectRate = dt.Columns.Contains("DirectRate") && r["DirectRate"].ToString().Trim() == "Y";
            }
        }

        internal static string m_Adresar(string a_s)
        {
            if (string.IsNullOrEmpty(a_s)) return "";
            return a_s.EndsWith("/") || a_s.EndsWith("\\") ? a_s : a_s + Path.DirectorySeparatorChar;
        }
    }
}
