/*
 * Lists the saved sort entries for the source form type of a CALLAZA_FDPLN parent in a matrix, and
 * lets the user set one as default, rename one or delete one. The default, rename and delete
 * buttons all act on the first selected matrix row. Rename is split over three events: the button
 * makes the name cell editable and stores the row, code and name; validate-before tests and saves
 * the new name or restores the old one; validate-after ends the rename. Each successful change
 * increments _iOper and reloads the matrix. On close the parent learns through its flags whether
 * anything changed.
 */
using System;

using CALLAZA.Base;
using CALLAZA.Base.Form;

using SAPbouiCOM;    

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Form :: SAP -› Banka :: Urýchlené tlače
    /// </summary>
    public partial class CALLAZA_FDSRTT : CALLAZA_Form
    {
        #region :: CONSTRUCTOR ::

        /// <summary>
        /// The source form type is taken only from a CALLAZA_FDPLN parent. With any other parent it
        /// stays empty, and every sort table call uses the empty type. _iRow -1 means no rename is
        /// in progress.
        /// </summary>
        public CALLAZA_FDSRTT(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, Object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            _sFormName = "CALLAZA_FDSRTT";
            _sErrMsg = string.Empty;

            _sSrcFormType = "";
            _sCodeOld = "";
            _sNameOld = "";
            _iRow = -1;
            
            _clsAddOn = callaza_a_clsAddOn;

            // The parent type is matched by its full name string, so a class derived from
            // CALLAZA_FDPLN does not match.
            if ((CALLAZA_p_ParentObject != null) && (CALLAZA_p_ParentObject.GetType().FullName == "CALLAZA.BANKA.CALLAZA_FDPLN"))
            {
                _clsFDPLN = (CALLAZA_FDPLN)CALLAZA_p_ParentObject;
                // The parent form's TypeEx is the key that selects which sort entries are listed,
                // tested and saved.
                _sSrcFormType = _clsFDPLN.CALLAZA_p_SboForm.TypeEx;
            }
        }

        #endregion


        #region :: PROPERTIES ::

        public CALLAZA_AddOn CALLAZA_p_AddOn
        {
            get { return _clsAddOn; }
        }

        /// <summary>
        /// Read through the add-on on each access.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return CALLAZA_p_AddOn.CALLAZA_p_Bussiness; }
        }

        #endregion


        #region :: EVENT HANDLING ::

        protected override void CALLAZA_m_FormLoadEvent()
        {
            // nahod data
            CALLAZA_m_LoadForm();

            // Begin Initialization (total Form Resize)
            base.CALLAZA_m_FormLoadEvent();
        }

        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                switch (pVal.ItemUID)
                {
                    #region button - predvoleny / premenuj / vymaz
                    // All three buttons share this path: they do nothing when the matrix is empty
                    // or no row is selected.
                    case "CALLAZA_BDflt":
                    case "CALLAZA_BRen":
                    case "CALLAZA_BDel":
                        bool callaza_a_bAction = false; bool callaza_a_bSqlResult = false;
                        string callaza_a_sCode = "";

                        if (_sboMatrix.RowCount > 0)
                        {
                            // GetNextSelectedRow returns the first selected row, or -1 when none
                            // is selected.
                            int callaza_a_iRow = _sboMatrix.GetNextSelectedRow();
                            if (callaza_a_iRow > -1)
                            {
                                // Col1 holds the entry code that identifies the row for the
                                // business calls.
                                callaza_a_sCode = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col1", callaza_a_iRow);

                                switch (pVal.ItemUID)
                                {
                                    case "CALLAZA_BDflt":  // nastav ako predvoleny
                                        callaza_a_bAction = true;
                                        // Marks this code as the default entry for the source form
                                        // type.
                                        callaza_a_bSqlResult = CALLAZA_p_Bussiness.m_SortTableSetDflt(_sSrcFormType, callaza_a_sCode, ref _sErrMsg);
                                        break;

                                    case "CALLAZA_BRen":   // premenuj
                                        // The row, code and name are kept so the validate handlers
                                        // know which cell is being renamed and can restore its
                                        // name.
                                        _iRow = callaza_a_iRow;
                                        _sCodeOld = callaza_a_sCode;
                                        _sNameOld = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col2", callaza_a_iRow);

                                        // Only this one cell of column 2 becomes editable, and
                                        // clicking it puts the cursor into it.
                                        _sboMatrix.CommonSetting.SetCellEditable(callaza_a_iRow, 2, true);
                                        _sboMatrix.Columns.Item(2).Cells.Item(callaza_a_iRow).Click();
                                        // The buttons stay disabled until the rename ends or is
                                        // refused, so no other action starts on a half-edited row.
                                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BDflt").Enabled = false;
                                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BDel").Enabled = false;
                                        CALLAZA_p_SboForm.Items.Item("CALLAZA_BRen").Enabled = false;

                                        break;

                                    case "CALLAZA_BDel":   // vymaz
                                        _sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(_clsAddOn.CALLAZA_p_AddOnCode, _sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_01");        // URČITE VYMAZAŤ RIADOK?!
                                        // The second button (No) is the default; only Yes, which
                                        // returns 1, deletes the row.
                                        if (CALLAZA_p_SboApplication.MessageBox(_sErrMsg, 2, CALLAZA_p_Bussiness.CALLAZA_p_MessageYes, CALLAZA_p_Bussiness.CALLAZA_p_MessageNo) == 1)
                                        {
                                            callaza_a_bAction = true;
                                            callaza_a_bSqlResult = CALLAZA_p_Bussiness.m_SortTableDelete(callaza_a_sCode, ref _sErrMsg);
                                        }
                                        break;

                                }

                                // Only the default and delete actions set this flag; rename is
                                // finished later in the validate handlers.
                                if (callaza_a_bAction)
                                {
                                    if (callaza_a_bSqlResult)
                                    {
                                        // _iOper counts successful changes and, on close, decides
                                        // whether the parent is told of a selection or a cancel.
                                        _iOper++;
                                        m_RefreshMatrix(true);
                                    }
                                    else
                                    {
                                        CALLAZA_p_SboApplication.MessageBox(_sErrMsg);
                                    }
                                }
                            }
                        }
                        break;
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Not reached when an exception was rethrown above.
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        protected override void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;

            try
            {
                // A rename is in progress only while _iRow holds a row, and only its Col2 cell is
                // checked.
                if ((pVal.ItemUID == "CALLAZA_MSort") && (pVal.ColUID == "Col2") && (_iRow > 0))
                {   // prebieha premenovanie
                    int callaza_a_iRow = _iRow;
                    string callaza_a_sCode = _sCodeOld;
                    // Despite the name, this is the cell's current text, the name the user just
                    // typed.
                    string callaza_a_sValOld = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col2", _iRow);
                    string callaza_a_sValNew = "";

                    string callaza_a_sErrMsg = "";

                    bool callaza_a_bAction;
                    // The name is tested against the existing entries for this form type in
                    // "rename" mode; on failure the reason comes back in callaza_a_sErrMsg.
                    callaza_a_bAction = CALLAZA_p_Bussiness.m_SortTableTestName(_sSrcFormType, callaza_a_sValOld, "rename", ref callaza_a_sValNew, ref callaza_a_sErrMsg);
                    if (callaza_a_bAction)
                    {
                        // The value from Col3 is wrapped in double quotes before it is saved.
                        string callaza_a_sValOrig = "\"" + CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col3", callaza_a_iRow) + "\"";
                        string callaza_a_sTabSrc = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col4", callaza_a_iRow);
                        // Col5 is lowercased, so the stored default flag counts as set for "true"
                        // in any letter case.
                        string callaza_a_sDefVal = CALLAZA_p_Bussiness.CALLAZA_m_GetMatrixCellValue(_sboMatrix, "Col5", callaza_a_iRow).ToLower();

                        // Passing the stored code makes this upsert change the existing entry
                        // instead of adding a new one.
                        callaza_a_bAction = CALLAZA_p_Bussiness.m_SortTableUpSert(_sSrcFormType, callaza_a_sValOld, callaza_a_sValOrig, callaza_a_sTabSrc, (callaza_a_sDefVal == "true"), true, callaza_a_sCode, ref _sErrMsg);
                    }
                    else
                    {
                        _sErrMsg = callaza_a_sErrMsg;
                        // A refused name is replaced in the cell by the name saved when the rename
                        // started.
                        CALLAZA_p_Bussiness.CALLAZA_m_SetMatrixCellValue(_sboMatrix, "Col2", callaza_a_iRow, _sNameOld);
                    }

                    // The stored old code and name are cleared only after a successful rename. _iRow stays set
                    // until the after-action handler resets it.
                    if (callaza_a_bAction)
                    {
                        _sCodeOld = "";
                        _sNameOld = "";
                        _iOper++;
                        m_RefreshMatrix(true);
                    }
                    else
                    {
                        // Cancelling the validation keeps the cell editable, so the user can type
                        // another name; the buttons are enabled again meanwhile.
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

            // The base handler is skipped when the validation was refused.
            if (BubbleEvent)
            {
                base.CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent);
            }
        }

        /// <summary>
        /// Ends an accepted rename. Focus goes to CALLAZA_ELink before the column is made read
        /// only.
        /// </summary>
        protected override void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            try
            {
                if ((pVal.ItemUID == "CALLAZA_MSort") && (pVal.ColUID == "Col2") && (_iRow > 0))
                {
                    // ukonči renamovanie
                    _iRow = -1;
                    // Focus has to leave the matrix cell before column 2 can be made read-only
                    // again.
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

        protected override void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            // The base close handling runs first, and the parent is notified afterwards.
            base.CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);

            try
            {
                // The parent is notified only when it marked this form as opened by it. Clearing
                // that flag makes the notice happen once.
                if ((_clsFDPLN != null) && (_clsFDPLN.CALLAZA_p_ActivatedSRTT))
                {
                    _clsFDPLN.CALLAZA_p_ActivatedSRTT = false;

                    if (_iOper > 0)
                    {   // uskutočnil sa výber alebo modifikácia príkazu
                        _clsFDPLN.CALLAZA_p_SelectedSRTT = true;
                    }
                    else
                    {   // nebola nastavená žiadna modifikácia
                        _clsFDPLN.CALLAZA_p_CanceledSRTT = true;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion


        #region :: PRIVATE/INTERNAL FUNCTIONS ::

        private void CALLAZA_m_LoadForm()
        {
            try
            {
                // toolbar + nastav mod form
                CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);

                // inicializacia a naplnenie grid-u
                _sboMatrix = (Matrix)CALLAZA_p_SboForm.Items.Item("CALLAZA_MSort").Specific;
                // The first fill does not clear the matrix, which is still empty at this point.
                m_RefreshMatrix(false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void m_RefreshMatrix(Boolean a_bClear)
        {
            Boolean callaza_a_bMatrixFreeze = false;

            try
            {
                // Matrix
                CALLAZA_p_SboForm.Freeze(true);
                // Records that the freeze succeeded, so the finally block unfreezes only a form
                // that was actually frozen.
                callaza_a_bMatrixFreeze = true;

                if (a_bClear)
                {
                    // Clearing first keeps the old rows from being shown again beside the reloaded
                    // ones after a change.
                    _sboMatrix.Clear();
                }

                // Fills the form's matrix with the entries for the source form type.
                CALLAZA_p_Bussiness.m_SortTableBrowse(CALLAZA_p_SboForm, _sSrcFormType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (callaza_a_bMatrixFreeze)
                {
                    // Runs even when the reload threw, so the form is never left frozen.
                    CALLAZA_p_SboForm.Freeze(false);
                }
            }
        }
        #endregion
    }
}
