/*
 * Lets a user edit the bank-export settings of one payment method (format code, output folder,
 * file extension, file-name prefix and one special flag) and writes them back with a single SQL
 * update. The constructor takes the payment method, bank code and bank name from the parent form
 * when that parent is a CALLAZA_SAPFORM, and loads four SQL texts from the form's XML source. The
 * load event fills the form, the format-code combo and the special checkbox. Pressing item "1" in
 * update mode runs CALLAZA_m_UpdateOPYM. The folder button opens a dialog on a separate STA
 * thread, and resizing keeps the output row anchored using offsets captured on the first resize.
 */
using System;
using System.Data;
using System.Collections;
using System.Threading;
using System.IO;
//
using CALLAZA.Base.Form;
using CALLAZA.Base.Report;
using SAPbobsCOM;
//
namespace CALLAZA.BANKA
{
    public class CALLAZA_FDSPPL : Base.Form.CALLAZA_Form
    {
        #region VARIABLES
        /// <summary>
        /// Add-on passed to the constructor; the business layer and the add-on code for message
        /// lookups are reached through it.
        /// </summary>
        private CALLAZA_AddOn callaza_i_clsAddOn;
        /// <summary>
        /// Key used with the add-on code to look up this form's localized error messages.
        /// </summary>
        private String callaza_i_sFormName = "CALLAZA_FDSPPL";
        /// <summary>
        /// Shared message buffer written by the event handlers and by the folder thread, and passed
        /// by ref to SQL execution so it can receive an error text.
        /// </summary>
        private String callaza_i_sErrMsg = String.Empty;
        /// <summary>
        /// Layout offsets recorded on the first resize, keyed by item name plus _T (distance from
        /// the client bottom), _L (left, or distance from the client right for the button) or _W
        /// (width).
        /// </summary>
        private Hashtable callaza_i_htResize = new Hashtable();
        /// <summary>
        /// False until the first resize has filled the offset table; after that, resizes reposition
        /// the items instead of recording.
        /// </summary>
        private bool callaza_i_bResize;
        /// <summary>
        /// While true, the close handler cancels closing; the folder thread resets it to false in
        /// its finally block.
        /// </summary>
        private bool callaza_i_bThread;
        /// <summary>
        /// Payment method code from the parent's parameters; it stays empty when the parent is not
        /// a CALLAZA_SAPFORM.
        /// </summary>
        private String callaza_i_sPayMethCod = "";
        /// <summary>
        /// Bank code from the parent; when it is empty, the combo's valid values are not loaded.
        /// </summary>
        private String callaza_i_sBankCode = "";
        private String callaza_i_sBankName = "";
        /// <summary>
        /// Select of the payment method's current settings (XML query 1), with "callaza_parameter"
        /// replaced at load time.
        /// </summary>
        private String callaza_i_sSelectOPYM = "";
        /// <summary>
        /// Update statement (XML query 2) whose named placeholders are replaced field by field in
        /// CALLAZA_m_UpdateOPYM.
        /// </summary>
        private String callaza_i_sSelectUpdateOPYM = "";
        /// <summary>
        /// Query for the combo's valid values (XML query 91), filtered by bank code.
        /// </summary>
        private String callaza_i_sSelectVV_FormCodeO = "";
        /// <summary>
        /// Description rows read in CALLAZA_m_HandleItem through their SPEC, PM and POPIS columns
        /// to decide whether the special checkbox is shown.
        /// </summary>
        private DataTable callaza_i_dtPopisySpecif;
        /// <summary>
        /// Query text for the description rows (XML query 3); its language placeholder is replaced
        /// in the field itself during load.
        /// </summary>
        private String callaza_i_SelectPopisySpecif = "";
        /// <summary>
        /// Parent form, set only when the parent's runtime type name matches exactly.
        /// </summary>
        private CALLAZA_SAPFORM callaza_i_clsSAPFORM;
        #endregion VARIABLES
        #region CONSTRUCTOR
        public CALLAZA_FDSPPL(CALLAZA_AddOn callaza_a_clsAddOn, String callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_clsAddOn = callaza_a_clsAddOn;
            if (callaza_a_ParentObject != null)
            {
                // The parent is recognized by comparing its full type name as a string, so any
                // other parent leaves the three parameters empty.
                String callaza_l_sParentFormType = CALLAZA_p_ParentObject.GetType().FullName;
                if (callaza_l_sParentFormType == "CALLAZA.BANKA.CALLAZA_SAPFORM")
                {
                    callaza_i_clsSAPFORM = (CALLAZA_SAPFORM)CALLAZA_p_ParentObject;
                    callaza_i_sPayMethCod = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["PayMethCod"].ToString();
                    callaza_i_sBankCode = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["BankCode"].ToString();
                    callaza_i_sBankName = callaza_i_clsSAPFORM.CALLAZA_p_FormParamsPLPR["BankName"].ToString();
                }
            }
            // The numbers select statements in the XML source: 1 reads the settings, 2 updates
            // them, 91 lists format codes and 3 lists descriptions.
            callaza_i_sSelectOPYM = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
            callaza_i_sSelectUpdateOPYM = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 2);
            callaza_i_sSelectVV_FormCodeO = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 91);
            callaza_i_SelectPopisySpecif = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 3);
        }
        #endregion CONSTRUCTOR
        #region PROPERTIES
        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return callaza_i_clsAddOn; }
        }
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            // Resolved through the add-on on every access rather than stored on the form.
            get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; }
        }
        #endregion PROPERTIES
        #region FUNCTIONS

        protected override void CALLAZA_m_FormLoadEvent()
        {
            // The form is filled before the base load handling runs.
            CALLAZA_m_LoadForm();
            base.CALLAZA_m_FormLoadEvent();
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// </summary>
        /// <param name="pVal">Item event information</param>
        protected override void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Worked example: with ClientHeight 400 and CALLAZA_LOut.Top 370, the first call
                // stores 30; after the form grows to 500 the label is moved to 470. The button
                // keeps its distance from the right edge the same way.
                if (callaza_i_bResize)
                {
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_LOut_T"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left = (int)callaza_i_htResize["CALLAZA_LOut_L"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width = (int)callaza_i_htResize["CALLAZA_LOut_W"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_BOut_T"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left = CALLAZA_p_SboForm.ClientWidth - (int)callaza_i_htResize["CALLAZA_BOut_L"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Width = (int)callaza_i_htResize["CALLAZA_BOut_W"];
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Top = CALLAZA_p_SboForm.ClientHeight - (int)callaza_i_htResize["CALLAZA_EOut_T"];
                    // The edit box fills the gap between the label and the button: with the label
                    // at Left 10 and Width 100 and the button at Left 400, the box gets Left 110
                    // and Width 290.
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Left = CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left + CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width;
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Width = CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width;
                }
                else
                {
                    callaza_i_htResize.Add("CALLAZA_LOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Top);
                    callaza_i_htResize.Add("CALLAZA_LOut_L", CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Left);
                    callaza_i_htResize.Add("CALLAZA_LOut_W", CALLAZA_p_SboForm.Items.Item("CALLAZA_LOut").Width);
                    callaza_i_htResize.Add("CALLAZA_EOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_EOut").Top);
                    callaza_i_htResize.Add("CALLAZA_BOut_T", CALLAZA_p_SboForm.ClientHeight - CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Top);
                    callaza_i_htResize.Add("CALLAZA_BOut_L", CALLAZA_p_SboForm.ClientWidth - CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Left);
                    callaza_i_htResize.Add("CALLAZA_BOut_W", CALLAZA_p_SboForm.Items.Item("CALLAZA_BOut").Width);
                    // Set only after all seven offsets are added. If any item lookup throws first,
                    // the catch below swallows it and the flag stays false.
                    callaza_i_bResize = true;
                }
            }
            catch
            { }
            // The base handler runs whether or not repositioning succeeded, and it supplies
            // BubbleEvent.
            base.CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// </summary>
        /// <param name="pVal">Item event information</param>
        protected override void CALLAZA_m_CLICK_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // "1" and "2" are the form's standard confirm and cancel buttons. Neither case
                // changes BubbleEvent, so the base handler below still runs after a failed save.
                switch (pVal.ItemUID)
                {
                    case "CALLAZA_BOut":
                        CALLAZA_m_GetFolder();
                        break;
                    case "1":
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {
                            // A false result only shows a generic localized message. The specific
                            // reason is not reported, except for an exception, which
                            // CALLAZA_m_UpdateOPYM shows itself.
                            if (!CALLAZA_m_UpdateOPYM())
                            {
                                callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE_01");
                                CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                            }
                        }
                        break;
                    case "2":
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE)
                        {
                            // The form closes only when the user picks button 1 of the
                            // continue/cancel prompt.
                            if (CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_Bussiness.CALLAZA_p_MessageContinue, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageOK, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel) == 1)
                            {
                                CALLAZA_p_SboForm.Close();
                            }
                        }
                        break;
                }
            }
            catch
            { }
            base.CALLAZA_m_CLICK_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Before action succeeded with TRUE argument.
        /// Function for handling item before the action succeeded with TRUE argument.
        /// </summary>
        /// <param name="pVal">Item event information</param>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            // Closing proceeds by default and is cancelled only while the thread flag is set; in
            // that case the base close handling is skipped.
            BubbleEvent = true;
            try
            {
                if (callaza_i_bThread)
                {
                    BubbleEvent = false;
                }
            }
            catch
            { }
            if (BubbleEvent)
            {

                base.CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// </summary>
        /// <param name="pVal">Item event information</param>
        protected override void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                // Only a format-code change is handled. An exception from CALLAZA_m_HandleItem
                // arrives here carrying the form and method name and is shown to the user.
                switch (pVal.ItemUID)
                {
                    case "CALLAZA_CFrmOu":
                        CALLAZA_m_HandleItem(pVal.ItemUID);
                        break;
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
            base.CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        #endregion FUNCTIONS
        #region methods
        /// <summary>
        /// Load the form
        /// Funkce, která načte parametry CFI
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            try
            {
                // All six toolbar icon flags are passed as false.
                CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
                // Apostrophes in the payment method code are doubled before it is put into the
                // select text.
                String callaza_l_sSelectOPYM = callaza_i_sSelectOPYM.Replace("callaza_parameter", CALLAZA_m_EscapeSql(callaza_i_sPayMethCod));
                CALLAZA_p_FormDataSupply.CALLAZA_m_GetDataSupply(callaza_l_sSelectOPYM);
                CALLAZA_p_FormDataSupply.CALLAZA_m_MoveFirst();
                // The field itself is overwritten, so the language placeholder is replaced only
                // once per form instance.
                callaza_i_SelectPopisySpecif = callaza_i_SelectPopisySpecif.Replace("callaza_parameterJAZ", CALLAZA.Base.CALLAZA_Lang.CALLAZA_p_MessagesLng);
                callaza_i_dtPopisySpecif = CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_i_SelectPopisySpecif);
                // The stored format code from CALLAZA_EStr is copied into the combo only when a
                // settings row was found and the code is non-empty. The checkbox is then refreshed
                // for whatever the combo holds.
                if (CALLAZA_p_FormDataSupply.CALLAZA_p_RecordCount > 0)
                {
                    String callaza_l_sFolder = CALLAZA_p_Items["CALLAZA_EStr"].CALLAZA_p_ValueConverted;
                    if (callaza_l_sFolder != "")
                    {
                        CALLAZA_p_Items["CALLAZA_CFrmOu"].CALLAZA_p_ValueConverted = callaza_l_sFolder;
                    }
                    CALLAZA_m_HandleItem("CALLAZA_CFrmOu");
                }                
                if (callaza_i_sBankCode != "")
                {
                    String callaza_l_sSelectVV_FormCodeO = callaza_i_sSelectVV_FormCodeO.Replace("callaza_parameter", CALLAZA_m_EscapeSql(callaza_i_sBankCode));
                    // The combo's valid values are loaded after its value was set above, and only
                    // when the parent supplied a bank code.
                    CALLAZA_m_SetItemValidValuesDB((SAPbouiCOM.ComboBox)CALLAZA_p_SboForm.Items.Item("CALLAZA_CFrmOu").Specific, callaza_l_sSelectVV_FormCodeO, false);
                    CALLAZA_p_Items["CALLAZA_EBank"].CALLAZA_p_ValueConverted = callaza_i_sBankName;
                }
                // Brings the form to the front if it is not already selected.
                if (!CALLAZA_p_SboForm.Selected)
                {
                    CALLAZA_p_SboForm.Select();
                }
                // Called last, after every value has been set.
                CALLAZA_m_ModeOk();
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
        }
        /// <summary>
        /// Get the folder.
        /// Funkce, která vybere adresář.
        /// </summary>
        private void CALLAZA_m_GetFolder()
        {
            try
            {
                // The STA apartment lets the thread show the folder dialog. Start returns at once,
                // so the click handler finishes before a folder is chosen.
                Thread callaza_l_tThread = new Thread(new ThreadStart(CALLAZA_m_ThreadGetFolder));
                callaza_l_tThread.SetApartmentState(ApartmentState.STA);
                callaza_l_tThread.Start();
            }
            catch (Exception ex)
            { throw ex; }
        }
        /// <summary>
        /// handling folder dialogue as a Thread.
        /// Ošetří událost otevření dialogu pro adresář jako vlákna.
        /// </summary>
        private void CALLAZA_m_ThreadGetFolder()
        {
            try
            {
                // The localized text loaded here is passed to the folder dialog as its prompt.
                callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_01");
                String callaza_l_sFolder = CALLAZA_p_AddOn.CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder.Desktop, callaza_i_sErrMsg, CALLAZA_p_SboForm);
                // Directory.Exists is false for a null or empty path as well as a missing one, so
                // both end in the "folder not found" message.
                if (!System.IO.Directory.Exists(callaza_l_sFolder))
                {
                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ThreadGetFolder_02");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                }
                else
                {
                    // The chosen folder is written through the business layer into CALLAZA_EOut,
                    // which CALLAZA_m_UpdateOPYM later reads.
                    CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(CALLAZA_p_SboForm, "CALLAZA_EOut", callaza_l_sFolder);
                }
            }
            catch (Exception ex)
            { CALLAZA_p_SboApplication.MessageBox(CALLAZA_p_FormName + ".CALLAZA_m_ThreadGetFolder :: " + ex.Message, 1, CALLAZA_p_Bussiness.CALLAZA_p_MessageCancel); }
            finally
            {
                // Cleared in finally so that the close handler stops blocking whether the dialog
                // succeeded, failed or threw.
                callaza_i_bThread = false;
            }
        }
        /// <summary>
        /// Update the parameters into OPYM table.
        /// Funkce, která aktualizuje parametry do tabulky OPYM.
        /// </summary>
        private Boolean CALLAZA_m_UpdateOPYM()
        {
            // Checks run as a chain guarded by this flag. The first failed check leaves it false,
            // skips every later step and the SQL, and makes the method return false.
            Boolean callaza_l_bInit = true;
            try
            {
                String callaza_l_sValue;
                String callaza_l_sFormCode = "";
                String callaza_l_sLitrUni = "";
                // Only "callaza_parameter1" is replaced here; the named placeholders of the form
                // "callaza_parameter(U_...)" do not contain that text and are replaced one by one
                // below.
                String callaza_l_sUpdateOPYM = callaza_i_sSelectUpdateOPYM.Replace("callaza_parameter1", CALLAZA_m_EscapeSql(callaza_i_sPayMethCod));
                if (callaza_l_bInit)
                {
                    // An empty format code stops the update before anything else is checked.
                    callaza_l_sFormCode = CALLAZA_p_Items["CALLAZA_CFrmOu"].CALLAZA_p_ValueConverted;
                    if (callaza_l_sFormCode == "")
                    {
                        callaza_l_bInit = false;
                    }
                }
                if (callaza_l_bInit)
                {
                    callaza_l_sValue = CALLAZA_p_Items["CALLAZA_EOut"].CALLAZA_p_ValueConverted;
                    // The output folder and the file extension are both required; an empty value
                    // ends the chain.
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sUpdateOPYM = callaza_l_sUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BOut)", CALLAZA_m_EscapeSql(callaza_l_sValue));
                    }
                    else
                    {
                        callaza_l_bInit = false;
                    }
                }
                if (callaza_l_bInit)
                {
                    callaza_l_sValue = CALLAZA_p_Items["CALLAZA_EExt"].CALLAZA_p_ValueConverted;
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sUpdateOPYM = callaza_l_sUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BExt)", CALLAZA_m_EscapeSql(callaza_l_sValue));
                    }
                    else
                    {
                        callaza_l_bInit = false;
                    }
                }
                if (callaza_l_bInit)
                {
                    callaza_l_sValue = CALLAZA_p_Items["CALLAZA_EPref"].CALLAZA_p_ValueConverted;
                    bool callaza_l_bPref = true;
                    // The prefix may be empty. If it is not, it must contain none of the
                    // characters Windows forbids in file names: "exp_01" passes, while "a/b" fails
                    // at "/".
                    if (callaza_l_sValue != "")
                    {
                        String[] callaza_l_sSpecChar = { "<", ">", ":", "\"", "/", "\\", "|", "?", "*" };
                        for (int callaza_l_iForCounter = 0; callaza_l_iForCounter < callaza_l_sSpecChar.Length; callaza_l_iForCounter++)
                        {
                            if (callaza_l_sValue.Contains(callaza_l_sSpecChar[callaza_l_iForCounter]))
                            {
                                callaza_l_bPref = false;
                                break;
                            }
                        }
                    }
                    if (callaza_l_bPref)
                    {
                        callaza_l_sUpdateOPYM = callaza_l_sUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BPref)", CALLAZA_m_EscapeSql(callaza_l_sValue));
                    }
                    else
                    {
                        callaza_l_bInit = false;
                    }
                }
                if (callaza_l_bInit)
                {
                    callaza_l_sValue = CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_ValueConverted;
                    // The special flag is always substituted, whether the checkbox is visible or
                    // hidden; a hidden checkbox was set to "N" by CALLAZA_m_HandleItem.
                    callaza_l_sUpdateOPYM = callaza_l_sUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BSpec1)", CALLAZA_m_EscapeSql(callaza_l_sValue));
                }
                if (callaza_l_bInit)
                {
                    callaza_l_sLitrUni = callaza_l_sFormCode;
                    // The format code read at the start is written as the BStr value.
                    callaza_l_sUpdateOPYM = callaza_l_sUpdateOPYM.Replace("callaza_parameter(U_WELRILIO_BStr)", CALLAZA_m_EscapeSql(callaza_l_sLitrUni));
                    // The result of the SQL execution becomes the return value; its error text
                    // goes to callaza_i_sErrMsg.
                    callaza_l_bInit = CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(callaza_l_sUpdateOPYM, ref callaza_i_sErrMsg);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown here and reported as false, so the caller also shows its
                // own generic message.
                callaza_l_bInit = false;
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
            return callaza_l_bInit;
        }
        /// <summary>
        /// Escapes apostrophes of a value pasted into an SQL literal.
        /// </summary>
        private static String CALLAZA_m_EscapeSql(String callaza_a_sValue)
        {
            // Doubles each apostrophe so the value stays inside a quoted SQL literal: O'Neil
            // becomes O''Neil. Null is returned unchanged.
            return callaza_a_sValue == null ? callaza_a_sValue : callaza_a_sValue.Replace("'", "''");
        }


        private void CALLAZA_m_HandleItem(String callaza_a_sItemName)
        {
            try
            {
                if (callaza_a_sItemName == "CALLAZA_CFrmOu")
                {
                    String callaza_l_sFormCode = CALLAZA_p_Items[callaza_a_sItemName].CALLAZA_p_ValueConverted;
                    // A description row matches when SPEC is '1' and PM contains the current
                    // format code anywhere. The caption is taken from the first matching row.
                    if (callaza_i_dtPopisySpecif.Select("SPEC='1' and PM like '%" + callaza_l_sFormCode + "%'").Length != 0)
                    {
                        CALLAZA_p_Items["CALLAZA_LSpec1"].CALLAZA_p_SboStaticText.Item.Visible = true;
                        CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_SboCheckBox.Caption = callaza_i_dtPopisySpecif.Select("SPEC='1' and PM like '%" + callaza_l_sFormCode + "%'")[0]["POPIS"].ToString();
                        CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_SboCheckBox.Item.Visible = true;
                    }
                    else
                    {
                        CALLAZA_p_Items["CALLAZA_LSpec1"].CALLAZA_p_SboStaticText.Item.Visible = false;
                        // When no row matches, the checkbox is unchecked as well as hidden, so a
                        // stale "Y" cannot reach the update.
                        CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_ValueConverted = "N";
                        CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_SboCheckBox.Caption = "";
                        CALLAZA_p_Items["CALLAZA_HSpec1"].CALLAZA_p_SboCheckBox.Item.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            { throw new Exception(CALLAZA_p_FormName + ".CALLAZA_m_HandleItem:: " + ex.Message); }
        }
        #endregion
    }
}
