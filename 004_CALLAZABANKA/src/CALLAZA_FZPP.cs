/*
 * Shows a selectable list of series in matrix CALLAZA_MPP and hands the user's choice back to a
 * parent CALLAZA_FVPLN form. The constructor reads three SQL statements from the form's SQL source
 * file: one fills the matrix, and two are compared to detect a duplicate document. Loading fills
 * the matrix, binds six user data sources to its columns and marks the parent as having this form
 * open. Double-clicking a row remembers its series and opens a detail form. Confirming checks that
 * all ticked rows agree, builds a comma-separated series list, runs the duplicate check and writes
 * the result into the parent before closing.
 */
using SAPbouiCOM;
using System;
using System.Collections;
using CALLAZA.Base;
using CALLAZA.Base.Matrix;
using CALLAZA.Base.Report;
using CALLAZA.Base.Form;

namespace CALLAZA.BANKA
{
	public class CALLAZA_FZPP : CALLAZA_Form
	{
		private CALLAZA_AddOn callaza_i_clsAddOn;

		/// <summary>
		/// Used as the key when looking up localized error messages for this form.
		/// </summary>
		private string callaza_i_sFormName = "CALLAZA_FZPP";

		private string callaza_i_sErrMsg = string.Empty;

		private SAPbouiCOM.Matrix _sboMatrix;

		private UserDataSource _usdSeries;

		private UserDataSource _usdMena;

		private UserDataSource _usdMethod;

		private UserDataSource _usdGrouped;

		private UserDataSource _usdYN;

		private UserDataSource _usdInstP;

		private CALLAZA_FVPLN _clsFVPLN;

		private string _sSeries="";

		private Hashtable _htFZPPParams = new Hashtable();

		/// <summary>
		/// Filled once in the constructor; the two duplicate queries contain the placeholder
		/// "callaza_parameter", which is replaced by the list of ticked series.
		/// </summary>
		private string callaza_i_sSelectMatrix = "";
		private string callaza_i_sSelectDuplDoklad1 = "";
		private string callaza_i_sSelectDuplDoklad2 = "";

		public CALLAZA_AddOn CALLAZA_p_AddOn
		{
			get
			{
				return this.callaza_i_clsAddOn;
			}
		}

		public CALLAZA_Bussiness CALLAZA_p_Bussiness
		{
			get
			{
				return this.CALLAZA_p_AddOn.CALLAZA_p_Bussiness;
			}
		}

        public string CALLAZA_p_Series
        {
            get
            {
                return _sSeries;
            }
        }

		public CALLAZA_FZPP(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject) : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
		{
			this.callaza_i_clsAddOn = callaza_a_clsAddOn;
			// _clsFVPLN is set only when the parent is a CALLAZA_FVPLN; loading, confirming and
			// cancelling all dereference it.
			if (callaza_a_ParentObject != null)
			{
				string fullName = base.CALLAZA_p_ParentObject.GetType().FullName;
                if (fullName == "CALLAZA.BANKA.CALLAZA_FVPLN")
                {
                    this._clsFVPLN = (CALLAZA_FVPLN)base.CALLAZA_p_ParentObject;
                }
			}

			// Indexes 1, 2 and 3 select the matrix query and the two duplicate-check queries from
			// the form's SQL source file.
			callaza_i_sSelectMatrix = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(base.CALLAZA_p_SqlSourceFileName, 1);
			callaza_i_sSelectDuplDoklad1 = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(base.CALLAZA_p_SqlSourceFileName, 2);
			callaza_i_sSelectDuplDoklad2 = CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(base.CALLAZA_p_SqlSourceFileName, 3);
		}

		protected override void CALLAZA_m_FormLoadEvent()
		{
			this.CALLAZA_m_LoadForm();
			base.CALLAZA_m_FormLoadEvent();
		}

		protected override void CALLAZA_m_DOUBLE_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
		{
			try
			{
				// Only rows numbered above zero in CALLAZA_MPP open the detail; any exception is
				// swallowed so the base handler still runs and sets BubbleEvent.
				if (pVal.Row > 0)
				{
					if (pVal.ItemUID == "CALLAZA_MPP")
					{
						this.CALLAZA_m_DetailDavky(ref pVal);
					}
				}
			}
			catch
			{
			}
			base.CALLAZA_m_DOUBLE_CLICK_BeforeActionTRUE(ref pVal, out BubbleEvent);
		}

		protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
		{
			BubbleEvent = true;
			try
			{
				switch (pVal.ItemUID)
                {
                    // Item "1" is checked only in update mode with at least one row; otherwise
                    // nothing is written to the parent and the base handler runs.
                    case "1":
						string t;
						string t1;
						string t2;
                        t = "";
                        t1 = "";
                        t2 = "";
                        if (pVal.FormMode == (int)SAPbouiCOM.BoFormMode.fm_UPDATE_MODE && _sboMatrix.RowCount > 0)
                        {
                            string s = "";
                            for (int i = 1; i <= _sboMatrix.RowCount; i++)
                            {
                                // GetLineData copies row i into the bound user data sources, so
                                // the _usd fields read that row's values.
                                _sboMatrix.GetLineData(i);
                                if (_usdYN.ValueEx == "Y")
                                {
                                    // The first ticked row sets a reference key; every later
                                    // ticked row must match it, e.g. "A|M|Y|N" followed by
                                    // "A|M|N|N" differs in the _usdGrouped part and cancels the
                                    // event.
                                    if (s == "")
                                    {
                                        s = _usdMena.ValueEx + "|" + _usdMethod.ValueEx + "|" + _usdGrouped.ValueEx + "|" + _usdInstP.ValueEx;
                                    }
                                    if (s != _usdMena.ValueEx + "|" + _usdMethod.ValueEx + "|" + _usdGrouped.ValueEx + "|" + _usdInstP.ValueEx)
                                    {
                                        t = "";
                                        BubbleEvent = false;
                                        callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_01");
                                        base.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg);
                                        // break leaves the row loop, so the rows after the
                                        // mismatch are not read.
                                        break;
                                    }
                                    else
                                    {
                                        // t collects each ticked series with a trailing comma; t1
                                        // and t2 come from the last ticked row, which equal every
                                        // ticked row's values because of the key check.
                                        t = t + _usdSeries.ValueEx + ",";
                                        t1 = _usdGrouped.ValueEx;
                                        t2 = _usdInstP.ValueEx;
                                    }
                                }
                            }

                            if (BubbleEvent)
                            {
                                if (t != "")
                                {
                                    // Drops the trailing comma, so "12,15," becomes "12,15"; with
                                    // no ticked row t stays empty and the queries get an empty
                                    // placeholder.
                                    t = t.Substring(0, t.Length - 1);
                                }
                                string qrs = callaza_i_sSelectDuplDoklad1.Replace("callaza_parameter", t);
								string firstRowDuplDoklad = CALLAZA_p_Bussiness.CALLAZA_m_GetFirstValueFromRecord(qrs);
								qrs = callaza_i_sSelectDuplDoklad2.Replace("callaza_parameter", t);
								// The first values returned by the two queries are compared; if
								// they differ, the user gets a Yes/No box, and only button 1 (Yes)
								// lets the confirm continue.
								if (CALLAZA_p_Bussiness.CALLAZA_m_GetFirstValueFromRecord(qrs) != firstRowDuplDoklad)
								{
									this.callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, this.callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE_02");
									this.callaza_i_sErrMsg = this.callaza_i_sErrMsg.Replace("%par1%", "\r\n");
									BubbleEvent = (this.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg, 2, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageYes, this.CALLAZA_p_Bussiness.CALLAZA_p_MessageNo, "") == 1);
                                }
                            }
                            if (BubbleEvent)
                            {
                                // Series list, _usdGrouped value and _usdInstP value are written
                                // to the parent before the form is closed.
                                _clsFVPLN.CALLAZA_p_SeriesPP = t;
                                _clsFVPLN.CALLAZA_p_GroupedPP = t1;
                                _clsFVPLN.CALLAZA_p_InstPPP = t2;
                                base.CALLAZA_p_SboForm.Close();
                            }
                        }
						break;

                    case "2":
                        // Item "2" clears the parent's series so it receives no selection.
                        _clsFVPLN.CALLAZA_p_SeriesPP = "";
                        break;
                }
			}
			catch (Exception ex)
			{
				// Exceptions are swallowed; BubbleEvent keeps whatever value it had when the error
				// occurred.
				string message = ex.Message;
			}
			// The base handler runs only when nothing above cancelled the event.
			if (BubbleEvent)
			{
				base.CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent);
			}
		}

		private void CALLAZA_m_LoadForm()
		{
			try
			{
				// All six toolbar icons are switched off while this form is active.
				base.CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
				// The matrix is filled first; the matrix object and data sources are fetched only
				// after that.
				CALLAZA_p_Bussiness.CALLAZA_m_SetMatrixFromDataSupply(base.CALLAZA_p_SboForm, "CALLAZA_MPP", callaza_i_sSelectMatrix);
				this._sboMatrix = (SAPbouiCOM.Matrix)base.CALLAZA_p_SboForm.Items.Item("CALLAZA_MPP").Specific;
				this._usdSeries = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_SER");
				this._usdMena = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_MEN");
				this._usdMethod = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_MET");
				this._usdGrouped = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_GRP");
				this._usdYN = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_YN");
				this._usdInstP = base.CALLAZA_p_SboForm.DataSources.UserDataSources.Item("S_CALLAZA_INST");
				// Tells the parent that this form is open; it needs _clsFVPLN to be set by the
				// constructor.
				this._clsFVPLN.CALLAZA_p_ActiveFZPP = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void CALLAZA_m_DetailDavky(ref SAPbouiCOM.ItemEvent pVal)
		{
			try
			{
				// The series in Col1 is kept so the detail form opened next can read it through
				// CALLAZA_p_Series.
				_sSeries = base.CALLAZA_p_Matrixes["CALLAZA_MPP"].CALLAZA_m_GetCellValue("Col1", pVal.Row);
				// The detail form gets this form as its parent, so it can read CALLAZA_p_Series.
				this.CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDPPLN", this);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}
