/*
 * Reacts to standard SAP forms on behalf of the add-on. Each handler does its work only when
 * CALLAZA_m_EnabledAction(false) and the demo check both pass; otherwise only the base handler
 * runs. Loading form type 234000093 runs CALLAZA_m_KodyDokladovDoED, and loading form type 228
 * clicks item 540002022 when the caller form is CALLAZA_FDEFNAS. A right click on one of five form
 * types in OK mode adds three context menu entries and stores the clicked form's UID in the
 * add-on. The after-event of the same right click removes those entries and clears the UID.
 */
using System;

namespace CALLAZA.EFAKTURY
{
    public partial class CALLAZA_SAPFORM : CALLAZA.Base.Form.CALLAZA_Form
    {
        #region Constructor
        public CALLAZA_SAPFORM(CALLAZA.EFAKTURY.CALLAZA_AddOn callaza_a_clsAddOn,
                           string callaza_a_sFormName,
                           object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            this.callaza_i_sFormName = "CALLAZA_SAPFORM";
            callaza_i_sErrMsg = string.Empty;
            // Starts at -1 until a handler sets it.
            this._iFormModeBeforeActionTRUE = -1;
            this.callaza_i_sSelectFPOSTAR = "";

            this.callaza_i_clsAddOn = callaza_a_clsAddOn;
            
            this.callaza_i_sSelectFPOSTAR = this.CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(this.CALLAZA_p_SqlSourceFileName, 1);
        } // Constructor
        #endregion

