/*
 * Manages the saved sort definitions that belong to one source form, whose TypeEx is taken from a
 * CALLAZA_FDPLN parent. The matrix CALLAZA_MSort is filled from the business layer and offers
 * three buttons on its selected row: set as default, rename inline and delete. A rename is split
 * across two handlers: the button makes the Col2 cell editable and records the row, then the
 * validate handlers check the name, save it or roll it back, and lock the column again. Each
 * successful change is counted, and on close the count tells the parent whether anything changed.
 */
using System;
//
using CALLAZA.Base.Form;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Class of the screen.
    /// Třída obrazovky.
    /// </summary>
    public class CALLAZA_FDSRTT : Base.Form.CALLAZA_Form
    {
        #region VARIABLES
        private CALLAZA_AddOn _clsAddOn; // AddOn instance
        private SAPbouiCOM.Matrix _sboMatrix;
        private String _sFormName = "CALLAZA_FDSRTT";
        private String _sErrMsg = String.Empty;
        /// <summary>
        /// TypeEx of the parent form; left empty when the parent is not CALLAZA_FDPLN.
        /// </summary>
        private String _sSrcFormType = "";
        /// <summary>
        /// Counts successful default, delete and rename operations; read only on close to choose
        /// which flag to set on the parent.
        /// </summary>
        private int _iOper; // number of performed operations
        private CALLAZA_FDPLN _clsFDPLN;
        /// <summary>
        /// Col1 and Col2 values of the row being renamed, saved when the rename starts so they can
        /// be passed on or restored.
        /// </summary>
        private String _sCodeOld = "";
        private String _sNameOld = "";
        /// <summary>
        /// Row being renamed, or -1 when no rename is pending; the validate handlers act only while
        /// it is above zero.
        /// </summary>
        private int _iRow = -1;
        #endregion VARIABLES
        #region CONSTRUCTOR
        /// <summary>
        /// Format screen.
        /// Třída formátu obrazovky.
        /// </summary>
        /// <param name="callaza_a_clsAddOn">AddOn class. Třída AddOnu.</param>
        /// <param name="callaza_a_sFormName">Screen name. Název obrazovky.</param>
        public CALLAZA_FDSRTT(CALLAZA_AddOn callaza_a_clsAddOn, String callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            _clsAddOn = callaza_a_clsAddOn;
            // The parent link and source form type are set only for a CALLAZA_FDPLN parent;
            // otherwise _clsFDPLN stays null and the close handler skips the notification.
            if (CALLAZA_p_ParentObject != null)
            {
                String callaza_l_sParentFormType = CALLAZA_p_ParentObject.GetType().FullName;
                if (callaza_l_sParentFormType == "CALLAZA.BANKA.CALLAZA_FDPLN")
                {
                    _clsFDPLN = (CALLAZA_FDPLN)CALLAZA_p_ParentObject;
                    _sSrcFormType = _clsFDPLN.CALLAZA_p_SboForm.TypeEx;
                }
            }
        }
        #endregion CONSTRUCTOR
        #region PROPERTIES
        /// <summary>
        /// AddOn Class.
        /// Třída AddOnu.
        /// </summary>
        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return _clsAddOn; }
        }
        /// <summary>
        /// Business class.
        /// Třída funkcí business vrstvy.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return CALLAZA_p_AddOn.CALLAZA_p_Bussiness; }
        }
        #endregion PROPERTIES 
        #region EVENTS-VIRTUAL
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for animation style before displaying the form.
        /// Před akcí úspěšný s hodnotou FALSE.
        /// Funkce pro animace stylu před zobrazení obrazovky.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            CALLAZA_m_LoadForm();
            base.CALLAZA_m_FormLoadEvent();
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// Před akcí úspěšný s hodnotou FALSE.
        /// Funkce pro zpracování položky před akcí úspěšný s hodnotou FALSE.
        /// </summary>
        /// <param name="pVal">Item event information. Informace události položky.</param>
        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                String callaza_l_sItemUid = pVal.ItemUID;
                if (callaza_l_sItemUid == "CALLAZA_BDflt" || callaza_l_sItemUid == "CALLAZA_BRen" || callaza_l_sItemUid == "CALLAZA_BDel")
                {
                    Boolean callaza_l_bInit = false;
                    Boolean callaza_l_bOperation = false;
                    String callaza_l_sCode = "";
                    // Nothing happens when the matrix is empty or no row is selected.
                    if (_sboMatrix.RowCount > 0)
                    {
                        // Returns the first selected row at or after 0, or -1 when none is
                        // selected.
                        int callaza_l_iRow = _sboMatrix.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_RowOrder);
                        if (callaza_l_iRow > -1)
                        {
                            callaza_l_sCode = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col1", callaza_l_iRow);
                            callaza_l_sItemUid = pVal.ItemUID;
                            switch (callaza_l_sItemUid)
                            {
                                case "CALLAZA_BDflt":
                                    callaza_l_bInit = true;
                                    callaza_l_bOperation = CALLAZA_p_Bussiness.m_SortTableSetDflt(_sSrcFormType, callaza_l_sCode, ref _sErrMsg);
                                    break;
                                case "CALLAZA_BRen":
                                    // The rename only starts here; the name is checked and saved
                                    // later by the validate handlers.
                                    _iRow = callaza_l_iRow;
                                    _sCodeOld = callaza_l_sCode;
                                    _sNameOld = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col2", callaza_l_iRow);
                                    // Makes just this Col2 cell editable and clicks into it so the
                                    // user can type at once.
                                    _sboMatrix.CommonSetting.SetCellEditable(callaza_l_iRow, 2, true);
                                    _sboMatrix.Columns.Item(2).Cells.Item(callaza_l_iRow).Click(SAPbouiCOM.BoCellClickType.ct_Regular, 0);
                                    // The buttons stay disabled during the rename so no other
                                    // operation can change the rows; the validate handlers enable
                                    // them again.
                                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BDflt").Enabled = false;
                                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BDel").Enabled = false;
                                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BRen").Enabled = false;
                                    break;
                                case "CALLAZA_BDel":
                                    _sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(_clsAddOn.CALLAZA_p_AddOnCode, _sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_01");
                                    // Button 2 (No) is the default; 1 means Yes.
                                    if (CALLAZA_p_SboApplication.MessageBox(_sErrMsg, 2, CALLAZA_p_Bussiness.CALLAZA_p_MessageYes, CALLAZA_p_Bussiness.CALLAZA_p_MessageNo) == 1)
                                    {
                                        callaza_l_bInit = true;
                                        callaza_l_bOperation = CALLAZA_p_Bussiness.m_SortTableDelete(callaza_l_sCode, ref _sErrMsg);
                                    }
                                    break;
                            }
                            // The flag separates an attempted operation from a rename start or a
                            // declined delete, so no error box appears for those.
                            if (callaza_l_bInit)
                            {
                                if (callaza_l_bOperation)
                                {
                                    _iOper++;
                                    // A refresh after a change clears the matrix first, so deleted
                                    // rows do not linger.
                                    m_RefreshMatrix(true);
                                }
                                else
                                {
                                    CALLAZA_p_SboApplication.MessageBox(_sErrMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>
        /// Before action succeeded with TRUE argument.
        /// Function for handling item before the action succeeded with TRUE argument.
        /// Před akcí úspěšný s hodnotou TRUE.
        /// Funkce pro zpracování položky před akcí úspěšný s hodnotou TRUE.
        /// </summary>
        /// <param name="pVal">Item event information. Informace události položky.</param>
        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            try
            {
                String callaza_l_sItemUid = pVal.ItemUID;
                // Only a validate on Col2 of the matrix during a pending rename is handled here.
                if (callaza_l_sItemUid == "CALLAZA_MSort" && pVal.ColUID == "Col2" && _iRow > 0)
                {
                    int callaza_l_iRow = _iRow;
                    String callaza_l_sCodeOld = _sCodeOld;
                    // The edited Col2 value is checked with the rename rule before anything is
                    // saved.
                    String callaza_l_sCode = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col2", _iRow);
                    String callaza_l_sCodeList = "";
                    String callaza_l_sMessage = "";
                    Boolean callaza_l_bInit = CALLAZA_p_Bussiness.m_SortTableTestName(_sSrcFormType, callaza_l_sCode, "rename", ref callaza_l_sCodeList, ref callaza_l_sMessage);
                    if (callaza_l_bInit)
                    {
                        // The Col3 value is wrapped in double quotes before being saved.
                        String callaza_l_sName = "\"" + CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col3", callaza_l_iRow) + "\"";
                        String callaza_l_sQuery = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col4", callaza_l_iRow);
                        // Col5 counts as sorted only when it reads true, ignoring case.
                        String callaza_l_sSorted = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col5", callaza_l_iRow).ToLower();
                        callaza_l_bInit = CALLAZA_p_Bussiness.m_SortTableUpSert(_sSrcFormType, callaza_l_sCode, callaza_l_sName, callaza_l_sQuery, (callaza_l_sSorted == "true"), true, callaza_l_sCodeOld, ref _sErrMsg);
                    }
                    else
                    {
                        _sErrMsg = callaza_l_sMessage;
                        // A rejected name is rolled back to the value saved when the rename
                        // started.
                        CALLAZA_p_Bussiness.CALLAZA_m_SetMatrixCellValue(_sboMatrix, "Col2", callaza_l_iRow, _sNameOld);
                    }
                    // After a successful rename the old values are cleared and _iRow stays set, so
                    // the after-action handler ends the rename.
                    if (callaza_l_bInit)
                    {
                        _sCodeOld = "";
                        _sNameOld = "";
                        _iOper++;
                        m_RefreshMatrix(true);
                    }
                    else
                    {
                        // Cancelling the validation leaves _iRow set, so the rename stays pending
                        // while the buttons are enabled again.
                        BubbleEvent = false;
                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BDflt").Enabled = true;
                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BDel").Enabled = true;
                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BRen").Enabled = true;
                        CALLAZA_p_SboApplication.MessageBox(_sErrMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                BubbleEvent = false;
                throw ex;
            }
            if (BubbleEvent)
            {
                base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// Před akcí úspěšný s hodnotou FALSE.
        /// Funkce pro zpracování položky před akcí úspěšný s hodnotou FALSE.
        /// </summary>
        /// <param name="pVal">Item event information. Informace události položky.</param>
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                String callaza_l_sItemUid = pVal.ItemUID;
                if (callaza_l_sItemUid == "CALLAZA_MSort" && pVal.ColUID == "Col2" && _iRow > 0)
                {
                    // Ends the rename; focus moves to CALLAZA_ELink before column 2 is made
                    // read-only again.
                    _iRow = -1;
                    CALLAZA_p_SboForm.ActiveItem = "CALLAZA_ELink";
                    _sboMatrix.Columns.Item(2).Editable = false;
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BDflt").Enabled = true;
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BDel").Enabled = true;
                    CALLAZA_p_SboForm.Items.Item("CALLAZA_BRen").Enabled = true;
                }
            }
            catch (Exception ex)
            {
                BubbleEvent = false;
                throw ex;
            }
            base.CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
        /// <summary>
        /// Before action succeeded with FALSE argument.
        /// Function for handling item before the action succeeded with FALSE argument.
        /// Před akcí úspěšný s hodnotou FALSE.
        /// Funkce pro zpracování položky před akcí úspěšný s hodnotou FALSE.
        /// </summary>
        /// <param name="pVal">Item event information. Informace události položky.</param>
        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            // The base close logic runs first, then the parent is notified.
            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
            try
            {
                // The parent is notified only when it marked this form as activated; the flag is
                // reset so the notice is given once.
                if (_clsFDPLN != null && _clsFDPLN.CALLAZA_p_ActivatedSRTT)
                {
                    _clsFDPLN.CALLAZA_p_ActivatedSRTT = false;
                    // Any successful operation reports the form as selected; none reports it as
                    // canceled.
                    if (_iOper > 0)
                    {
                        _clsFDPLN.CALLAZA_p_SelectedSRTT = true;
                    }
                    else
                    {
                        _clsFDPLN.CALLAZA_p_CanceledSRTT = true;
                    }
                }
            }
            catch
            { }
        }
        #endregion EVENTS-VIRTUAL
        #region METHODS
        /// <summary>
        /// Load the form
        /// Funkce, která načte obrazovku
        /// </summary>
        private void CALLAZA_m_LoadForm()
        {
            try
            {
                CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
                // The matrix is bound before the first fill; every button and validate handler
                // uses this reference.
                _sboMatrix = (SAPbouiCOM.Matrix)CALLAZA_p_SboForm.Items.Item("CALLAZA_MSort").Specific;               
                m_RefreshMatrix();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Refresh the matrix. 
        /// Funkce, která  aktualizuje matrix.
        /// </summary>
        /// <param name="a_bClear">clear the matrix.vymazat matrix.</param>
        private void m_RefreshMatrix(Boolean a_bClear = false)
        {
            // Set only after Freeze(true) succeeds, so the finally block unfreezes only a form
            // that was actually frozen.
            Boolean callaza_l_bInit = false;
            try
            {
                CALLAZA_p_SboForm.Freeze(true);
                callaza_l_bInit = true;
                if (a_bClear)
                {
                    _sboMatrix.Clear();
                }
                // Fills the form's matrix with the sort rows for the source form type; the first
                // load passes no clear because the matrix is still empty.
                CALLAZA_p_Bussiness.m_SortTableBrowse(CALLAZA_p_SboForm, _sSrcFormType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (callaza_l_bInit)
                {
                    CALLAZA_p_SboForm.Freeze(false);
                }
            }
        }
        #endregion METHODS
    }
}
