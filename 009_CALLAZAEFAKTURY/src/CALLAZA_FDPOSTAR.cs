/*
 * Edits one record of the user table CALLAZA_FPOSTAR that belongs to a value picked on a parent
 * CALLAZA_FDEFNAS form. The constructor keeps the parent and loads SELECT number 1 from the form's
 * SQL source. On load, the placeholder callaza_parameter1 in that SELECT is replaced with the
 * parent's combo value and the record is read. If no row comes back, a new one is established and
 * prefilled from the parent. The password item is stored encrypted and shown decrypted while the
 * hidden flag CALLAZA_HSIFR is "Y". Item events mark edited items as changed, and pressing item
 * "1" in update mode encrypts the password again, writes the changed items and reloads the form.
 * Closing deletes a record that was established but never saved.
 */
using CALLAZA.Base;
using CALLAZA.Base.AddOn;
using CALLAZA.Base.FormDataSupply;
using CALLAZA.Base.Grid;
using CALLAZA.Base.Matrix;
using CALLAZA.Base.Record;
using System;
using System.Collections;

namespace CALLAZA.EFAKTURY
{
    public class CALLAZA_FDPOSTAR : CALLAZA.Base.Form.CALLAZA_Form
    {
        //Lokální proměnné
        private CALLAZA_AddOn callaza_i_clsAddOn;                    //třída doplňku - obsahuje property doplňku
        /// <summary>
        /// Set to true by the first FORM_RESIZE event that reaches the before-action FALSE handler,
        /// and never reset in this class.
        /// </summary>
        private bool callaza_i_bResize;                          //proměné pro funkci On Resize
        private bool callaza_i_bThread;
        private System.Collections.Hashtable callaza_i_htResize = new System.Collections.Hashtable();   //Hash tabulka pro funkci On Resize

        /// <summary>
        /// The parent form. It is set only when the parent's runtime type name matches exactly, and
        /// both load routines read its items.
        /// </summary>
        private CALLAZA_FDEFNAS _clsFDEFNAS;
        /// <summary>
        /// Table name shared by record establish, update and delete, and by every additive value,
        /// so all of them act on the same user table.
        /// </summary>
        private string callaza_i_sUserTableName = "CALLAZA_FPOSTAR";
        private string callaza_i_sFormName = "CALLAZA_FDPOSTAR";
        private string callaza_i_sErrMsg = String.Empty;
        /// <summary>
        /// True until CALLAZA_m_LoadForm finishes without throwing.
        /// </summary>
        private bool callaza_i_bLoad = true;
        private string callaza_i_sItemUID = String.Empty;
        /// <summary>
        /// Query text. Its placeholder is replaced in place during load, so the text keeps the
        /// substituted value from then on.
        /// </summary>
        private string callaza_i_sSelectPostar = "";

