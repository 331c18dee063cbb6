/*
 * Extends the base business class of the add-on with its messages, its settings and its company
 * data. The constructor loads three SQL selects from one XML file by index, and the other methods
 * run them. CALLAZA_m_ReadStandardMessages must run before the message properties return anything
 * but empty strings. CALLAZA_m_GetAdminInfo tries the base lookup first and only then asks the SAP
 * company service. CALLAZA_m_GetNastaveniaAddonu reads one value from the first row of one of two
 * settings selects. CALLAZA_m_KodyDokladovDoED adds to SAP's identification codes each code from a
 * select that SAP does not yet have.
 */
using System;
using CALLAZA.Base;
using System.Data;
using CALLAZA.Base.DataSupply;
using CALLAZA.Base.Documents;
using CALLAZA.Base.Generic;
using SAPbobsCOM;
using CALLAZA.Base.Bussiness;
using CALLAZA.Base.AddOn;


namespace CALLAZA.EFAKTURY
{
   public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region konstruktor

        /// <summary>
        /// The add-on is passed to the base and also kept here under its own type.
        /// callaza_i_sFormName is set first because both the XML file name below and the message
        /// keys used later are built from it.
        /// </summary>
        public CALLAZA_Bussiness(CALLAZA.EFAKTURY.CALLAZA_AddOn callaza_a_clsAddOn) : base(callaza_a_clsAddOn)
        {
            //inicializacia properties
            callaza_i_sFormName = "CALLAZA_Bussiness";
            // Every field starts empty. The messages are filled later by
            // CALLAZA_m_ReadStandardMessages, and the selects are loaded at the end of this
            // constructor.
            callaza_i_sErrMsg = string.Empty;
            callaza_i_sMessageBOF = "";
            callaza_i_sMessageEOF = "";
            callaza_i_sMessageYes = "";
            callaza_i_sMessageNo = "";
            callaza_i_sMessageOK = "";
            callaza_i_sMessageCancel = "";
            callaza_i_sMessageContinue = "";
            callaza_i_sSelectKodyDokladovDoED = "";
            callaza_i_sSelectNastaveniaFSERV = "";
            callaza_i_sSelectNastaveniaFNAS = "";

            // CALLAZA_p_AddOn returns this field, and the three selects below read the path and
            // extension through it, so this assignment has to come before them.
            callaza_i_clsAddOn = callaza_a_clsAddOn;

            // Selects 1 to 3 all come from one XML file whose name is the directory, plus
            // "CALLAZA_Bussiness", plus the extension. Their order must match the indices used
            // here.
            callaza_i_sSelectKodyDokladovDoED = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 1);
            callaza_i_sSelectNastaveniaFSERV = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 2);
            callaza_i_sSelectNastaveniaFNAS = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 3);
        }

        #endregion

        #region metody - vsetko co nemoze byt v DB

        /// <summary>
        /// The SQL path, the extension, the add-on code and the message language are all read
        /// through this property.
        /// </summary>
        public CALLAZA.EFAKTURY.CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }

        /// <summary>
        /// These return the strings set by CALLAZA_m_ReadStandardMessages, and stay empty until it
        /// has run.
        /// </summary>
        public string CALLAZA_p_MessageBOF { get { return callaza_i_sMessageBOF; } }
        public string CALLAZA_p_MessageEOF { get { return callaza_i_sMessageEOF; } }
        public string CALLAZA_p_MessageYes { get { return callaza_i_sMessageYes; } }
        public string CALLAZA_p_MessageNo { get { return callaza_i_sMessageNo; } }
        public string CALLAZA_p_MessageOK { get { return callaza_i_sMessageOK; } }
        public string CALLAZA_p_MessageCancel { get { return callaza_i_sMessageCancel; } }
        public string CALLAZA_p_MessageContinue { get { return callaza_i_sMessageContinue; } }

        /// <summary>
        /// Four codes are handled here: CompanyName, Address, AccountSegmentsSeparator and
        /// DisplayCurrencyontheRight. Any other code ends with an empty value and false. On an
        /// exception the value is cleared and the exception is thrown again, so the caller sees the
        /// exception and not a false return.
        /// </summary>
        public override bool CALLAZA_m_GetAdminInfo(string callaza_a_sCode, ref string callaza_a_sValue)
        {
            // falls back to the company service when the base implementation returns false
            bool callaza_t_bReturn = true;
            // When the base returns true, the value it wrote through ref is kept and the company
            // service is not called.
            if (!base.CALLAZA_m_GetAdminInfo(callaza_a_sCode, ref callaza_a_sValue))
            {
                try
                {
                    SAPbobsCOM.AdminInfo oAdminInfo = CALLAZA_p_SboCompany.GetCompanyService().GetAdminInfo();
                    switch (callaza_a_sCode)
                    {
                        case "CompanyName":
                            callaza_a_sValue = oAdminInfo.CompanyName;
                            break;
                        case "Address":
                            callaza_a_sValue = oAdminInfo.Address;
                            break;
                        case "AccountSegmentsSeparator":
                            callaza_a_sValue = oAdminInfo.AccountSegmentsSeparator;
                            break;
                        case "DisplayCurrencyontheRight":
                            // Boolean.TrueString and FalseString are "True" and "False", so
                            // callers can turn the value back with bool.Parse. For example, tYES
                            // becomes "True".
                            if (oAdminInfo.DisplayCurrencyontheRight == BoYesNoEnum.tYES)
                            {
                                callaza_a_sValue = Boolean.TrueString;
                            }
                            else
                            {
                                callaza_a_sValue = Boolean.FalseString;
                            }
                            break;
                        default:
                            callaza_a_sValue = "";
                            callaza_t_bReturn = false;
                            break;
                    }
                }
                catch (Exception e)
                {
                    callaza_a_sValue = "";
                    callaza_t_bReturn = false;
                    throw e;
                }
            }
            return callaza_t_bReturn;
        }


        /// <summary>
        /// Each message is looked up by add-on code, form name and a numbered key. Keys _01 to _07
        /// map in order to BOF, EOF, Yes, No, OK, Cancel and Continue, so changing that order moves
        /// the texts.
        /// </summary>
        public override void CALLAZA_m_ReadStandardMessages()
        {
            callaza_i_sMessageBOF = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_01");
            callaza_i_sMessageEOF = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_02"); ;
            callaza_i_sMessageYes = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_03");
            callaza_i_sMessageNo = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_04");
            callaza_i_sMessageOK = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_05");
            callaza_i_sMessageCancel = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_06");
            callaza_i_sMessageContinue = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_07");
        }

        /// <summary>
        /// Both settings selects run on every call, and only row 0 of each is read.
        /// PostarPreOdoslanie and CryptovanieHesiel come from the FNAS select, and RezimSpracovania
        /// from the FSERV select. An unknown code, or an empty result, gives "". For example,
        /// "RezimSpracovania" hits the default in the first switch and leaves "", then takes the
        /// column value from row 0 of the second select.
        /// </summary>
        public string CALLAZA_m_GetNastaveniaAddonu(string callaza_a_sCode)
        {
            string callaza_t_sVal = "";
            CALLAZA_DataSupply callaza_t_dsNastaveniaEFakt = null;
            try
            {
                callaza_t_dsNastaveniaEFakt = CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaFNAS);
                if (callaza_t_dsNastaveniaEFakt.CALLAZA_p_Rows.Count > 0)
                {
                    switch (callaza_a_sCode)
                    {
                        case "PostarPreOdoslanie":
                            // The code string itself is used as the column name, so the select
                            // must return a column with exactly this name.
                            callaza_t_sVal = callaza_t_dsNastaveniaEFakt.CALLAZA_p_Rows[0].CALLAZA_p_Columns[callaza_a_sCode].CALLAZA_p_Value; ;
                            break;
                        case "CryptovanieHesiel":
                            callaza_t_sVal = callaza_t_dsNastaveniaEFakt.CALLAZA_p_Rows[0].CALLAZA_p_Columns[callaza_a_sCode].CALLAZA_p_Value; ;
                            break;
                        default:
                            break;
                    }
                }

                // The two switches share no code, so this second lookup never overwrites a value
                // already found in the first.
                callaza_t_dsNastaveniaEFakt = CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaFSERV);
                if (callaza_t_dsNastaveniaEFakt.CALLAZA_p_Rows.Count > 0)
                {
                    switch (callaza_a_sCode)
                    {
                        case "RezimSpracovania":
                            callaza_t_sVal = callaza_t_dsNastaveniaEFakt.CALLAZA_p_Rows[0].CALLAZA_p_Columns[callaza_a_sCode].CALLAZA_p_Value; ;
                            break;
                        default:
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                // The error is thrown again with the class and method name in front of the
                // message. Only the message text is carried over.
                throw new Exception(callaza_i_sFormName + ".CALLAZA_m_GetNastaveniaAddonu :: " + e.Message);
            }
            finally
            {
                if (callaza_t_dsNastaveniaEFakt != null)
                {
                    callaza_t_dsNastaveniaEFakt.Dispose();
                    callaza_t_dsNastaveniaEFakt = null;
                }
            }
            return callaza_t_sVal;
        }

        /// <summary>
        /// SAP's existing identification codes are loaded once. Then each row of the select is
        /// compared with them and added if it is missing. A row counts as existing only when both
        /// its codelist and its code match.
        /// </summary>
        public bool CALLAZA_m_KodyDokladovDoED()
        {
            bool callaza_t_bReturn = false;
            DataTable callaza_t_dt = null;
            try
            {
                CompanyService oCompanySer = callaza_i_clsAddOn.CALLAZA_p_SboCompany.GetCompanyService();     

                IdentificationCodeService oIdentificationService = (IdentificationCodeService)oCompanySer.GetBusinessService(ServiceTypes.IdentificationCodeService);
                // This list is fetched once, before the loop, and is not refreshed as codes are
                // added.
                IdentificationCodes identificationCodeslist = oIdentificationService.GetList();
     
            // The stored select contains the placeholder callaza_parameterLNG. It is replaced with
            // the add-on's message language so that the descriptions come back localized.
            string callaza_t_sSelectKodyDokladovDoED = callaza_i_sSelectKodyDokladovDoED.Replace("callaza_parameterLNG", CALLAZA_p_AddOn.CALLAZA_p_MessagesLng);
                callaza_t_dt = CALLAZA_m_GetDataTable(callaza_t_sSelectKodyDokladovDoED);

                bool callaza_n_ine = false;
                string callaza_q_hh = "";
                string callaza_q_jj = "";
                string callaza_q_kk = "";

                // A Codelist of "3" maps to the name idctInvoice and "4" maps to idctCreditNote.
                // These names are compared with the ToString of SAP's enum values in the scan
                // below.
                foreach (DataRow callaza_t_row in callaza_t_dt.Rows)
                {
                    string callaza_t_sCodelist = callaza_t_row["Codelist"].ToString();
                    switch (callaza_t_sCodelist)
                    {
                        case "3":
                            callaza_q_jj = "idctInvoice";
                            break;
                        case "4":
                            callaza_q_jj = "idctCreditNote";
                            break;
                    }
                    callaza_q_kk = callaza_t_row["Code"].ToString();
                    callaza_n_ine = false;
                    // The scan goes through every existing code and does not stop at the first
                    // match. For example, a row with Codelist "4" and Code "A" is found only by an
                    // entry with idctCreditNote and "A". The same "A" under idctInvoice does not
                    // count, so the row would be added.
                    for (int callaza_n = 0; callaza_n <= identificationCodeslist.Count - 1; callaza_n++)
                    {
                        string callaza_t_sCode = identificationCodeslist.Item(callaza_n).Codelist.ToString();
                        callaza_q_hh = identificationCodeslist.Item(callaza_n).Code.ToString();
                        if (callaza_t_sCode == callaza_q_jj && callaza_q_kk == callaza_q_hh)
                        {
                            callaza_n_ine = true;
                        }
                    }
                    // The new code is built from the service's data interface. Its codelist is set
                    // from the row again, as an enum value this time, and its description comes
                    // from the Descrip column.
                    if (!callaza_n_ine)
                    {
                        IdentificationCode callaza_t_oIdentification = (IdentificationCode)oIdentificationService.GetDataInterface(IdentificationCodeServiceDataInterfaces.icsIdentificationCode);
                        callaza_t_oIdentification.Code = Convert.ToString(callaza_q_kk);
                        callaza_t_sCodelist = callaza_t_row["Codelist"].ToString();
                        switch (callaza_t_sCodelist)
                        {

                         case "3":
                            callaza_t_oIdentification.Codelist = SAPbobsCOM.IdentificationCodeTypeEnum.idctInvoice;
                            break;
                        case "4":
                            callaza_t_oIdentification.Codelist = SAPbobsCOM.IdentificationCodeTypeEnum.idctCreditNote;
                            break;
                        }
                        callaza_t_oIdentification.Description = callaza_t_row["Descrip"].ToString();
                        // Add writes straight into the SAP company through the service. An error
                        // it raises is wrapped by the catch below.
                        oIdentificationService.Add(callaza_t_oIdentification);
                    }
                }  
              
            }
            catch (Exception e)
            {
                throw new Exception(callaza_i_sFormName + ".CALLAZA_m_KodyDokladovDoED :: " + e.Message);
            }
            finally
            {
                // The DataTable is released here whether the loop finished or threw.
                CALLAZA_m_ReleaseDataTable(callaza_t_dt);
            }
            return callaza_t_bReturn;
        }

        #endregion

    }
}
