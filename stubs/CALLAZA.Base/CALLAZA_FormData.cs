// Replacement of the maker's add-on framework (CALLAZA.Base.FormDataSupply, .FormDataProcess,
// .Record): reading a form's record into its items and writing the items back into the user
// table, through the DI API.
// Reading: a select's column named like an item id gives that item its value (dates yyyyMMdd,
// numbers with a dot). Writing: an item bound to a field of the user table ("@TABLE".U_FIELD)
// writes that field; the additive values add fields no item shows (e.g. encrypted passwords).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.Base.Form;

namespace CALLAZA.Base.Record
{
    public class CALLAZA_RecordResult
    {
        internal CALLAZA_RecordResult(bool a_bChyba, string a_sPopis)
        {
            CALLAZA_p_IsError = a_bChyba;
            CALLAZA_p_ErrorDescription = a_sPopis ?? "";
        }

        public bool CALLAZA_p_IsError { get; private set; }
        public string CALLAZA_p_ErrorDescription { get; private set; }
    }

    /// <summary>Values written beside the items: data source id, table, field, value.</summary>
    public class CALLAZA_AdditiveValues
    {
        private readonly List<string[]> _zoznam = new List<string[]>();

        internal CALLAZA_AdditiveValues() { }

        public void Clear()
        {
            _zoznam.Clear();
        }

        public void CALLAZA_m_Add(string callaza_a_sDataSourceUID, string callaza_a_sTable, string callaza_a_sField, string callaza_a_sValue)
        {
            _zoznam.Add(new string[] { callaza_a_sDataSourceUID ?? "", callaza_a_sTable ?? "", callaza_a_sField ?? "", callaza_a_sValue ?? "" });
        }

        /// <summary>Field → value of one table.</summary>
        internal IEnumerable<KeyValuePair<string, string>> m_PreTabulku(string a_sTabulka)
        {
            foreach (string[] a in _zoznam)
            {
                if (string.Equals(a[1].TrimStart('@'), a_sTabulka.TrimStart('@'), StringComparison.OrdinalIgnoreCase)) yield return new KeyValuePair<string, string>(a[2], a[3]);
            }
        }
    }
}

namespace CALLAZA.Base.FormDataSupply
{
    /// <summary>The record(s) a form shows: the rows of its select and the one its items show.</summary>
    public class CALLAZA_FormDataSupply
    {
        private readonly CALLAZA_Form _form;
        private string _sSelect;
        private DataTable _dt;
        private int _iRiadok;

        internal CALLAZA_FormDataSupply(CALLAZA_Form a_form) { _form = a_form; }

        public int CALLAZA_p_RecordCount { get { return _dt == null ? 0 : _dt.Rows.Count; } }

        /// <summary>Runs the select and keeps its rows (the items keep their values until refreshed).</summary>
        public void CALLAZA_m_GetDataSupply(string callaza_a_sSelect)
        {
            _sSelect = callaza_a_sSelect;
            CALLAZA_m_RefreshDataSupply();
        }

        /// <summary>Runs the kept select again.</summary>
        public void CALLAZA_m_RefreshDataSupply()
        {
            if (_sSelect == null) return;
            if (_dt != null) _dt.Dispose();
            _dt = _form.p_Segment.CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(_sSelect);
            if (_iRiadok >= _dt.Rows.Count) _iRiadok = 0;
        }

        public void CALLAZA_m_MoveFirst()
        {
            _iRiadok = 0;
            if (CALLAZA_p_RecordCount > 0) CALLAZA_m_RefreshItemsValues(0);
        }

        public void CALLAZA_m_RefreshItemsValues()
        {
            CALLAZA_m_RefreshItemsValues(_iRiadok);
        }

        /// <summary>The items show the row's values; they count as unchanged again.</summary>
        public void CALLAZA_m_RefreshItemsValues(int callaza_a_iRow)
        {
            if (_dt == null || callaza_a_iRow < 0 || callaza_a_iRow >= _dt.Rows.Count) return;
            _iRiadok = callaza_a_iRow;
            m_Napln(_form, _dt.Rows[callaza_a_iRow]);
        }

