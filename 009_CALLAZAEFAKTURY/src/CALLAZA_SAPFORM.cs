/*
 * Extends standard SAP Business One forms. When form type 228 loads after being opened from
 * CALLAZA_FDEFNAS, it clicks item 540002022 once. When one of five listed form types is
 * right-clicked in OK mode, it adds three context-menu entries with localized captions and stores
 * that form's UID on the add-on. In the after-action of the right-click it removes them again and
 * clears the UID. Every handler first requires the add-on to be active and all-OK and the demo
 * check to pass; otherwise the event goes only to the base handler.
 */
using CALLAZA.Base;
using CALLAZA.Base.AddOn;
using CALLAZA.Base.FormDataProcess;
using CALLAZA.Base.FormDataSupply;
using CALLAZA.Base.Grid;
using CALLAZA.Base.Matrix;
using System;

namespace CALLAZA.EFAKTURY
{
    public class CALLAZA_SAPFORM : CALLAZA.Base.Form.CALLAZA_Form
    {
        //Lokální proměnné
        private CALLAZA_AddOn callaza_i_clsAddOn;                    //třída doplňku - obsahuje property doplňku
        private string callaza_i_sFormName = "CALLAZA_SAPFORM";
        private string callaza_i_sErrMsg = String.Empty;            //lokální proměnná pro zprávy

        private int _iFormModeBeforeActionTRUE = -1;
        string callaza_i_sSelectFPOSTAR = "";

        /// <summary>
        /// Konstruktor formuláře. 
        /// </summary>
        public CALLAZA_SAPFORM(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            // Stored before the SELECT is read, because CALLAZA_p_Bussiness goes through this
            // field.
            this.callaza_i_clsAddOn = callaza_a_clsAddOn;
            this.callaza_i_sSelectFPOSTAR = this.CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(this.CALLAZA_p_SqlSourceFileName, 1);
        }

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return this.callaza_i_clsAddOn; }
        }

        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; }
        }

        protected override void CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            string sErrDesc = "";

            try
            {
                // The && means the demo check runs only when the add-on is enabled. The text in
                // sErrDesc is not used here.
                if ((this.CALLAZA_m_EnabledAction(false) && CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrDesc)))
                {
                    switch (pVal.FormTypeEx)
                    {
                        // This form type is matched but left unchanged.
                        case "234000093":
                            break;

                        case "228":
                            this.CALLAZA_m_HandleForm228_LoadF(pVal, this.CALLAZA_p_CallerForm);
                            break;
                    }
                }
            }
            catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_FORM_LOAD_BeforeActionFALSE :: " + ex.Message); }

            // The base handler runs in every case, including when the add-on is disabled.
            base.CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
        {
            string sErrDesc = "";
            try
            {
                if ((this.CALLAZA_m_EnabledAction(false) && CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrDesc)))
                {

                    //Přidávám položky do menu
                    SAPbouiCOM.Form sboForm = this.CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);
                    // Entries are added only in OK mode, so a form in add or update mode gets
                    // none.
                    if ((sboForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE))
                    {

                        switch (sboForm.TypeEx)
                        {
                            case "133":
                            case "70008":
                            case "179":
                            case "65300":
                            case "70012":
                                //Akceptované formuláře
                                this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = "";
                                this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_03");
                                // Entries are created in the order STAV, ODOS, VXML, with captions
                                // from messages _03, _02 and _01.
                                this.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_STAV", this.callaza_i_sErrMsg, true);
                                this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_02");
                                this.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_ODOS", this.callaza_i_sErrMsg, true);
                                this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.CALLAZA_p_FormName, "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_01");
                                this.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_VXML", this.callaza_i_sErrMsg, true);
                                this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = ContextMenuInfo.FormUID;
                                break;

                            default:
                                //Neakceptované formuláře
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE :: " + ex.Message); }
            base.CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref ContextMenuInfo, out BubbleEvent);
        }

        /// <summary>
        /// Removal checks the same conditions as creation. The entries are removed only if the form
        /// is still in OK mode and of a listed type, and the UID is cleared at the same time.
        /// </summary>
        protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
        {
            string sErrDesc = "";
            if ((this.CALLAZA_m_EnabledAction(false) && CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrDesc)))
            {
                SAPbouiCOM.Form sboForm = this.CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);
                if ((sboForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE))
                {
                    switch (sboForm.TypeEx)
                    {
                        case "133":
                        case "70008":
                        case "179":
                        case "65300":
                        case "70012":
                            this.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_VXML");
                            this.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_ODOS");
                            this.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_STAV");
                            this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = "";
                            break;

                        default:
                            break;
                    }
                }
            }
            base.CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref ContextMenuInfo, out BubbleEvent);
        }
        #region FUNKCE

        /// <summary>
        /// Returns true only when the add-on is both active and all-OK. An active add-on that is
        /// not all-OK gives false, with a message if requested. An inactive add-on gives false
        /// silently. Every call in this class passes false.
        /// </summary>
        private bool CALLAZA_m_EnabledAction(bool callaza_a_bMessageBox)
        {
            //Zjištičuji, zda je povolena funkčnost doplňku
            bool EnabledAction = false;
            try
            {
                if ((this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive & this.CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK))
                {
                    EnabledAction = true;
                }
                else if ((this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive & !this.CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK))
                {
                    if ((callaza_a_bMessageBox))
                    {
                        this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_EnabledAction_01");
                        // %par1% is replaced with the main add-on's name.
                        this.callaza_i_sErrMsg = this.callaza_i_sErrMsg.Replace("%par1%", this.CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_AddOnName);
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg, 1, "", "", "");
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            return EnabledAction;
        }

        private void CALLAZA_m_HandleForm228_LoadF(SAPbouiCOM.ItemEvent pVal, CALLAZA.Base.Form.CALLAZA_Form callaza_a_clsCallerForm)
        {
            // A null caller form means nothing is done.
            if (((object)callaza_a_clsCallerForm != null))
            {
                try
                {
                    switch (callaza_a_clsCallerForm.CALLAZA_p_FormName)
                    {
                        case "CALLAZA_FDEFNAS":
                            // Opened from CALLAZA_FDEFNAS, this clicks the given item on form 228
                            // once. The caller is then cleared so later loads of the same form do
                            // not repeat the click.
                            this.CALLAZA_p_SboApplication.Forms.Item(pVal.FormUID).Items.Item("540002022").Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                            // The caller is cleared so the click happens only once per opening
                            // from CALLAZA_FDEFNAS.
                            this.CALLAZA_p_CallerForm = null;
                            break;
                    }
                }
                catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_HandleForm228_LoadF :: " + ex.Message); }
            }
        }

        #endregion //FUNKCE
    }
}
