// Stand-in of the ERP's DI API (SAPbobsCOM), user tables: UserTablesMD / UserFieldsMD create a user
// table ("@NAME" with Code and Name) and its fields (U_NAME) as columns of the company's database;
// UserTables.Item(name) reads and writes a user table's records by Code (values given as text are
// turned into the column's type).
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    public enum BoUTBTableType { bott_NoObject = 0, bott_Document = 1, bott_DocumentLines = 2, bott_MasterData = 3, bott_MasterDataLines = 4, bott_NoObjectAutoIncrement = 6 }

    public enum BoFieldTypes { db_Alpha = 0, db_Memo = 1, db_Numeric = 2, db_Date = 3, db_Float = 4 }

    public enum BoFldSubTypes
    {
        st_None = 0, st_Phone = 35, st_Percentage = 37, st_Address = 63, st_Checkbox = 67, st_Link = 66, st_Image = 73,
        st_Measurement = 77, st_Price = 80, st_Quantity = 81, st_Rate = 82, st_Sum = 83, st_Time = 84
    }

    public class UserTablesMD
    {
        private readonly Company _company;

        internal UserTablesMD(Company a_company)
        {
            _company = a_company;
            TableName = ""; TableDescription = "";
        }

        public string TableName { get; set; }
        public string TableDescription { get; set; }
        public BoUTBTableType TableType { get; set; }

        /// <summary>Whether the user table exists (TableName without "@").</summary>
        public bool GetByKey(string a_sTableName)
        {
            // Only TableName is set here; TableDescription and TableType keep whatever they held,
            // whereas the DI API's GetByKey loads all of the user table's properties.
            object o = _company.m_Skalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = :p0", "@" + (a_sTableName ?? "").TrimStart('@'));
            bool bJe = Convert.ToInt32(o, CultureInfo.InvariantCulture) > 0;
            if (bJe) TableName = (a_sTableName ?? "").TrimStart('@');
            return bJe;
        }

        /// <summary>Creates "@TableName" with Code and Name; 0 = done, else the error code.</summary>
        public int Add()
        {
            string sMeno = (TableName ?? "").Trim().TrimStart('@');
            if (sMeno.Length == 0 || sMeno.Length > 19) return _company.m_Chyba(-5002, "Neplatné meno užívateľskej tabuľky '" + sMeno + "'.");
            return _company.m_Zapis(delegate
            {
                object o = _company.m_Skalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = :p0", "@" + sMeno);
                if (Convert.ToInt32(o, CultureInfo.InvariantCulture) > 0) throw new COMException("Tabuľka @" + sMeno + " už existuje.", -2035);
                // TableType is never read, so every table type gets only the Code and Name
                // columns. The DI API adds further system columns for document and master data
                // table types.
                _company.m_Vykonaj("CREATE TABLE \"@" + sMeno + "\" (\"Code\" VARCHAR(50) NOT NULL PRIMARY KEY, \"Name\" VARCHAR(100))");
            });
        }
    }

    public class ValidValuesMD
    {
        private readonly List<string[]> _lst = new List<string[]> { new string[] { "", "" } };
        private int _i;

        internal ValidValuesMD() { }

        public int Count { get { return _lst.Count; } }
        public string Value { get { return _lst[_i][0]; } set { _lst[_i][0] = value ?? ""; } }
        public string Description { get { return _lst[_i][1]; } set { _lst[_i][1] = value ?? ""; } }

        public void Add()
        {
            _lst.Add(new string[] { "", "" });
            _i = _lst.Count - 1;
        }

        public void SetCurrentLine(int a_i) { _i = a_i; }
    }

    public class UserFieldsMD
    {
        private readonly Company _company;

        internal UserFieldsMD(Company a_company)
        {
            _company = a_company;
            TableName = ""; Name = ""; Description = ""; DefaultValue = "";
            Type = BoFieldTypes.db_Alpha;
            EditSize = 10;
            Mandatory = BoYesNoEnum.tNO;
            ValidValues = new ValidValuesMD();
        }

        public string TableName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public BoFieldTypes Type { get; set; }
        public BoFldSubTypes SubType { get; set; }
        public int EditSize { get; set; }
        public int Size { get { return EditSize; } set { EditSize = value; } }
        public string DefaultValue { get; set; }
        public BoYesNoEnum Mandatory { get; set; }
        public ValidValuesMD ValidValues { get; private set; }

        /// <summary>Adds the column U_Name to TableName ("@NAME" of a user table or a client table); 0 = done.</summary>
        public int Add()
        {
            string sTab = (TableName ?? "").Trim();
            string sPole = "U_" + (Name ?? "").Trim();
            if (sTab.Length == 0 || sPole.Length < 3) return _company.m_Chyba(-5002, "Chýba tabuľka alebo meno poľa.");
            string sTyp;
            switch (Type)
            {
                case BoFieldTypes.db_Memo: sTyp = "NCLOB"; break;
                case BoFieldTypes.db_Numeric: sTyp = "INTEGER"; break;
                case BoFieldTypes.db_Date: sTyp = SubType == BoFldSubTypes.st_Time ? "INTEGER" : "TIMESTAMP"; break;
                case BoFieldTypes.db_Float: sTyp = "DECIMAL(21,6)"; break;
                default: sTyp = "VARCHAR(" + Math.Max(1, EditSize).ToString(CultureInfo.InvariantCulture) + ")"; break;
            }
            // Description, DefaultValue, Mandatory and ValidValues are never written, and SubType
            // is read only to choose the time column type. The DI API stores these settings with
            // the field.
            return _company.m_Zapis(delegate
            {
                object o = _company.m_Skalar("SELECT COUNT(*) FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = :p0 AND column_name = :p1", sTab, sPole);
                if (Convert.ToInt32(o, CultureInfo.InvariantCulture) > 0) throw new COMException("Pole " + sTab + "." + sPole + " už existuje.", -2035);
                _company.m_Vykonaj("ALTER TABLE \"" + sTab + "\" ADD \"" + sPole + "\" " + sTyp);
            });
        }
    }

    public class UserTables
    {
        private readonly Company _company;

        internal UserTables(Company a_company) { _company = a_company; }

        /// <summary>A user table by its name without "@".</summary>
        public UserTable Item(object a_index)
        {
            return new UserTable(_company, Convert.ToString(a_index, CultureInfo.InvariantCulture).TrimStart('@'));
        }
    }

    public class UserTable
    {
        private readonly Company _company;
        private bool _bNacitany;

        internal UserTable(Company a_company, string a_sMeno)
        {
            _company = a_company;
            TableName = a_sMeno;
            Code = ""; Name = "";
            UserFields = new UserFields(a_company.m_UzivatelskePolia("@" + a_sMeno));
        }

        public string TableName { get; private set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public UserFields UserFields { get; private set; }

        public bool GetByKey(string a_sCode)
        {
            List<Dictionary<string, object>> lst = _company.m_Riadky("SELECT * FROM \"@" + TableName + "\" WHERE \"Code\" = :p0", a_sCode ?? "");
            if (lst.Count == 0)
            {
                _company.m_Chyba(-2028, "@" + TableName + ": záznam '" + a_sCode + "' neexistuje.");
                _bNacitany = false;
                return false;
            }
            Dictionary<string, object> r = lst[0];
            Code = Convert.ToString(Company.m_Hodnota(r, "Code", ""), CultureInfo.InvariantCulture);
            Name = Convert.ToString(Company.m_Hodnota(r, "Name", ""), CultureInfo.InvariantCulture);
            foreach (Field f in UserFields.Fields.p_Zoznam) f.m_Nastav(Company.m_Hodnota(r, f.Name, null) ?? "");
            _bNacitany = true;
            return true;
        }

        public int Add()
        {
            if ((Code ?? "").Trim().Length == 0) return _company.m_Chyba(-5002, "@" + TableName + ": prázdny kód.");
            return _company.m_Zapis(delegate
            {
                List<KeyValuePair<string, object>> lst = new List<KeyValuePair<string, object>>();
                lst.Add(new KeyValuePair<string, object>("Code", Code));
                lst.Add(new KeyValuePair<string, object>("Name", Name ?? ""));
                foreach (Field f in UserFields.Fields.p_Zoznam)
                    if (f.p_Zmenene) lst.Add(new KeyValuePair<string, object>(f.Name, m_Hodnota(f.Name, f.Value)));
                object o = _company.m_Skalar("SELECT COUNT(*) FROM \"@" + TableName + "\" WHERE \"Code\" = :p0", Code);
                if (Convert.ToInt32(o, CultureInfo.InvariantCulture) > 0) throw new COMException("@" + TableName + ": kód '" + Code + "' už existuje.", -2035);
                _company.m_Vloz("@" + TableName, lst);
            });
        }

        public int Update()
        {
            if (!_bNacitany) return _company.m_Chyba(-5002, "@" + TableName + ": najprv GetByKey.");
            return _company.m_Zapis(delegate
            {
                List<string> sady = new List<string> { "\"Name\" = :p0" };
                List<object> hodnoty = new List<object> { _company.m_Orez("@" + TableName, "Name", Name ?? "") };
                foreach (Field f in UserFields.Fields.p_Zoznam)
                {
                    if (!f.p_Zmenene) continue;
                    sady.Add("\"" + f.Name + "\" = :p" + hodnoty.Count.ToString(CultureInfo.InvariantCulture));
                    hodnoty.Add(_company.m_Orez("@" + TableName, f.Name, m_Hodnota(f.Name, f.Value)));
                }
                hodnoty.Add(Code);
                _company.m_Vykonaj("UPDATE \"@" + TableName + "\" SET " + string.Join(", ", sady) + " WHERE \"Code\" = :p" + (hodnoty.Count - 1).ToString(CultureInfo.InvariantCulture), hodnoty.ToArray());
            });
        }

        public int Remove()
        {
            if (!_bNacitany) return _company.m_Chyba(-5002, "@" + TableName + ": najprv GetByKey.");
            return _company.m_Zapis(delegate
            {
                _company.m_Vykonaj("DELETE FROM \"@" + TableName + "\" WHERE \"Code\" = :p0", Code);
            });
        }

        private Dictionary<string, string> _typy;

        /// <summary>A value given as text turned into the column's type (empty text of a number or date = none).</summary>
        private object m_Hodnota(string a_sPole, object a_o)
        {
            string s = a_o as string;
            if (s == null) return a_o;
            if (_typy == null)
            {
                _typy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Dictionary<string, object> r in _company.m_Riadky("SELECT column_name, data_type FROM information_schema.columns WHERE table_schema = current_schema() AND table_name = :p0", "@" + TableName))
                    _typy[Convert.ToString(r["column_name"])] = Convert.ToString(r["data_type"]);
            }
            string sTyp;
            if (!_typy.TryGetValue(a_sPole, out sTyp)) return s;
            s = s.Trim();
            switch (sTyp)
            {
                case "integer":
                case "smallint":
                case "bigint":
                    if (s == "") return null;
                    if (s.IndexOf(':') > 0) return int.Parse(s.Replace(":", ""), CultureInfo.InvariantCulture);
                    return (int)decimal.Parse(s, CultureInfo.InvariantCulture);
                case "numeric":
                case "double precision":
                case "real":
                    return s == "" ? null : (object)decimal.Parse(s.Replace(',', '.'), CultureInfo.InvariantCulture);
                case "timestamp without time zone":
                case "date":
                    if (s == "") return null;
                    DateTime d;
                    if (DateTime.TryParseExact(s, new[] { "yyyyMMdd", "yyyy-MM-dd", "dd.MM.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d;
                    return DateTime.Parse(s, CultureInfo.InvariantCulture);
                default:
                    return a_o;
            }
        }
    }
}
