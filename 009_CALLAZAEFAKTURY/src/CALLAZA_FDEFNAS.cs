/*
 * Edits the add-on's settings in an SAP Business One form. The general settings are one record in
 * user table CALLAZA_FNAS. When the EPOST module is permitted, the service settings are a second
 * record in CALLAZA_FSERV, edited on pane 3. CALLAZA_m_LoadForm reads both records, creating empty
 * placeholders when none exist, fills combo boxes from SQL texts taken by index from an XML
 * source, applies defaults and decrypts stored credentials. The item event overrides route changes
 * through CALLAZA_m_HandleItem, which switches dependent items on and off. Pressing button "1" in
 * update mode runs CALLAZA_m_AktualizujNastavenie, which encrypts credentials, updates both
 * records and reloads the items. Placeholder records that were never saved are deleted after the
 * form closes. Folder pickers run on their own threads, and a shared flag blocks closing while one
 * is open.
 */
using System;
using System.Collections;
using CALLAZA.Base.DataSupply;
using CALLAZA.Base.Form;
using CALLAZA.Base.Record;

namespace CALLAZA.EFAKTURY
{
    /// <summary>
    /// The settings form. Items on pane 3 belong to the service record, and every other saved item
    /// belongs to the general record.
    /// </summary>
    public class CALLAZA_FDEFNAS : CALLAZA.Base.Form.CALLAZA_Form
    {
        #region definície

        /// <summary>
        /// The add-on instance passed to the constructor. The properties below reach the business
        /// layer and the SBO application through it.
        /// </summary>
        private CALLAZA_AddOn callaza_i_clsAddOn;
        /// <summary>
        /// True from the moment CALLAZA_m_LoadForm creates an empty CALLAZA_FNAS record until the
        /// first successful update. While it is true, closing the form deletes that record again.
        /// </summary>
        private bool callaza_i_bRecordOnlyEstablished = false;
        /// <summary>
        /// Same rule for the CALLAZA_FSERV record. It is set when the load step creates the record
        /// and cleared after a successful service update.
        /// </summary>
        private bool callaza_i_bRecordOnlyEstablishedFSERV = false;
        /// <summary>
        /// User table of the general settings record. Record establish, update and delete calls all
        /// target it.
        /// </summary>
        private string callaza_i_sUserTableName = "CALLAZA_FNAS";
        private string callaza_i_sFormName = "CALLAZA_FDEFNAS";
        private string callaza_i_sErrMsg = string.Empty;
        /// <summary>
        /// User table of the service settings record, used only when the EPOST module is permitted.
        /// </summary>
        private string callaza_i_sUserTableNameFSERV = "CALLAZA_FSERV";
        /// <summary>
        /// Key of the CALLAZA_FSERV record. It is read from item CALLAZA_ESERV@ when the record
        /// exists, or returned through the ref parameter of CALLAZA_m_RecordEstablish when the load
        /// step creates it.
        /// </summary>
        private string callaza_i_sUserTablePrimaryKeyFSERV = "";
        private Hashtable callaza_i_htResize = new Hashtable();
        private bool callaza_i_bResize = false;
        /// <summary>
        /// Set by the folder-picker thread for as long as its dialog is open. The form close
        /// handler cancels closing while it is true.
        /// </summary>
        private bool callaza_i_bThread = false;
        /// <summary>
        /// Default values, looked up by column name in row 0, where column names match item UIDs.
        /// An empty table makes those lookups throw.
        /// </summary>
        private System.Data.DataTable callaza_i_dtDefault;
        /// <summary>
        /// True until CALLAZA_m_LoadForm finishes. It keeps CALLAZA_m_HandleItem from clearing
        /// stored values while the form is being filled.
        /// </summary>
        private bool callaza_i_bLoad = true;
        /// <summary>
        /// UID of the browse button last pressed. The folder thread derives the label UID and the
        /// edit UID from it.
        /// </summary>
        private string callaza_i_sItemUID = string.Empty;
        /// <summary>
        /// UID of the CALLAZA_BIPO or CALLAZA_BIPP button that opened CALLAZA_FDPOSTAR. It stays
        /// empty until one of them is pressed in OK mode.
        /// </summary>
        private string callaza_i_sItemIP = string.Empty;
        /// <summary>
        /// Maps each lazily filled combo UID to whether its valid values have been loaded yet.
        /// </summary>
        private Hashtable callaza_i_htItemComboLoad = new Hashtable();

        /// <summary>
        /// The seven SQL texts below are read in the constructor by index 0 to 6. Several contain
        /// placeholders such as callaza_parameterLNG, callaza_parameterITEM, callaza_parameterDB or
        /// callaza_parameterNo, which are replaced before execution.
        /// </summary>
        private string callaza_i_sSelectDefault = "";
        private string callaza_i_sSelectNastaveniaVseobecne = "";
        private string callaza_i_sSelectNastaveniaSERV = "";
        private string callaza_i_sSelectHodnotyCIP = "";
        private string callaza_i_sSelectHodnotyItem = "";
        private string callaza_i_sUpdateFPOSTAR = "";
        private string callaza_i_sSelectOCRDchar = "";
        #endregion

        #region konštruktor

