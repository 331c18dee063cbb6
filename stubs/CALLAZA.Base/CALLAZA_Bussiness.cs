// Replacement of the maker's add-on framework (CALLAZA.Base.Bussiness, .DataSupply, .StoredProcs):
// the business base of a segment. It runs the segment's SQL (read from its SQL-source files) in
// the company through the DI API, answers module questions from the segment's module resource and
// the licence (which this replacement never has), reads the version records, and offers the small
// helpers the segments use (numbers, dates, matrix cells, item values).
//
// SQL-source file (<sql folder><name>_H.xml on HANA, _S.xml on MS SQL):
//   <application><selects><select uid="1"><content><![CDATA[SELECT ...]]></content></select>...</selects></application>
// CALLAZA_m_GetSelectFromXml(file, n) returns the text of the select whose uid is n.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CALLAZA.Base.Bussiness
{
    public class CALLAZA_Bussiness
    {
        protected string callaza_i_sFormName = "";
        protected string callaza_i_sErrMsg = "";
        private readonly CALLAZA.Base.AddOn.CALLAZA_AddOn _segment;
        private static readonly Dictionary<string, XDocument> _zdroje = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);

        public CALLAZA_Bussiness(CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_a_clsAddOn)
        {
            _segment = callaza_a_clsAddOn;
            callaza_a_clsAddOn.m_NastavBussiness(this);
            CALLAZA_p_GlobalCrypting = new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting(callaza_a_clsAddOn.CALLAZA_p_AddOnName, callaza_a_clsAddOn.CALLAZA_p_AddOnCode);
        }

        public SAPbobsCOM.Company CALLAZA_p_SboCompany { get { return _segment.CALLAZA_p_SboCompany; } }
        public SAPbouiCOM.Application CALLAZA_p_SboApplication { get { return _segment.CALLAZA_p_SboApplication; } }
        public CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting CALLAZA_p_GlobalCrypting { get; private set; }

        #region segment overrides

        /// <summary>
        /// A value of the company's administration the framework itself knows; it knows none, so the
        /// value stays and the answer is false (the segments ask the company service).
        /// </summary>
        public virtual bool CALLAZA_m_GetAdminInfo(string callaza_a_sCode, ref string callaza_a_sValue)
        {
            return false;
        }

        /// <summary>The segment reads its standard texts (yes, no, OK ...) here.</summary>
        public virtual void CALLAZA_m_ReadStandardMessages() { }

        #endregion

        #region SQL

        /// <summary>The select with uid callaza_a_iIndex from the SQL-source file.</summary>
        public string CALLAZA_m_GetSelectFromXml(string callaza_a_sFile, int callaza_a_iIndex)
        {
            XDocument doc;
            lock (_zdroje)
            {
                if (!_zdroje.TryGetValue(callaza_a_sFile, out doc))
                {
                    if (!File.Exists(callaza_a_sFile)) throw new FileNotFoundException("SQL source not found: " + callaza_a_sFile, callaza_a_sFile);
                    doc = XDocument.Load(callaza_a_sFile);
                    _zdroje[callaza_a_sFile] = doc;
                }
            }
            string sUid = callaza_a_iIndex.ToString(CultureInfo.InvariantCulture);
            XElement x = doc.Descendants("select").FirstOrDefault(e => (string)e.Attribute("uid") == sUid);
            if (x == null) throw new InvalidOperationException("SQL source " + Path.GetFileName(callaza_a_sFile) + " has no select " + sUid);
            XElement xObsah = x.Element("content");
            return (xObsah != null ? xObsah.Value : x.Value).Trim();
        }

        public DataTable CALLAZA_m_GetDataTable(string callaza_a_sSelect)
        {
            return m_Tabulka(CALLAZA_p_SboCompany, callaza_a_sSelect);
        }

        public void CALLAZA_m_ReleaseDataTable(DataTable callaza_a_dt)
        {
            if (callaza_a_dt != null) callaza_a_dt.Dispose();
        }

        public CALLAZA.Base.DataSupply.CALLAZA_DataSupply CALLAZA_m_GetDataSupply(string callaza_a_sSelect)
        {
            return new CALLAZA.Base.DataSupply.CALLAZA_DataSupply(CALLAZA_m_GetDataTable(callaza_a_sSelect));
        }

        /// <summary>Runs a statement; false and the database's text in callaza_a_sErrMsg when it fails.</summary>
        public bool CALLAZA_m_ExecSQLCommand(string callaza_a_sSql, ref string callaza_a_sErrMsg)
        {
            try
            {
                SAPbobsCOM.Recordset rs = (SAPbobsCOM.Recordset)CALLAZA_p_SboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                rs.DoQuery(callaza_a_sSql);
                return true;
            }
            catch (Exception ex)
            {
                callaza_a_sErrMsg = ex.Message;
                return false;
            }
        }

        public bool CALLAZA_m_ExecSQLCommand(string callaza_a_sSql)
        {
            string sErr = "";
            return CALLAZA_m_ExecSQLCommand(callaza_a_sSql, ref sErr);
        }

        /// <summary>The first column of the first row as text; "" when there is no row.</summary>
        public string CALLAZA_m_GetFirstValueFromRecord(string callaza_a_sSelect)
        {
            using (DataTable dt = CALLAZA_m_GetDataTable(callaza_a_sSelect))
            {
                return dt.Rows.Count > 0 && dt.Columns.Count > 0 ? m_Text(dt.Rows[0][0]) : "";
            }
        }

        /// <summary>
        /// Runs a stored procedure of the company with the given values (bound as parameters, in
        /// order) and returns the rows it gives back, or the error.
        /// </summary>
        public CALLAZA.Base.StoredProcs.CALLAZA_ResultSP CALLAZA_m_RunStoredProcedure(string callaza_a_sName, ArrayList callaza_a_alParameters)
        {
            CALLAZA.Base.StoredProcs.CALLAZA_ResultSP res = new CALLAZA.Base.StoredProcs.CALLAZA_ResultSP();
            try
            {
                using (DbConnection con = m_Spojenie(CALLAZA_p_SboCompany))
                using (DbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = callaza_a_sName;
                    cmd.CommandType = CommandType.StoredProcedure;
                    for (int i = 0; i < (callaza_a_alParameters == null ? 0 : callaza_a_alParameters.Count); i++)
                    {
                        DbParameter p = cmd.CreateParameter();
                        p.ParameterName = "p" + i.ToString(CultureInfo.InvariantCulture);
                        p.Value = callaza_a_alParameters[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    DataTable dt = new DataTable("ResultSP");
                    using (DbDataReader rd = cmd.ExecuteReader()) dt.Load(rd);
                    res.CALLAZA_p_ResultTable = dt;
                }
            }
            catch (Exception ex)
            {
                res.CALLAZA_p_IsError = true;
                res.CALLAZA_p_ErrorMsg = callaza_a_sName + ": " + ex.Message;
            }
            return res;
        }

        /// <summary>
        /// The rows of a select whose values are bound as parameters (:p0, :p1 ... in the text, in
        /// the order of the list), on a connection of its own to the company's database.
        /// </summary>
        public DataTable CALLAZA_m_GetDataTable(string callaza_a_sSelect, ArrayList callaza_a_alParameters)
        {
            using (DbConnection con = m_Spojenie(CALLAZA_p_SboCompany))
            using (DbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = callaza_a_sSelect;
                for (int i = 0; i < (callaza_a_alParameters == null ? 0 : callaza_a_alParameters.Count); i++)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "p" + i.ToString(CultureInfo.InvariantCulture);
                    p.Value = callaza_a_alParameters[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
                DataTable dt = new DataTable("Table");
                using (DbDataReader rd = cmd.ExecuteReader()) dt.Load(rd);
                return dt;
            }
        }

        /// <summary>The rows of a select through the DI API, as a table whose columns take the type of their values.</summary>
        internal static DataTable m_Tabulka(SAPbobsCOM.Company a_company, string a_sSelect)
        {
            SAPbobsCOM.Recordset rs = (SAPbobsCOM.Recordset)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
            rs.DoQuery(a_sSelect);
            List<object[]> riadky = new List<object[]>();
            int iPocet = rs.Fields.Count;
            while (!rs.EoF)
            {
                object[] a = new object[iPocet];
                for (int i = 0; i < iPocet; i++) a[i] = rs.Fields.Item(i).Value;
                riadky.Add(a);
                rs.MoveNext();
            }
            DataTable dt = new DataTable("Table");
            for (int i = 0; i < iPocet; i++)
            {
                Type t = null;
                foreach (object[] a in riadky)
                {
                    if (a[i] == null || a[i] is DBNull) continue;
                    Type t2 = a[i].GetType();
                    if (t == null) t = t2;
                    else if (t != t2) { t = typeof(string); break; }
                }
                string sMeno = rs.Fields.Item(i).Name;
                while (dt.Columns.Contains(sMeno)) sMeno += "_";
                dt.Columns.Add(sMeno, t ?? typeof(string));
            }
            foreach (object[] a in riadky)
            {
                DataRow r = dt.NewRow();
                for (int i = 0; i < iPocet; i++)
                {
                    object o = a[i];
                    if (o != null && !(o is DBNull) && dt.Columns[i].DataType == typeof(string) && !(o is string)) o = m_Text(o);
                    r[i] = o ?? DBNull.Value;
                }
                dt.Rows.Add(r);
            }
            return dt;
        }

        /// <summary>A value as text: dates yyyyMMdd, numbers with a dot.</summary>
        internal static string m_Text(object a_o)
        {
            if (a_o == null || a_o is DBNull) return "";
            if (a_o is DateTime) return ((DateTime)a_o).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return Convert.ToString(a_o, CultureInfo.InvariantCulture);
        }

        /// <summary>A connection of its own to the company's database (the HANA provider), for parameters the DI API cannot bind.</summary>
        private static DbConnection m_Spojenie(SAPbobsCOM.Company a_company)
        {
            string sServer = (a_company.Server ?? "").Trim();
            int iZav = sServer.IndexOf('@');
            if (iZav >= 0) sServer = sServer.Substring(iZav + 1);
            string s = "Server=" + m_Hodn(sServer.Length == 0 ? "127.0.0.1" : sServer) + ";";
            if (!a_company.UseTrusted && (a_company.DbUserName ?? "").Trim().Length > 0)
                s += "UserID=" + m_Hodn(a_company.DbUserName.Trim()) + ";Password=" + m_Hodn(a_company.DbPassword ?? "") + ";";
            s += "Current Schema=" + m_Hodn(a_company.CompanyDB) + ";";
            DbConnection con = new Sap.Data.Hana.HanaConnection(s);
            con.Open();
            return con;
        }

        private static string m_Hodn(string a_s)
        {
            return a_s.IndexOf(';') >= 0 || a_s.IndexOf('"') >= 0 || a_s.IndexOf('\'') >= 0 ? "\"" + a_s.Replace("\"", "\"\"") + "\"" : a_s;
        }

        #endregion

        #region versions

        /// <summary>
        /// The segment's record in the version table (keys ad, sp, ob, up, tdb, cl, clc, akt).
        /// callaza_a_bCreate creates the table when missing; with callaza_a_bRowRequired a
        /// missing record counts as a missing table. False when there is nothing to read.
        /// </summary>
        public bool CALLAZA_m_CheckVersionTable88(string callaza_a_sTable, string callaza_a_sAddOnCode, bool callaza_a_bCreate, ref Hashtable callaza_a_htVersions, bool callaza_a_bRowRequired)
        {
            string sErr;
            if (!CALLAZA_Struktura.m_VerziovaTabulka(CALLAZA_p_SboCompany, callaza_a_sTable, callaza_a_bCreate, out sErr)) return false;
            Dictionary<string, string> dic;
            bool bJe = CALLAZA_Struktura.m_CitajZaznam(CALLAZA_p_SboCompany, callaza_a_sTable, callaza_a_sAddOnCode, out dic);
            if (!bJe && callaza_a_bRowRequired) return false;
            foreach (string s in new string[] { "ad", "sp", "ob", "up", "tdb", "cl", "clc", "akt" })
            {
                string v;
                callaza_a_htVersions[s] = dic != null && dic.TryGetValue("U_" + s.ToUpperInvariant(), out v) ? v : "";
            }
            return true;
        }

        /// <summary>The same from the older version table, which has no UP and TDB versions.</summary>
        public bool CALLAZA_m_CheckVersionTable2007(string callaza_a_sTable, string callaza_a_sAddOnCode, ref Hashtable callaza_a_htVersions)
        {
            Dictionary<string, string> dic;
            if (!CALLAZA_Struktura.m_JeTabulka(CALLAZA_p_SboCompany, callaza_a_sTable)) return false;
            if (!CALLAZA_Struktura.m_CitajZaznam(CALLAZA_p_SboCompany, callaza_a_sTable, callaza_a_sAddOnCode, out dic)) return false;
            foreach (string s in new string[] { "ad", "sp", "ob", "cl", "clc", "akt" })
            {
                string v;
                callaza_a_htVersions[s] = dic.TryGetValue("U_" + s.ToUpperInvariant(), out v) ? v : "";
            }
            return true;
        }

        #endregion

        #region modules

        /// <summary>
        /// A module (and submodule) the company may use: one free of charge in the segment's module
        /// resource; the others only with a licence, which this replacement never has.
        /// </summary>
        public bool CALLAZA_m_IsRegisteredModul(string callaza_a_sModul, string callaza_a_sSubModul)
        {
            string[] a = m_Modul(_segment.CALLAZA_p_SubModuls, callaza_a_sModul + ";" + (callaza_a_sSubModul ?? ""));
            if (a == null) return false;
            return a[0] == "Y" || _segment.CALLAZA_m_VerifyLicences();
        }

        public bool CALLAZA_m_IsPermittedModul(string callaza_a_sModul)
        {
            return CALLAZA_m_IsPermittedModul(callaza_a_sModul, false, false);
        }

        /// <summary>
        /// A module the segment may use now: a free one, a licensed one, or - unless
        /// callaza_a_bLicenceOnly - without a licence one whose demo flag allows trying it.
        /// callaza_a_bMessage tells the user when it may not.
        /// </summary>
        public bool CALLAZA_m_IsPermittedModul(string callaza_a_sModul, bool callaza_a_bMessage, bool callaza_a_bLicenceOnly)
        {
            string[] a = m_Modul(_segment.CALLAZA_p_Moduls, callaza_a_sModul);
            bool bSmie = a != null && (a[0] == "Y" || _segment.CALLAZA_m_VerifyLicences() || (!callaza_a_bLicenceOnly && a[1] == "Y"));
            if (!bSmie && callaza_a_bMessage)
            {
                CALLAZA_p_SboApplication.MessageBox(CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(_segment.CALLAZA_p_AddOnCode, "CALLAZA_Bussiness", "CALLAZA_m_IsPermittedModul_01").Replace("%par1%", a != null && a.Length > 2 ? a[2] : callaza_a_sModul), 1, "Ok", "", "");
            }
            return bSmie;
        }

        private static string[] m_Modul(Hashtable a_ht, string a_sKluc)
        {
            if (a_ht == null || !a_ht.ContainsKey(a_sKluc)) return null;
            return a_ht[a_sKluc].ToString().Split(';');
        }

        #endregion

        #region helpers

        /// <summary>The number with leading zeros to the given width.</summary>
        public string CALLAZA_m_DoplnNaPocetZnakov(int callaza_a_iValue, int callaza_a_iWidth)
        {
            return callaza_a_iValue.ToString(CultureInfo.InvariantCulture).PadLeft(callaza_a_iWidth, '0');
        }

        /// <summary>Writes a value into an item of a form (edit text, combo box or check box).</summary>
        public void CALLAZA_m_SetItemValue(SAPbouiCOM.Form callaza_a_sboForm, string callaza_a_sItemUID, string callaza_a_sValue)
        {
            object spec = callaza_a_sboForm.Items.Item(callaza_a_sItemUID).Specific;
            if (spec is SAPbouiCOM.EditText) ((SAPbouiCOM.EditText)spec).Value = callaza_a_sValue ?? "";
            else if (spec is SAPbouiCOM.ComboBox) ((SAPbouiCOM.ComboBox)spec).Select(callaza_a_sValue ?? "", SAPbouiCOM.BoSearchKey.psk_ByValue);
            else if (spec is SAPbouiCOM.CheckBox) ((SAPbouiCOM.CheckBox)spec).Checked = callaza_a_sValue == ((SAPbouiCOM.CheckBox)spec).ValOn;
            else throw new InvalidOperationException("CALLAZA_m_SetItemValue: item " + callaza_a_sItemUID + " holds no value");
        }

        public string CALLAZA_m_GetMatrixCellValue(SAPbouiCOM.Matrix callaza_a_sboMatrix, string callaza_a_sColumn, int callaza_a_iRow)
        {
            return ((SAPbouiCOM.EditText)callaza_a_sboMatrix.Columns.Item(callaza_a_sColumn).Cells.Item(callaza_a_iRow).Specific).Value;
        }

        public void CALLAZA_m_SetMatrixCellValue(SAPbouiCOM.Matrix callaza_a_sboMatrix, string callaza_a_sColumn, int callaza_a_iRow, string callaza_a_sValue)
        {
            ((SAPbouiCOM.EditText)callaza_a_sboMatrix.Columns.Item(callaza_a_sColumn).Cells.Item(callaza_a_iRow).Specific).Value = callaza_a_sValue ?? "";
        }

        /// <summary>Fills the matrix with the rows of the select; a column of the select fills the matrix column of its name.</summary>
        public void CALLAZA_m_SetMatrixFromDataSupply(SAPbouiCOM.Form callaza_a_sboForm, string callaza_a_sMatrixUID, string callaza_a_sSelect)
        {
            SAPbouiCOM.Matrix mx = (SAPbouiCOM.Matrix)callaza_a_sboForm.Items.Item(callaza_a_sMatrixUID).Specific;
            using (DataTable dt = CALLAZA_m_GetDataTable(callaza_a_sSelect))
            {
                callaza_a_sboForm.Freeze(true);
                try
                {
                    mx.Clear();
                    mx.AddRow(dt.Rows.Count);
                    List<string> stlpce = new List<string>();
                    foreach (SAPbouiCOM.Column c in mx.Columns) if (dt.Columns.Contains(c.UniqueID)) stlpce.Add(c.UniqueID);
                    for (int r = 0; r < dt.Rows.Count; r++)
                    {
                        foreach (string s in stlpce) CALLAZA_m_SetMatrixCellValue(mx, s, r + 1, m_Text(dt.Rows[r][s]));
                    }
                }
                finally
                {
                    callaza_a_sboForm.Freeze(false);
                }
            }
        }

        /// <summary>A number from text written with a dot or a comma; 0 when empty.</summary>
        public decimal CALLAZA_m_ParseDecimal(string callaza_a_sValue)
        {
            string s = (callaza_a_sValue ?? "").Trim().Replace(" ", "");
            if (s == "") return 0m;
            if (s.IndexOf(',') >= 0 && s.IndexOf('.') < 0) s = s.Replace(',', '.');
            else s = s.Replace(",", "");
            return decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }

        public int CALLAZA_m_ParseInt(string callaza_a_sValue)
        {
            return (int)Math.Truncate(CALLAZA_m_ParseDecimal(callaza_a_sValue));
        }

        /// <summary>The number rounded to the given decimals, with a dot (and, when asked, grouped thousands).</summary>
        public string CALLAZA_m_TransformNumberToString(decimal callaza_a_dValue, int callaza_a_iDecimals, bool callaza_a_bThousands)
        {
            decimal d = Math.Round(callaza_a_dValue, callaza_a_iDecimals, MidpointRounding.AwayFromZero);
            return d.ToString((callaza_a_bThousands ? "#,0" : "0") + (callaza_a_iDecimals > 0 ? "." + new string('0', callaza_a_iDecimals) : ""), CultureInfo.InvariantCulture);
        }

        public string CALLAZA_m_TransformNumberToString(decimal callaza_a_dValue, int callaza_a_iDecimals)
        {
            return CALLAZA_m_TransformNumberToString(callaza_a_dValue, callaza_a_iDecimals, false);
        }

        /// <summary>Today as yyyyMMdd; callaza_a_bQuoted gives it as an SQL text literal.</summary>
        public string CALLAZA_m_GetCurrentDateForSQL(bool callaza_a_bQuoted)
        {
            string s = DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return callaza_a_bQuoted ? "'" + s + "'" : s;
        }

        /// <summary>Whether the file exists: path without extension, and the extension (with or without its dot).</summary>
        public bool CALLAZA_m_IsFileExisting(string callaza_a_sPathWithoutExtension, string callaza_a_sExtension)
        {
            string sExt = callaza_a_sExtension ?? "";
            if (sExt != "" && !sExt.StartsWith(".")) sExt = "." + sExt;
            return File.Exists(callaza_a_sPathWithoutExtension + sExt);
        }

        #endregion
    }
}

namespace CALLAZA.Base.StoredProcs
{
    public class CALLAZA_ResultSP
    {
        public bool CALLAZA_p_IsError { get; internal set; }
        public string CALLAZA_p_ErrorMsg { get; internal set; } = "";
        public System.Data.DataTable CALLAZA_p_ResultTable { get; internal set; } = new System.Data.DataTable("ResultSP");
    }
}

namespace CALLAZA.Base.DataSupply
{
    /// <summary>The rows of a select, their values as text (dates yyyyMMdd, numbers with a dot).</summary>
    public class CALLAZA_DataSupply : IDisposable
    {
        public CALLAZA_DataSupply(System.Data.DataTable callaza_a_dt)
        {
            CALLAZA_p_Rows = new List<CALLAZA_DataSupplyRow>();
            foreach (System.Data.DataRow r in callaza_a_dt.Rows) CALLAZA_p_Rows.Add(new CALLAZA_DataSupplyRow(r));
            callaza_a_dt.Dispose();
        }

        public List<CALLAZA_DataSupplyRow> CALLAZA_p_Rows { get; private set; }

        public void Dispose()
        {
            CALLAZA_p_Rows.Clear();
        }
    }

    public class CALLAZA_DataSupplyRow
    {
        internal CALLAZA_DataSupplyRow(System.Data.DataRow a_r)
        {
            CALLAZA_p_Columns = new CALLAZA_DataSupplyColumns();
            foreach (System.Data.DataColumn c in a_r.Table.Columns)
            {
                CALLAZA_p_Columns.m_Pridaj(c.ColumnName, CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Text(a_r[c]));
            }
        }

        public CALLAZA_DataSupplyColumns CALLAZA_p_Columns { get; private set; }
    }

    public class CALLAZA_DataSupplyColumns
    {
        private readonly Dictionary<string, CALLAZA_DataSupplyColumn> _dic = new Dictionary<string, CALLAZA_DataSupplyColumn>(StringComparer.OrdinalIgnoreCase);

        internal CALLAZA_DataSupplyColumns() { }

        public CALLAZA_DataSupplyColumn this[string callaza_a_sName]
        {
            get
            {
                CALLAZA_DataSupplyColumn c;
                if (!_dic.TryGetValue(callaza_a_sName, out c)) throw new KeyNotFoundException("The select has no column " + callaza_a_sName);
                return c;
            }
        }

        internal void m_Pridaj(string a_sMeno, string a_sHodnota)
        {
            _dic[a_sMeno] = new CALLAZA_DataSupplyColumn(a_sHodnota);
        }
    }

    public class CALLAZA_DataSupplyColumn
    {
        internal CALLAZA_DataSupplyColumn(string a_sHodnota)
        {
            CALLAZA_p_Value = a_sHodnota;
        }

        public string CALLAZA_p_Value { get; private set; }
    }
}
