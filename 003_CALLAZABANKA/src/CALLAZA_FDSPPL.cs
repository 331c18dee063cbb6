/*
 * Shows and saves the bank payment export settings for one payment method: the export format,
 * output folder, file extension, customer prefix and one optional format-specific checkbox. The
 * constructor takes the payment method and bank from a CALLAZA_SAPFORM parent and loads four SQL
 * templates. On form load, template 1 fills the items, template 3 gives the per-format option
 * descriptions, and template 91 lists the formats offered for the bank. Changing the format combo
 * shows or hides the checkbox through CALLAZA_m_HandleItem. Pressing item "1" in update mode
 * writes every value through template 2, and the folder button opens a folder dialog on a separate
 * STA thread.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Threading;

using CALLAZA.Base;
using CALLAZA.Base.Form;

using SAPbouiCOM;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Form :: Výstup platieb do banky :: Nastavenia
    /// </summary>
    public partial class CALLAZA_FDSPPL : CALLAZA_Form
    {
        #region :: CONSTRUCTOR ::

        /// <summary>
        /// Reads the payment method, bank code and bank name from the parent's parameters only when
        /// the parent is a CALLAZA_SAPFORM. With any other parent all three stay empty. The
        /// settings query then runs for an empty code, and the bank format list is not filled.
        /// </summary>
        public CALLAZA_FDSPPL(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, Object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_sFormName = "CALLAZA_FDSPPL";
            callaza_i_sErrMsg = string.Empty;

            // Stays empty until the first resize event, which stores the item offsets; every later
            // resize reads them back by key.
            callaza_i_htResize = new Hashtable();

            callaza_i_sPayMethCod = "";
            callaza_i_sBankCode = "";
            callaza_i_sBankName = "";

            callaza_i_sSelectOPYM = "";
            callaza_i_sSelectUpdateOPYM = "";
            callaza_i_sSelectVV_FormCodeO = "";
            callaza_i_SelectPopisySpecif = "";

            callaza_i_clsAddOn = callaza_a_clsAddOn;

            // The parent type is matched by its full name string, so a class derived from
            // CALLAZA_SAPFORM does not match.
            if ((callaza_a_ParentObject != null) && (CALLAZA_p_ParentObject.GetType().FullName == "CALLAZA.BANKA.CALLAZA_SAPFORM"))
            {
                callaza_i_clsSAPFORM = (CALLAZA_SAPFORM)CALLAZA_p_ParentObject;

                callaza_i_sPayMethCod = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["PayMethCod"].ToString();
                callaza_i_sBankCode = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["BankCode"].ToString();
                callaza_i_sBankName = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["BankName"].ToString();
            }

            // XML_FDSPPL
            callaza_i_sSelectOPYM = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
            // CALLAZA_m_UpdateOPYM replaces named placeholders in this template. Any placeholder
            // the template lacks is left as it is, because Replace changes nothing then.
            callaza_i_sSelectUpdateOPYM = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 2);

            // XML_FDSPVY
            callaza_i_sSelectVV_FormCodeO = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 91);

            // XML_AddOn
            callaza_i_SelectPopisySpecif = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 3);
        }

        #endregion


        #region :: PROPERTIES ::

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return callaza_i_clsAddOn; }
        }

        /// <summary>
        /// Not cached: the business object is read through the add-on on each access.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; }
        }

        #endregion


        #region :: EVENT HANDLING ::

        /// <summary>
        /// The items must be filled before the base initialization runs its full form resize, which
        /// first records and then applies the item offsets.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            // Loading form items etc...
            CALLAZA_m_LoadForm();

            // Begin Initialization (total Form Resize)
            base.CALLAZA_m_FormLoadEvent();
        }

        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // The first resize event only records each item's distance from the bottom and
                // right edges. Every later event sets the items again from those distances, so
                // they keep their place against the edges.
                if (callaza_i_bResize)
                {
                    // zmena rozmeru foruma samotnou aplikaciou SAP

                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_LOut_T"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left = (int)callaza_i_htResize["CALLAZA_LOut_L"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width = (int)callaza_i_htResize["CALLAZA_LOut_W"];

                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_BOut_T"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left = CALLAZA_p_SboForm.ClientWidth - (int)callaza_i_htResize["CALLAZA_BOut_L"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Width = (int)callaza_i_htResize["CALLAZA_BOut_W"];

                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_EOut_T"];
                    // CALLAZA_EOut is stretched between the right edge of CALLAZA_LOut and the
                    // left edge of CALLAZA_BOut. Example: LOut Left 10 and Width 100, with BOut
                    // Left 670, gives EOut Left 110 and Width 670 - 10 - 100 = 560.
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Left = CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left + CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width;
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Width = CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width;
                }
                else
                {
                    // Offsets are stored as distances from the bottom (ClientHeight - Top) and,
                    // for BOut, from the right (ClientWidth - Left). Example: ClientWidth 500 with
                    // BOut.Left 470 stores 30, so after a resize to 700 BOut.Left becomes 670.
                    callaza_i_htResize.Add("CALLAZA_LOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Top);
                    callaza_i_htResize.Add("CALLAZA_LOut_L", CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left);
                    callaza_i_htResize.Add("CALLAZA_LOut_W", CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width);
                    callaza_i_htResize.Add("CALLAZA_EOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Top);
                    callaza_i_htResize.Add("CALLAZA_BOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Top);
                    callaza_i_htResize.Add("CALLAZA_BOut_L", CALLAZA_p_SboForm.ClientWidth - CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left);
                    callaza_i_htResize.Add("CALLAZA_BOut_W", CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Width);

                    // Set only after all seven keys are added, so later resize events take the
                    // repositioning branch.
                    callaza_i_bResize = true;
                }
            }
            catch
            {   // ak sa neda zmenit velkost formano, nech formular funguje dalej bez problemov
            }

            // The base handler runs whether or not the repositioning threw, and it sets
            // BubbleEvent.
            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        protected override void CALLAZA_m_CLICK_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                switch (pVal.ItemUID)
                {
                    // Only starts the folder dialog thread and returns at once; the chosen folder
                    // arrives later in CALLAZA_EOut from that thread.
                    case "CALLAZA_BOut":
                        CALLAZA_m_GetFolder();
                        break;
                    
                    case "1":
                        // Values are written only in update mode, which means something was
                        // changed; in any other mode nothing is saved here and the base handler
                        // still runs.
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {   // uloz zmeny
                            // CALLAZA_m_UpdateOPYM also returns false without its own message when
                            // a required field is empty or the prefix holds a forbidden character.
                            // This generic message covers those cases too.
                            if (!CALLAZA_m_UpdateOPYM())
                            {
                                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE_01");    // Chyba zápisu hodnôt do tabuliek SAP.
                                CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                            }
                        }
                        break;

                    case "2":
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {
                            // The first button (OK) returns 1 and closes the form, dropping
                            // unsaved changes; any other answer leaves it open.
                            if (CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_Bussiness.CALLAZA_p_MessageContinue, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageOK, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel) == 1)
                            {   // zatvor formular
                                CALLAZA_p_SboForm.Close();
                            }
                        }
                        break;
                }
            }
            catch
            {
            }

            base.CALLAZA_m_CLICK_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// Closing is refused while callaza_i_bThread is true, because the folder dialog thread
        /// still writes into this form. That thread clears the flag in its finally block.
        /// </summary>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                if (callaza_i_bThread)
                {   // CALLAZA_FDSPPL sa zatvara ešte predtým ako skončil GetFolder (Thread)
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

        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Only the format combo is handled, because only the format decides whether the
                // specific-option checkbox is shown.
                if (pVal.ItemUID == "CALLAZA_CFrmOu")
                {
                    CALLAZA_m_HandleItem(pVal.ItemUID);
                }
            }
            catch (Exception ex)
            {
                // Errors from CALLAZA_m_HandleItem arrive already prefixed with the form name.
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }

            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        #endregion


        #region :: PRIVATE/INTERNAL FUNCTIONS ::

        /// <summary>
        /// The settings row is loaded first, then the option descriptions, then the format is set
        /// and handled, then the bank's format list is filled. Any exception stops the remaining
        /// steps and is shown as a message.
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            try
            {
                // toolbar + nastav mod form
                CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

                // zobraz nastavenia
                string tl_sSqlCode = callaza_i_sSelectOPYM.Replace("callaza_parameter", CALLAZA_m_SqlText(callaza_i_sPayMethCod));
                // Loads the rows for the payment method and moves to the first, so the bound items
                // show that row's values.
                CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(tl_sSqlCode);
                CALLAZA_p_FormDataSupply.CALLAZA_m_MoveFirst();

                // The option descriptions are loaded even without a settings row, as
                // CALLAZA_m_HandleItem reads them whenever a format is picked. Replace is applied
                // to the field itself, so the language code is substituted on the first call.
                callaza_i_SelectPopisySpecif = callaza_i_SelectPopisySpecif.Replace("callaza_parameterJAZ", CALLAZA_Lang.CALLAZA_p_MessagesLng);
                callaza_i_dtPopisySpecif = CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_i_SelectPopisySpecif);

                // The stored format is loaded only when a settings row exists.
                if (CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount > 0)
                {
                    // CALLAZA_EStr holds the stored format code; an empty value leaves the combo
                    // as it is.
                    string tl_sExportFormat = CALLAZA_p_Items.Item("CALLAZA_EStr").CALLAZA_p_ValueConverted;
                    if (tl_sExportFormat != "")
                    {
                        CALLAZA_p_Items.Item("CALLAZA_CFrmOu").CALLAZA_p_ValueConverted = tl_sExportFormat;
                    }

                    // Runs even when no stored format exists, so the checkbox's visibility always
                    // matches the current combo value.
                    CALLAZA_m_HandleItem("CALLAZA_CFrmOu");
                }

                // nastav a zobraz zoznam formatov urcenych pre banku
                if (callaza_i_sBankCode != "")
                {
                    // The bank code is escaped like every other value placed into a literal.
                    tl_sSqlCode = callaza_i_sSelectVV_FormCodeO.Replace("callaza_parameter", CALLAZA_m_SqlText(callaza_i_sBankCode));
                    CALLAZA_m_SetItemValidValuesDB((ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CFrmOu").Specific, tl_sSqlCode, false);
                    // The bank name is only shown; it does not take part in any query.
                    CALLAZA_p_Items.Item("CALLAZA_EBank").CALLAZA_p_ValueConverted = callaza_i_sBankName;
                }


                if (!CALLAZA_p_SboForm.Selected)
                {
                    CALLAZA_p_SboForm.Select();
                }

                // Called last, after every value above has been written into the items.
                CALLAZA_m_ModeOk();
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
        }

        /// <summary>
        /// Otvorenie dialogového okna FolderBrowserDialog (STA-thread)
        /// </summary>
        private void CALLAZA_m_GetFolder()
        {
            try
            {
                // The folder dialog is opened on its own thread because this STA apartment state
                // is required by the Windows shell folder dialog.
                Thread callaza_a_StaTh = new Thread(CALLAZA_m_ThreadGetFolder);
                callaza_a_StaTh.SetApartmentState(ApartmentState.STA);      // default value is MTA (!)
                callaza_a_StaTh.Start();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Otvorenie dialogového okna FolderBrowserDialog (thread procedure)
        /// </summary>
        private void CALLAZA_m_ThreadGetFolder()
        {
            try
            {
                // Writes the shared callaza_i_sErrMsg field, which the UI thread's handlers also
                // use for their messages.
                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_01");    // Vyberte priečinok metódy výstupu do systému BANKA 
                // The dialog starts at the Desktop, shows the localized title and is owned by this
                // SAP form.
                string callaza_a_Folder = CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, callaza_i_sErrMsg, CALLAZA_p_SboForm);

                // Directory.Exists also returns false for a null or empty path, so an empty result
                // shows the message and leaves CALLAZA_EOut unchanged.
                if (!Directory.Exists(callaza_a_Folder))
                {
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_02");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                }
                else
                {
                    // The value is written from this worker thread into the form item through the
                    // business helper.
                    CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(CALLAZA_p_SboForm, "CALLAZA_EOut", callaza_a_Folder);
                }
            }
            catch (Exception ex)
            {
                // Errors on this thread cannot reach the form's handlers, so they are shown here
                // with the form name prefixed.
                CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_FormName + ".CALLAZA_m_ThreadGetFolder :: " + ex.Message, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel);
            }
            finally
            {
                // Runs on success, on error and after the message, so the close check never stays
                // blocked by this thread.
                callaza_i_bThread = false;
            }
        }

        /// <summary>
        /// Modifikácia DB
        /// </summary>
        private bool CALLAZA_m_UpdateOPYM()
        {
            // The checks run in order, and each one runs only while every earlier one passed; the
            // first failure skips the rest and the SQL is never run.
            bool callaza_a_bResult = true;

            try
            {
                string tl_sStrExpr = "";

                // The payment method code is substituted first. The other placeholders are of the
                // form "callaza_parameter(...)", so this Replace does not touch them.
                string tl_sSelectUpdateOPYM = callaza_i_sSelectUpdateOPYM.Replace("callaza_parameter1", CALLAZA_m_SqlText(callaza_i_sPayMethCod));

                if (callaza_a_bResult)
                {
                    // A format must be chosen; it is kept in tl_sStrExpr and substituted last,
                    // into the BStr column.
                    tl_sStrExpr = CALLAZA_p_Items.Item("CALLAZA_CFrmOu").CALLAZA_p_ValueConverted;
                    if (tl_sStrExpr == "")
                    {
                        callaza_a_bResult = false;
                    }
                }

                if (callaza_a_bResult)
                {
                    // The output folder is required, but it is not checked here for whether it
                    // exists.
                    string tl_sDir = CALLAZA_p_Items.Item("CALLAZA_EOut").CALLAZA_p_ValueConverted;
                    if (tl_sDir != "")
                    {
                        tl_sSelectUpdateOPYM = tl_sSelectUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BOut)", CALLAZA_m_SqlText(tl_sDir));
                    }
                    else
                    {
                        callaza_a_bResult = false;
                    }
                }

                if (callaza_a_bResult)
                {
                    // The file extension is required, and it is written as typed, with apostrophes
                    // doubled.
                    string tl_sExt = CALLAZA_p_Items.Item("CALLAZA_EExt").CALLAZA_p_ValueConverted;     // pripona
                    if (tl_sExt != "")
                    {
                        tl_sSelectUpdateOPYM = tl_sSelectUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BExt)", CALLAZA_m_SqlText(tl_sExt));
                    }
                    else
                    {
                        callaza_a_bResult = false;
                    }
                }

                if (callaza_a_bResult)
                {
                    // The prefix is optional: an empty prefix passes and is written as an empty
                    // literal.
                    string tl_sPref = CALLAZA_p_Items.Item("CALLAZA_EPref").CALLAZA_p_ValueConverted;   // prefix zakaznika
                    bool tl_bOk = true;

                    if (tl_sPref != "")
                    {
                        #region kontrola znakov prefixu
                        // do adresy nemozu byt zadane tieto znaky
                        string[] tl_sItemAddrs = { @"<", @">", @":", "\"", "/", @"\", "|", "?", "*" };

                        // kontrola zadaneho prefixu
                        for (int ix = 0; ix < tl_sItemAddrs.Length; ix++)
                        {
                            // Example: the prefix "AB/1" contains "/", so the save stops and
                            // nothing is written.
                            if (tl_sPref.Contains(tl_sItemAddrs[ix]))
                            {   // zadany retazec obsahuje znak, ktory nema byt v adrese
                                tl_bOk = false;
                                break;
                            }
                        }
                        #endregion
                    }

                    if (tl_bOk)
                    {
                        tl_sSelectUpdateOPYM = tl_sSelectUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BPref)", CALLAZA_m_SqlText(tl_sPref));
                    }
                    else
                    {
                        callaza_a_bResult = false;
                    }
                }


                if (callaza_a_bResult)
                {
                    // The checkbox is written even when hidden. CALLAZA_m_HandleItem sets it to
                    // "N" whenever it hides it.
                    string callaza_a_sSpecif = CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_ValueConverted;
                    // A checkbox value is stored as "Y" or "N", and the form writes whichever is
                    // current.
                    tl_sSelectUpdateOPYM = tl_sSelectUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BSpec1)", CALLAZA_m_SqlText(callaza_a_sSpecif));
                }

                if (callaza_a_bResult)
                {
                    #region Reťazec pre export platieb do prostredia BANKA
                    // Every placeholder has been replaced by now, so the template is run as one
                    // command.
                    tl_sSelectUpdateOPYM = tl_sSelectUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BStr)", CALLAZA_m_SqlText(tl_sStrExpr));

                    // A failure from the command leaves its text in callaza_i_sErrMsg, but the
                    // caller shows its own generic message instead.
                    callaza_a_bResult = CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(tl_sSelectUpdateOPYM, ref callaza_i_sErrMsg);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // An exception is shown here, and the caller then shows its generic save error as
                // well.
                callaza_a_bResult = false;
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }

            return callaza_a_bResult;
        }

        /// <summary>
        /// Hodnota pre textový literál SQL (zdvojenie apostrofov)
        /// </summary>
        private static string CALLAZA_m_SqlText(string callaza_a_sValue)
        {
            // A null value becomes an empty string, and each apostrophe is doubled. Example:
            // O'Hara becomes O''Hara, so the value cannot close the SQL literal early.
            return (callaza_a_sValue == null) ? "" : callaza_a_sValue.Replace("'", "''");
        }

        /// <summary>
        /// Manipulacia položiek 
        /// </summary>
        /// <param name="callaza_a_sItemName">Názov položky formulára</param>
        private void CALLAZA_m_HandleItem(string callaza_a_sItemName)
        {
            try
            {
                if (callaza_a_sItemName == "CALLAZA_CFrmOu")
                {
                    // The same apostrophe doubling works for DataTable.Select filters, which use
                    // single-quoted strings as well.
                    string tl_sValue = CALLAZA_m_SqlText(CALLAZA_p_Items.Item(callaza_a_sItemName).CALLAZA_p_ValueConverted);

                    // The match is a substring test on PM, so a format code found anywhere inside
                    // a row's PM value matches. Example: code "SK" matches PM "SEPA_SK".
                    if (callaza_i_dtPopisySpecif.Select("SPEC='1' and PM like '%" + tl_sValue + "%'").Length > 0)
                    {
                        CALLAZA_p_Items.Item("CALLAZA_LSpec1").CALLAZA_p_SboStaticText.Item.Visible = true;     // popis
                        // If several rows match, the caption comes from the first row Select
                        // returns.
                        CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_SboCheckBox.Caption = callaza_i_dtPopisySpecif.Select("SPEC='1' and PM like '%" + tl_sValue + "%'")[0]["POPIS"].ToString();   // popis
                        CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_SboCheckBox.Item.Visible = true;     // specificky znak; pzn.
                    }
                    else
                    {
                        CALLAZA_p_Items.Item("CALLAZA_LSpec1").CALLAZA_p_SboStaticText.Item.Visible = false;
                        // The checkbox is reset to "N" when hidden, so a hidden option is never
                        // saved as set.
                        CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_ValueConverted = "N";
                        CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_SboCheckBox.Caption = "";     // popis
                        CALLAZA_p_Items.Item("CALLAZA_HSpec1").CALLAZA_p_SboCheckBox.Item.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The form name is prefixed so that callers showing ex.Message point to this form.
                throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_HandleItem:: " + ex.Message);
            }
        }
        #endregion
    }
}