        /// <summary>
        /// The base constructor runs first, so CALLAZA_p_SqlSourceFileName is already available
        /// when the SQL texts are read here.
        /// </summary>
        public CALLAZA_FDEFNAS(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject) : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_clsAddOn = callaza_a_clsAddOn;
            // The indexes fix which statement lands in which field. Reordering the XML entries
            // would swap the queries.
            callaza_i_sSelectDefault = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 0);
            callaza_i_sSelectNastaveniaVseobecne = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
            callaza_i_sSelectNastaveniaSERV = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 2);
            callaza_i_sSelectHodnotyCIP = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 3);
            callaza_i_sSelectHodnotyItem = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 4);
            callaza_i_sUpdateFPOSTAR = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 5);
            callaza_i_sSelectOCRDchar = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 6);

            // Both combos start as not loaded, so their first click triggers the query.
            callaza_i_htItemComboLoad.Add("CALLAZA_CPICOP", false);
            callaza_i_htItemComboLoad.Add("CALLAZA_CPDICP", false);
        }
        #endregion

        #region get properties

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get
            {
                return callaza_i_clsAddOn;
            }
        }
        /// <summary>
        /// Forwards to the add-on's business object, which every query, permission check and
        /// message text in this form goes through.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get
            {
                return CALLAZA_p_AddOn.CALLAZA_p_Bussiness;
            }
        }
        /// <summary>
        /// Public read access to the UID of the IP button that opened CALLAZA_FDPOSTAR.
        /// </summary>
        public string CALLAZA_p_ItemIP
        {
            get
            {
                return callaza_i_sItemIP;
            }
        }

        #endregion

        #region override pre form

        /// <summary>
        /// The form is filled before the base handler runs, so the base logic sees the loaded
        /// values and mode.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            CALLAZA_m_LoadForm();

            base.CALLAZA_m_FormLoadEvent();
        }

        /// <summary>
        /// Only raises the resize flag, then lets the base handler continue. The flag is never
        /// reset here.
        /// </summary>
        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (!callaza_i_bResize)
                {
                    callaza_i_bResize = true;
                }
            }
            catch
            {
            }

            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// After a combo selection the item is flagged as changed and its dependent items are
        /// re-evaluated. Any error is rethrown with the form name prefixed, so the base handler is
        /// skipped in that case.
        /// </summary>
        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (pVal.ItemChanged)
                {
                    CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true;

                }
                // Runs for every combo, whether or not its value changed. CALLAZA_m_HandleItem
                // ignores UIDs it has no case for.
                CALLAZA_m_HandleItem(pVal.ItemUID);
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_COMBO_SELECT_BeforeActionFALSE:: " + ex.Message);
            }

            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Flags the edited item as changed after validation. Lookup errors, such as a UID missing
        /// from CALLAZA_p_Items, are swallowed so the base handler still runs.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (pVal.ItemChanged)
                {
                    CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true;
                }
            }
            catch
            {
            }

            base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Checks the two time fields before a new value is accepted. An empty value passes. A
        /// value must match HH:mm exactly: "08:30" passes, while "8:30" and "25:00" fail.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            DateTime dzDatTime;
            string dzs;

            try
            {
                if (pVal.ItemChanged)
                {
                    switch (pVal.ItemUID)
                    {
                        case "CALLAZA_ECAD1":
                        case "CALLAZA_ECAD2":
                            dzs = CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueConverted;
                            if (!string.IsNullOrEmpty(dzs))
                            {
                                // The null provider means current culture formatting. HH is the
                                // 24-hour clock with two digits, so single-digit hours are
                                // rejected.
                                if (!DateTime.TryParseExact(dzs, "HH:mm", null, System.Globalization.DateTimeStyles.None, out dzDatTime))
                                {
                                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_VALIDATE_BeforeActionTRUE_01");
                                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
                                    // Cancelling the event keeps the invalid value from being
                                    // accepted, and the base handler below is skipped.
                                    BubbleEvent = false;
                                }
                            }
                            break;
                    }
                }
            }
            catch
            {
            }

            if (BubbleEvent)
            {
                base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }

        /// <summary>
        /// Handles button presses before SAP acts on them. Errors are swallowed, and the base
        /// handler is only called when the event was not cancelled.
        /// </summary>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            try
            {
                switch (pVal.ItemUID)
                {
                    case "1":
                        // In update mode button "1" saves through CALLAZA_m_AktualizujNastavenie
                        // instead of the default action. The event is cancelled whatever the save
                        // returns, so a failed save leaves the form in update mode.
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {
                            CALLAZA_m_AktualizujNastavenie();
                            BubbleEvent = false;
                        }
                        break;
                    case "CALLAZA_BIPO":
                    case "CALLAZA_BIPP":
                        // The IP buttons work only in OK mode, that is with no unsaved edits. In
                        // add or update mode they show message _01 instead.
                        switch (pVal.FormMode)
                        {
                            case (int)SAPbouiCOM.BoFormMode.fm_OK_MODE:
                                // Maps the button to its combo by replacing the prefix:
                                // CALLAZA_BIPO becomes CALLAZA_CIPO. An empty combo shows message
                                // _02 instead, with the caption of label CALLAZA_LIPO in place of
                                // %par1%.
                                if (CALLAZA_p_Items[pVal.ItemUID.Replace("CALLAZA_B", "CALLAZA_C")].CALLAZA_p_Value != "")
                                {
                                    // Stored before the form is opened, so CALLAZA_p_ItemIP
                                    // already names the pressed button while CALLAZA_FDPOSTAR is
                                    // being created.
                                    callaza_i_sItemIP = pVal.ItemUID;
                                    CALLAZA_m_NastaveniePostara();
                                }
                                else
                                {
                                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_02");
                                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg.Replace("%par1%", CALLAZA_p_Items[pVal.ItemUID.Replace("CALLAZA_B", "CALLAZA_L")].CALLAZA_p_SboStaticText.Caption), 1, "", "", "");
                                }
                                break;
                            case (int)SAPbouiCOM.BoFormMode.fm_ADD_MODE:
                            case (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE:
                                callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_01");
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "", "", "");
                                break;
                        }
                        break;
                    case "CALLAZA_BKD":
                        // This form is recorded as the caller before the menu is activated. The
                        // same is done for CALLAZA_BND.
                        CALLAZA_p_CallerForm = this;
                        CALLAZA_p_SboApplication.ActivateMenuItem("53246");
                        break;
                    case "CALLAZA_BMS":
                        // Missing electronic file formats are imported first. That method reports
                        // its own errors without throwing, so the menu below is activated in any
                        // case.
                        CALLAZA_m_MapovacieSubory();
                        CALLAZA_p_SboApplication.ActivateMenuItem("39702");
                        break;
                    case "CALLAZA_BNDS":
                        CALLAZA_p_SboApplication.ActivateMenuItem("8195");
                        break;
                    case "CALLAZA_BND":
                        CALLAZA_p_CallerForm = this;
                        CALLAZA_p_SboApplication.ActivateMenuItem("8196");
                        break;
                    case "CALLAZA_BDI":
                        CALLAZA_p_SboApplication.ActivateMenuItem("39725");
                        break;
                    case "CALLAZA_BKDS":
                        CALLAZA_p_SboApplication.ActivateMenuItem("8458");
                        break;
                }
            }
            catch
            {
            }

            if (BubbleEvent)
            {
                base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// Handles presses after SAP has applied them. Errors are swallowed, and the base handler
        /// always runs.
        /// </summary>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Items whose UID starts with CALLAZA_H are flagged as changed on every press,
                // even when ItemChanged is false.
                if (pVal.ItemUID.StartsWith("CALLAZA_H") || pVal.ItemChanged) CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true;

                switch (pVal.ItemUID)
                {
                    case "CALLAZA_FV":
                        // The four folder items switch the visible pane from 1 to 4. Pane 3 holds
                        // the service settings saved to CALLAZA_FSERV.
                        CALLAZA_p_SboForm.PaneLevel = 1;
                        break;
                    case "CALLAZA_FED":
                        CALLAZA_p_SboForm.PaneLevel = 2;
                        break;
                    case "CALLAZA_FS":
                        CALLAZA_p_SboForm.PaneLevel = 3;
                        break;
                    case "CALLAZA_FKM":
                        CALLAZA_p_SboForm.PaneLevel = 4;
                        break;
                    case "CALLAZA_BPATHO":
                    case "CALLAZA_BPATHP":
                    case "CALLAZA_BPDFP":
                    case "CALLAZA_BLOGP1":
                    case "CALLAZA_BLOGP2":
                        // The UID is stored before the thread starts because the thread reads it
                        // to build the label and edit UIDs, for example CALLAZA_BPDFP gives
                        // CALLAZA_LPDFP and CALLAZA_EPDFP.
                        callaza_i_sItemUID = pVal.ItemUID;
                        CALLAZA_m_SetFolder();
                        break;
                    case "CALLAZA_HPDF":
                        // Re-applies the enabled and mandatory state of the PDF path and mask
                        // after the flag is toggled.
                        CALLAZA_m_HandleItem(pVal.ItemUID);
                        break;
                }
            }
            catch
            {
            }

            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Refuses to close the form while a folder-picker thread is running, since that thread
        /// still writes into the form.
        /// </summary>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                if (callaza_i_bThread)
                {
                    BubbleEvent = false;
                }
            }
            catch
            {
            }

            if (BubbleEvent)
            {
                base.CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// After the form has closed, placeholder records created during load and never saved are
        /// deleted. The general record's key is taken from the primary key item.
        /// </summary>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (callaza_i_bRecordOnlyEstablished)
                {
                    CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(callaza_i_sUserTableName, CALLAZA_p_PrimaryKeyItem.CALLAZA_p_Value);
                }
                if (callaza_i_bRecordOnlyEstablishedFSERV)
                {
                    CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(callaza_i_sUserTableNameFSERV, callaza_i_sUserTablePrimaryKeyFSERV);
                }
            }
            catch
            {
            }

            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// Fills the two combos with values only on their first click, then marks them loaded so
        /// later clicks skip the query.
        /// </summary>
        protected override void CALLAZA_m_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            CALLAZA_DataSupply dzDataSupply = null;

            try
            {
                if (callaza_i_htItemComboLoad.ContainsKey(pVal.ItemUID))
                {
                    // The table stores boxed bools, so ToString gives "True" or "False", which
                    // bool.Parse reads back.
                    if (!bool.Parse(callaza_i_htItemComboLoad[pVal.ItemUID].ToString()))
                    {
                        switch (pVal.ItemUID)
                        {
                            case "CALLAZA_CPICOP":
                            case "CALLAZA_CPDICP":
                                // Both combos are filled from the same statement, index 6.
                                CALLAZA_m_SetItemValidValuesDB((SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item(pVal.ItemUID).Specific, callaza_i_sSelectOCRDchar, false);
                                callaza_i_htItemComboLoad[pVal.ItemUID] = true;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dzDataSupply != null)
                {
                    dzDataSupply.Dispose();
                }
            }
            base.CALLAZA_m_CLICK_BeforeActionTRUE(ref pVal, out BubbleEvent);
        }

        #endregion

        #region procedúry formulára

        /// <summary>
        /// Fills the whole form. It reads the service record (EPOST only), then the default table
        /// and the general record, then fills combos, applies defaults, re-evaluates dependent
        /// items and decrypts credentials. Any error is rethrown with the form name prefixed.
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            CALLAZA_DataSupply dzDataSupply = null;

            try
            {
                SAPbouiCOM.ComboBox dzComboBox;
                string dzs = "";

                // All six toolbar icons are switched off, so records are handled only through this
                // form's own buttons.
                CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

                if (CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST"))
                {
                    #region SERV:nastavenie
                    // Checks whether a service settings record exists. The data supply object is
                    // disposed in the finally block.
                    dzDataSupply = CALLAZA_p_Bussiness.CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaSERV);
                    if (dzDataSupply.CALLAZA_p_Rows.Count > 0)
                    {
                        CALLAZA_p_FormDataSupply.CALLAZA_m_SetItemsValuesFromRecord(callaza_i_sSelectNastaveniaSERV);
                        // The key is taken from an item that the record fill has just set, so this
                        // must stay after the fill.
                        callaza_i_sUserTablePrimaryKeyFSERV = CALLAZA_p_Items["CALLAZA_ESERV@"].CALLAZA_p_Value;
                    }
                    else
                    {
                        // No service record exists, so one is created with these initial column
                        // values. Its key comes back through the ref parameter.
                        CALLAZA_p_AdditiveValues.Clear();
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_MOD", callaza_i_sUserTableNameFSERV, "U_CALLAZA_MOD", "PROD");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_SEND", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SEND", "Y");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_STAT", callaza_i_sUserTableNameFSERV, "U_CALLAZA_STATUS", "Y");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_REC", callaza_i_sUserTableNameFSERV, "U_CALLAZA_REC", "Y");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTIFUSR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTIFUSR", "manager");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTG", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTG", "E");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTV", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTV", "E");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTS", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTS", "E");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTR", "E");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAVEO", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEO", "N");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAVEP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEP", "N");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SATCH", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEATCH", "N");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAFSP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEAFSP", "N");
                        CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_LOGOP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_LOGOP", "N");

                        CALLAZA_RecordResult dzRecordResult = CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(callaza_i_sUserTableNameFSERV, ref callaza_i_sUserTablePrimaryKeyFSERV, null, CALLAZA_p_AdditiveValues);
                        if (!dzRecordResult.CALLAZA_p_IsError)
                        {
                            // The new record is marked for deletion on close unless it gets saved.
                            // Update mode makes the user confirm it with button "1".
                            callaza_i_bRecordOnlyEstablishedFSERV = true;
                            CALLAZA_p_FormDataSupply.CALLAZA_m_SetItemsValuesFromRecord(callaza_i_sSelectNastaveniaSERV);
                            CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                        }
                        else
                        {
                            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(dzRecordResult.CALLAZA_p_ErrorDescription, 1, "", "", "");
                        }
                    }
                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CRS").Specific;
                    // The item query gets the message language and the item UID substituted, so
                    // each combo receives its own list in the current language.
                    dzs = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CRS");
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    // Value-description expansion shows the description text next to each stored
                    // code.
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CFAD").Specific;
                    dzs = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CFAD");
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    // One query, built with the item name CALLAZA_CNOTx, fills all four
                    // notification combos.
                    dzs = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CNOTx");
                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTG").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTV").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTS").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTR").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;
                    #endregion
                }
                else
                {
                    CALLAZA_p_Items["CALLAZA_FS"].CALLAZA_p_SboItem.Visible = false; //podmienkou zobrazenia je dPOST

                    #region Povinne neplatne
                    // Without EPOST, pane 3 is hidden. Its items are made optional so the
                    // mandatory test on save does not block on fields the user cannot see.
                    foreach (CALLAZA_Item dzItem in CALLAZA_p_Items)
                    {
                        if ((int)dzItem.CALLAZA_p_SboItem.FromPane == 3)
                        {
                            dzItem.CALLAZA_p_Mandatory = false;
                        }
                    }
                    #endregion
                }

                // The defaults are read before the general record, because later steps index row 0
                // of this table.
                callaza_i_dtDefault = CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_i_sSelectDefault);
                CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaVseobecne);
                // No general record exists yet. An empty one is created with no additive values,
                // its key is written into the primary key item, and the form goes into add mode.
                if (CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount == 0)
                {
                    dzs = "";
                    CALLAZA_p_AdditiveValues.Clear();

                    CALLAZA_RecordResult dzRecordResult = CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(callaza_i_sUserTableName, ref dzs, null, CALLAZA_p_AdditiveValues);
                    if (!dzRecordResult.CALLAZA_p_IsError)
                    {
                        CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted = dzs;

                        callaza_i_bRecordOnlyEstablished = true;

                        CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;
                    }
                    else
                    {
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(dzRecordResult.CALLAZA_p_ErrorDescription, 1, "", "", "");
                        // If creating the record fails, the error is shown and the form is left in
                        // OK mode with no record behind it.
                        CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_OK_MODE;
                    }
                }
                else
                {
                    // A general record exists, so its values are copied into the items.
                    CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();
                }
                #region Cielove IP adresare

                try
                {
                    // The directory query depends on the database name in CALLAZA_EDBN, so it runs
                    // only after the general record has been loaded.
                    dzs = callaza_i_sSelectHodnotyCIP.Replace("callaza_parameterDB", CALLAZA_p_Items["CALLAZA_EDBN"].CALLAZA_p_Value);

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CIPO").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;

                    dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CIPP").Specific;
                    CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                    dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;
                }
                catch (Exception ex)
                {
                    // If the directory query fails, both combos become optional so saving is not
                    // blocked. The error is shown only when EPOST or EMAP is permitted, and
                    // loading continues either way.
                    CALLAZA_p_Items["CALLAZA_CIPO"].CALLAZA_p_Mandatory = false;
                    CALLAZA_p_Items["CALLAZA_CIPP"].CALLAZA_p_Mandatory = false;
                    if (CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST") || CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EMAP"))
                    {
                        callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_LoadForm_01");
                        callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", ex.Message);
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "", "", "");
                    }
                }
                #endregion

                #region cce
                dzComboBox = (SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CGXML").Specific;
                dzs = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CGXML");
                // Without the EGXML module, callaza_parameterNo is replaced with "Y" before the
                // query runs. With the module, the text is passed on unchanged.
                if (!CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EGXML"))
                {
                    dzs = dzs.Replace("callaza_parameterNo", "Y");
                }
                CALLAZA_m_SetItemValidValuesDB(dzComboBox, dzs, false);
                dzComboBox.ExpandType = SAPbouiCOM.BoExpandType.et_ValueDescription;
                if (CALLAZA_p_Items["CALLAZA_CGXML"].CALLAZA_p_Value == "")
                {
                    // psk_Index selects by position, so the default stored in column CALLAZA_CGXML
                    // is read as a zero-based index into the loaded values. For example, "0"
                    // selects the first value.
                    dzComboBox.Select(callaza_i_dtDefault.Rows[0]["CALLAZA_CGXML"].ToString(), SAPbouiCOM.BoSearchKey.psk_Index);
                    CALLAZA_p_Items["CALLAZA_CGXML"].CALLAZA_p_ValueChanged = true;
                    // Filling a default counts as an edit. The form goes into update mode so the
                    // default is written on the next save.
                    CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                }
                #endregion

                // Each of these items is filled from the matching default column when it is empty,
                // flagged as changed and the form set to update mode. Items that already hold a
                // value are left alone.
                string[] dzsIPAdresare =
                {
                    "CALLAZA_EICDPH", "CALLAZA_EDIC", "CALLAZA_EICO", "CALLAZA_EORSR", "CALLAZA_EDBN", "CALLAZA_CPDICP", "CALLAZA_CPICOP", "CALLAZA_EDT", "CALLAZA_ENXML"
                };

                foreach (string dzsIpPath in dzsIPAdresare)
                {
                    dzs = dzsIpPath;
                    if (CALLAZA_p_Items[dzs].CALLAZA_p_Value == "")
                    {
                        CALLAZA_p_Items[dzs].CALLAZA_p_ValueConverted = callaza_i_dtDefault.Rows[0][dzs].ToString();

                        CALLAZA_p_Items[dzs].CALLAZA_p_ValueChanged = true;

                        CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                    }
                }

                // Dependent state is applied only after all values are in place. CALLAZA_CRS runs
                // before CALLAZA_CFAD: when CRS is not "A" it disables both time fields, and the
                // CFAD case can then enable one of them again according to its stored value.
                CALLAZA_m_HandleItem("CALLAZA_HPDF");
                if (CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST"))
                {
                    CALLAZA_m_HandleItem("CALLAZA_CRS");
                    CALLAZA_m_HandleItem("CALLAZA_CFAD");
                }

                // When the encryption flag is "Y", the four stored credential values are decrypted
                // with the "G" setting, so the items show plain values while the form is open.
                if (CALLAZA_p_Items["CALLAZA_HCRIP"].CALLAZA_p_ValueConverted == "Y")
                {
                    dzs = CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_ValueConverted;
                    CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", dzs);

                    dzs = CALLAZA_p_Items["CALLAZA_EPUSRS"].CALLAZA_p_ValueConverted;
                    CALLAZA_p_Items["CALLAZA_EPUSRS"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", dzs);

                    dzs = CALLAZA_p_Items["CALLAZA_EHMAP"].CALLAZA_p_ValueConverted;
                    CALLAZA_p_Items["CALLAZA_EHMAP"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", dzs);

                    dzs = CALLAZA_p_Items["CALLAZA_EHEDS"].CALLAZA_p_ValueConverted;
                    CALLAZA_p_Items["CALLAZA_EHEDS"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", dzs);
                }

                // Brings the form to the front if it is not already selected.
                if (!CALLAZA_p_SboForm.Selected)
                {
                    CALLAZA_p_SboForm.Select();
                }
                // Cleared only after a load without errors. From then on, changing CALLAZA_CRS
                // away from "A" clears the dependent values.
                callaza_i_bLoad = false;
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_LoadForm :: " + ex.Message);
            }
            finally
            {
                if (dzDataSupply != null)
                {
                    dzDataSupply.Dispose();
                }
            }
        }
        /// <summary>
        /// Saves the settings. The result is true when the general record update succeeds. A failed
        /// statement run or a failed service update shows a message but does not change the result;
        /// a failed service update only keeps the form out of OK mode.
        /// </summary>
        private bool CALLAZA_m_AktualizujNastavenie()
        {
            bool dzs = false;
            try
            {
                string dzsErrMsg = "";
                // Stops with the collected message when a mandatory item is empty. The validation
                // and the save below run only after this test passes.
                if (CALLAZA_p_FormDataProcess.CALLAZA_m_TestMandatoryItems(ref dzsErrMsg))
                {
                    if (CALLAZA_m_ValidateNastavenie())
                    {
                        CALLAZA_p_AdditiveValues.Clear();

                        // With encryption on, the two plain values are encrypted into the columns
                        // U_CALLAZA_HESMAP and U_CALLAZA_HESEDS as additive values, next to the
                        // changed items.
                        if (CALLAZA_p_Items["CALLAZA_HCRIP"].CALLAZA_p_ValueConverted == "Y")
                        {
                            string dzsNew = CALLAZA_p_Items["CALLAZA_EHMAP"].CALLAZA_p_ValueConverted;
                            CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_HESMAP", callaza_i_sUserTableName, "U_CALLAZA_HESMAP", CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", dzsNew));

                            dzsNew = CALLAZA_p_Items["CALLAZA_EHEDS"].CALLAZA_p_ValueConverted;
                            CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_HESEDS", callaza_i_sUserTableName, "U_CALLAZA_HESEDS", CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", dzsNew));
                        }

                        // Updates the general record with the changed items plus the additive
                        // values, using the key held in the primary key item.
                        CALLAZA_RecordResult dzRecordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(callaza_i_sUserTableName, CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted, CALLAZA_p_ItemsChanged, CALLAZA_p_AdditiveValues);

                        dzs = !dzRecordResult.CALLAZA_p_IsError;
                        if (!dzs)
                        {
                            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(dzRecordResult.CALLAZA_p_ErrorDescription, 1, "", "", "");
                        }
                        else
                        {
                            // Once saved, the general record no longer counts as a placeholder, so
                            // closing will not delete it.
                            callaza_i_bRecordOnlyEstablished = false;

                            //aktualizuj nastavenie v CALLAZA_FPOSTAR
                            CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie = CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("PostarPreOdoslanie");
                            // Runs statement index 5 after the add-on setting has been reloaded. A
                            // failure is reported but neither the result nor the form mode depends
                            // on it.
                            if (CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(callaza_i_sUpdateFPOSTAR, ref callaza_i_sErrMsg))
                            {
                                dzs = true;
                            }
                            else
                            {
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox("CALLAZA_m_AktualizujNastavenie:: UpdateFPOSTAR: " + callaza_i_sErrMsg, 1, "", "", "");
                            }

                            CALLAZA_Items callazaItem;
                            bool dzs2 = true;
                            if (CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST"))
                            {
                                // The additive values are cleared so the general record's
                                // encrypted columns are not sent to the service table.
                                CALLAZA_p_AdditiveValues.Clear();
                                if (CALLAZA_p_Items["CALLAZA_HCRIP"].CALLAZA_p_ValueConverted == "Y")
                                {
                                    string dzsNew = CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_ValueConverted;
                                    CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PUSR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_PUSR", CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", dzsNew));

                                    dzsNew = CALLAZA_p_Items["CALLAZA_EPUSRS"].CALLAZA_p_ValueConverted;
                                    CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PUSRS", callaza_i_sUserTableNameFSERV, "U_CALLAZA_PUSRS", CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", dzsNew));
                                }

                                // Only changed items whose FromPane and ToPane are both 3 go into
                                // the service record update. Items from other panes belong to the
                                // general record.
                                callazaItem = new CALLAZA_Items(this);
                                foreach (CALLAZA_Item callazaItemC in CALLAZA_p_ItemsChanged)
                                {
                                    if ((int)callazaItemC.CALLAZA_p_SboItem.FromPane == 3 && (int)callazaItemC.CALLAZA_p_SboItem.ToPane == 3)
                                    {
                                        callazaItem.CALLAZA_m_Add(callazaItemC);
                                    }
                                }
                                // Updates the service record using the key found or created during
                                // load.
                                dzRecordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(callaza_i_sUserTableNameFSERV, callaza_i_sUserTablePrimaryKeyFSERV, callazaItem, CALLAZA_p_AdditiveValues);

                                if (dzRecordResult.CALLAZA_p_IsError)
                                {
                                    dzs2 = false;
                                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(dzRecordResult.CALLAZA_p_ErrorDescription, 1, "", "", "");
                                }
                                else
                                {
                                    callaza_i_bRecordOnlyEstablishedFSERV = false;
                                    dzs2 = dzs2 && true;
                                }
                                CALLAZA_p_AdditiveValues.Clear();
                            }

                            // OK mode is set only when the service update succeeded or EPOST is
                            // not permitted. Otherwise the form stays in update mode and the user
                            // can save again.
                            if (dzs2)
                            {
                                CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_OK_MODE;
                            }
                        }

                        // Runs after every update attempt that passed the mandatory test, so the
                        // items show the stored values.
                        CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                        CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();

                        // The reloaded credentials are stored encrypted, so they are decrypted
                        // into the items again as in the load step.
                        if (CALLAZA_p_Items["CALLAZA_HCRIP"].CALLAZA_p_ValueConverted == "Y")
                        {
                            CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_ValueConverted);
                            CALLAZA_p_Items["CALLAZA_EPUSRS"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", CALLAZA_p_Items["CALLAZA_EPUSRS"].CALLAZA_p_ValueConverted);
                            CALLAZA_p_Items["CALLAZA_EHMAP"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", CALLAZA_p_Items["CALLAZA_EHMAP"].CALLAZA_p_ValueConverted);
                            CALLAZA_p_Items["CALLAZA_EHEDS"].CALLAZA_p_ValueConverted = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", CALLAZA_p_Items["CALLAZA_EHEDS"].CALLAZA_p_ValueConverted);
                        }

                        // Reloads this add-on setting after each save attempt that passed the
                        // mandatory test.
                        CALLAZA_p_AddOn.CALLAZA_p_RezimSpracovania = CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("RezimSpracovania");

                    }
                }
                else
                {
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(dzsErrMsg, 1, "", "", "");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_AktualizujNastavenie :: " + ex.Message);

            }
            return dzs;
        }
        private bool CALLAZA_m_ValidateNastavenie()
        {
            bool dzs = false;
            try
            {
                dzs = true;
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_ValidateNastavenie :: " + ex.Message);
            }
            return dzs;
        }

        private void CALLAZA_m_GetFolder()
        {
            try
            {
                System.Threading.Thread dzThread = new System.Threading.Thread(CALLAZA_m_ThreadGetFolder);
                dzThread.SetApartmentState(System.Threading.ApartmentState.STA);
                dzThread.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void CALLAZA_m_ThreadGetFolder()
        {
            try
            {
                callaza_i_bThread = true;

                callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_01");
                string dzFolder = CALLAZA_p_Bussiness.CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, callaza_i_sErrMsg);
                if (dzFolder != "")
                {
                    CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(CALLAZA_p_SboForm, "CALLAZA_EIMPDP", dzFolder);
                    CALLAZA_m_ModeUpdate();
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_FormName + ".CALLAZA_m_ThreadGetFolder :: " + ex.Message, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
            }
            finally
            {
                callaza_i_bThread = false;
            };
        }

        private void CALLAZA_m_SetFolder()
        {
            try
            {
                // The thread gets a single-threaded apartment, as shell folder dialogs need, and
                // the SAP event handler returns without waiting for the dialog.
                System.Threading.Thread dzThread = new System.Threading.Thread(CALLAZA_m_ThreadSetFolder);
                dzThread.SetApartmentState(System.Threading.ApartmentState.STA);
                dzThread.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs the folder dialog for the button stored in callaza_i_sItemUID and writes the chosen
        /// path into the matching edit item. The finally block resets the busy flag even after an
        /// error.
        /// </summary>
        private void CALLAZA_m_ThreadSetFolder()
        {
            try
            {
                callaza_i_bThread = true;

                // The caption of the matching label, for example CALLAZA_LPATHO for
                // CALLAZA_BPATHO, is used as the dialog text.
                string dzFolder = CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, CALLAZA_p_Items[callaza_i_sItemUID.Replace("CALLAZA_B", "CALLAZA_L")].CALLAZA_p_SboStaticText.Caption);
                // An empty result leaves the edit item unchanged.
                if (dzFolder != "")
                {
                    CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(CALLAZA_p_SboForm, callaza_i_sItemUID.Replace("CALLAZA_B", "CALLAZA_E"), dzFolder);
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_FormName + ".CALLAZA_m_ThreadSetFolder :: " + ex.Message, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
            }
            finally
            {
                callaza_i_bThread = false;
            };
        }

        /// <summary>
        /// Opens CALLAZA_FDPOSTAR with this form as parent. Errors are rethrown with the form name
        /// prefixed.
        /// </summary>
        private void CALLAZA_m_NastaveniePostara()
        {
            try
            {
                CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDPOSTAR", this);
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_NastaveniePostara :: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the enabled, mandatory and default rules tied to one item's current value. UIDs
        /// other than CALLAZA_HPDF, CALLAZA_CRS and CALLAZA_CFAD are ignored.
        /// </summary>
        private void CALLAZA_m_HandleItem(string callaza_a_sItemName)
        {
            try
            {
                switch (callaza_a_sItemName)
                {
                    case "CALLAZA_HPDF":
                        // With "Y", the PDF path and mask become enabled and mandatory, with the
                        // label caption plus ":" as the mandatory message, and empty values are
                        // filled from the defaults. Otherwise both are disabled and optional but
                        // keep their values.
                        if (CALLAZA_p_Items[callaza_a_sItemName].CALLAZA_p_ValueConverted == "Y")
                        {
                            CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_MandatoryErrMsg = CALLAZA_p_Items["CALLAZA_LPDFP"].CALLAZA_p_SboStaticText.Caption + ":";
                            CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_Mandatory = true;
                            CALLAZA_m_SwitchItemEnable("CALLAZA_EPDFP", true);
                            CALLAZA_m_SwitchItemEnable("CALLAZA_BPDFP", true);

                            CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_MandatoryErrMsg = CALLAZA_p_Items["CALLAZA_LMASK"].CALLAZA_p_SboStaticText.Caption + ":";
                            CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_Mandatory = true;
                            CALLAZA_m_SwitchItemEnable("CALLAZA_EMASK", true);
                            if (CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_Value == "")
                            {
                                CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_Value = callaza_i_dtDefault.Rows[0]["CALLAZA_EMASK"].ToString();
                                CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_ValueChanged = true;
                            }

                            if (CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_Value == "")
                            {
                                CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_Value = callaza_i_dtDefault.Rows[0]["CALLAZA_EPDFP"].ToString();
                                CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_ValueChanged = true;
                            }

                        }
                        else
                        {
                            CALLAZA_p_Items["CALLAZA_EPDFP"].CALLAZA_p_Mandatory = false;
                            CALLAZA_m_SwitchItemEnable("CALLAZA_EPDFP", false);
                            CALLAZA_m_SwitchItemEnable("CALLAZA_BPDFP", false);

                            CALLAZA_p_Items["CALLAZA_EMASK"].CALLAZA_p_Mandatory = false;
                            CALLAZA_m_SwitchItemEnable("CALLAZA_EMASK", false);
                        }
                        break;
                    case "CALLAZA_CRS":
                        // Value "A" enables CFAD, EUSR, EPUSR and three flags, making the first
                        // three mandatory; the time fields are left to the CALLAZA_CFAD case. Any
                        // other value disables all of them. Outside loading it also clears CFAD
                        // and both time fields, marking them changed so the clearing is saved.
                        if (CALLAZA_p_Items[callaza_a_sItemName].CALLAZA_p_ValueConverted == "A")
                        {
                            CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_SboItem.Enabled = true;
                            CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_Mandatory = true;

                            CALLAZA_p_Items["CALLAZA_EUSR"].CALLAZA_p_SboItem.Enabled = true;
                            CALLAZA_p_Items["CALLAZA_EUSR"].CALLAZA_p_Mandatory = true;

                            CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_SboItem.Enabled = true;
                            CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_Mandatory = true;

                            CALLAZA_p_Items["CALLAZA_HSEND"].CALLAZA_p_SboItem.Enabled = true;
                            CALLAZA_p_Items["CALLAZA_HSTAT"].CALLAZA_p_SboItem.Enabled = true;
                            CALLAZA_p_Items["CALLAZA_HREC"].CALLAZA_p_SboItem.Enabled = true;
                        }
                        else
                        {
                            if (!callaza_i_bLoad)
                            {
                                CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_Value = "";
                                CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_ValueChanged = true;

                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_Value = "";
                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_ValueChanged = true;

                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_Value = "";
                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_ValueChanged = true;
                            }

                            CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", false);
                            CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_Mandatory = false;

                            CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", false);
                            CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_Mandatory = false;

                            CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_SboItem.Enabled = false;
                            CALLAZA_p_Items["CALLAZA_CFAD"].CALLAZA_p_Mandatory = false;

                            CALLAZA_p_Items["CALLAZA_EUSR"].CALLAZA_p_SboItem.Enabled = false;
                            CALLAZA_p_Items["CALLAZA_EUSR"].CALLAZA_p_Mandatory = false;

                            CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_SboItem.Enabled = false;
                            CALLAZA_p_Items["CALLAZA_EPUSR"].CALLAZA_p_Mandatory = false;

                            CALLAZA_p_Items["CALLAZA_HSEND"].CALLAZA_p_SboItem.Enabled = false;
                            CALLAZA_p_Items["CALLAZA_HSTAT"].CALLAZA_p_SboItem.Enabled = false;
                            CALLAZA_p_Items["CALLAZA_HREC"].CALLAZA_p_SboItem.Enabled = false;
                        }
                        break;
                    case "CALLAZA_CFAD":
                        // "1" requires one time in CALLAZA_ECAD1 and clears and disables ECAD2.
                        // "2" does the reverse, requiring ECAD2 and clearing ECAD1. Any other
                        // value changes nothing.
                        switch (CALLAZA_p_Items[callaza_a_sItemName].CALLAZA_p_ValueConverted)
                        {
                            case "1":
                                #region Príjmať faktúry: AÁNO Časový rozpis: AÁ Hodina
                                CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", true);
                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_Mandatory = true;

                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_Value = "";
                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_ValueChanged = true;
                                CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", false);
                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_Mandatory = false;
                                #endregion
                                break;
                            case "2":
                                #region Príjmať faktúry: AÁNO Časový rozpis: Inervaly
                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_Value = "";
                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_ValueChanged = true;
                                CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", false);
                                CALLAZA_p_Items["CALLAZA_ECAD1"].CALLAZA_p_Mandatory = false;

                                CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", true);
                                CALLAZA_p_Items["CALLAZA_ECAD2"].CALLAZA_p_Mandatory = true;

                                #endregion
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_HandleItem:: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes sure the two electronic file formats named in CALLAZA_ESPPM and CALLAZA_ESPPD
        /// exist, importing each missing one from the templates directory. Failures are reported in
        /// a message box and never rethrown.
        /// </summary>
        private void CALLAZA_m_MapovacieSubory()
        {
            try
            {
                SAPbobsCOM.ElectronicFileFormatsService dzElectronicFileFormatsService = (SAPbobsCOM.ElectronicFileFormatsService)callaza_i_clsAddOn.CALLAZA_p_SboCompany.GetCompanyService().GetBusinessService(SAPbobsCOM.ServiceTypes.ElectronicFileFormatsService);
                SAPbobsCOM.ImportFileParam dzImportFileParam = (SAPbobsCOM.ImportFileParam)dzElectronicFileFormatsService.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.efsdiImportFileParam);
                SAPbobsCOM.ElectronicFileFormatsParams dzElectronicFileFormatsParams = dzElectronicFileFormatsService.GetElectronicFileFormatList();

                string dzsMapovaciSuborPostara = CALLAZA_p_Items["CALLAZA_ESPPM"].CALLAZA_p_Value;
                string dzsMapovaciSuborDesatyProduktyZlava = CALLAZA_p_Items["CALLAZA_ESPPD"].CALLAZA_p_Value;
                string dzsMapTmp = "";
                bool dzbMapSugestMAPexist = false;
                bool dzbMapSugestMPFMAP = false;

                bool dzbMapSugestMAPAdd = false;
                bool dzbMapSugestMPFMAPAdd = false;

                string dzsMapSugestMAPAddErr = "";
                string dzsMapSugestMPFMAPAddErr = "";

                #region zistenie či existuje mapovacia šablóna spp
                // Existing formats are matched by name. Because of the else-if, one format can set
                // at most one flag, so if both items hold the same name only the first counts as
                // found.
                for (int dzi = 0; dzi < dzElectronicFileFormatsParams.Count; dzi++)
                {
                    dzsMapTmp = dzElectronicFileFormatsParams.Item(dzi).Name;
                    int dziMapTmp = dzElectronicFileFormatsParams.Item(dzi).FormatID;

                    if (dzsMapTmp == dzsMapovaciSuborPostara)
                    {
                        dzbMapSugestMAPexist = true;
                    }

                    else if (dzsMapTmp == dzsMapovaciSuborDesatyProduktyZlava)
                    {
                        dzbMapSugestMPFMAP = true;
                    }
                }
                #endregion

                #region pridanie mapovacej sablóny spp
                if (!dzbMapSugestMAPexist)
                {
                    dzImportFileParam = (SAPbobsCOM.ImportFileParam)dzElectronicFileFormatsService.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.efsdiImportFileParam);
                    // Each import has its own try, so a failure on the first format does not stop
                    // the second.
                    try
                    {
                        dzImportFileParam = (SAPbobsCOM.ImportFileParam)dzElectronicFileFormatsService.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.efsdiImportFileParam);
                        // The import path is the templates directory followed by the name and
                        // ".SPP", so a name "X" loads "X.SPP" from that directory.
                        dzImportFileParam.FilePath = CALLAZA_p_AddOn.CALLAZA_p_TemplatesDirectoryPath + dzsMapovaciSuborPostara + ".SPP";
                        dzElectronicFileFormatsService.AddElectronicFileFormat(dzImportFileParam);
                        dzbMapSugestMAPAdd = true;
                    }
                    catch (Exception ex)
                    {
                        dzsMapSugestMAPAddErr = ex.Message;
                    }
                }
                #endregion

                #region pridanie mapovacej sablóny spp
                if (!dzbMapSugestMPFMAP)
                {
                    dzImportFileParam = (SAPbobsCOM.ImportFileParam)dzElectronicFileFormatsService.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.efsdiImportFileParam);
                    try
                    {
                        dzImportFileParam = (SAPbobsCOM.ImportFileParam)dzElectronicFileFormatsService.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.efsdiImportFileParam);
                        dzImportFileParam.FilePath = CALLAZA_p_AddOn.CALLAZA_p_TemplatesDirectoryPath + dzsMapovaciSuborDesatyProduktyZlava + ".SPP";
                        dzElectronicFileFormatsService.AddElectronicFileFormat(dzImportFileParam);
                        dzbMapSugestMPFMAPAdd = true;
                    }
                    catch (Exception ex)
                    {
                        dzsMapSugestMPFMAPAddErr = ex.Message;
                    }
                }
                #endregion

                #region notifikácía o pridaní mapovacej sablóny spp
                callaza_i_sErrMsg = "";
                // A message appears only when at least one format was missing. For example, if
                // only the ESPPD name "Y" was missing and its import succeeded, %par1% in text _01
                // becomes a space followed by "Y" in quotes.
                if (!dzbMapSugestMAPexist || !dzbMapSugestMPFMAP)
                {
                    if (dzbMapSugestMAPAdd || dzbMapSugestMPFMAPAdd)
                    {
                        callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_MapovacieSubory_01");
                        callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", (dzbMapSugestMAPAdd ? "\"" + dzsMapovaciSuborPostara + "\"" : "") + " " + (dzbMapSugestMPFMAPAdd ? "\"" + dzsMapovaciSuborDesatyProduktyZlava + "\"" : ""));
                    }
                    if (dzsMapSugestMAPAddErr != "" || dzsMapSugestMPFMAPAddErr != "")
                    {
                        // When both the success text and the error text are present, they are
                        // joined with a line break.
                        callaza_i_sErrMsg += callaza_i_sErrMsg.Length > 0 ? "\r\n" : "";
                        callaza_i_sErrMsg += CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, CALLAZA_p_FormName, "CALLAZA_m_MapovacieSubory_02");
                        callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", (dzsMapSugestMAPAddErr != "" ? "\"" + dzsMapovaciSuborPostara + "\"" + ":" + dzsMapSugestMAPAddErr : "") + (dzsMapSugestMAPAddErr != "" ? "\r\n" : "")
                            + (dzsMapSugestMPFMAPAddErr != "" ? "\"" + dzsMapovaciSuborDesatyProduktyZlava + "\"" + ":" + dzsMapSugestMPFMAPAddErr : ""));
                    }
                    CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageOK, "", "");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors from the company service calls are shown here rather than thrown, so the
                // caller goes on to activate its menu item.
                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_FormName + ".CALLAZA_m_MapovacieSubory :: " + ex.Message, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel, "", "");
            }

        }

        #endregion
    }
}
