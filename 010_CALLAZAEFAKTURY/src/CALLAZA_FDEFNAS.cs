/*
 * Drives a settings form that edits one general record in CALLAZA_FNAS and, when the EPOST module
 * is permitted, one service record in CALLAZA_FSERV. The constructor loads seven SQL texts from an
 * XML source by position. The form load event then calls CALLAZA_m_LoadForm, which finds or
 * creates both records, fills combos, writes defaults into empty fields, applies the field
 * dependency rules in CALLAZA_m_HandleItem and decrypts stored secrets. Pressing OK in update mode
 * saves through CALLAZA_m_AktualizujNastavenie, which writes the general record, runs a follow-up
 * SQL command, writes the pane-3 items to the service record and reloads the form. Folder pickers
 * run on separate STA threads, and the shared flag callaza_i_bThread stops the form from closing
 * while one is open.
 */
using System;
using System.Collections;
using System.Threading;
using SAPbouiCOM;
using CALLAZA.Base;
using CALLAZA.Base.Form;
using CALLAZA.Base.DataSupply;
using CALLAZA.Base.Record;
using CALLAZA.EFAKTURY;


namespace CALLAZA.EFAKTURY
{
    public partial class CALLAZA_FDEFNAS : CALLAZA_Form
    {
        /// <summary>
        /// This is the settings form for the general table CALLAZA_FNAS and the service table
        /// CALLAZA_FSERV. The service key stays empty until CALLAZA_m_LoadForm loads or creates
        /// that record.
        /// </summary>
        public CALLAZA_FDEFNAS( CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base( callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            // The general table name is used for every create, update and delete of the main
            // record, together with the key held in CALLAZA_p_PrimaryKeyItem.
            callaza_i_sUserTableName = "CALLAZA_FNAS";
            callaza_i_sFormName = "CALLAZA_FDEFNAS";
            callaza_i_sErrMsg = string.Empty;

            // The service table has its own key field because its record is separate from the
            // form's primary key item. An empty key here means no service record was found or
            // created yet.
            callaza_i_sUserTableNameFSERV = "CALLAZA_FSERV";
            callaza_i_sUserTablePrimaryKeyFSERV = "";
            
            callaza_i_htResize = new Hashtable();

            // Stays true until the end of CALLAZA_m_LoadForm. While it is true, the CALLAZA_CRS
            // rule in CALLAZA_m_HandleItem keeps stored values instead of clearing them.
            callaza_i_bLoad = true;
            // Set by a folder button press and read later by CALLAZA_m_ThreadSetFolder on its own
            // thread, so it must be assigned before that thread starts.
            callaza_i_sItemUID = string.Empty;
            callaza_i_sItemIP = string.Empty;

            // Values are stored as boxed booleans. CALLAZA_m_CLICK_BeforeActionTRUE reads them
            // back through ToString and bool.Parse.
            callaza_i_htItemComboLoad = new Hashtable();

            // This assignment must come before the XML reads below, because CALLAZA_p_Bussiness
            // goes through CALLAZA_p_AddOn, which reads this field.
            callaza_i_clsAddOn = callaza_a_clsAddOn;

            //inicializacia atributov pre sql
            callaza_i_sSelectDefault = "";
            callaza_i_sSelectNastaveniaVseobecne = "";
            callaza_i_sSelectNastaveniaSERV = "";
            callaza_i_sSelectHodnotyCIP = "";
            callaza_i_sSelectHodnotyItem = "";
            callaza_i_sUpdateFPOSTAR = "";
            callaza_i_sSelectOCRDchar = "";

            //nacitanie selektov z xml suboru
            callaza_i_sSelectDefault = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 0);
            callaza_i_sSelectNastaveniaVseobecne = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
            callaza_i_sSelectNastaveniaSERV = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 2);
            callaza_i_sSelectHodnotyCIP = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 3);
            callaza_i_sSelectHodnotyItem = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 4);
            callaza_i_sUpdateFPOSTAR = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 5);
            callaza_i_sSelectOCRDchar = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 6);

            #region combo 
            // Each lazily filled combo needs an entry here starting as false.
            // CALLAZA_m_CLICK_BeforeActionTRUE ignores UIDs that are missing from this table.
            callaza_i_htItemComboLoad.Add("CALLAZA_CPICOP", false);
            callaza_i_htItemComboLoad.Add("CALLAZA_CPDICP", false);
            #endregion
        }

        #region atributy

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return callaza_i_clsAddOn; }
        }
        /// <summary>
        /// Resolved through the add-on on every access and not cached, so it always follows the
        /// add-on's current business object.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get
            {
                return this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness;
            }
        }
        /// <summary>
        /// This holds the UID of the button that opened the CALLAZA_FDPOSTAR form, either
        /// CALLAZA_BIPO or CALLAZA_BIPP.
        /// </summary>
        public string CALLAZA_p_ItemIP
        {
            get { return callaza_i_sItemIP; }
        }
        #endregion

        #region "Events"
        /// <summary>
        /// CALLAZA_m_LoadForm runs before the base load handler. If it throws, the wrapped
        /// exception propagates and the base handler is not reached.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            CALLAZA_m_LoadForm();
            base.CALLAZA_m_FormLoadEvent();
        }
        /// <summary>
        /// Only sets the resize flag the first time. Any exception is swallowed so the base resize
        /// handling always runs.
        /// </summary>
        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (!callaza_i_bResize)
                {
                    callaza_i_bResize = true;
                }
            }
            catch { }

            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// After a combo selection the item is flagged changed, and then the dependency rules run.
        /// CALLAZA_m_HandleItem does nothing for UIDs other than CALLAZA_HPDF, CALLAZA_CRS and
        /// CALLAZA_CFAD.
        /// </summary>
        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (pVal.ItemChanged)
                {
                    base.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }

                CALLAZA_m_HandleItem( pVal.ItemUID);
            }
            catch (Exception ex)
            {
                // The rethrown message is prefixed with form and method name. Because the
                // exception leaves the method, the base combo handler is skipped in that case.
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_COMBO_SELECT_BeforeActionFALSE:: " + ex.Message);
            }
            
            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// After validation, a changed item is flagged so that the save includes it in
        /// CALLAZA_p_ItemsChanged. Errors here are swallowed.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (pVal.ItemChanged)
                {
                    base.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }
                   
            }
            catch { }
            base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Only CALLAZA_ECAD1 and CALLAZA_ECAD2 are checked. Each must be empty or match "HH:mm"
        /// exactly, with 24-hour, two-digit parts. For example "09:30" passes, while "9:30" and
        /// "24:00" fail. The null provider means the current culture supplies the time separator.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                if (pVal.ItemChanged)
                {
                    switch (pVal.ItemUID)
                    {
                        case "CALLAZA_ECAD1":
                        case "CALLAZA_ECAD2":
                            string sTime = base.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueConverted;
                            if (!string.IsNullOrEmpty(sTime))
                            {
                                DateTime parsedTime;
                                if (!DateTime.TryParseExact(sTime, "HH:mm", null, System.Globalization.DateTimeStyles.None, out parsedTime))
                                {
                                    this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.CALLAZA_p_FormName, "CALLAZA_m_VALIDATE_BeforeActionTRUE_01");
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
                                    // Setting BubbleEvent to false here also skips the base
                                    // validation below, so the invalid value does not pass on to
                                    // the base form logic.
                                    BubbleEvent = false;
                                }
                            }
                            break;
                    }
                }
            }
            catch { }

            if (BubbleEvent)
            {
                    base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// This handler decides per button whether the press reaches the base handler. Only the OK
        /// branch in update mode cancels it.
        /// </summary>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                switch (pVal.ItemUID)
                {
                    // In update mode the OK button saves through CALLAZA_m_AktualizujNastavenie,
                    // and the press is cancelled whether or not the save succeeded, so the base
                    // class never processes it. In other modes the press falls through to the base
                    // handler.
                    case "1":
                        if (pVal.FormMode == (int)BoFormMode.fm_UPDATE_MODE)
                        {
                            BubbleEvent = false;
                            try
                            {
                                this.CALLAZA_m_AktualizujNastavenie();
                            }
                            catch (Exception ex)
                            {
                                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
                            }
                        }
                        break;
                    case "CALLAZA_BIPO":
                    case "CALLAZA_BIPP":
                        switch (pVal.FormMode)
                        {
                            case (int)BoFormMode.fm_OK_MODE:
                                // The button UID maps to its combo by prefix, for example
                                // CALLAZA_BIPO to CALLAZA_CIPO. The child form opens only in OK
                                // mode with a value chosen, so unsaved changes must be saved
                                // first. The pressed UID is kept in callaza_i_sItemIP so the
                                // opened form can read it through CALLAZA_p_ItemIP.
                                if (base.CALLAZA_p_Items.Item(pVal.ItemUID.Replace("CALLAZA_B", "CALLAZA_C")).CALLAZA_p_Value != "")
                                {
                                    callaza_i_sItemIP = pVal.ItemUID;
                                    this.CALLAZA_m_NastaveniePostara();
                                }
                                else
                                {
                                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, base.CALLAZA_p_FormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_02");
                                    // The %par1% placeholder becomes the caption of the partner
                                    // label. For example, CALLAZA_BIPP reads the caption of
                                    // CALLAZA_LIPP.
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg.Replace("%par1%", base.CALLAZA_p_Items.Item(pVal.ItemUID.Replace("CALLAZA_B", "CALLAZA_L")).CALLAZA_p_SboStaticText.Caption));
                                }

                                break;
                            // In add or update mode the child form is refused with a message, but
                            // the press still bubbles to the base handler. Other form modes do
                            // nothing here.
                            case (int)BoFormMode.fm_ADD_MODE:
                            case (int)BoFormMode.fm_UPDATE_MODE:
                                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, base.CALLAZA_p_FormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_01");
                                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                                break;
                        }
                        break;
                    // Only CALLAZA_BKD and CALLAZA_BND set CALLAZA_p_CallerForm to this form
                    // before activating their menu. The other buttons activate their menu without
                    // it.
                    case "CALLAZA_BKD":
                        this.CALLAZA_p_CallerForm = this;
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("53246");
                        break;
                    case "CALLAZA_BMS":
                        // The file formats are checked and imported first, so the menu opened next
                        // can already use them. CALLAZA_m_MapovacieSubory reports its own errors
                        // and does not throw.
                        this.CALLAZA_m_MapovacieSubory();
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("39702");
                        break;
                    case "CALLAZA_BNDS":
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("8195");
                        break;
                    case "CALLAZA_BND":
                        this.CALLAZA_p_CallerForm = this;
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("8196");
                        break;
                    case "CALLAZA_BDI":
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("39725");
                        break;
                    case "CALLAZA_BKDS":
                        this.CALLAZA_p_SboApplication.ActivateMenuItem("8458");
                        break;                            
                }
            }
            catch { }

            if (BubbleEvent)
            {
                base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// This runs after the press has been processed. It flags changes, switches tab panes,
        /// starts folder pickers and re-applies the PDF rule.
        /// </summary>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                
                // Items prefixed CALLAZA_H are flagged changed on every press, even when
                // pVal.ItemChanged is false. Pressing one twice still leaves it flagged.
                if ( pVal.ItemUID.StartsWith("CALLAZA_H") || pVal.ItemChanged)
                {
                    base.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }

                switch (pVal.ItemUID)
                {
                    // The four tab buttons map to pane levels 1 to 4. Pane 3 holds the service
                    // settings that CALLAZA_m_AktualizujNastavenie writes to CALLAZA_FSERV, and
                    // its tab CALLAZA_FS is hidden without EPOST.
                    case "CALLAZA_FV":
                        this.CALLAZA_p_SboForm.PaneLevel = 1;
                        break;
                    case "CALLAZA_FED":
                        this.CALLAZA_p_SboForm.PaneLevel = 2;
                        break;
                    case "CALLAZA_FS":
                        this.CALLAZA_p_SboForm.PaneLevel = 3;
                        break;
                    case "CALLAZA_FKM":
                        this.CALLAZA_p_SboForm.PaneLevel = 4;
                        break;

                    case "CALLAZA_BPATHO":
                    case "CALLAZA_BPATHP":
                    case "CALLAZA_BPDFP":
                    case "CALLAZA_BLOGP1":
                    case "CALLAZA_BLOGP2":
                        // The pressed UID is stored before the picker thread starts. The thread
                        // derives both the label and the target edit field from it.
                        callaza_i_sItemUID = pVal.ItemUID;
                        this.CALLAZA_m_SetFolder();
                        break;
                    case "CALLAZA_HPDF":
                        // Pressing the CALLAZA_HPDF check box toggles whether the PDF path and
                        // mask fields are required and enabled.
                        CALLAZA_m_HandleItem(pVal.ItemUID);
                        break;

                }
            }
            catch { }
            
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Closing is refused while a folder picker thread has callaza_i_bThread set. This keeps
        /// the form open until the thread has written its result.
        /// </summary>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                if (callaza_i_bThread)
                {
                    BubbleEvent = false;
                }
            }
            catch { }

            if (BubbleEvent)
            {
                
                base.CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent);
                
            }
        }
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                //Ak sa jedna o editovany zaznam, ktory este nebol ulozeny a user okno zavrie bez ulozenia( Cancel v dialogu) tak ho zmaze z databazy
                if (this.callaza_i_bRecordOnlyEstablished)
                {
                    // The key comes from the primary key item, which CALLAZA_m_LoadForm filled
                    // when it created the record.
                    this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(this.callaza_i_sUserTableName, this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_Value);
                }
                // This is the same rule for the service record created in CALLAZA_m_LoadForm. Both
                // flags are cleared only after a successful update.
                if ( this.callaza_i_bRecordOnlyEstablishedFSERV)
                {
                    this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(this.callaza_i_sUserTableNameFSERV, this.callaza_i_sUserTablePrimaryKeyFSERV);
                }

            }
            catch { }

            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Fills a listed combo from the database on its first click only. After a successful fill
        /// its flag becomes true, so later clicks skip the query. If the fill throws, the flag
        /// stays false and the exception is rethrown before the base handler runs.
        /// </summary>
        protected override void CALLAZA_m_CLICK_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            CALLAZA_DataSupply dsValidValues = null;
            try
            {
                if (callaza_i_htItemComboLoad.ContainsKey(pVal.ItemUID))
                {
                    if (!bool.Parse(callaza_i_htItemComboLoad[pVal.ItemUID].ToString()))
                    {
                        switch (pVal.ItemUID)
                        {
                            case "CALLAZA_CPICOP":
                            case "CALLAZA_CPDICP":
                                // Both combos share the same query, index 6 from the XML source,
                                // with no placeholder replacement.
                                this.CALLAZA_m_SetItemValidValuesDB((ComboBox)base.CALLAZA_p_SboForm.Items.Item(pVal.ItemUID).Specific, callaza_i_sSelectOCRDchar, false);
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
                if (dsValidValues != null)
                {
                    dsValidValues.Dispose();
                }
            }

            base.CALLAZA_m_CLICK_BeforeActionTRUE(ref pVal, out BubbleEvent);
        }
        #endregion "Events"

        #region metody
        /// <summary>
        /// Loading order matters: the service record and its combos come first, then the default
        /// row, then the general record. The database-dependent combos and default values follow,
        /// then the dependency rules, and decryption comes last. Later steps read values that
        /// earlier steps put into the items.
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            CALLAZA_DataSupply dsValidValues = null;
            try
            {
                ComboBox cbItem;
                string sSelect = "";

                // All six toolbar icons are switched off. The form edits a single settings record,
                // so it offers no record navigation.
                base.CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

                #region natianie epost Nastavenie
                if (this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST", false, false))
                {
                    // This query result is used only to count rows. The values themselves are
                    // loaded into the items by the next call, which uses the same query.
                    dsValidValues = this.CALLAZA_p_Bussiness.CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaSERV);
                    if (dsValidValues.CALLAZA_p_Rows.Count > 0)
                    {
                        base.CALLAZA_p_FormDataSupply.CALLAZA_m_SetItemsValuesFromRecord(callaza_i_sSelectNastaveniaSERV);
                        // The key of the existing service record is taken from the hidden item
                        // CALLAZA_ESERV@, which the record load has just filled.
                        callaza_i_sUserTablePrimaryKeyFSERV = base.CALLAZA_p_Items.Item("CALLAZA_ESERV@").CALLAZA_p_Value;
                    }
                    else
                    {
                        // CALLAZA_p_AdditiveValues is one shared collection used by record
                        // creation and by both updates, so it is cleared before each new set of
                        // values.
                        this.CALLAZA_p_AdditiveValues.Clear();

                        // These are initial column values for a new service record. Each entry
                        // names an item key, the table, the column and the value, for example
                        // U_CALLAZA_MOD set to "PROD" and the four notification columns set to
                        // "E".
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_MOD", callaza_i_sUserTableNameFSERV, "U_CALLAZA_MOD", "PROD");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_SEND", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SEND", "Y");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_STAT", callaza_i_sUserTableNameFSERV, "U_CALLAZA_STATUS", "Y");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_REC", callaza_i_sUserTableNameFSERV, "U_CALLAZA_REC", "Y");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTIFUSR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTIFUSR", "manager");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTG", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTG", "E");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTV", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTV", "E");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTS", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTS", "E");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_NOTR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_NOTR", "E");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAVEO", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEO", "N");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAVEP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEP", "N");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SATCH", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEATCH", "N");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_SAFSP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_SAVEAFSP", "N");
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_LOGOP", callaza_i_sUserTableNameFSERV, "U_CALLAZA_LOGOP", "N");

                        // RecordEstablish returns the new key through the ref argument. On success
                        // the record counts as only established, so closing without saving deletes
                        // it. Update mode makes the next OK press save it.
                        CALLAZA_RecordResult recordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(this.callaza_i_sUserTableNameFSERV, ref this.callaza_i_sUserTablePrimaryKeyFSERV, null, this.CALLAZA_p_AdditiveValues);
                        if (!recordResult.CALLAZA_p_IsError)
                        {
                            callaza_i_bRecordOnlyEstablishedFSERV = true;
                            base.CALLAZA_p_FormDataSupply.CALLAZA_m_SetItemsValuesFromRecord(callaza_i_sSelectNastaveniaSERV);
                            base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_UPDATE_MODE;
                        }
                        else
                        {
                            // On failure the service key stays empty and the only-established flag
                            // stays false, so closing deletes nothing from CALLAZA_FSERV.
                            this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(recordResult.CALLAZA_p_ErrorDescription);
                        }
                    }

                    #region Valídne hodnoty combov
                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CRS").Specific;
                    // Each combo's valid values come from the item query, with the message
                    // language and the item UID substituted. For example, the UID CALLAZA_CRS
                    // selects the rows for that combo.
                    sSelect = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", this.CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CRS");
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CFAD").Specific;
                    sSelect = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", this.CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CFAD");
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    // The four notification combos share one query, built once with the UID
                    // CALLAZA_CNOTx and reused for each.
                    sSelect = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", this.CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CNOTx");
                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTG").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTV").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTS").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CNOTR").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;
                    #endregion
                }
                else
                {
                    // Without EPOST the service tab is hidden, and every item whose FromPane is 3
                    // becomes optional. Otherwise the mandatory test on save would fail on fields
                    // the user cannot see.
                    base.CALLAZA_p_Items.Item("CALLAZA_FS").CALLAZA_p_SboItem.Visible = false;
                    foreach (CALLAZA_Item Item in base.CALLAZA_p_Items)
                    {
                        if (Item.CALLAZA_p_SboItem.FromPane == 3)
                        {
                            Item.CALLAZA_p_Mandatory = false;
                        }
                    }
                }
                #endregion



                // The default row is read at Rows[0] by several steps here and in
                // CALLAZA_m_HandleItem. An empty result makes those reads throw, and the exception
                // is wrapped by the catch below.
                callaza_i_dtDefault = CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_i_sSelectDefault);

                // If no general record exists, one is created with no additive values. Its key
                // goes into the primary key item, and add mode is set. Otherwise the items are
                // filled from the existing record.
                base.CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(callaza_i_sSelectNastaveniaVseobecne);
                if (base.CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount == 0)
                {
                    string sTargetPrimaryKey = "";
                    this.CALLAZA_p_AdditiveValues.Clear();
                    CALLAZA_RecordResult recordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(this.callaza_i_sUserTableName, ref sTargetPrimaryKey, null, this.CALLAZA_p_AdditiveValues);
                    if (!recordResult.CALLAZA_p_IsError)
                    {
                        base.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted = sTargetPrimaryKey;
                        callaza_i_bRecordOnlyEstablished = true;
                        base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_ADD_MODE;
                    }
                    else
                    {
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(recordResult.CALLAZA_p_ErrorDescription);
                        // If creation fails the form is put in OK mode, and the only-established
                        // flag stays false.
                        base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_OK_MODE;
                    }
                }
                else
                {
                    base.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();
                }
                
                #region  Valídne hodnoty combov
                try
                {
                    // The query for both intermediate-server combos uses the database name
                    // currently in CALLAZA_EDBN, so it depends on the record values loaded above.
                    // If it fails, both combos become optional so that saving is not blocked. The
                    // message is shown only when EPOST or EMAP is permitted.
                    sSelect = callaza_i_sSelectHodnotyCIP.Replace("callaza_parameterDB", base.CALLAZA_p_Items.Item("CALLAZA_EDBN").CALLAZA_p_Value);

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CIPO").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;

                    cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CIPP").Specific;
                    this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                    cbItem.ExpandType = BoExpandType.et_DescriptionOnly;
                }
                catch (Exception ex)
                {
                    base.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Mandatory = false;
                    base.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Mandatory = false;

                    if (this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST", false, false) || this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EMAP", false, false))
                    {
                        this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, base.CALLAZA_p_FormName, "CALLAZA_m_LoadForm_01");
                        this.callaza_i_sErrMsg = this.callaza_i_sErrMsg.Replace("%par1%", ex.Message);
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                    }
                }
                // This combo is filled outside the EPOST branch, so it is loaded for every
                // installation.
                cbItem = (ComboBox)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_CGXML").Specific;
                sSelect = callaza_i_sSelectHodnotyItem.Replace("callaza_parameterLNG", this.CALLAZA_p_AddOn.CALLAZA_p_MessagesLng).Replace("callaza_parameterITEM", "CALLAZA_CGXML");
                // Without the EGXML module the placeholder callaza_parameterNo is replaced by "Y".
                // With the module, the query text keeps the placeholder unchanged.
                if (!this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EGXML", false, false))
                {
                    sSelect = sSelect.Replace("callaza_parameterNo", "Y");
                }
                this.CALLAZA_m_SetItemValidValuesDB(cbItem, sSelect, false);
                cbItem.ExpandType = BoExpandType.et_DescriptionOnly;
                // An empty CALLAZA_CGXML is set to the default row's value and flagged changed.
                // Update mode then makes the next OK press store that default.
                if ( base.CALLAZA_p_Items.Item("CALLAZA_CGXML").CALLAZA_p_Value == "")
                {
                    cbItem.Select(callaza_i_dtDefault.Rows[0]["CALLAZA_CGXML"].ToString(), BoSearchKey.psk_ByValue);
                    base.CALLAZA_p_Items.Item("CALLAZA_CGXML").CALLAZA_p_ValueChanged = true;
                    base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_UPDATE_MODE;
                }
                #endregion

                // Each UID here must also be a column name of the default query, because an empty
                // field is filled from dtDefault.Rows[0][uid]. For example, an empty CALLAZA_EICO
                // receives Rows[0]["CALLAZA_EICO"]. Any filled field is flagged changed and puts
                // the form in update mode, so the defaults are saved on OK.
                string[] sItems = new string[] { "CALLAZA_EICDPH", "CALLAZA_EDIC", "CALLAZA_EICO", "CALLAZA_EORSR", "CALLAZA_EDBN", "CALLAZA_CPDICP", "CALLAZA_CPICOP", "CALLAZA_EDT", "CALLAZA_ENXML" };
                string sItem = "";
                for (int i = 0; i < sItems.Length; i++)
                {
                    sItem = sItems[i];
                    if (base.CALLAZA_p_Items.Item(sItem).CALLAZA_p_Value == "")
                    {
                        base.CALLAZA_p_Items.Item(sItem).CALLAZA_p_ValueConverted = callaza_i_dtDefault.Rows[0][sItem].ToString();
                        base.CALLAZA_p_Items.Item(sItem).CALLAZA_p_ValueChanged = true;
                        base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_UPDATE_MODE;
                    }
                }

                // The rules are applied once at load so that enabled and mandatory states match
                // the stored values. CALLAZA_CFAD runs after CALLAZA_CRS, so its enabling of
                // CALLAZA_ECAD1 or CALLAZA_ECAD2 is the final state. Because callaza_i_bLoad is
                // still true, CALLAZA_CRS keeps the stored values.
                this.CALLAZA_m_HandleItem( "CALLAZA_HPDF");
                if (this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST", false, false))
                {
                    this.CALLAZA_m_HandleItem("CALLAZA_CRS");
                    this.CALLAZA_m_HandleItem("CALLAZA_CFAD");
                }

                // When CALLAZA_HCRIP is "Y", these four fields hold encrypted text in the record
                // and are decrypted in place so the user sees and edits plain values.
                // CALLAZA_m_AktualizujNastavenie encrypts them again with the same "G" argument.
                // The two sides must stay paired: a field added here but not encrypted on save
                // would be stored in plain text, and one encrypted on save but not decrypted here
                // would be shown as cipher text.
                if (base.CALLAZA_p_Items.Item("CALLAZA_HCRIP").CALLAZA_p_ValueConverted == "Y")
                {
                    string sEncrypted = base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_ValueConverted;
                    base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sEncrypted);

                    sEncrypted = base.CALLAZA_p_Items.Item("CALLAZA_EPUSRS").CALLAZA_p_ValueConverted;
                    base.CALLAZA_p_Items.Item("CALLAZA_EPUSRS").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sEncrypted);

                    sEncrypted = base.CALLAZA_p_Items.Item("CALLAZA_EHMAP").CALLAZA_p_ValueConverted;
                    base.CALLAZA_p_Items.Item("CALLAZA_EHMAP").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sEncrypted);

                    sEncrypted = base.CALLAZA_p_Items.Item("CALLAZA_EHEDS").CALLAZA_p_ValueConverted;
                    base.CALLAZA_p_Items.Item("CALLAZA_EHEDS").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sEncrypted);
                }

                // The form is brought to the front only if it is not already selected.
                if (!this.CALLAZA_p_SboForm.Selected)
                {
                    this.CALLAZA_p_SboForm.Select();
                }
                // From here on, changing CALLAZA_CRS clears its dependent fields; see
                // CALLAZA_m_HandleItem.
                callaza_i_bLoad = false;

            }
            catch (Exception ex)
            {
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_LoadForm :: " + ex.Message);
            }
            finally
            {
                if (dsValidValues != null)
                {
                    dsValidValues.Dispose();
                }
            }
        }
        /// <summary>
        /// Saves the settings when OK is pressed in update mode. The result is true once the
        /// general update succeeds; a failing FPOSTAR command only shows a message and leaves it
        /// true. Exceptions are wrapped with the form and method name and rethrown to the OK
        /// handler, which shows them.
        /// </summary>
        private bool CALLAZA_m_AktualizujNastavenie()
        {
            bool bResult = false;
            try
            {
                string sErrorDesc = "";
                // The mandatory test runs first. If it fails, its description is shown and nothing
                // is written or reloaded.
                if (base.CALLAZA_p_FormDataProcess.CALLAZA_m_TestMandatoryItems(ref sErrorDesc))
                {
                    // CALLAZA_m_ValidateNastavenie sets its result to true inside its try block,
                    // so this check passes unless that method throws.
                    if (CALLAZA_m_ValidateNastavenie())
                    {
                        this.CALLAZA_p_AdditiveValues.Clear();
                        // Only EHMAP and EHEDS go to this table, as encrypted additive values for
                        // columns U_CALLAZA_HESMAP and U_CALLAZA_HESEDS. The user-account
                        // passwords are written to the service table further down. Without the "Y"
                        // flag no additive values are added and only the changed items are
                        // written.
                        if (base.CALLAZA_p_Items.Item("CALLAZA_HCRIP").CALLAZA_p_ValueConverted=="Y")
                        {
                            string sDecrypted = base.CALLAZA_p_Items.Item("CALLAZA_EHMAP").CALLAZA_p_ValueConverted;
                            base.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_HESMAP", callaza_i_sUserTableName, "U_CALLAZA_HESMAP", this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sDecrypted));
                            sDecrypted = base.CALLAZA_p_Items.Item("CALLAZA_EHEDS").CALLAZA_p_ValueConverted;
                            base.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_HESEDS", callaza_i_sUserTableName, "U_CALLAZA_HESEDS", this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sDecrypted));
                        }
                        // Only the items in CALLAZA_p_ItemsChanged are written, including any
                        // pane-3 items, plus the additive values prepared above. The key comes
                        // from the primary key item.
                        CALLAZA_RecordResult recordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(this.callaza_i_sUserTableName, base.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted, base.CALLAZA_p_ItemsChanged, this.CALLAZA_p_AdditiveValues);
                        bResult = !recordResult.CALLAZA_p_IsError;

                        if (!bResult)
                        {
                            this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(recordResult.CALLAZA_p_ErrorDescription);
                        }   
                        else
                        {
                            // After a successful save the general record is no longer deleted when
                            // the form closes.
                            callaza_i_bRecordOnlyEstablished = false;

                            // The add-on's PostarPreOdoslanie setting is reread right after the
                            // save. Then the FPOSTAR command from query index 5 runs as it is,
                            // with no placeholders replaced.
                            this.CALLAZA_p_AddOn.CALLAZA_p_PostarPreOdoslanie = this.CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("PostarPreOdoslanie");
                            if (this.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(callaza_i_sUpdateFPOSTAR, ref callaza_i_sErrMsg) )
                            {
                                bResult = true;
                            }   
                            else
                            {
                                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox("CALLAZA_m_AktualizujNastavenie:: UpdateFPOSTAR: " + callaza_i_sErrMsg);
                            }

                            CALLAZA_Items kkItems;
                            // bTmp stays true when EPOST is not permitted, so the form then
                            // returns to OK mode after the general save alone.
                            bool bTmp = true;
                            if (this.CALLAZA_p_Bussiness.CALLAZA_m_IsPermittedModul("EPOST", false, false))
                            {
                                this.CALLAZA_p_AdditiveValues.Clear();
                                // The encrypted EPUSR and EPUSRS values go to U_CALLAZA_PUSR and
                                // U_CALLAZA_PUSRS of the service table. This mirrors the
                                // decryption in CALLAZA_m_LoadForm.
                                if (base.CALLAZA_p_Items.Item("CALLAZA_HCRIP").CALLAZA_p_ValueConverted == "Y")
                                {
                                    string sDecrypted = base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_ValueConverted;
                                    base.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PUSR", callaza_i_sUserTableNameFSERV, "U_CALLAZA_PUSR", this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sDecrypted));

                                    sDecrypted = base.CALLAZA_p_Items.Item("CALLAZA_EPUSRS").CALLAZA_p_ValueConverted;
                                    base.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PUSRS", callaza_i_sUserTableNameFSERV, "U_CALLAZA_PUSRS", this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sDecrypted));

                                }
                                // Only changed items lying wholly on pane 3, with both FromPane
                                // and ToPane equal to 3, go to the service record. An item
                                // spanning panes 1 to 3 is not included.
                                kkItems = new CALLAZA_Items(this as CALLAZA_Form);
                                foreach(CALLAZA_Item vvItem in base.CALLAZA_p_ItemsChanged)
                                {
                                    if (vvItem.CALLAZA_p_SboItem.FromPane == 3 && vvItem.CALLAZA_p_SboItem.ToPane == 3)
                                    {
                                        kkItems.CALLAZA_m_Add(vvItem);
                                    }
                                }
                                recordResult = base.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(this.callaza_i_sUserTableNameFSERV, this.callaza_i_sUserTablePrimaryKeyFSERV, kkItems, this.CALLAZA_p_AdditiveValues);
                                if (recordResult.CALLAZA_p_IsError)
                                {
                                    bTmp = false;
                                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(recordResult.CALLAZA_p_ErrorDescription);
                                }
                                else
                                {
                                    // A successful service update means closing the form no longer
                                    // deletes the service record.
                                    callaza_i_bRecordOnlyEstablishedFSERV = false;
                                }

                                // The shared additive values are cleared so that the next save
                                // starts empty.
                                this.CALLAZA_p_AdditiveValues.Clear();
                            }

                            if (bTmp)
                            {
                                // OK mode is set only when the general save succeeded and the
                                // service save, if it ran, did too. Otherwise the form stays in
                                // update mode so the user can retry.
                                base.CALLAZA_p_SboForm.Mode = BoFormMode.fm_OK_MODE;
                            }
                            

                        }

                        // The items are reloaded from the database after every update attempt,
                        // whether it succeeded or not. With the "Y" flag the four encrypted fields
                        // keep their plain values afterwards.
                        string[] sCryptItems = new string[] { "CALLAZA_EPUSR", "CALLAZA_EPUSRS", "CALLAZA_EHMAP", "CALLAZA_EHEDS" };
                        // The plain values are captured before the refresh, because the refresh
                        // reloads the encrypted text stored in the database.
                        string[] sPlainValues = new string[sCryptItems.Length];
                        for (int i = 0; i < sCryptItems.Length; i++)
                        {
                            sPlainValues[i] = base.CALLAZA_p_Items.Item(sCryptItems[i]).CALLAZA_p_ValueConverted;
                        }
                        base.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                        base.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues();
                        if (base.CALLAZA_p_Items.Item("CALLAZA_HCRIP").CALLAZA_p_ValueConverted == "Y")
                        {
                            for (int i = 0; i < sCryptItems.Length; i++)
                            {
                                base.CALLAZA_p_Items.Item(sCryptItems[i]).CALLAZA_p_ValueConverted = sPlainValues[i];
                            }
                        }

                        // The add-on's RezimSpracovania setting is reread after every save attempt
                        // that passed validation, whether it succeeded or not.
                        this.CALLAZA_p_AddOn.CALLAZA_p_RezimSpracovania = this.CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("RezimSpracovania");
                    }
                }
                else
                {
                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sErrorDesc);
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_AktualizujNastavenie :: " + ex.Message);
            }

            return bResult;
        }
        /// <summary>
        /// The result is set to true inside the try block, so every call that does not throw
        /// returns true.
        /// </summary>
        private bool CALLAZA_m_ValidateNastavenie()
        {
            bool bResult = false;

            try
            {
                bResult = true;
            }
            catch (Exception ex)
            {
                throw new Exception ( this.CALLAZA_p_FormName + ".CALLAZA_m_ValidateNastavenie :: " + ex.Message);
            }

            return bResult;
        }

        /// <summary>
        /// Starts CALLAZA_m_ThreadGetFolder on a new single-threaded-apartment thread and returns
        /// at once. The picker then runs while the form's event handler has already finished.
        /// </summary>
        private void CALLAZA_m_GetFolder()
        {
            try
            {
                Thread thread = new System.Threading.Thread(new ThreadStart(this.CALLAZA_m_ThreadGetFolder));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch ( Exception ex)
            {
                throw ex;
            }
        }
        private void CALLAZA_m_ThreadGetFolder()
        {
            try
            {
                // While this flag is true the form refuses to close. It is reset in finally, so a
                // failing dialog does not leave the form unclosable.
                callaza_i_bThread = true;

                this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_01");
                string sPath = this.CALLAZA_p_Bussiness.CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, this.callaza_i_sErrMsg);
                // An empty path means nothing was chosen, and the field is left as it was.
                if (sPath != "")
                {
                    this.CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(base.CALLAZA_p_SboForm, "CALLAZA_EIMPDP", sPath);
                    // Writing the path alone does not mark the form changed here, so update mode
                    // is switched on explicitly.
                    base.CALLAZA_m_ModeUpdate();
                }
            }
            catch(Exception ex)
            {
                this.CALLAZA_p_SboApplication.MessageBox(this.CALLAZA_p_FormName + ".CALLAZA_m_ThreadGetFolder :: " + ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
            }
            finally
            {
                callaza_i_bThread = false;
            }
        }
        /// <summary>
        /// Starts CALLAZA_m_ThreadSetFolder on its own STA thread. The thread uses the button UID
        /// stored in callaza_i_sItemUID.
        /// </summary>
        private void CALLAZA_m_SetFolder()
        {
            try
            {
                Thread thread = new System.Threading.Thread(new ThreadStart(this.CALLAZA_m_ThreadSetFolder));
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void CALLAZA_m_ThreadSetFolder()
        {
            try
            {
                // Set first so that a close attempt during the dialog is refused; finally clears
                // it again.
                callaza_i_bThread = true;

                // The button UID maps to its label and its edit field by prefix. For example,
                // CALLAZA_BPDFP uses the caption of CALLAZA_LPDFP as the dialog title and writes
                // to CALLAZA_EPDFP. A new folder button needs both partner items or the lookup
                // throws.
                string sPath = this.CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, base.CALLAZA_p_Items.Item( callaza_i_sItemUID.Replace("CALLAZA_B", "CALLAZA_L")).CALLAZA_p_SboStaticText.Caption );
                if (sPath != "")
                {
                    // The chosen path is written to the CALLAZA_E partner field. Unlike
                    // CALLAZA_m_ThreadGetFolder, no form mode change follows.
                    this.CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(base.CALLAZA_p_SboForm, callaza_i_sItemUID.Replace("CALLAZA_B", "CALLAZA_E"), sPath);
                }
            }
            catch (Exception ex)
            {
                this.CALLAZA_p_SboApplication.MessageBox(this.CALLAZA_p_FormName + ".CALLAZA_m_ThreadSetFolder :: " + ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
            }
            finally
            {
                callaza_i_bThread = false;
            }
        }
        /// <summary>
        /// Opens CALLAZA_FDPOSTAR with this form passed as its parent. Failures are wrapped with
        /// the form and method name and rethrown.
        /// </summary>
        private void CALLAZA_m_NastaveniePostara()
        {
            try
            {
                this.CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDPOSTAR", this, true);
               
            }
            catch (Exception ex)
            {
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_NastaveniePostara :: " + ex.Message);
            }
        }
        /// <summary>
        /// Applies the enable and mandatory rules for one controlling item: CALLAZA_HPDF,
        /// CALLAZA_CRS or CALLAZA_CFAD. It is called both at load and after user changes, and any
        /// other UID is ignored.
        /// </summary>
        private void CALLAZA_m_HandleItem( string callaza_a_sItemName)
        {
            try
            {
                switch (callaza_a_sItemName)
                {
                    case "CALLAZA_HPDF":
                        if (base.CALLAZA_p_Items.Item(callaza_a_sItemName).CALLAZA_p_ValueConverted == "Y")
                        {
                            // The mandatory message is the label caption with a colon added, so a
                            // caption X is reported as "X:" when the field is left empty.
                            base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_MandatoryErrMsg = base.CALLAZA_p_Items.Item("CALLAZA_LPDFP").CALLAZA_p_SboStaticText.Caption + ":";
                            base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_Mandatory = true;
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_EPDFP", true);
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_BPDFP", true);

                            base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_MandatoryErrMsg = base.CALLAZA_p_Items.Item("CALLAZA_LMASK").CALLAZA_p_SboStaticText.Caption + ":";
                            base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_Mandatory = true;
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_EMASK", true);

                            // Empty mask and path values are filled from the default row and
                            // flagged changed, so turning the option on also saves usable values.
                            if ( base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_Value == "")
                            {
                                base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_Value = callaza_i_dtDefault.Rows[0]["CALLAZA_EMASK"].ToString();
                                base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_ValueChanged = true;
                            }
                            if (base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_Value == "")
                            {
                                base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_Value = callaza_i_dtDefault.Rows[0]["CALLAZA_EPDFP"].ToString();
                                base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_ValueChanged = true;
                            }
                        }
                        else
                        {
                            // Turning the option off disables both fields and makes them optional,
                            // but their current values are kept.
                            base.CALLAZA_p_Items.Item("CALLAZA_EPDFP").CALLAZA_p_Mandatory = false;
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_EPDFP", false);
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_BPDFP", false);

                           
                            base.CALLAZA_p_Items.Item("CALLAZA_EMASK").CALLAZA_p_Mandatory = false;
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_EMASK", false);
                        }
                        break;

                    case "CALLAZA_CRS":
                        // The value "A" enables the CALLAZA_CFAD combo, user and password fields
                        // and the three check boxes. CALLAZA_ECAD1 and CALLAZA_ECAD2 are not
                        // enabled here; that is left to the CALLAZA_CFAD rule.
                        if (base.CALLAZA_p_Items.Item(callaza_a_sItemName).CALLAZA_p_ValueConverted == "A")
                        {
                            base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_SboItem.Enabled = true;
                            base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_Mandatory = true;
                            
                            base.CALLAZA_p_Items.Item("CALLAZA_EUSR").CALLAZA_p_SboItem.Enabled = true;
                            base.CALLAZA_p_Items.Item("CALLAZA_EUSR").CALLAZA_p_Mandatory= true;

                            base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_SboItem.Enabled = true;
                            base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_Mandatory = true;

                            base.CALLAZA_p_Items.Item("CALLAZA_HSEND").CALLAZA_p_SboItem.Enabled = true;
                            base.CALLAZA_p_Items.Item("CALLAZA_HSTAT").CALLAZA_p_SboItem.Enabled = true;
                            base.CALLAZA_p_Items.Item("CALLAZA_HREC").CALLAZA_p_SboItem.Enabled = true;
                        }
                        else
                        {
                            // While the form is loading, the stored CFAD, ECAD1 and ECAD2 values
                            // are kept. From the first real change of CALLAZA_CRS away from "A"
                            // they are cleared and flagged changed, so the next save empties them
                            // in the record.
                            if (!callaza_i_bLoad)
                            {
                                base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_Value = "";
                                base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_ValueChanged = true;

                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_Value = "";
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_ValueChanged = true;
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_Value = "";
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_ValueChanged = true;
                            }
                            // Both time fields are disabled and made optional for every value
                            // other than "A", both during load and after it.
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", false);
                            base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_Mandatory = false;
                            base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", false);
                            base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_Mandatory = false;

                            base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_SboItem.Enabled = false;
                            base.CALLAZA_p_Items.Item("CALLAZA_CFAD").CALLAZA_p_Mandatory = false;

                            base.CALLAZA_p_Items.Item("CALLAZA_EUSR").CALLAZA_p_SboItem.Enabled = false;
                            base.CALLAZA_p_Items.Item("CALLAZA_EUSR").CALLAZA_p_Mandatory = false;

                            base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_SboItem.Enabled = false;
                            base.CALLAZA_p_Items.Item("CALLAZA_EPUSR").CALLAZA_p_Mandatory = false;

                            base.CALLAZA_p_Items.Item("CALLAZA_HSEND").CALLAZA_p_SboItem.Enabled = false;
                            base.CALLAZA_p_Items.Item("CALLAZA_HSTAT").CALLAZA_p_SboItem.Enabled = false;
                            base.CALLAZA_p_Items.Item("CALLAZA_HREC").CALLAZA_p_SboItem.Enabled = false;

                        }
                        break;
                    case "CALLAZA_CFAD":
                        // The value "1" makes CALLAZA_ECAD1 required and clears CALLAZA_ECAD2, and
                        // "2" does the reverse. Any other value leaves both fields unchanged.
                        // These clears have no load check, so at load a value of "1" also empties
                        // a stored CALLAZA_ECAD2.
                        switch (base.CALLAZA_p_Items.Item(callaza_a_sItemName).CALLAZA_p_ValueConverted)
                        {
                            case "1":
                                base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", true);
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_Mandatory = true;

                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_Value = "";
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_ValueChanged = true;
                                base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", false);
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_Mandatory = false;
                                break;
                            case "2":
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_Value = "";
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_ValueChanged = true;
                                base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD1", false);
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD1").CALLAZA_p_Mandatory = false;

                                base.CALLAZA_m_SwitchItemEnable("CALLAZA_ECAD2", true);
                                base.CALLAZA_p_Items.Item("CALLAZA_ECAD2").CALLAZA_p_Mandatory = true;
                                break;
                        }
                        
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_HandleItem:: " + ex.Message);
            }
        }
        /// <summary>
        /// Makes sure the two electronic file formats named in CALLAZA_ESPPM and CALLAZA_ESPPD
        /// exist in the company, through the DI API ElectronicFileFormatsService. Any missing
        /// format is imported from a template file, and the user gets one message covering imports
        /// and failures. Errors are shown rather than thrown.
        /// </summary>
        private void CALLAZA_m_MapovacieSubory( )
        {
            try
            {
                SAPbobsCOM.CompanyService oCompanyService = callaza_i_clsAddOn.CALLAZA_p_SboCompany.GetCompanyService();
                SAPbobsCOM.ElectronicFileFormatsService oEFS = (SAPbobsCOM.ElectronicFileFormatsService)oCompanyService.GetBusinessService(SAPbobsCOM.ServiceTypes.ElectronicFileFormatsService);
                SAPbobsCOM.ImportFileParam oImportFileParam = (SAPbobsCOM.ImportFileParam)oEFS.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.effsImportFileParam);

                SAPbobsCOM.ElectronicFileFormatsParams formatsCollection = oEFS.GetElectronicFileFormatList();

                string spppm = base.CALLAZA_p_Items.Item("CALLAZA_ESPPM").CALLAZA_p_Value;
                string spppd = base.CALLAZA_p_Items.Item("CALLAZA_ESPPD").CALLAZA_p_Value; ;

                bool bExist_spppm = false;
                bool bExist_spppd = false;
                bool bInsert_spppm = false;
                bool bInsert_spppd = false;
                string formatName;
                string spppm_Error="";
                string spppd_Error="";
                // Each registered format name is compared with both configured names to learn
                // which are already present.
                for (int i = 0; i < formatsCollection.Count; i++)
                {
                    formatName = formatsCollection.Item(i).Name;
                    int formatIndex = formatsCollection.Item(i).FormatID;

                    // When both fields hold the same name, a match sets only bExist_spppm, so an
                    // import is still attempted for the second field.
                    if (formatName == spppm)
                    {
                        bExist_spppm = true;
                    }
                    else if (formatName == spppd)
                    {
                        bExist_spppd = true;
                    }
                    
                }
                if (!bExist_spppm)
                {
                    oImportFileParam = (SAPbobsCOM.ImportFileParam)oEFS.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.effsImportFileParam);
                    try
                    {
                        oImportFileParam = (SAPbobsCOM.ImportFileParam)oEFS.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.effsImportFileParam);
                        // The path is the templates directory followed directly by the name and
                        // ".SPP". For example, the name ABC gives the directory path plus ABC.SPP,
                        // so the directory value must end with a separator.
                        oImportFileParam.FilePath = this.CALLAZA_p_AddOn.CALLAZA_p_TemplatesDirectoryPath + spppm + ".SPP";
                        oEFS.AddElectronicFileFormat(oImportFileParam);
                        bInsert_spppm = true;
                    }
                    catch (Exception ex1)
                    {
                        // A failed import is recorded, not thrown, so the other format is still
                        // attempted.
                        spppm_Error = ex1.Message;
                    }
                }
                if (!bExist_spppd)
                {
                    oImportFileParam = (SAPbobsCOM.ImportFileParam)oEFS.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.effsImportFileParam);
                    try
                    {
                        oImportFileParam = (SAPbobsCOM.ImportFileParam)oEFS.GetDataInterface(SAPbobsCOM.ElectronicFileFormatsServiceDataInterfaces.effsImportFileParam);
                        oImportFileParam.FilePath = this.CALLAZA_p_AddOn.CALLAZA_p_TemplatesDirectoryPath + spppd + ".SPP";
                        oEFS.AddElectronicFileFormat(oImportFileParam);
                        bInsert_spppd = true;
                    }
                    catch (Exception ex1)
                    {
                        spppd_Error = ex1.Message;
                    }
                }
                callaza_i_sErrMsg = "";

                // No message appears when both formats already existed. When both imports fail,
                // the message holds only the error part.
                if (!bExist_spppm || !bExist_spppd)
                {
                    if (bInsert_spppm || bInsert_spppd)
                    {
                        callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, base.CALLAZA_p_FormName, "CALLAZA_m_MapovacieSubory_01");
                        // %par1% lists the imported names in quotes. For example, if only the
                        // first name M was imported, it becomes "\"M\" " with a trailing space.
                        callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", (bInsert_spppm ? "\"" + spppm + "\"" : "") + " " + (bInsert_spppd ? "\"" + spppd + "\"" : ""));
                    }
                    if(spppm_Error!= "" || spppd_Error != "")
                    {
                        callaza_i_sErrMsg += callaza_i_sErrMsg.Length > 0 ? "\r\n" : "";
                        callaza_i_sErrMsg += CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, base.CALLAZA_p_FormName, "CALLAZA_m_MapovacieSubory_02");
                        // Each failing name appears in quotes with its exception message, and a
                        // line break follows the first name's part when it failed.
                        callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", (spppm_Error != "" ? "\"" + spppm + "\":" + spppm_Error : "") + (spppm_Error != "" ? "\r\n" : "")
                            + (spppd_Error != "" ? "\"" + spppd + "\"" + spppd_Error : ""));
                    }
                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageOK);
                }
            }
            catch (Exception ex)
            {
                // Any outer failure, such as reaching the service, is shown and not rethrown. The
                // press handler therefore still activates its menu afterwards.
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.CALLAZA_p_FormName + ".CALLAZA_m_MapovacieSubory :: " + ex.Message, 1, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
            }

        }
        #endregion "metody"
    }
}