        /// <summary>
        /// Konstruktor formuláře. 
        /// </summary>
        public CALLAZA_FDPOSTAR(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            // Must be stored before the SELECT is read below, because CALLAZA_p_Bussiness reads
            // through this field and would meet null otherwise.
            callaza_i_clsAddOn = callaza_a_clsAddOn;

            if ((callaza_a_ParentObject != null))
            {
                // Matches on the exact full type name, so a parent of any other type leaves
                // _clsFDEFNAS null.
                string sFullTypeName = this.CALLAZA_p_ParentObject.GetType().FullName;
                switch (sFullTypeName)
                {
                    case "CALLAZA.EFAKTURY.CALLAZA_FDEFNAS":
                        _clsFDEFNAS = (CALLAZA.EFAKTURY.CALLAZA_FDEFNAS)this.CALLAZA_p_ParentObject;
                        break;
                }
            }

            this.callaza_i_sSelectPostar = this.CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(this.CALLAZA_p_SqlSourceFileName, 1);
        }

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return this.callaza_i_clsAddOn; }
        }

        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            // Depends on callaza_i_clsAddOn, so it is usable only after the constructor has stored
            // it.
            get { return this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness; }
        }

        /// <summary>
        /// The form's own data is loaded before the base load handling runs.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            this.CALLAZA_m_LoadForm();
            base.CALLAZA_m_FormLoadEvent();
        }

        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try { if (!callaza_i_bResize) { callaza_i_bResize = true; } } catch { }

            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// Marking the item as changed puts it into CALLAZA_p_ItemsChanged, which the update in
        /// CALLAZA_m_AktualizujPostara writes. A failure is rethrown with the form name as a
        /// prefix.
        /// </summary>
        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if ((pVal.ItemChanged)) { this.CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true; }
            }
            catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_COMBO_SELECT_BeforeActionFALSE:: " + ex.Message); }

            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// Same marking as for combo selection, but a failure here is ignored and the base handler
        /// still runs.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if ((pVal.ItemChanged)) { this.CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true; }
            }
            catch { ; }

            base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// BubbleEvent is forced to true, so the base validate handler always runs.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            if (BubbleEvent)
            {
                base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }

        /// <summary>
        /// Only item "1" in update mode is intercepted. A false result from the save, or any
        /// exception, cancels SAP's own handling of the press. Presses in other modes pass straight
        /// to the base handler.
        /// </summary>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            try
            {
                switch (pVal.ItemUID)
                {
                    case "1":
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {
                            BubbleEvent = this.CALLAZA_m_AktualizujPostara();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                BubbleEvent = false;
                this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            if (BubbleEvent)
            {
                base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }

        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Items whose UID starts with "CALLAZA_H" are marked as changed on every press,
                // even when SAP reports no change.
                if (((pVal.ItemUID.StartsWith("CALLAZA_H")) | (pVal.ItemChanged)))
                {
                    this.CALLAZA_p_Items[pVal.ItemUID].CALLAZA_p_ValueChanged = true;
                }
            }
            catch { ; }

            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            try
            {
                // Closing is blocked while a wait dialog is open. callaza_i_bThread is never set
                // in this file.
                if (this.callaza_i_bThread)
                {
                    //Pokud je otevřeno okno s čekacím dialogem
                    BubbleEvent = false;
                }
            }
            catch { ; }

            if (BubbleEvent)
            {
                base.CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }

        /// <summary>
        /// After closing, a record that was established on load but never saved is deleted by its
        /// primary key so no empty row is left behind. Errors are ignored.
        /// </summary>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if ((this.CALLAZA_p_FormDataProcess.CALLAZA_p_RecordOnlyEstablished))
                {
                    //Záznam zakládán, ale nebyl uložen
                    this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(this.callaza_i_sUserTableName, this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_Value);
                }
            }
            catch { ; }

            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        #region FUNKCE
        /// <summary>
        /// Order matters here: substitute the parameter, read data, create and prefill a missing
        /// record, decrypt the password, then set OK mode.
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            //Inicializace formuláře
            try
            {
                // All six toolbar flags are passed as false.
                this.CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

                //Nejdříve musím aktualizovat vazební parametr pro SELECT
                string sIPU = "";
                // Precondition: the form must be opened with a CALLAZA_FDEFNAS parent, otherwise
                // _clsFDEFNAS is null here and the load throws. The placeholder in the SELECT is
                // replaced only for the two known buttons; for any other value it stays in the
                // query text.
                switch (this._clsFDEFNAS.CALLAZA_p_ItemIP)
                {
                    case "CALLAZA_BIPO":
                        sIPU = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPO"].CALLAZA_p_Value;
                        // The combo value goes into the SQL text as it is. Every occurrence of the
                        // placeholder is replaced.
                        this.callaza_i_sSelectPostar = this.callaza_i_sSelectPostar.Replace("callaza_parameter1", sIPU);
                        break;
                    case "CALLAZA_BIPP":
                        sIPU = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPP"].CALLAZA_p_Value;
                        this.callaza_i_sSelectPostar = this.callaza_i_sSelectPostar.Replace("callaza_parameter1", sIPU);
                        break;
                }

                //Načtení dat formuláře
                this.CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(this.callaza_i_sSelectPostar);

                //Pokud je načítaný záznam nový, tak jej naplním aktuálními hodnotami
                if (this.CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount == 0)
                {
                    // Filled through ref by CALLAZA_m_RecordEstablish with the code of the new
                    // record.
                    string sRecordCode = "";
                    // Cleared so that values left over from an earlier call are not written into
                    // the new record.
                    this.CALLAZA_p_AdditiveValues.Clear();
                    // The code column gets sIPU. It is empty when the parent's button was neither
                    // of the two cases above.
                    this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_KODP", this.callaza_i_sUserTableName, "U_CALLAZA_KODP", sIPU);
                    // New records start with the encryption flag "Y", so a password typed later is
                    // saved encrypted.
                    this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_SIFR", this.callaza_i_sUserTableName, "U_CALLAZA_SIFR", "Y");
                    CALLAZA_RecordResult Result = this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(this.callaza_i_sUserTableName, ref sRecordCode, null, this.CALLAZA_p_AdditiveValues);
                    //Test úspěšnosti zakládání záznamu
                    if ((!Result.CALLAZA_p_IsError))
                    {
                        // The new key has to be set before the refresh so the supply reads back
                        // the row just created. Row 0 is then copied into the items and prefilled
                        // from the parent.
                        this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted = sRecordCode;
                        this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                        this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);
                        this.CALLAZA_m_LoadAktivacia();
                    }
                    else
                    {
                        // Failing to establish the record only shows the error. The load still
                        // goes on to the password step and OK mode.
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(Result.CALLAZA_p_ErrorDescription, 1, "", "", "");
                    }
                }
                else
                {
                    // An existing record is shown from row 0 of the result.
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);
                }

                string sPWD = this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueConverted;
                // The password is decrypted only when the flag is "Y" and the stored text is not
                // empty. An empty password stays empty.
                if (((this.CALLAZA_p_Items["CALLAZA_HSIFR"].CALLAZA_p_ValueConverted == "Y") & (sPWD != "")))
                {
                    this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sPWD);
                }

                if ((!this.CALLAZA_p_SboForm.Selected)) { this.CALLAZA_p_SboForm.Select(); }
                // Runs after all programmatic value changes, so the form opens in OK mode.
                this.CALLAZA_m_ModeOk();
                this.callaza_i_bLoad = false;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Copies the parent combo's value and description into the code and name items.
        /// CALLAZA_ETOK gets "O" for button CALLAZA_BIPO and "P" for CALLAZA_BIPP.
        /// </summary>
        private void CALLAZA_m_LoadAktivacia()
        {
            //Aktivace spuštění editace dat POŠTÁŘ
            try
            {
                switch (this._clsFDEFNAS.CALLAZA_p_ItemIP)
                {
                    case "CALLAZA_BIPO":
                        this.CALLAZA_p_Items["CALLAZA_EKODP"].CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPO"].CALLAZA_p_Value;
                        this.CALLAZA_p_Items["CALLAZA_ENAZP"].CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPO"].CALLAZA_p_ComboDescription;
                        this.CALLAZA_p_Items["CALLAZA_ETOK"].CALLAZA_p_Value = "O";
                        break;

                    case "CALLAZA_BIPP":
                        this.CALLAZA_p_Items["CALLAZA_EKODP"].CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPP"].CALLAZA_p_Value;
                        this.CALLAZA_p_Items["CALLAZA_ENAZP"].CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPP"].CALLAZA_p_ComboDescription;
                        this.CALLAZA_p_Items["CALLAZA_ETOK"].CALLAZA_p_Value = "P";
                        break;
                }

                // When both parent combos hold the same value, "A" overrides the letter set above.
                // For example, pressing CALLAZA_BIPO with equal combos still ends with "A".
                if (this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPO"].CALLAZA_p_Value == this._clsFDEFNAS.CALLAZA_p_Items["CALLAZA_CIPP"].CALLAZA_p_Value)
                {
                    this.CALLAZA_p_Items["CALLAZA_ETOK"].CALLAZA_p_Value = "A";
                }
            }
            catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_LoadAktivacia :: " + ex.Message); }
        }

        /// <summary>
        /// Returns true only when the mandatory items are filled and the update reports no error.
        /// Otherwise it shows a message and returns false, which cancels the press.
        /// </summary>
        private bool CALLAZA_m_AktualizujPostara()
        {
            //Ukládám záznam
            bool Processed = false;
            try
            {
                string sErrDesc = "";
                if (this.CALLAZA_p_FormDataProcess.CALLAZA_m_TestMandatoryItems(out sErrDesc))
                {
                    // Cleared so that only the password value set below goes in as an additive
                    // value.
                    this.CALLAZA_p_AdditiveValues.Clear();
                    string sPWD = this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueConverted;
                    if (((this.CALLAZA_p_Items["CALLAZA_HSIFR"].CALLAZA_p_ValueConverted == "Y") & (sPWD != "")))
                    {
                        // The limit is the length of user data source S_CALLAZA_PWD, checked
                        // against the encrypted text. For example, with a limit of 50 and
                        // ciphertext of 64 characters the password is not added. Its changed flag
                        // is cleared so the plain text is not written through the changed items,
                        // and the message shows 50. The update still runs for the other changed
                        // items.
                        int iMax = this.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_PWD").Length;
                        sPWD = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sPWD);
                        if ((sPWD.Length <= iMax))
                        {
                            this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", this.callaza_i_sUserTableName, "U_CALLAZA_PWD", sPWD);
                        }
                        else
                        {
                            this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueChanged = false;
                            this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, this.CALLAZA_p_FormName, "CALLAZA_m_AktualizujPostara_01");
                            this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg.Replace("%par1%", iMax.ToString()), 1, "", "", "");
                        }
                    }
                    else
                    {
                        // When the flag is not "Y", or the password is empty, the value is added
                        // exactly as entered.
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", this.callaza_i_sUserTableName, "U_CALLAZA_PWD", sPWD);
                    }

                    // Writes the changed items plus the additive values to the row identified by
                    // the primary key.
                    CALLAZA_RecordResult Result = this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(this.callaza_i_sUserTableName, this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted, this.CALLAZA_p_ItemsChanged, this.CALLAZA_p_AdditiveValues);
                    //Test úspěšnosti aktualizace záznamu
                    Processed = !Result.CALLAZA_p_IsError;
                    if (!Processed) { this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(Result.CALLAZA_p_ErrorDescription, 1, "", "", ""); }

                    //Aktualizuji hodnoty
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                    // Reloads whether or not the update succeeded, so the form shows what is
                    // stored. The password is then decrypted again, because the supply returns it
                    // encrypted.
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);
                    sPWD = this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueConverted;
                    if (((this.CALLAZA_p_Items["CALLAZA_HSIFR"].CALLAZA_p_ValueConverted == "Y") & (sPWD != "")))
                    {
                        this.CALLAZA_p_Items["CALLAZA_EPWD"].CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sPWD);
                    }
                }
                else
                {
                    //Není vyplněno povinné pole
                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sErrDesc, 1, "", "", "");
                }
            }
            catch (Exception ex) { throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_AktualizujPostara :: " + ex.Message); }
            // Stays false when the mandatory test fails.
            return Processed;
        }
        #endregion //FUNKCE
    }
}