        /// <summary>The items show the first row of another select (the kept rows stay).</summary>
        public void CALLAZA_m_SetItemsValuesFromRecord(string callaza_a_sSelect)
        {
            using (DataTable dt = _form.p_Segment.CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_a_sSelect))
            {
                if (dt.Rows.Count > 0) m_Napln(_form, dt.Rows[0]);
            }
        }

        private static void m_Napln(CALLAZA_Form a_form, DataRow a_r)
        {
            a_form.CALLAZA_p_SboForm.Freeze(true);
            try
            {
                foreach (CALLAZA_Item it in a_form.CALLAZA_p_Items)
                {
                    if (!a_r.Table.Columns.Contains(it.CALLAZA_p_UID)) continue;
                    it.CALLAZA_p_ValueConverted = CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Text(a_r[it.CALLAZA_p_UID]);
                    it.CALLAZA_p_ValueChanged = false;
                }
            }
            finally
            {
                a_form.CALLAZA_p_SboForm.Freeze(false);
            }
        }
    }
}

namespace CALLAZA.Base.FormDataProcess
{
    /// <summary>Adds, updates and deletes the form's records in a user table through the DI API.</summary>
    public class CALLAZA_FormDataProcess
    {
        private readonly CALLAZA_Form _form;

        internal CALLAZA_FormDataProcess(CALLAZA_Form a_form) { _form = a_form; }

        /// <summary>The form's record was added by CALLAZA_m_RecordEstablish and not yet saved by an update.</summary>
        public bool CALLAZA_p_RecordOnlyEstablished { get; private set; }

        /// <summary>
        /// Adds a record to the user table: the given code or the next free number, the fields of
        /// the items (when given) and the additive values; the code comes back.
        /// </summary>
        public CALLAZA.Base.Record.CALLAZA_RecordResult CALLAZA_m_RecordEstablish(string callaza_a_sTable, ref string callaza_a_sPrimaryKey, CALLAZA_Items callaza_a_clsItems, CALLAZA.Base.Record.CALLAZA_AdditiveValues callaza_a_clsAdditive)
        {
            try
            {
                SAPbobsCOM.Company company = _form.p_Segment.CALLAZA_p_SboCompany;
                string sKod = string.IsNullOrEmpty(callaza_a_sPrimaryKey) ? m_DalsiKod(callaza_a_sTable) : callaza_a_sPrimaryKey;
                SAPbobsCOM.UserTable ut = company.UserTables.Item(callaza_a_sTable.TrimStart('@'));
                ut.Code = sKod;
                ut.Name = sKod;
                m_Polia(ut, callaza_a_sTable, callaza_a_clsItems, callaza_a_clsAdditive);
                if (ut.Add() != 0) return new CALLAZA.Base.Record.CALLAZA_RecordResult(true, "@" + callaza_a_sTable.TrimStart('@') + ": " + company.GetLastErrorDescription());
                callaza_a_sPrimaryKey = sKod;
                CALLAZA_p_RecordOnlyEstablished = true;
                return new CALLAZA.Base.Record.CALLAZA_RecordResult(false, "");
            }
            catch (Exception ex)
            {
                return new CALLAZA.Base.Record.CALLAZA_RecordResult(true, ex.Message);
            }
        }

