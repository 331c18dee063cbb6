// The bank segment's hook on the client's own forms (its name ends in SAPFORM, so it has no form
// of its own): on the client's payment methods form it adds the button CALLAZA_BSPPL, which opens
// the export settings CALLAZA_FDSPPL of the payment method shown (CALLAZA_p_FormParamsPLPR:
// PayMethCod, BankCode, BankName, which CALLAZA_FDSPPL reads).
using System;
using System.Collections;
using SAPbouiCOM;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
    public class CALLAZA_SAPFORM : CALLAZA.Base.Form.CALLAZA_Form
    {
        /// <summary>Form type of the client's payment methods form (payment methods of the payment wizard, table OPYM).</summary>
        public const string c_sFormPlatobneMetody = "146";

        private CALLAZA_AddOn callaza_i_clsAddOn;
        private Hashtable callaza_i_htFormParamsPLPR = new Hashtable();

        public CALLAZA_SAPFORM(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_sFormName = "CALLAZA_SAPFORM";
            callaza_i_clsAddOn = callaza_a_clsAddOn;
        }

        public CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }
        public CALLAZA_Bussiness CALLAZA_p_Bussiness { get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; } }

        /// <summary>The payment method the export settings are opened for: PayMethCod, BankCode, BankName.</summary>
        public Hashtable CALLAZA_p_FormParamsPLPR { get { return callaza_i_htFormParamsPLPR; } }

        protected override void CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            if (pVal.FormTypeEx == c_sFormPlatobneMetody)
            {
                SAPbouiCOM.Form callaza_l_sboForm = CALLAZA_p_SboApplication.Forms.Item(pVal.FormUID);
                SAPbouiCOM.Item callaza_l_sboItem = callaza_l_sboForm.Items.Add("CALLAZA_BSPPL", BoFormItemTypes.it_BUTTON);
                ((SAPbouiCOM.Button)callaza_l_sboItem.Specific).Caption = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_BSPPL");
                callaza_l_sboItem.AffectsFormMode = false;
            }
            base.CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            if (pVal.FormTypeEx == c_sFormPlatobneMetody && pVal.ItemUID == "CALLAZA_BSPPL")
            {
                SAPbouiCOM.DBDataSource callaza_l_dbOPYM = CALLAZA_p_SboApplication.Forms.Item(pVal.FormUID).DataSources.DBDataSources.Item("OPYM");
                string callaza_l_sPayMethCod = callaza_l_dbOPYM.GetValue("PayMethCod", callaza_l_dbOPYM.Offset).Trim();
                Hashtable callaza_l_htBanka = CALLAZA_p_Bussiness.CALLAZA_m_GetMyBankInfo(callaza_l_sPayMethCod, false);
                callaza_i_htFormParamsPLPR["PayMethCod"] = callaza_l_sPayMethCod;
                callaza_i_htFormParamsPLPR["BankCode"] = callaza_l_htBanka["bankcode"].ToString();
                callaza_i_htFormParamsPLPR["BankName"] = callaza_l_htBanka["bankname"].ToString();
                CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDSPPL", this);
            }
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
    }
}
