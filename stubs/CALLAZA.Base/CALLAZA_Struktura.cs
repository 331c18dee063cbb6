// Replacement of the maker's add-on framework (CALLAZA.Base.Bussiness): the company structures a
// segment needs (user tables and fields) and the version records of the main add-on, made and
// written through the DI API (UserTablesMD, UserFieldsMD, UserTables).
//
// Structure dataset (a segment's CALLAZA_Company.xml), table "Table", one row a user table or a field:
//   table        name of the table without "@" (a field on a client table names that table, e.g. OCRD)
//   field        empty for a table row; the field name without "U_" for a field row
//   description  description of the table or field
//   tabletype    table row: 0 no object (default), 1 master data, 3 document, ...
//   type         field row: A text, M memo, N whole number, D date, B number with decimals
//   subtype      B: sum, price, rate, quantity, percent, measure; A: time, address, phone, link, image
//   size         length of a text field (numbers: 11)
//   default      default value
//   mandatory    Y when the field must be filled (forms check it before saving)
//   values       valid values "value=description;value=description"
// A user table row must come before the rows of its fields.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace CALLAZA.Base.Bussiness
{
    internal static class CALLAZA_Struktura
    {
        private static readonly string[] c_asVerzie = { "AD", "SP", "OB", "UP", "TDB", "CL", "CLC", "AKT" };

        /// <summary>Creates every missing table and field of the dataset; false and the first error otherwise.</summary>
        internal static bool m_Zaisti(SAPbobsCOM.Company a_company, DataSet a_ds, out string a_sChyba)
        {
            a_sChyba = "";
            if (a_ds == null || !a_ds.Tables.Contains("Table")) { a_sChyba = "The company structure has no table \"Table\"."; return false; }
            DataTable dt = a_ds.Tables["Table"];
            HashSet<string> uzivatelske = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in dt.Rows)
            {
                string sTab = m_S(r, "table");
                string sPole = m_S(r, "field");
                if (sTab == "") continue;
                if (sPole == "")
                {
                    uzivatelske.Add(sTab);
                    if (!m_JeTabulka(a_company, sTab))
                    {
                        int iTyp;
                        int.TryParse(m_S(r, "tabletype"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iTyp);
                        if (!m_PridajTabulku(a_company, sTab, m_S(r, "description"), (SAPbobsCOM.BoUTBTableType)iTyp, out a_sChyba)) return false;
                    }
                    continue;
                }
                string sTabulkaDb = uzivatelske.Contains(sTab) ? "@" + sTab : sTab;
                if (m_JePole(a_company, sTabulkaDb, "U_" + sPole)) continue;

                SAPbobsCOM.UserFieldsMD uf = (SAPbobsCOM.UserFieldsMD)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserFields);
                uf.TableName = sTabulkaDb;
                uf.Name = sPole;
                uf.Description = m_S(r, "description") == "" ? sPole : m_S(r, "description");
                uf.Type = m_Typ(m_S(r, "type"));
                uf.SubType = m_Podtyp(m_S(r, "subtype"));
                int iVelkost;
                if (int.TryParse(m_S(r, "size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iVelkost) && iVelkost > 0) uf.EditSize = iVelkost;
                if (m_S(r, "default") != "") uf.DefaultValue = m_S(r, "default");
                uf.Mandatory = m_S(r, "mandatory") == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO;
                string sHodnoty = m_S(r, "values");
                if (sHodnoty != "")
                {
                    bool bPrva = true;
                    foreach (string s in sHodnoty.Split(';'))
                    {
                        if (s.Trim() == "") continue;
                        int iRovna = s.IndexOf('=');
                        if (!bPrva) uf.ValidValues.Add();
                        uf.ValidValues.Value = iRovna < 0 ? s.Trim() : s.Substring(0, iRovna).Trim();
                        uf.ValidValues.Description = iRovna < 0 ? s.Trim() : s.Substring(iRovna + 1).Trim();
                        bPrva = false;
                    }
                }
                if (uf.Add() != 0)
                {
                    a_sChyba = sTabulkaDb + ".U_" + sPole + ": " + a_company.GetLastErrorDescription();
                    return false;
                }
            }
            return true;
        }

        /// <summary>The version table (a user table with the version fields); created when asked and missing.</summary>
        internal static bool m_VerziovaTabulka(SAPbobsCOM.Company a_company, string a_sTabulka, bool a_bVytvor, out string a_sChyba)
        {
            a_sChyba = "";
            if (!m_JeTabulka(a_company, a_sTabulka))
            {
                if (!a_bVytvor) { a_sChyba = "@" + a_sTabulka + " does not exist."; return false; }
                if (!m_PridajTabulku(a_company, a_sTabulka, "Verzie segmentov", SAPbobsCOM.BoUTBTableType.bott_NoObject, out a_sChyba)) return false;
            }
            foreach (string s in c_asVerzie)
            {
                if (m_JePole(a_company, "@" + a_sTabulka, "U_" + s)) continue;
                if (!a_bVytvor) { a_sChyba = "@" + a_sTabulka + ".U_" + s + " does not exist."; return false; }
                SAPbobsCOM.UserFieldsMD uf = (SAPbobsCOM.UserFieldsMD)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserFields);
                uf.TableName = "@" + a_sTabulka;
                uf.Name = s;
                uf.Description = s;
                uf.Type = SAPbobsCOM.BoFieldTypes.db_Alpha;
                uf.EditSize = s == "AKT" ? 1 : 30;
                if (uf.Add() != 0) { a_sChyba = "@" + a_sTabulka + ".U_" + s + ": " + a_company.GetLastErrorDescription(); return false; }
            }
            return true;
        }

        /// <summary>The fields of a user table's record by its code; false when there is no such record.</summary>
        internal static bool m_CitajZaznam(SAPbobsCOM.Company a_company, string a_sTabulka, string a_sKod, out Dictionary<string, string> a_dic)
        {
            a_dic = null;
            SAPbobsCOM.UserTable ut = a_company.UserTables.Item(a_sTabulka);
            if (!ut.GetByKey(a_sKod)) return false;
            a_dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < ut.UserFields.Fields.Count; i++)
            {
                SAPbobsCOM.Field f = ut.UserFields.Fields.Item(i);
                a_dic[f.Name] = CALLAZA_Bussiness.m_Text(f.Value);
            }
            return true;
        }

        /// <summary>Writes a user table's record by its code (adds it when it is not there).</summary>
        internal static bool m_ZapisZaznam(SAPbobsCOM.Company a_company, string a_sTabulka, string a_sKod, IDictionary<string, string> a_dic, out string a_sChyba)
        {
            a_sChyba = "";
            SAPbobsCOM.UserTable ut = a_company.UserTables.Item(a_sTabulka);
            bool bJe = ut.GetByKey(a_sKod);
            if (!bJe)
            {
                ut.Code = a_sKod;
                ut.Name = a_sKod;
            }
            foreach (KeyValuePair<string, string> kv in a_dic) ut.UserFields.Fields.Item(kv.Key).Value = kv.Value ?? "";
            int iVysledok = bJe ? ut.Update() : ut.Add();
            if (iVysledok != 0) { a_sChyba = "@" + a_sTabulka + " " + a_sKod + ": " + a_company.GetLastErrorDescription(); return false; }
            return true;
        }

        internal static bool m_JeTabulka(SAPbobsCOM.Company a_company, string a_sTabulka)
        {
            SAPbobsCOM.UserTablesMD ut = (SAPbobsCOM.UserTablesMD)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserTables);
            return ut.GetByKey(a_sTabulka);
        }

        /// <summary>Whether the column is in the table: a select of it that reads no row runs.</summary>
        private static bool m_JePole(SAPbobsCOM.Company a_company, string a_sTabulka, string a_sPole)
        {
            try
            {
                SAPbobsCOM.Recordset rs = (SAPbobsCOM.Recordset)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
                rs.DoQuery("SELECT \"" + a_sPole + "\" FROM \"" + a_sTabulka + "\" WHERE 1 = 0");
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool m_PridajTabulku(SAPbobsCOM.Company a_company, string a_sTabulka, string a_sPopis, SAPbobsCOM.BoUTBTableType a_eTyp, out string a_sChyba)
        {
            a_sChyba = "";
            SAPbobsCOM.UserTablesMD ut = (SAPbobsCOM.UserTablesMD)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserTables);
            ut.TableName = a_sTabulka;
            ut.TableDescription = a_sPopis == "" ? a_sTabulka : a_sPopis;
            ut.TableType = a_eTyp;
            if (ut.Add() != 0)
            {
                a_sChyba = "@" + a_sTabulka + ": " + a_company.GetLastErrorDescription();
                return false;
            }
            return true;
        }

        private static SAPbobsCOM.BoFieldTypes m_Typ(string a_s)
        {
            switch (a_s)
            {
                case "M": return SAPbobsCOM.BoFieldTypes.db_Memo;
                case "N": return SAPbobsCOM.BoFieldTypes.db_Numeric;
                case "D": return SAPbobsCOM.BoFieldTypes.db_Date;
                case "B": return SAPbobsCOM.BoFieldTypes.db_Float;
                default: return SAPbobsCOM.BoFieldTypes.db_Alpha;
            }
        }

        private static SAPbobsCOM.BoFldSubTypes m_Podtyp(string a_s)
        {
            switch ((a_s ?? "").ToLowerInvariant())
            {
                case "sum": return SAPbobsCOM.BoFldSubTypes.st_Sum;
                case "price": return SAPbobsCOM.BoFldSubTypes.st_Price;
                case "rate": return SAPbobsCOM.BoFldSubTypes.st_Rate;
                case "quantity": return SAPbobsCOM.BoFldSubTypes.st_Quantity;
                case "percent": return SAPbobsCOM.BoFldSubTypes.st_Percentage;
                case "measure": return SAPbobsCOM.BoFldSubTypes.st_Measurement;
                case "time": return SAPbobsCOM.BoFldSubTypes.st_Time;
                case "address": return SAPbobsCOM.BoFldSubTypes.st_Address;
                case "phone": return SAPbobsCOM.BoFldSubTypes.st_Phone;
                case "link": return SAPbobsCOM.BoFldSubTypes.st_Link;
                case "image": return SAPbobsCOM.BoFldSubTypes.st_Image;
                default: return SAPbobsCOM.BoFldSubTypes.st_None;
            }
        }

        private static string m_S(DataRow a_r, string a_sStlpec)
        {
            return a_r.Table.Columns.Contains(a_sStlpec) && !(a_r[a_sStlpec] is DBNull) ? a_r[a_sStlpec].ToString().Trim() : "";
        }
    }
}
