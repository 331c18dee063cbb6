// The batch detail, opened by a double click on a batch in the pick CALLAZA_FZPP: lists the queued
// payment orders of the batch its parent keeps (CALLAZA_FZPP.CALLAZA_p_Series), read only.
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace CALLAZA.BANKA
{
    public class CALLAZA_FDPPLN : CALLAZA.Base.Form.CALLAZA_Form
    {
        private CALLAZA_AddOn callaza_i_clsAddOn;
        private string callaza_i_sSelectMatrix = "";

        public CALLAZA_FDPPLN(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_sFormName = "CALLAZA_FDPPLN";
            callaza_i_clsAddOn = callaza_a_clsAddOn;
            // The query text is read once when the form is built and kept in
            // callaza_i_sSelectMatrix, so every load runs the same select with only the series
            // value changing.
            callaza_i_sSelectMatrix = callaza_a_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_GetSelectFromXml(CALLAZA_p_SqlSourceFileName, 1);
        }

        /// <summary>
        /// Fills the matrix in one pass and calls the base load event last, so any base handling
        /// runs after the rows already exist.
        /// </summary>
        protected override void CALLAZA_m_FormLoadEvent()
        {
            // All six flags are false, so none of these toolbar icons is active on this form.
            CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
            SAPbouiCOM.Matrix callaza_l_sboMatrix = (SAPbouiCOM.Matrix)CALLAZA_p_SboForm.Items.Item("CALLAZA_MPL").Specific;
            ArrayList callaza_l_al = new ArrayList();
            // The parent must be a CALLAZA_FZPP, or this cast throws InvalidCastException. Its
            // series is the only query parameter.
            callaza_l_al.Add(((CALLAZA_FZPP)CALLAZA_p_ParentObject).CALLAZA_p_Series);
            using (DataTable callaza_l_dt = callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_i_sSelectMatrix, callaza_l_al))
            {
                // All rows are added at once before filling. Matrix rows count from 1, so data row
                // 0 is written to matrix row 1.
                callaza_l_sboMatrix.AddRow(callaza_l_dt.Rows.Count);
                for (int callaza_l_iRow = 0; callaza_l_iRow < callaza_l_dt.Rows.Count; callaza_l_iRow++)
                {
                    foreach (DataColumn callaza_l_dc in callaza_l_dt.Columns)
                    {
                        // Each result column name must match a matrix column. Values go out as
                        // invariant-culture text, so 1234.5 is sent as "1234.5" whatever the
                        // user's locale, and a DBNull becomes "".
                        callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_SetMatrixCellValue(callaza_l_sboMatrix, callaza_l_dc.ColumnName, callaza_l_iRow + 1,
                            Convert.ToString(callaza_l_dt.Rows[callaza_l_iRow][callaza_l_dc], CultureInfo.InvariantCulture));
                    }
                }
            }
            base.CALLAZA_m_FormLoadEvent();
        }
    }
}