        #region CALLAZA_p_AddOn
        public CALLAZA.EFAKTURY.CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return this.callaza_i_clsAddOn; }
        } // CALLAZA_p_AddOn
        #endregion

        #region CALLAZA_p_Bussiness
        public CALLAZA.EFAKTURY.CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            // Read straight from callaza_i_clsAddOn, so it needs the assignment made above in the
            // constructor.
            get { return this.callaza_i_clsAddOn.CALLAZA_p_Bussiness; }
        } // CALLAZA_p_Bussiness
        #endregion

        #region CALLAZA_m_FORM_LOAD_BeforeActionFALSE
        protected override void CALLAZA_m_FORM_LOAD_BeforeActionFALSE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            string sErrCode = "";
            try
            {
                // The demo check runs only when the add-on is enabled, because && stops at the
                // first false; no message box is requested.
                if (this.CALLAZA_m_EnabledAction(false) &&
                    CALLAZA.EFAKTURY.CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrCode))
                {

                    // Other form types pass through with no extra work.
                    switch (pVal.FormTypeEx)
                    {
                        case "234000093":
                            this.CALLAZA_p_Bussiness.CALLAZA_m_KodyDokladovDoED();
                            break;

                        case "228":
                            this.CALLAZA_m_HandleForm228_LoadF(pVal, this.CALLAZA_p_CallerForm);
                            break;
                    }

                }

            }
            catch (Exception e)
            {
                // The base load handler is skipped when this exception is thrown.
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_FORM_LOAD_BeforeActionFALSE :: " + e.Message);
            }
            
            base.CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref pVal, out BubbleEvent);
        } // CALLAZA_m_FORM_LOAD_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE
        protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE (ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
        {
            string sErrCode = "";
            try
            {
                if (this.CALLAZA_m_EnabledAction(false) &&
                    CALLAZA.EFAKTURY.CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrCode))
                {
                    // The form is looked up by the UID from the context menu info, not taken from
                    // this wrapper.
                    SAPbouiCOM.Form oActiveForm = this.CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);
                    // Forms in add, find or update mode get no extra menu entries.
                    if (oActiveForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                    {
                        switch (oActiveForm.TypeEx)
                        {
                            case "133":
                            case "70008":
                            case "179":
                            case "65300":
                            case "70012":
                                // The UID is cleared first and set only after all three entries
                                // exist. If creating one of them throws, it stays empty.
                                this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = "";
                                this.callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode,
                                                                                      this.CALLAZA_p_FormName,
                                                                                      "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_03");
                                // Entries are added in the order STAV, ODOS, VXML, with texts from
                                // messages _03, _02 and _01.
                                base.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_STAV", callaza_i_sErrMsg, true);
                                this.callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode,
                                                                                      this.CALLAZA_p_FormName,
                                                                                      "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_02");
                                base.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_ODOS", callaza_i_sErrMsg, true);
                                this.callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode,
                                                                                      this.CALLAZA_p_FormName,
                                                                                      "CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE_01");
                                base.CALLAZA_m_CreateContextMenu("CALLAZA_EF_SAPFORM_VXML", callaza_i_sErrMsg, true);
                                this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = ContextMenuInfo.FormUID;
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE :: " + e.Message);
            }
            
            base.CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref ContextMenuInfo, out BubbleEvent);
        } // CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE
        #endregion

        #region CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE
        protected override void CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE (ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent)
        {
            string sErrCode = "";
            // The same conditions as the before-event decide whether the three entries are
            // removed; this method has no try block, so errors propagate unwrapped.
            if (this.CALLAZA_m_EnabledAction(false) &&
                CALLAZA.EFAKTURY.CALLAZA_DEMO.CALLAZA_m_CheckDemo(this, this.CALLAZA_p_Bussiness, out sErrCode))
            {
                SAPbouiCOM.Form oActiveForm = this.CALLAZA_p_SboApplication.Forms.Item(ContextMenuInfo.FormUID);
                if (oActiveForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                {
                    switch (oActiveForm.TypeEx)
                    {
                        case "133":
                        case "70008":
                        case "179":
                        case "65300":
                        case "70012":
                            base.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_VXML");
                            base.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_ODOS");
                            base.CALLAZA_m_RemoveContextMenu("CALLAZA_EF_SAPFORM_STAV");
                            // Clearing the UID after removal means no SAP form stays recorded once
                            // the right click is done.
                            this.CALLAZA_p_AddOn.CALLAZA_p_SAPFormUID = "";
                            break;
                    }
                }
            }
            
            base.CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref ContextMenuInfo, out BubbleEvent);
        } // CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_EnabledAction
        /// <summary>
        /// Returns true only when the add-on is both active and flagged all OK. An active add-on
        /// that is not all OK returns false, with a message only if the argument is true. An
        /// inactive add-on returns false silently.
        /// </summary>
        private bool CALLAZA_m_EnabledAction(bool callaza_a_bMessageBox)
        {
            bool bEnabledAction = false;

            try
            {
                if (this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive && this.CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK)
                {
                    bEnabledAction = true;
                }
                else
                {
                    if (this.CALLAZA_p_AddOn.CALLAZA_p_AddOnActive && !this.CALLAZA_p_AddOn.CALLAZA_p_AddOnWasAllOK)
                    {
                        if (callaza_a_bMessageBox)
                        {
                            callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
                                                                                  this.callaza_i_sFormName,
                                                                                  "CALLAZA_m_EnabledAction_01");
                            // %par1% is replaced by the name of the main add-on.
                            callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", this.CALLAZA_p_AddOn.CALLAZA_p_MainAddOn.CALLAZA_p_AddOnName);
                            this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is passed on unchanged to the calling event handler.
                throw e;
            }
            
            return bEnabledAction;
        } // CALLAZA_m_EnabledAction
        #endregion

        #region CALLAZA_m_HandleForm228_LoadF
        /// <summary>
        /// Handle form other load event
        /// </summary>
        /// <param name="pVal"></param>
        /// <param name="callaza_a_clsCallerForm"></param>
        private void CALLAZA_m_HandleForm228_LoadF(SAPbouiCOM.ItemEvent pVal,
                                               CALLAZA.Base.Form.CALLAZA_Form callaza_a_clsCallerForm)
        {
            // Acts only when the form was opened from CALLAZA_FDEFNAS. Item 540002022 is clicked,
            // then the caller is cleared, so a later load of this form type is not clicked again
            // unless a caller is set anew.
            if (callaza_a_clsCallerForm != null)
            {
                try
                {
                    // Only the form name is compared; a caller with any other name leaves the form
                    // and the caller reference unchanged.
                    if (callaza_a_clsCallerForm.CALLAZA_p_FormName == "CALLAZA_FDEFNAS")
                    {
                        // The click goes to the SAP form identified by the event's FormUID.
                        this.CALLAZA_p_SboApplication.Forms.Item(pVal.FormUID).Items.Item("540002022").Click(SAPbouiCOM.BoCellClickType.ct_Regular);
                        this.CALLAZA_p_CallerForm = null;
                    }
                }
                catch (Exception e)
                {
                    // CALLAZA_m_FORM_LOAD_BeforeActionFALSE wraps this message again with its own
                    // prefix.
                    throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_HandleForm228_LoadF :: " + e.Message);
                }
            }
        } // CALLAZA_m_HandleForm228_LoadF
        #endregion
    }
}
