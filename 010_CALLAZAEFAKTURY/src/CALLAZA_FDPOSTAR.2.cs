/*
 * Edits the access data of one delivery provider, stored in user table CALLAZA_FPOSTAR, for the
 * provider chosen on the parent CALLAZA_FDEFNAS form. The constructor reads a select that still
 * holds a placeholder. On form load, CALLAZA_m_LoadForm fills in the provider code, runs the
 * select, and creates and prefills a row when none exists. It then decrypts the stored password
 * for display. The item event handlers flag changed items, and a press of button 1 in update mode
 * saves them through CALLAZA_m_AktualizujPostara, which encrypts the password again before the
 * update. Closing is refused while callaza_i_bThread is set, and a record that is still only
 * established is deleted on close.
 */
using System;

namespace CALLAZA.EFAKTURY
{
    public partial class CALLAZA_FDPOSTAR : CALLAZA.Base.Form.CALLAZA_Form
    {
        #region CALLAZA_p_AddOn
        /// <summary>
        /// Returns the add-on the constructor stores in callaza_i_clsAddOn; message boxes and the
        /// business object are reached through it.
        /// </summary>
        public CALLAZA.EFAKTURY.CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return this.callaza_i_clsAddOn; }
        } // CALLAZA_p_AddOn
        #endregion

        #region CALLAZA_p_Bussiness
        /// <summary>
        /// Goes through CALLAZA_p_AddOn, so it works only after the constructor has assigned
        /// callaza_i_clsAddOn, as the last constructor step relies on.
        /// </summary>
        public CALLAZA.EFAKTURY.CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness; }
        } // CALLAZA_p_Bussiness
        #endregion

        #region Constructor
        /// <summary>
        /// Form for the access data of the chosen delivery provider, kept in user table
        /// CALLAZA_FPOSTAR. Only a parent whose full type name is CALLAZA.EFAKTURY.CALLAZA_FDEFNAS
        /// is kept in _clsFDEFNAS, and the load steps read the chosen provider from it, so they
        /// depend on that parent.
        /// </summary>
        public CALLAZA_FDPOSTAR(CALLAZA.EFAKTURY.CALLAZA_AddOn callaza_a_clsAddOn,
                            string callaza_a_sFormName,
                            object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            // Every record call in this form (establish, update, delete, additive values) uses
            // this table name.
            this.callaza_i_sUserTableName = "CALLAZA_FPOSTAR";
            this.callaza_i_sFormName = "CALLAZA_FDPOSTAR";
            callaza_i_sErrMsg = string.Empty;
            this.callaza_i_htResize = new System.Collections.Hashtable();
            // Stays true until CALLAZA_m_LoadForm has finished without an exception.
            this.callaza_i_bLoad = true;
            this.callaza_i_sItemUID = string.Empty;
          
            this.callaza_i_sSelectPostar = "";
            this.callaza_i_clsAddOn = callaza_a_clsAddOn;

            if (callaza_a_ParentObject != null &&
                this.CALLAZA_p_ParentObject.GetType().FullName == "CALLAZA.EFAKTURY.CALLAZA_FDEFNAS")
            {
                this._clsFDEFNAS = (CALLAZA.EFAKTURY.CALLAZA_FDEFNAS)this.CALLAZA_p_ParentObject;
            }
            // The query still holds the placeholder callaza_parameter1 here. CALLAZA_m_LoadForm
            // replaces it once the provider code is known.
            this.callaza_i_sSelectPostar = this.CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(this.CALLAZA_p_SqlSourceFileName, 1);
        } // Constructor
        #endregion

        #region CALLAZA_m_FormLoadEvent
        /// <summary>
        /// The data is loaded before the base load handling. If CALLAZA_m_LoadForm throws, the base
        /// handler is not reached.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            
            this.CALLAZA_m_LoadForm();
            base.CALLAZA_m_FormLoadEvent();
        } // CALLAZA_m_FormLoadEvent
        #endregion

        #region CALLAZA_m_FORM_RESIZE_BeforeActionFALSE
        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(
            ref SAPbouiCOM.ItemEvent pVal,
            out bool BubbleEvent)
        {
            try
            {
                // Only ever set to true here; this handler does not reset it, and any exception is
                // ignored before the base handler runs.
                if (this.callaza_i_bResize == false)
                {
                    this.callaza_i_bResize = true;
                }
            }
            catch { }
            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        } // CALLAZA_m_FORM_RESIZE_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_COMBO_SELECT_BeforeActionFALSE
        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if (pVal.ItemChanged)
                {
                    // Marks the item as changed. CALLAZA_m_AktualizujPostara passes the changed
                    // items to the record update.
                    this.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }
            }
            catch (Exception e)
            {
                // Prefixes the form and method name to the error; the base handler is then skipped
                // because the exception leaves the method.
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_COMBO_SELECT_BeforeActionFALSE:: " + e.Message);
            }
            
            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE (ref pVal, out BubbleEvent);
        } // CALLAZA_m_COMBO_SELECT_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_VALIDATE_BeforeActionFALSE
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Same change flag as for combos; an exception, such as a UID not found in
                // CALLAZA_p_Items, is ignored.
                if (pVal.ItemChanged)
                {
                    this.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }
            }
            catch { }

            base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        } // CALLAZA_m_VALIDATE_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_VALIDATE_BeforeActionTRUE
        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            // Nothing is checked here, so the event always reaches the base handler.
            BubbleEvent = true;

            if (BubbleEvent)
            {
                base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        } // CALLAZA_m_VALIDATE_BeforeActionTRUE
        #endregion

        #region CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                // Only the button with UID 1 in update mode saves; in OK or other modes the press
                // goes straight to the base handler.
                if (pVal.ItemUID == "1" &&
                    pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                {
                    // A false result cancels the press, so the form stays in update mode with the
                    // entered values and the base handler is skipped.
                    BubbleEvent = CALLAZA_m_AktualizujPostara();
                }
            }
            catch { BubbleEvent = false; }

            if (BubbleEvent)
            {
                base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        } // CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE
        #endregion

        #region CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Items whose UID starts with CALLAZA_H are flagged as changed on every press,
                // even when SAP reports no change.
                if (pVal.ItemUID.StartsWith("CALLAZA_H") || pVal.ItemChanged)
                {
                    // Any exception, such as an unknown UID, is ignored and the base handler still
                    // runs.
                    this.CALLAZA_p_Items.Item(pVal.ItemUID).CALLAZA_p_ValueChanged = true;
                }
            }
            catch { }

            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        } // CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_FORM_CLOSE_BeforeActionTRUE
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                // The form cannot be closed while callaza_i_bThread is set.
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
        } // CALLAZA_m_FORM_CLOSE_BeforeActionTRUE
        #endregion

        #region CALLAZA_m_FORM_CLOSE_BeforeActionFALSE
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE (ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // A record created by CALLAZA_m_LoadForm that is still flagged as only established
                // is deleted again on close.
                if (this.CALLAZA_p_FormDataProcess.CALLAZA_p_RecordOnlyEstablished)
                {
                    // The primary key item's value identifies the row to delete.
                    this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordDelete(this.callaza_i_sUserTableName, this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_Value);
                }
            }
            catch { }
            
            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        } // CALLAZA_m_FORM_CLOSE_BeforeActionFALSE
        #endregion

        #region CALLAZA_m_LoadForm
        /// <summary>
        /// Stiahnutie dat
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            try
            {
                // All six toolbar flags are switched off before any data is read.
                this.CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
                string sKOD = "";

                // The provider code comes from the parent combo that matches the pressed parent
                // button: CALLAZA_CIPO for sending documents, CALLAZA_CIPP for receiving them. Any
                // other value leaves sKOD empty and the placeholder in the query unreplaced.
                switch (((CALLAZA_FDEFNAS)this._clsFDEFNAS).CALLAZA_p_ItemIP)
                {
                    case "CALLAZA_BIPO": //odosielanie dokladov
                        sKOD = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value;
                        // Single quotes are doubled so the code stays inside the SQL string
                        // literal, e.g. O'K becomes O''K while AB is unchanged; a null code
                        // becomes an empty string.
                        this.callaza_i_sSelectPostar = this.callaza_i_sSelectPostar.Replace("callaza_parameter1", (sKOD ?? "").Replace("'", "''"));
                        break;
                    case "CALLAZA_BIPP": //preberanie dokladov
                        sKOD = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value;
                        this.callaza_i_sSelectPostar = this.callaza_i_sSelectPostar.Replace("callaza_parameter1", (sKOD ?? "").Replace("'", "''"));
                        break;
                }
                // The row count of this result decides below whether a new record is needed.
                this.CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(this.callaza_i_sSelectPostar);

                // When there is no row for this provider yet, a new record is created with the
                // provider code and CALLAZA_SIFR set to "Y". New entries therefore start with
                // encryption on.
                if (this.CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount == 0)
                {
                    string sNewCode = "";
                    // Cleared so that no values left over from an earlier call go into the new
                    // record.
                    this.CALLAZA_p_AdditiveValues.Clear();

                    this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_KODP", this.callaza_i_sUserTableName, "U_CALLAZA_KODP", sKOD);
                    this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("S_CALLAZA_SIFR", this.callaza_i_sUserTableName, "U_CALLAZA_SIFR", "Y");
                    
                    // sNewCode is passed by reference and receives the key of the new row; no
                    // changed items are passed, only the two additive values.
                    CALLAZA.Base.Record.CALLAZA_RecordResult clsRecordResult = this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordEstablish(this.callaza_i_sUserTableName, ref sNewCode, null, this.CALLAZA_p_AdditiveValues);
                    if (!clsRecordResult.CALLAZA_p_IsError)
                    {
                        // The new key goes into the primary key item before the refresh, so the
                        // refreshed supply and row 0 refer to the new record.
                        this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted = sNewCode;
                        this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                        this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);

                        // Provider code, name and type are filled from the parent only for a newly
                        // created record; an existing row keeps its stored values.
                        this.CALLAZA_m_LoadAktivacia();
                    }
                    else
                    {
                        // On failure the error is shown and loading continues with the fields left
                        // as they are.
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(clsRecordResult.CALLAZA_p_ErrorDescription, 1);
                    }
                }
                else
                {
                    // Only row 0 is shown when the select returns rows.
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);
                }

                
                // Decryption must come after the items are refreshed, because the refresh puts the
                // stored ciphertext into the field. It runs only when CALLAZA_HSIFR is "Y" and the
                // field is not empty. Otherwise the value is shown as stored.
                string sPWD = this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;
                if (this.CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y" && sPWD != "")
                {
                    this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sPWD);
                }

                if (!this.CALLAZA_p_SboForm.Selected)
                {
                    this.CALLAZA_p_SboForm.Select(); //necessary to enable all toolbar buttons
                }

                // After this the form is in OK mode, so later edits put it into update mode, which
                // is the mode the save on button 1 checks for.
                this.CALLAZA_m_ModeOk();
                // This flag is cleared only when the whole load succeeded. An exception leaves
                // callaza_i_bLoad true.
                this.callaza_i_bLoad = false;
            }
            catch (Exception e)
            {
                // The exception reaches CALLAZA_m_FormLoadEvent, and the base load handling does
                // not run.
                throw e;
            }
        } // CALLAZA_m_LoadForm
        #endregion

        #region CALLAZA_m_LoadAktivacia
        /// <summary>
        /// ZOBRAZENIE DAT NA AKTIVACIU
        /// </summary>
        private void CALLAZA_m_LoadAktivacia()
        {
            try
            {
                // CALLAZA_ETOK records which parent button was pressed: O for CALLAZA_BIPO, P for
                // CALLAZA_BIPP; any other value leaves all three fields untouched.
                switch (((CALLAZA_FDEFNAS)this._clsFDEFNAS).CALLAZA_p_ItemIP)
                {
                    case "CALLAZA_BIPO": //odosielanie dokladov
                        this.CALLAZA_p_Items.Item("CALLAZA_EKODP").CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value;
                        this.CALLAZA_p_Items.Item("CALLAZA_ENAZP").CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_ComboDescription;
                        this.CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value  = "O";
                        break;
                    case "CALLAZA_BIPP": //preberanie dokladov
                        this.CALLAZA_p_Items.Item("CALLAZA_EKODP").CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value;
                        this.CALLAZA_p_Items.Item("CALLAZA_ENAZP").CALLAZA_p_Value = this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_ComboDescription;
                        this.CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value  = "P";
                        break;
                }

                // When both parent combos hold the same code, the type becomes A whatever button
                // was pressed. For example, CIPO X1 and CIPP X1 give A. Two empty combos also
                // match and give A.
                if (this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPO").CALLAZA_p_Value ==
                    this._clsFDEFNAS.CALLAZA_p_Items.Item("CALLAZA_CIPP").CALLAZA_p_Value)
                {
                    this.CALLAZA_p_Items.Item("CALLAZA_ETOK").CALLAZA_p_Value = "A";
                }
            }
            catch (Exception e)
            {
                // The method and form name are prefixed, and CALLAZA_m_LoadForm rethrows the
                // result.
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_LoadAktivacia :: " + e.Message);
            }
        } // CALLAZA_m_LoadAktivacia
        #endregion

        #region CALLAZA_m_AktualizujPostara
        /// <summary>
        /// Saves the edited values and returns true only when the record update reports no error; a
        /// false result makes the press handler cancel the button press.
        /// </summary>
        private bool CALLAZA_m_AktualizujPostara()
        {
            bool  bCALLAZA_m_AktualizujPostara = false;
            
            try
            {
                string sErrMsg = "";

                // On failure sErrMsg holds the text shown at the end of this method, and nothing
                // is written.
                if (this.CALLAZA_p_FormDataProcess.CALLAZA_m_TestMandatoryItems(ref sErrMsg))
                {
                    // Starts empty so that only the password value below is sent as an additive
                    // value.
                    this.CALLAZA_p_AdditiveValues.Clear();

                    string sPWD = this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;
                    if (this.CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y" &&
                        sPWD != "")
                    {
                        // The stored value is the ciphertext, so its length is checked against the
                        // length of data source S_CALLAZA_PWD, not the length of the typed
                        // password.
                        int iNewLenght = this.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_PWD").Length;
                        sPWD = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_EncryptDataG("G", sPWD);
                        // Example: a data source length of 100 and a ciphertext of 120 characters
                        // skips the password, and the message shows 100.
                        if (sPWD.Length <= iNewLenght)
                        {
                            this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", this.callaza_i_sUserTableName, "U_CALLAZA_PWD", sPWD);
                        }
                        else
                        {
                            // If the ciphertext is too long, no U_CALLAZA_PWD value is added and
                            // the password field is flagged unchanged before the update below. The
                            // message reports the limit through %par1%.
                            this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueChanged = false;
                            this.callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode,
                                                                                  this.CALLAZA_p_FormName,
                                                                                  "CALLAZA_m_AktualizujPostara_01");
                            this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg.Replace("%par1%", iNewLenght.ToString()), 1);
                        }
                    }
                    else
                    {
                        // Without encryption, or with an empty field, the value is stored exactly
                        // as typed, including an empty string.
                        this.CALLAZA_p_AdditiveValues.CALLAZA_m_Add("CALLAZA_PWD", this.callaza_i_sUserTableName, "U_CALLAZA_PWD", sPWD);
                    }

                    // The update writes the items flagged by the event handlers plus the additive
                    // password value.
                    CALLAZA.Base.Record.CALLAZA_RecordResult clsRecordResult = this.CALLAZA_p_FormDataProcess.CALLAZA_m_RecordUpdate(this.callaza_i_sUserTableName,
                                                                                                            this.CALLAZA_p_PrimaryKeyItem.CALLAZA_p_ValueConverted,
                                                                                                            this.CALLAZA_p_ItemsChanged,
                                                                                                            this.CALLAZA_p_AdditiveValues);

                    // The result is taken from the record result alone. A password that was too
                    // long does not make it false.
                    bCALLAZA_m_AktualizujPostara = !clsRecordResult.CALLAZA_p_IsError;
                    if (!bCALLAZA_m_AktualizujPostara)
                    {
                        this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(clsRecordResult.CALLAZA_p_ErrorDescription, 1);
                    }

                    // The reload runs whether or not the update failed, so the fields show what is
                    // stored in the table.
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshDataSupply();
                    this.CALLAZA_p_FormDataSupply.CALLAZA_m_RefreshItemsValues(0);

                    // The reload puts the stored ciphertext back into the field, so it is
                    // decrypted again for display under the same rule as on load.
                    sPWD = this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted;
                    if (this.CALLAZA_p_Items.Item("CALLAZA_HSIFR").CALLAZA_p_ValueConverted == "Y" && sPWD != "")
                    {
                        this.CALLAZA_p_Items.Item("CALLAZA_EPWD").CALLAZA_p_ValueConverted = this.CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("G", sPWD);
                    }
                }
                else
                {
                    bCALLAZA_m_AktualizujPostara = false;
                    // The mandatory-item message is shown and the method returns false.
                    this.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(sErrMsg, 1);
                }
            }
            catch (Exception e)
            {
                // The press handler catches this and cancels the press.
                throw new Exception(this.CALLAZA_p_FormName + ".CALLAZA_m_AktualizujPostara :: " + e.Message);
            }
            
            return bCALLAZA_m_AktualizujPostara;
        } // CALLAZA_m_AktualizujPostara
        #endregion
    }
}
