// The main part of the bank segment's business class, written for the eight parts of 004 that
// use it (they hold the exporters of each bank file format): its fields and constructor (the
// selects of Sql/CALLAZA_Bussiness_H.xml), the standard texts, the dispatcher that picks the
// exporter by the payment method's format code, the company, own-bank and partner data the
// exporters read, the text helpers, and the sort definitions of CALLAZA_FDSRTT.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region premenne

        private CALLAZA_AddOn callaza_i_clsAddOn;

        private string callaza_i_sMessageYes;
        private string callaza_i_sMessageNo;
        private string callaza_i_sMessageOK;
        private string callaza_i_sMessageCancel;
        private string callaza_i_sMessageContinue;

        // selects of the exporters (placeholders callaza_parameter(...) replaced by the exporters)
        private string callaza_i_sSelectPLPR_01;
        private string callaza_i_sSelectSepa_01;
        private string callaza_i_sSelectSepa_02;
        private string callaza_i_sSelectMC3_2_03;
        private string callaza_i_sSelectMC3_2_04;
        private string callaza_i_sSelectDeleteBABO1;

        // selects of this part (values bound as :p0, :p1 ...)
        private string callaza_i_sSelectNastavenieDavky;
        private string callaza_i_sSelectMyBankInfo;
        private string callaza_i_sSelectBPInfo;
        private string callaza_i_sSelectBPBankInfo;
        private string callaza_i_sSelectADM1;
        private string callaza_i_sSelectOADM;
        private string callaza_i_sSelectUserColumns;
        private string callaza_i_sSelectZlozenka;
        private string callaza_i_sSelectSortTable;
        private string callaza_i_sSelectSortName;
        private string callaza_i_sSelectSortCodes;

        /// <summary>The add-on version without dots, written into every MsgId (e.g. "100" of 1.0.0).</summary>
        private string _sAddonVersionNum;

        /// <summary>Length of an output file name without its extension (prefix and number).</summary>
        private int callaza_i_iCUFDKELAROutFileSize = 8;

        private const string callaza_i_sTabulkaTriedeni = "CALLAZA_BSRTT";

        #endregion

        #region konstruktor

        public CALLAZA_Bussiness(CALLAZA_AddOn callaza_a_clsAddOn) : base(callaza_a_clsAddOn)
        {
            callaza_i_sFormName = "CALLAZA_Bussiness";
            callaza_i_sErrMsg = string.Empty;
            callaza_i_sMessageYes = "";
            callaza_i_sMessageNo = "";
            callaza_i_sMessageOK = "";
            callaza_i_sMessageCancel = "";
            callaza_i_sMessageContinue = "";
            callaza_i_clsAddOn = callaza_a_clsAddOn;
            _sAddonVersionNum = (callaza_a_clsAddOn.CALLAZA_p_AddOnVersion ?? "").Replace(".", "");

            string callaza_l_sSubor = CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension;
            callaza_i_sSelectPLPR_01 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 1);
            callaza_i_sSelectSepa_01 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 2);
            callaza_i_sSelectSepa_02 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 3);
            callaza_i_sSelectMC3_2_03 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 4);
            callaza_i_sSelectMC3_2_04 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 5);
            callaza_i_sSelectDeleteBABO1 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 6);
            callaza_i_sSelectNastavenieDavky = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 7);
            callaza_i_sSelectMyBankInfo = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 8);
            callaza_i_sSelectBPInfo = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 9);
            callaza_i_sSelectBPBankInfo = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 10);
            callaza_i_sSelectADM1 = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 11);
            callaza_i_sSelectOADM = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 12);
            callaza_i_sSelectUserColumns = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 13);
            callaza_i_sSelectZlozenka = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 14);
            callaza_i_sSelectSortTable = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 15);
            callaza_i_sSelectSortName = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 16);
            callaza_i_sSelectSortCodes = CALLAZA_m_GetSelectFromXml(callaza_l_sSubor, 17);
        }

        #endregion

        #region properties

        public CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }

        public string CALLAZA_p_MessageYes { get { return callaza_i_sMessageYes; } }
        public string CALLAZA_p_MessageNo { get { return callaza_i_sMessageNo; } }
        public string CALLAZA_p_MessageOK { get { return callaza_i_sMessageOK; } }
        public string CALLAZA_p_MessageCancel { get { return callaza_i_sMessageCancel; } }
        public string CALLAZA_p_MessageContinue { get { return callaza_i_sMessageContinue; } }

        #endregion

        #region texty a udaje firmy

        /// <summary>Message keys _03 to _07: yes, no, OK, cancel, continue.</summary>
        public override void CALLAZA_m_ReadStandardMessages()
        {
            callaza_i_sMessageYes = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_03");
            callaza_i_sMessageNo = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_04");
            callaza_i_sMessageOK = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_05");
            callaza_i_sMessageCancel = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_06");
            callaza_i_sMessageContinue = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_07");
        }

        /// <summary>
        /// A value of the company: the framework first, then the company service (CompanyName,
        /// Address) and the company's own record (Country, AdditionalIdNumber, PhoneNumber1). An
        /// unknown code clears the value and answers false.
        /// </summary>
        public override bool CALLAZA_m_GetAdminInfo(string callaza_a_sCode, ref string callaza_a_sValue)
        {
            if (base.CALLAZA_m_GetAdminInfo(callaza_a_sCode, ref callaza_a_sValue)) return true;
            switch (callaza_a_sCode)
            {
                case "CompanyName":
                    callaza_a_sValue = CALLAZA_p_SboCompany.GetCompanyService().GetAdminInfo().CompanyName;
                    return true;
                case "Address":
                    callaza_a_sValue = CALLAZA_p_SboCompany.GetCompanyService().GetAdminInfo().Address;
                    return true;
                case "Country":
                case "AdditionalIdNumber":
                case "PhoneNumber1":
                    using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectOADM, new ArrayList()))
                    {
                        callaza_a_sValue = callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_a_sCode].ToString().Trim() : "";
                    }
                    return true;
                default:
                    callaza_a_sValue = "";
                    return false;
            }
        }

        /// <summary>
        /// The company's address from ADM1: street with its number, zip code with the city, and the
        /// country (its code when callaza_a_bCountryCode, else its name).
        /// </summary>
        public void CALLAZA_m_GetCompanyAddresses(out string callaza_a_sStreet, out string callaza_a_sCityZip, out string callaza_a_sCountry, bool callaza_a_bCountryCode)
        {
            Hashtable callaza_l_ht = CALLAZA_m_CompanyAddresseADM1();
            callaza_a_sStreet = callaza_l_ht["street"].ToString();
            callaza_a_sCityZip = (callaza_l_ht["zipcode"].ToString() + " " + callaza_l_ht["city"].ToString()).Trim();
            callaza_a_sCountry = callaza_a_bCountryCode ? callaza_l_ht["country"].ToString() : callaza_l_ht["countryname"].ToString();
        }

        /// <summary>The company's address from ADM1 by its parts: street, city, zipcode, country (code), countryname.</summary>
        public Hashtable CALLAZA_m_CompanyAddresseADM1()
        {
            Hashtable callaza_l_ht = new Hashtable();
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectADM1, new ArrayList()))
            {
                foreach (string callaza_l_sKey in new string[] { "street", "city", "zipcode", "country", "countryname" })
                {
                    callaza_l_ht[callaza_l_sKey] = callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_l_sKey].ToString().Trim() : "";
                }
            }
            return callaza_l_ht;
        }

        /// <summary>
        /// The own bank of a payment method (OPYM with its house bank account DSC1 and bank ODSC):
        /// swift, bankcode, account, iban, bankname, bankcurrcod (the method's first currency, else
        /// the local one) and spec1 (the method's export option). callaza_a_bMessage tells the user
        /// when the payment method has no house bank.
        /// </summary>
        public Hashtable CALLAZA_m_GetMyBankInfo(string callaza_a_sPayMethCod, bool callaza_a_bMessage)
        {
            Hashtable callaza_l_ht = new Hashtable();
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sPayMethCod ?? "");
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectMyBankInfo, callaza_l_al))
            {
                foreach (string callaza_l_sKey in new string[] { "swift", "bankcode", "account", "iban", "spec1", "bankname", "bankcurrcod" })
                {
                    callaza_l_ht[callaza_l_sKey] = callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_l_sKey].ToString().Trim() : "";
                }
            }
            if (callaza_l_ht["bankcurrcod"].ToString() == "") callaza_l_ht["bankcurrcod"] = callaza_i_clsAddOn.CALLAZA_p_LocalCurrency;
            if (callaza_a_bMessage && callaza_l_ht["bankcode"].ToString() == "")
            {
                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_GetMyBankInfo_01").Replace("%par1%", callaza_a_sPayMethCod);
                CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
            }
            return callaza_l_ht;
        }

        /// <summary>The business partner (OCRD): name, street, city, zipcode, countrycode, id (company id), BNBU (name by the bank account).</summary>
        public Hashtable CALLAZA_m_GetBPInfo(string callaza_a_sCardCode)
        {
            Hashtable callaza_l_ht = new Hashtable();
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sCardCode ?? "");
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectBPInfo, callaza_l_al))
            {
                foreach (string callaza_l_sKey in new string[] { "BNBU", "name", "street", "city", "zipcode", "countrycode", "id" })
                {
                    callaza_l_ht[callaza_l_sKey] = callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_l_sKey].ToString().Trim() : "";
                }
            }
            return callaza_l_ht;
        }

        /// <summary>
        /// The partner's bank account of a payment row (OCRB by partner and IBAN, or bank code and
        /// account; bank ODSC): swift, name (of the bank), street, city, zipcode, countrycode,
        /// acctname (holder of the account).
        /// </summary>
        public Hashtable CALLAZA_m_GetBPBankInfo(DataRow callaza_a_drPayment)
        {
            Hashtable callaza_l_ht = new Hashtable();
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_drPayment["CardCode"].ToString());
            callaza_l_al.Add(callaza_a_drPayment["IBAN"].ToString().Replace(" ", ""));
            callaza_l_al.Add(callaza_a_drPayment["BankCode"].ToString());
            callaza_l_al.Add(callaza_a_drPayment["Account"].ToString());
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectBPBankInfo, callaza_l_al))
            {
                foreach (string callaza_l_sKey in new string[] { "swift", "name", "street", "city", "zipcode", "countrycode", "acctname" })
                {
                    callaza_l_ht[callaza_l_sKey] = callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_l_sKey].ToString().Trim() : "";
                }
            }
            return callaza_l_ht;
        }

        /// <summary>How many of the user fields (a quoted list without "U_", e.g. 'X','Y') the table has.</summary>
        public int m_ExistsUserColumns(string callaza_a_sTable, string callaza_a_sQuotedColumns)
        {
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sTable ?? "");
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectUserColumns.Replace("callaza_parameter(Columns)", callaza_a_sQuotedColumns), callaza_l_al))
            {
                return callaza_l_dt.Rows.Count > 0 ? Convert.ToInt32(callaza_l_dt.Rows[0][0], CultureInfo.InvariantCulture) : 0;
            }
        }

        /// <summary>The four lines of the payment slip (JDT1 U_CALLAZA_BZPP1..4 of the payment's journal entry); empty when none.</summary>
        public ArrayList m_GetZlozenka(DataRow callaza_a_drPayment)
        {
            ArrayList callaza_l_alRiadky = new ArrayList();
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(Convert.ToInt32(CALLAZA_m_ParseDecimal(callaza_a_drPayment["DocNum"].ToString())));
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectZlozenka, callaza_l_al))
            {
                for (int callaza_l_i = 0; callaza_l_i < 4; callaza_l_i++)
                {
                    callaza_l_alRiadky.Add(callaza_l_dt.Rows.Count > 0 ? callaza_l_dt.Rows[0][callaza_l_i].ToString().Trim() : "");
                }
            }
            return callaza_l_alRiadky;
        }

        /// <summary>"19-123456/0900" → "19": the prefix of an account number ("" when it has none).</summary>
        public string CALLAZA_m_GetPrefixOnlyFromAccount(string callaza_a_sAccount)
        {
            string callaza_l_sUcet = CALLAZA_m_UcetBezBanky(callaza_a_sAccount);
            int callaza_l_i = callaza_l_sUcet.IndexOf('-');
            return callaza_l_i > 0 ? callaza_l_sUcet.Substring(0, callaza_l_i).Trim() : "";
        }

        /// <summary>"19-123456/0900" → "123456": the account number without its prefix and bank code.</summary>
        public string CALLAZA_m_GetAccountOnlyFromAccount(string callaza_a_sAccount)
        {
            string callaza_l_sUcet = CALLAZA_m_UcetBezBanky(callaza_a_sAccount);
            int callaza_l_i = callaza_l_sUcet.IndexOf('-');
            return (callaza_l_i >= 0 ? callaza_l_sUcet.Substring(callaza_l_i + 1) : callaza_l_sUcet).Trim();
        }

        private static string CALLAZA_m_UcetBezBanky(string callaza_a_sUcet)
        {
            string callaza_l_sUcet = (callaza_a_sUcet ?? "").Trim();
            int callaza_l_i = callaza_l_sUcet.IndexOf('/');
            return callaza_l_i >= 0 ? callaza_l_sUcet.Substring(0, callaza_l_i) : callaza_l_sUcet;
        }

        /// <summary>
        /// The text in the letters a bank file takes: accented letters lose their accents, other
        /// characters outside printable ASCII become callaza_a_sReplacement; callaza_a_bUpper
        /// gives it in capitals.
        /// </summary>
        public string CALLAZA_m_PrekodujRetazec(string callaza_a_sText, string callaza_a_sReplacement, bool callaza_a_bUpper)
        {
            if (string.IsNullOrEmpty(callaza_a_sText)) return "";
            StringBuilder callaza_l_sb = new StringBuilder(callaza_a_sText.Length);
            foreach (char callaza_l_c in callaza_a_sText.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(callaza_l_c) == UnicodeCategory.NonSpacingMark) continue;
                if (callaza_l_c >= ' ' && callaza_l_c <= '~') { callaza_l_sb.Append(callaza_l_c); continue; }
                switch (callaza_l_c)
                {
                    case 'ł': callaza_l_sb.Append('l'); break;
                    case 'Ł': callaza_l_sb.Append('L'); break;
                    case 'đ': callaza_l_sb.Append('d'); break;
                    case 'Đ': callaza_l_sb.Append('D'); break;
                    case 'ø': callaza_l_sb.Append('o'); break;
                    case 'Ø': callaza_l_sb.Append('O'); break;
                    case 'ß': callaza_l_sb.Append("ss"); break;
                    default: callaza_l_sb.Append(callaza_a_sReplacement ?? ""); break;
                }
            }
            string callaza_l_s = callaza_l_sb.ToString();
            return callaza_a_bUpper ? callaza_l_s.ToUpperInvariant() : callaza_l_s;
        }

        /// <summary>Charges code for ChrgBr of the ISO 20022 formats: the short codes OUR, BEN and SHA of the text formats become DEBT, CRED and SHAR; any other code stays.</summary>
        public string CALLAZA_m_KodPoplatkovIso(string callaza_a_sKod)
        {
            switch (callaza_a_sKod)
            {
                case "OUR": return "DEBT";
                case "BEN": return "CRED";
                case "SHA": return "SHAR";
                default: return callaza_a_sKod;
            }
        }

        /// <summary>Names and addresses for the text of an XML element: the characters that break it (&amp; &lt; &gt;) become spaces; quotes stay.</summary>
        public string CALLAZA_m_OcistiRetazecPreXML2(string callaza_a_sInput)
        {
            return (callaza_a_sInput ?? "").Replace("&", " ").Replace("<", " ").Replace(">", " ");
        }

        #endregion

        #region dispecer formatov

        /// <summary>
        /// Writes the bank file of the picked batches (series "s1,s2,..."): the payment method of
        /// their payments gives the folder, extension, file-name prefix and format code stored in
        /// its export settings (CALLAZA_FDSPPL); the format code picks the exporter. The file name
        /// is the prefix and the next number of the format, callaza_i_iCUFDKELAROutFileSize
        /// characters in all. A payment method without a format code is refused.
        /// </summary>
        public bool CALLAZA_m_CreateFile(string callaza_a_sSeries, bool callaza_a_bGroupPayments, out string callaza_a_sOutputFile)
        {
            callaza_a_sOutputFile = "";
            string callaza_l_sPayMethCod, callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sExt, callaza_l_sPref;
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sSeries ?? "");
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectNastavenieDavky, callaza_l_al))
            {
                if (callaza_l_dt.Rows.Count == 0)
                {
                    CALLAZA_m_Sprava("CALLAZA_m_CreateFile_01", callaza_a_sSeries);
                    return false;
                }
                DataRow callaza_l_drw = callaza_l_dt.Rows[0];
                callaza_l_sPayMethCod = callaza_l_drw["PayMethCod"].ToString().Trim();
                callaza_l_sStrOut = callaza_l_drw["BStr"].ToString().Trim();
                callaza_l_sPathOut = callaza_l_drw["BOut"].ToString().Trim();
                callaza_l_sExt = callaza_l_drw["BExt"].ToString().Trim();
                callaza_l_sPref = callaza_l_drw["BPref"].ToString().Trim();
            }
            if (callaza_l_sStrOut == "")
            {
                CALLAZA_m_Sprava("CALLAZA_m_CreateFile_02", callaza_l_sPayMethCod);
                return false;
            }
            if (callaza_l_sPathOut != "" && !callaza_l_sPathOut.EndsWith("/") && !callaza_l_sPathOut.EndsWith("\\")) callaza_l_sPathOut += Path.DirectorySeparatorChar;
            if (callaza_l_sExt != "" && !callaza_l_sExt.StartsWith(".")) callaza_l_sExt = "." + callaza_l_sExt;

            int callaza_l_iLength = Math.Max(1, callaza_i_iCUFDKELAROutFileSize - callaza_l_sPref.Length);
            string callaza_l_sFileName = callaza_l_sPref + new string('0', callaza_l_iLength);
            if (!CALLAZA_m_CheckFile(callaza_l_sFileName)) return false;

            bool callaza_l_bErrSoft;
            switch (callaza_l_sStrOut)
            {
                case "MC_CSOBCZ": return CALLAZA_m_CreateFile_MC_CSOBCZ(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "SEPA01": return CALLAZA_m_CreateFile_SEPA01(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "SEPA04": return CALLAZA_m_CreateFile_SEPA04(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "SEPA05": return CALLAZA_m_CreateFile_SEPA05(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "SEPACB": return CALLAZA_m_CreateFile_SEPACB(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "CitiDirect_Z": return CALLAZA_m_CreateFile_CitiDirect_Z(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "CitiBank_TX": return CALLAZA_m_CreateFile_CitiBank_TX(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "CitiBank_ZX": return CALLAZA_m_CreateFile_CitiBank_ZX(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "CitiBank_SX": return CALLAZA_m_CreateFile_CitiBank_SX(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "Derby_T": return CALLAZA_m_CreateFile_Derby_T(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "Derby_Z": return CALLAZA_m_CreateFile_Derby_Z(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "CDF_Z": return CALLAZA_m_CreateFile_CDF_Z(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "BofA_01": return CALLAZA_m_CreateFile_BofA_01(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile);
                case "PP01_T": return CALLAZA_m_CreateFile_PP01_T(callaza_l_sStrOut, callaza_l_sPathOut, callaza_l_sFileName, callaza_l_sExt, callaza_l_iLength, callaza_l_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_a_sOutputFile, out callaza_l_bErrSoft);
            }
            CALLAZA_m_Sprava("CALLAZA_m_CreateFile_03", callaza_l_sStrOut);
            return false;
        }

        private void CALLAZA_m_Sprava(string callaza_a_sKluc, string callaza_a_sPar1)
        {
            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, callaza_a_sKluc).Replace("%par1%", callaza_a_sPar1 ?? "");
            CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
        }

        #endregion

        #region triedenia (CALLAZA_FDSRTT)

        /// <summary>Fills the matrix CALLAZA_MSort with the sort definitions of the form type (Col1 code, Col2 name, Col3 the sort, Col4 its source, Col5 default "true"/"false").</summary>
        public void m_SortTableBrowse(SAPbouiCOM.Form callaza_a_sboForm, string callaza_a_sFormType)
        {
            SAPbouiCOM.Matrix callaza_l_mx = (SAPbouiCOM.Matrix)callaza_a_sboForm.Items.Item("CALLAZA_MSort").Specific;
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sFormType ?? "");
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectSortTable, callaza_l_al))
            {
                int callaza_l_iPrvy = callaza_l_mx.RowCount;
                callaza_l_mx.AddRow(callaza_l_dt.Rows.Count);
                for (int callaza_l_iRow = 0; callaza_l_iRow < callaza_l_dt.Rows.Count; callaza_l_iRow++)
                {
                    foreach (DataColumn callaza_l_dc in callaza_l_dt.Columns)
                    {
                        CALLAZA_m_SetMatrixCellValue(callaza_l_mx, callaza_l_dc.ColumnName, callaza_l_iPrvy + callaza_l_iRow + 1, callaza_l_dt.Rows[callaza_l_iRow][callaza_l_dc].ToString());
                    }
                }
            }
        }

        /// <summary>
        /// A name a sort definition of the form type may take: not empty and used by no other
        /// definition of the type. When it is used, the codes that use it come back and the
        /// message of the operation (key m_SortTableTestName_&lt;operation&gt;).
        /// </summary>
        public bool m_SortTableTestName(string callaza_a_sFormType, string callaza_a_sName, string callaza_a_sOperation, ref string callaza_a_sCodeList, ref string callaza_a_sMessage)
        {
            string callaza_l_sMeno = (callaza_a_sName ?? "").Trim();
            if (callaza_l_sMeno == "")
            {
                callaza_a_sMessage = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "m_SortTableTestName_01");
                callaza_i_sErrMsg = callaza_a_sMessage;
                return false;
            }
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sFormType ?? "");
            callaza_l_al.Add(callaza_l_sMeno);
            callaza_a_sCodeList = "";
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectSortName, callaza_l_al))
            {
                foreach (DataRow callaza_l_drw in callaza_l_dt.Rows) callaza_a_sCodeList += (callaza_a_sCodeList == "" ? "" : ",") + callaza_l_drw[0].ToString();
            }
            if (callaza_a_sCodeList == "") return true;
            callaza_a_sMessage = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "m_SortTableTestName_" + callaza_a_sOperation).Replace("%par1%", callaza_l_sMeno);
            callaza_i_sErrMsg = callaza_a_sMessage;
            return false;
        }

        /// <summary>
        /// Saves a sort definition of the form type: with callaza_a_bRename the definition
        /// callaza_a_sCodeOld takes the name and values, otherwise a new one is added. The sort
        /// comes quoted ("..."), it is kept without the quotes.
        /// </summary>
        public bool m_SortTableUpSert(string callaza_a_sFormType, string callaza_a_sName, string callaza_a_sOrig, string callaza_a_sTabSrc, bool callaza_a_bDefault, bool callaza_a_bRename, string callaza_a_sCodeOld, ref string callaza_a_sErrMsg)
        {
            string callaza_l_sOrig = callaza_a_sOrig ?? "";
            if (callaza_l_sOrig.Length >= 2 && callaza_l_sOrig.StartsWith("\"") && callaza_l_sOrig.EndsWith("\"")) callaza_l_sOrig = callaza_l_sOrig.Substring(1, callaza_l_sOrig.Length - 2);
            SAPbobsCOM.UserTable callaza_l_ut = CALLAZA_p_SboCompany.UserTables.Item(callaza_i_sTabulkaTriedeni);
            bool callaza_l_bNovy = !(callaza_a_bRename && callaza_l_ut.GetByKey(callaza_a_sCodeOld ?? ""));
            if (callaza_l_bNovy) callaza_l_ut.Code = CALLAZA_m_DalsiKodTriedenia();
            callaza_l_ut.Name = (callaza_a_sName ?? "").Trim();
            callaza_l_ut.UserFields.Fields.Item("U_FormType").Value = callaza_a_sFormType ?? "";
            callaza_l_ut.UserFields.Fields.Item("U_Orig").Value = callaza_l_sOrig;
            callaza_l_ut.UserFields.Fields.Item("U_TabSrc").Value = callaza_a_sTabSrc ?? "";
            callaza_l_ut.UserFields.Fields.Item("U_Dflt").Value = callaza_a_bDefault ? "Y" : "N";
            if ((callaza_l_bNovy ? callaza_l_ut.Add() : callaza_l_ut.Update()) != 0)
            {
                callaza_a_sErrMsg = CALLAZA_p_SboCompany.GetLastErrorDescription();
                return false;
            }
            return true;
        }

        /// <summary>Makes the definition the default of its form type (the others of the type stop being it).</summary>
        public bool m_SortTableSetDflt(string callaza_a_sFormType, string callaza_a_sCode, ref string callaza_a_sErrMsg)
        {
            ArrayList callaza_l_al = new ArrayList();
            callaza_l_al.Add(callaza_a_sFormType ?? "");
            SAPbobsCOM.UserTable callaza_l_ut = CALLAZA_p_SboCompany.UserTables.Item(callaza_i_sTabulkaTriedeni);
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectSortTable, callaza_l_al))
            {
                foreach (DataRow callaza_l_drw in callaza_l_dt.Rows)
                {
                    string callaza_l_sKod = callaza_l_drw["Col1"].ToString();
                    string callaza_l_sDflt = callaza_l_sKod == callaza_a_sCode ? "Y" : "N";
                    if ((callaza_l_drw["Col5"].ToString() == "true" ? "Y" : "N") == callaza_l_sDflt) continue;
                    if (!callaza_l_ut.GetByKey(callaza_l_sKod)) continue;
                    callaza_l_ut.UserFields.Fields.Item("U_Dflt").Value = callaza_l_sDflt;
                    if (callaza_l_ut.Update() != 0)
                    {
                        callaza_a_sErrMsg = CALLAZA_p_SboCompany.GetLastErrorDescription();
                        return false;
                    }
                }
            }
            return true;
        }

        public bool m_SortTableDelete(string callaza_a_sCode, ref string callaza_a_sErrMsg)
        {
            SAPbobsCOM.UserTable callaza_l_ut = CALLAZA_p_SboCompany.UserTables.Item(callaza_i_sTabulkaTriedeni);
            if (!callaza_l_ut.GetByKey(callaza_a_sCode ?? "") || callaza_l_ut.Remove() != 0)
            {
                callaza_a_sErrMsg = CALLAZA_p_SboCompany.GetLastErrorDescription();
                return false;
            }
            return true;
        }

        private string CALLAZA_m_DalsiKodTriedenia()
        {
            int callaza_l_iMax = 0;
            using (DataTable callaza_l_dt = CALLAZA_m_GetDataTable(callaza_i_sSelectSortCodes, new ArrayList()))
            {
                foreach (DataRow callaza_l_drw in callaza_l_dt.Rows)
                {
                    int callaza_l_i;
                    if (int.TryParse(callaza_l_drw[0].ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out callaza_l_i) && callaza_l_i > callaza_l_iMax) callaza_l_iMax = callaza_l_i;
                }
            }
            return (callaza_l_iMax + 1).ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