        /// <summary>Writes the fields of the items and the additive values into the record with the code.</summary>
        public CALLAZA.Base.Record.CALLAZA_RecordResult CALLAZA_m_RecordUpdate(string callaza_a_sTable, string callaza_a_sPrimaryKey, CALLAZA_Items callaza_a_clsItems, CALLAZA.Base.Record.CALLAZA_AdditiveValues callaza_a_clsAdditive)
        {
            try
            {
                SAPbobsCOM.Company company = _form.p_Segment.CALLAZA_p_SboCompany;
                SAPbobsCOM.UserTable ut = company.UserTables.Item(callaza_a_sTable.TrimStart('@'));
                if (!ut.GetByKey(callaza_a_sPrimaryKey ?? "")) return new CALLAZA.Base.Record.CALLAZA_RecordResult(true, "@" + callaza_a_sTable.TrimStart('@') + ": " + company.GetLastErrorDescription());
                m_Polia(ut, callaza_a_sTable, callaza_a_clsItems, callaza_a_clsAdditive);
                if (ut.Update() != 0) return new CALLAZA.Base.Record.CALLAZA_RecordResult(true, "@" + callaza_a_sTable.TrimStart('@') + ": " + company.GetLastErrorDescription());
                CALLAZA_p_RecordOnlyEstablished = false;
                return new CALLAZA.Base.Record.CALLAZA_RecordResult(false, "");
            }
            catch (Exception ex)
            {
                return new CALLAZA.Base.Record.CALLAZA_RecordResult(true, ex.Message);
            }
        }

        public void CALLAZA_m_RecordDelete(string callaza_a_sTable, string callaza_a_sPrimaryKey)
        {
            SAPbobsCOM.Company company = _form.p_Segment.CALLAZA_p_SboCompany;
            SAPbobsCOM.UserTable ut = company.UserTables.Item(callaza_a_sTable.TrimStart('@'));
            if (ut.GetByKey(callaza_a_sPrimaryKey ?? "") && ut.Remove() != 0) throw new InvalidOperationException("@" + callaza_a_sTable.TrimStart('@') + ": " + company.GetLastErrorDescription());
            CALLAZA_p_RecordOnlyEstablished = false;
        }

        /// <summary>False and the labels of the empty mandatory items when some is empty.</summary>
        public bool CALLAZA_m_TestMandatoryItems(ref string callaza_a_sErrMsg)
        {
            List<string> prazdne = new List<string>();
            foreach (CALLAZA_Item it in _form.CALLAZA_p_Items)
            {
                if (it.CALLAZA_p_Mandatory && (it.CALLAZA_p_Value ?? "").Trim() == "") prazdne.Add(it.CALLAZA_p_MandatoryErrMsg);
            }
            if (prazdne.Count == 0) return true;
            string sUvod = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(_form.p_Segment.CALLAZA_p_AddOnCode, "CALLAZA_Form", "CALLAZA_m_TestMandatoryItems_01");
            if (sUvod != "CALLAZA_m_TestMandatoryItems_01") prazdne.Insert(0, sUvod);
            callaza_a_sErrMsg = string.Join("\n", prazdne.ToArray());
            return false;
        }

        private void m_Polia(SAPbobsCOM.UserTable a_ut, string a_sTabulka, CALLAZA_Items a_items, CALLAZA.Base.Record.CALLAZA_AdditiveValues a_aditivne)
        {
            string sTab = "@" + a_sTabulka.TrimStart('@');
            if (a_items != null)
            {
                foreach (CALLAZA_Item it in a_items)
                {
                    if (!string.Equals(it.p_Tabulka, sTab, StringComparison.OrdinalIgnoreCase) || !it.p_Pole.StartsWith("U_")) continue;
                    a_ut.UserFields.Fields.Item(it.p_Pole).Value = it.CALLAZA_p_ValueConverted;
                }
            }
            if (a_aditivne != null)
            {
                foreach (KeyValuePair<string, string> kv in a_aditivne.m_PreTabulku(a_sTabulka)) a_ut.UserFields.Fields.Item(kv.Key).Value = kv.Value;
            }
        }

        /// <summary>The next free numeric code of the table.</summary>
        private string m_DalsiKod(string a_sTabulka)
        {
            int iMax = 0;
            using (DataTable dt = _form.p_Segment.CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable("SELECT \"Code\" FROM \"@" + a_sTabulka.TrimStart('@') + "\""))
            {
                foreach (DataRow r in dt.Rows)
                {
                    int i;
                    if (int.TryParse(r[0].ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && i > iMax) iMax = i;
                }
            }
            return (iMax + 1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
