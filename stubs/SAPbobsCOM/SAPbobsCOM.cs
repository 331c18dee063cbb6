// Stand-in of the ERP's DI API (SAPbobsCOM): only the members the project calls. Not the vendor's
// interop: in the real DI API these are COM interfaces with coclasses (CompanyClass ...); here they
// are plain classes of the same names, so `new Company()`, `(Recordset)company.GetBusinessObject(
// BoObjectTypes.BoRecordset)` and the casts of the service objects fit the callers. Enum values are
// the SDK's where the code casts numbers.
// Behind it is the host's database on PostgreSQL, reached through the HANA provider stand-in
// (stubs/Sap.Data.Hana): Company.Connect opens it (server type dst_HANADB only), Recordset.DoQuery
// runs the SQL in the HANA dialect, the business objects read and write the host's tables (see
// di_api_tables.sql). The SAP user and password are not checked; the database login is.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    // ------------------------------------------------------------------ enums

    public enum BoDataServerTypes
    {
        dst_MSSQL = 1,
        dst_DB_2 = 2,
        dst_SYBASE = 3,
        dst_MSSQL2005 = 4,
        dst_MAXDB = 5,
        dst_MSSQL2008 = 6,
        dst_MSSQL2012 = 7,
        dst_MSSQL2014 = 8,
        dst_HANADB = 9,
        dst_MSSQL2016 = 10,
        dst_MSSQL2017 = 11,
        dst_MSSQL2019 = 15,
        dst_MSSQL2022 = 17
    }

    public enum BoSuppLangs
    {
        ln_English = 3,
        ln_Czech_Cz = 26,
        ln_Slovak_Sk = 27
    }

    public enum BoObjectTypes
    {
        oInvoices = 13,
        oCreditNotes = 14,
        oPurchaseInvoices = 18,
        oPurchaseCreditNotes = 19,
        oPurchaseDeliveryNotes = 20,
        oPurchaseReturns = 21,
        oPurchaseOrders = 22,
        oMessages = 81,
        oUserFields = 152,
        oUserTables = 153,
        oDrafts = 112,
        oCorrectionPurchaseInvoice = 163,
        oPurchaseDownPayments = 204,
        oAttachments2 = 221,
        BoRecordset = 300
    }

    public enum BoWfTransOpt
    {
        wf_Commit = 0,
        wf_RollBack = 1
    }

    public enum BoYesNoEnum
    {
        tNO = 0,
        tYES = 1
    }

    public enum BoMsgPriorities
    {
        pr_Low = 0,
        pr_Normal = 1,
        pr_High = 2
    }

    public enum BoMsgRcpTypes
    {
        rt_RandomUser = -1,
        rt_InternalUser = 12
    }

    public enum BoDocumentTypes
    {
        dDocument_Items = 0,
        dDocument_Service = 1
    }

    public enum DownPaymentTypeEnum
    {
        dptRequest = 0,
        dptInvoice = 1
    }

    /// <summary>Services of CompanyService.GetBusinessService (no caller casts their numbers).</summary>
    public enum ServiceTypes
    {
        ElectronicCommunicationActionsService,
        ElectronicFileFormatsService,
        IdentificationCodeService
    }

    public enum ElectronicCommunicationActionsServiceDataInterfaces
    {
        ecasEcmAction = 0,
        ecasEcmActionParams = 1,
        ecasEcmActionDocParams = 2,
        ecasEcmActionLog = 3
    }

    public enum ElectronicFileFormatsServiceDataInterfaces
    {
        effsImportFileParam
    }

    public enum IdentificationCodeServiceDataInterfaces
    {
        icsIdentificationCode = 1
    }

    public enum IdentificationCodeTypeEnum
    {
        idctInvoice = 2,
        idctCreditNote = 3
    }

    public enum EcmActionTypeEnum
    {
        latSetup = 1,
        latReport = 2,
        latDocumentAR = 3,
        latDocumentAP = 4,
        latDraft = 5,
        latOther = 6,
        latSkip = 7,
        latContingency = 8,
        latBpCheck = 9,
        latPaymentIncoming = 10,
        latPaymentOutgoing = 11,
        latReconciliation = 12
    }

    public enum EcmActionStatusEnum
    {
        lasNew = 1,
        lasPending = 2,
        lasError = 3,
        lasOK = 4,
        lasSent = 5,
        lasDocError = 6,
        lasWaiting = 7,
        lasAuthorized = 8,
        lasInProcess = 9,
        lasRejected = 10,
        lasDenied = 11,
        lasCanceled = 12,
        lasAborted = 13,
        lasQueued = 14,
        lasImported = 15
    }

    public enum EcmActionGenerationTypeEnum
    {
        lgtNotRelevant = 1,
        lgtGenerateLater = 2,
        lgtGenerate = 3
    }

    public enum EcmActionLogTypeEnum
    {
        altSend = 1,
        altReceive = 2,
        altImport = 3,
        altNote = 4,
        altWarning = 5,
        altError = 6
    }

    // ------------------------------------------------------------------ company

    public class Company
    {
        private DbConnection _con;
        private DbTransaction _tr;
        private int _iChyba;
        private string _sChyba = "";
        private string _sNovyKluc = "";

        public Company()
        {
            Server = ""; CompanyDB = ""; DbUserName = ""; DbPassword = ""; UserName = ""; Password = "";
            LicenseServer = ""; SLDServer = ""; CompanyName = "";
            DbServerType = BoDataServerTypes.dst_MSSQL2019;
            language = BoSuppLangs.ln_English;
        }

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public bool UseTrusted { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// LicenseServer and SLDServer are kept but never read here, while the DI API uses them to
        /// log on.
        /// </summary>
        public string LicenseServer { get; set; }
        public string SLDServer { get; set; }
        public BoSuppLangs language { get; set; }

        /// <summary>Meno firmy z OADM, po pripojení.</summary>
        public string CompanyName { get; private set; }

        /// <summary>Interný kľúč prihláseného užívateľa (OUSR.USERID podľa UserName), po pripojení.</summary>
        public int UserSignature { get; private set; }

        public bool Connected
        {
            get { return _con != null && _con.State == ConnectionState.Open; }
        }

        public bool InTransaction
        {
            get { return _tr != null; }
        }

        /// <summary>
        /// Otvorí databázu firmy: schéma CompanyDB na serveri Server (HANA tvar host[:port], port HANA
        /// sa nahradí portom PostgreSQL v náhrade providera). 0 = v poriadku, inak kód chyby.
        /// </summary>
        public int Connect()
        {
            if (Connected) return 0;
            string sFirma = (CompanyDB ?? "").Trim();
            if (sFirma.Length == 0)
                return m_Chyba(-104, "Nie je zadaná firemná databáza (CompanyDB).");
            // Every server type other than dst_HANADB ends with error -119 here, while the DI API
            // also connects to the SQL Server types listed above.
            if (DbServerType != BoDataServerTypes.dst_HANADB)
                return m_Chyba(-119, "Typ databázového servera " + DbServerType + " táto náhrada DI API nepozná, len dst_HANADB (PostgreSQL).");

            DbConnection con = null;
            try
            {
                con = new Sap.Data.Hana.HanaConnection(m_Retazec(sFirma));
                con.Open();
            }
            catch (Exception ex)
            {
                if (con != null) con.Dispose();
                return m_Chyba(-111, "Databáza sa nedá otvoriť: " + ex.Message);
            }
            _con = con;
            try
            {
                object o = m_Skalar("SELECT COUNT(*) FROM information_schema.schemata WHERE schema_name = :p0", sFirma);
                if (Convert.ToInt32(o, CultureInfo.InvariantCulture) == 0)
                {
                    m_Zavri();
                    return m_Chyba(-104, "Firemná databáza '" + sFirma + "' neexistuje.");
                }
            }
            catch (Exception ex)
            {
                m_Zavri();
                return m_Chyba(-111, "Databáza sa nedá čítať: " + ex.Message);
            }
            CompanyName = Convert.ToString(m_Hodnota(m_PrvyRiadok("OADM"), "CompnyName", "")).Trim();
            UserSignature = 0;
            try
            {
                object o = m_Skalar("SELECT \"USERID\" FROM \"OUSR\" WHERE \"USER_CODE\" = :p0", (UserName ?? "").Trim());
                if (o != null && o != DBNull.Value) UserSignature = Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
            catch { }
            m_Chyba(0, "");
            return 0;
        }

        public void Disconnect()
        {
            m_Zavri();
        }

        public UserTables UserTables { get { m_Pripojena(); return new UserTables(this); } }

        public object GetBusinessObject(BoObjectTypes a_typ)
        {
            // Only these six object types are built here, and every other one throws a
            // COMException, while the DI API returns business objects for many more types.
            switch (a_typ)
            {
                case BoObjectTypes.BoRecordset: return new Recordset(this);
                case BoObjectTypes.oDrafts: return new Documents(this, a_typ);
                case BoObjectTypes.oAttachments2: return new Attachments2(this);
                case BoObjectTypes.oMessages: return new Messages(this);
                case BoObjectTypes.oUserTables: return new UserTablesMD(this);
                case BoObjectTypes.oUserFields: return new UserFieldsMD(this);
            }
            throw new COMException("Objekt " + a_typ + " táto náhrada DI API nepozná.", -1);
        }

        public CompanyService GetCompanyService()
        {
            m_Pripojena();
            return new CompanyService(this);
        }

        public void StartTransaction()
        {
            m_Pripojena();
            if (_tr != null) throw new COMException("Transakcia už beží.", -8006);
            _tr = _con.BeginTransaction();
        }

        public void EndTransaction(BoWfTransOpt a_volba)
        {
            if (_tr == null) throw new COMException("Nebeží žiadna transakcia.", -8006);
            DbTransaction tr = _tr;
            _tr = null;
            try
            {
                if (a_volba == BoWfTransOpt.wf_Commit) tr.Commit();
                else tr.Rollback();
            }
            finally { tr.Dispose(); }
        }

        public void GetLastError(out int a_iKod, out string a_sText)
        {
            a_iKod = _iChyba;
            a_sText = _sChyba;
        }

        public int GetLastErrorCode() { return _iChyba; }
        public string GetLastErrorDescription() { return _sChyba; }

        /// <summary>Kľúč objektu, ktorý naposledy pridal Add.</summary>
        public string GetNewObjectKey() { return _sNovyKluc; }

        // ---------------------------------------------------------------- vnútro náhrady

        internal int m_Chyba(int a_iKod, string a_sText)
        {
            _iChyba = a_iKod;
            _sChyba = a_sText ?? "";
            return a_iKod;
        }

        internal void m_NovyKluc(string a_sKluc) { _sNovyKluc = a_sKluc ?? ""; }

        internal void m_Pripojena()
        {
            if (!Connected) throw new COMException("Firma nie je pripojená (Connect).", -1);
        }

        private void m_Zavri()
        {
            if (_tr != null)
            {
                try { _tr.Rollback(); } catch { }
                try { _tr.Dispose(); } catch { }
                _tr = null;
            }
            if (_con != null)
            {
                try { _con.Dispose(); } catch { }
                _con = null;
            }
        }

        /// <summary>Reťazec providera HANA: server, prihlásenie do databázy, schéma firmy.</summary>
        private string m_Retazec(string a_sFirma)
        {
            string sServer = (Server ?? "").Trim();
            // NDB@host:30013 - nájomník HANA sa vynechá, port HANA tiež (nahradí ho provider)
            int iZav = sServer.IndexOf('@');
            if (iZav >= 0) sServer = sServer.Substring(iZav + 1);
            int iDvoj = sServer.LastIndexOf(':');
            if (iDvoj >= 0)
            {
                int iPort;
                if (int.TryParse(sServer.Substring(iDvoj + 1), out iPort) && iPort >= 30000 && iPort <= 39999
                    && (iPort % 100 == 13 || iPort % 100 == 15))
                    sServer = sServer.Substring(0, iDvoj);
            }
            if (sServer.Length == 0) sServer = "127.0.0.1";
            string s = "Server=" + m_Hodn(sServer) + ";";
            if (!UseTrusted && (DbUserName ?? "").Trim().Length > 0)
                s += "UserID=" + m_Hodn(DbUserName.Trim()) + ";Password=" + m_Hodn(DbPassword ?? "") + ";";
            return s + "Current Schema=" + m_Hodn(a_sFirma) + ";";
        }

        private static string m_Hodn(string a_s)
        {
            return a_s.IndexOf(';') >= 0 || a_s.IndexOf('"') >= 0 || a_s.IndexOf('\'') >= 0
                ? "\"" + a_s.Replace("\"", "\"\"") + "\"" : a_s;
        }

        /// <summary>Príkaz na spojení firmy (v jej transakcii); hodnoty idú ako :p0, :p1 ...</summary>
        internal DbCommand m_Prikaz(string a_sSql, params object[] a_aoHodnoty)
        {
            m_Pripojena();
            DbCommand cmd = _con.CreateCommand();
            cmd.CommandText = a_sSql;
            cmd.CommandTimeout = 300;
            if (_tr != null) cmd.Transaction = _tr;
            if (a_aoHodnoty != null)
                for (int i = 0; i < a_aoHodnoty.Length; i++)
                {
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "p" + i.ToString(CultureInfo.InvariantCulture);
                    p.Value = a_aoHodnoty[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            return cmd;
        }

        internal object m_Skalar(string a_sSql, params object[] a_aoHodnoty)
        {
            using (DbCommand cmd = m_Prikaz(a_sSql, a_aoHodnoty))
                return cmd.ExecuteScalar();
        }

        internal int m_Vykonaj(string a_sSql, params object[] a_aoHodnoty)
        {
            using (DbCommand cmd = m_Prikaz(a_sSql, a_aoHodnoty))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Riadky výsledku ako slovníky stĺpec -> hodnota (DBNull ako null).</summary>
        internal List<Dictionary<string, object>> m_Riadky(string a_sSql, params object[] a_aoHodnoty)
        {
            List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
            using (DbCommand cmd = m_Prikaz(a_sSql, a_aoHodnoty))
            using (DbDataReader rd = cmd.ExecuteReader())
            {
                while (rd.Read())
                {
                    Dictionary<string, object> r = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < rd.FieldCount; i++)
                        r[rd.GetName(i)] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    lst.Add(r);
                }
            }
            return lst;
        }

        /// <summary>Prvý riadok tabuľky hostiteľa (OADM, OADP ...), null ak nie je alebo tabuľka chýba.</summary>
        internal Dictionary<string, object> m_PrvyRiadok(string a_sTabulka)
        {
            try
            {
                List<Dictionary<string, object>> lst = m_Riadky("SELECT * FROM \"" + a_sTabulka + "\" LIMIT 1");
                return lst.Count > 0 ? lst[0] : null;
            }
            catch
            {
                if (_tr != null) throw;    // chyba v transakcii ju zruší, nesmie sa zamlčať
                return null;
            }
        }

        internal static object m_Hodnota(Dictionary<string, object> a_r, string a_sStlpec, object a_oInak)
        {
            object o;
            return a_r != null && a_r.TryGetValue(a_sStlpec, out o) && o != null ? o : a_oInak;
        }

        /// <summary>Ďalšie číslo kľúča tabuľky (MAX + 1).</summary>
        internal int m_DalsiKluc(string a_sTabulka, string a_sStlpec, string a_sKde, params object[] a_aoHodnoty)
        {
            object o = m_Skalar("SELECT COALESCE(MAX(\"" + a_sStlpec + "\"), 0) + 1 FROM \"" + a_sTabulka + "\""
                + (string.IsNullOrEmpty(a_sKde) ? "" : " WHERE " + a_sKde), a_aoHodnoty);
            return Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        /// <summary>INSERT z dvojíc stĺpec -> hodnota (text sa oreže na dĺžku stĺpca, ako v DI API).</summary>
        internal void m_Vloz(string a_sTabulka, IList<KeyValuePair<string, object>> a_lstHodnoty)
        {
            List<string> stlpce = new List<string>();
            List<string> miesta = new List<string>();
            object[] hodnoty = new object[a_lstHodnoty.Count];
            for (int i = 0; i < a_lstHodnoty.Count; i++)
            {
                stlpce.Add("\"" + a_lstHodnoty[i].Key + "\"");
                miesta.Add(":p" + i.ToString(CultureInfo.InvariantCulture));
                hodnoty[i] = m_Orez(a_sTabulka, a_lstHodnoty[i].Key, a_lstHodnoty[i].Value);
            }
            m_Vykonaj("INSERT INTO \"" + a_sTabulka + "\" (" + string.Join(", ", stlpce) + ") VALUES ("
                + string.Join(", ", miesta) + ")", hodnoty);
        }

        private readonly Dictionary<string, Dictionary<string, int>> _dicDlzky = new Dictionary<string, Dictionary<string, int>>(StringComparer.Ordinal);

        /// <summary>Text dlhší ako stĺpec sa oreže na jeho dĺžku.</summary>
        internal object m_Orez(string a_sTabulka, string a_sStlpec, object a_o)
        {
            string s = a_o as string;
            if (s == null) return a_o;
            Dictionary<string, int> dic;
            if (!_dicDlzky.TryGetValue(a_sTabulka, out dic))
            {
                dic = new Dictionary<string, int>(StringComparer.Ordinal);
                foreach (Dictionary<string, object> r in m_Riadky(
                    "SELECT column_name, character_maximum_length AS dlzka FROM information_schema.columns"
                    + " WHERE table_schema = current_schema() AND table_name = :p0 AND character_maximum_length IS NOT NULL", a_sTabulka))
                    dic[Convert.ToString(r["column_name"])] = Convert.ToInt32(r["dlzka"], CultureInfo.InvariantCulture);
                _dicDlzky[a_sTabulka] = dic;
            }
            int iMax;
            return dic.TryGetValue(a_sStlpec, out iMax) && iMax > 0 && s.Length > iMax ? s.Substring(0, iMax) : s;
        }

        /// <summary>Užívateľské polia (U_*) tabuľky s dĺžkou, v poradí stĺpcov.</summary>
        internal Fields m_UzivatelskePolia(string a_sTabulka)
        {
            Fields f = new Fields();
            foreach (Dictionary<string, object> r in m_Riadky(
                "SELECT column_name, COALESCE(character_maximum_length, 0) AS dlzka FROM information_schema.columns"
                + " WHERE table_schema = current_schema() AND table_name = :p0 AND column_name LIKE 'U\\_%'"
                + " ORDER BY ordinal_position", a_sTabulka))
            {
                f.m_Pridaj(new Field(Convert.ToString(r["column_name"]),
                    Convert.ToInt32(r["dlzka"], CultureInfo.InvariantCulture), null));
            }
            return f;
        }

        /// <summary>
        /// Vykoná prácu objektu naraz: v transakcii firmy, alebo vo vlastnej, ktorá sa pri chybe vráti.
        /// Chyba sa zapíše do GetLastError a vráti sa jej kód.
        /// </summary>
        internal int m_Zapis(Action a_praca)
        {
            try { m_Pripojena(); }
            catch (COMException ex) { return m_Chyba(ex.ErrorCode, ex.Message); }

            bool bVlastna = _tr == null;
            if (bVlastna) _tr = _con.BeginTransaction();
            try
            {
                a_praca();
                if (bVlastna)
                {
                    _tr.Commit();
                    _tr.Dispose();
                    _tr = null;
                }
                m_Chyba(0, "");
                return 0;
            }
            catch (Exception ex)
            {
                if (bVlastna && _tr != null)
                {
                    try { _tr.Rollback(); } catch { }
                    _tr.Dispose();
                    _tr = null;
                }
                COMException cex = ex as COMException;
                return m_Chyba(cex != null ? cex.ErrorCode : -5002, ex.Message);
            }
        }
    }

    // ------------------------------------------------------------------ recordset, fields

    public class Recordset
    {
        private readonly Company _company;
        private readonly List<object[]> _lstRiadky = new List<object[]>();
        private int _iRiadok;

        internal Recordset(Company a_company)
        {
            _company = a_company;
            Fields = new Fields();
        }

        public Fields Fields { get; private set; }

        public bool EoF { get { return _iRiadok >= _lstRiadky.Count; } }

        /// <summary>Spustí SQL (dialekt HANA) a načíta celý výsledok; príkaz bez výsledku nechá EoF.</summary>
        public void DoQuery(string a_sSql)
        {
            _lstRiadky.Clear();
            _iRiadok = 0;
            Fields = new Fields();
            try
            {
                using (DbCommand cmd = _company.m_Prikaz(a_sSql))
                using (DbDataReader rd = cmd.ExecuteReader())
                {
                    Type[] typy = new Type[rd.FieldCount];
                    for (int i = 0; i < rd.FieldCount; i++)
                    {
                        typy[i] = rd.GetFieldType(i);
                        Fields.m_Pridaj(new Field(rd.GetName(i), 0, null));
                    }
                    while (rd.Read())
                    {
                        object[] ao = new object[rd.FieldCount];
                        for (int i = 0; i < rd.FieldCount; i++)
                            ao[i] = m_HodnotaDi(rd.IsDBNull(i) ? null : rd.GetValue(i), typy[i]);
                        _lstRiadky.Add(ao);
                    }
                }
            }
            catch (COMException) { throw; }
            catch (Exception ex)
            {
                throw new COMException(ex.Message, -1);
            }
            Fields.m_Riadok(EoF ? null : _lstRiadky[0]);
        }

        public void MoveNext()
        {
            if (_iRiadok < _lstRiadky.Count) _iRiadok++;
            Fields.m_Riadok(EoF ? null : _lstRiadky[_iRiadok]);
        }

        /// <summary>Hodnota tak, ako ju vracia DI API: bez null, čísla int/double, dátum namiesto prázdneho.</summary>
        private static object m_HodnotaDi(object a_o, Type a_typ)
        {
            if (a_o == null)
            {
                if (a_typ == typeof(string) || a_typ == typeof(char)) return "";
                if (a_typ == typeof(DateTime)) return new DateTime(1899, 12, 30);
                if (a_typ == typeof(decimal) || a_typ == typeof(double) || a_typ == typeof(float)) return 0.0;
                if (a_typ == typeof(int) || a_typ == typeof(long) || a_typ == typeof(short)) return 0;
                return "";
            }
            if (a_o is decimal || a_o is float) return Convert.ToDouble(a_o, CultureInfo.InvariantCulture);
            if (a_o is short) return (int)(short)a_o;
            if (a_o is long)
            {
                long l = (long)a_o;
                return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : (double)l;
            }
            if (a_o is char) return a_o.ToString();
            if (a_o is Guid) return a_o.ToString();
            return a_o;
        }
    }

    public class Fields
    {
        private readonly List<Field> _lst = new List<Field>();

        internal Fields() { }

        public int Count { get { return _lst.Count; } }

        /// <summary>Pole podľa poradia alebo mena (meno bez ohľadu na veľkosť písmen).</summary>
        public Field Item(object a_index)
        {
            string sMeno = a_index as string;
            if (sMeno != null)
            {
                foreach (Field f in _lst)
                    if (string.Equals(f.Name, sMeno, StringComparison.OrdinalIgnoreCase)) return f;
                throw new COMException("Pole '" + sMeno + "' neexistuje.", -1);
            }
            int i = Convert.ToInt32(a_index, CultureInfo.InvariantCulture);
            if (i < 0 || i >= _lst.Count) throw new COMException("Pole " + i + " neexistuje.", -1);
            return _lst[i];
        }

        internal IList<Field> p_Zoznam { get { return _lst; } }

        internal void m_Pridaj(Field a_f) { _lst.Add(a_f); }

        internal void m_Riadok(object[] a_ao)
        {
            for (int i = 0; i < _lst.Count; i++)
                _lst[i].m_Nastav(a_ao == null || i >= a_ao.Length ? null : a_ao[i]);
        }
    }

    public class Field
    {
        private object _oHodnota;

        internal Field(string a_sMeno, int a_iVelkost, object a_oHodnota)
        {
            Name = a_sMeno;
            Size = a_iVelkost;
            _oHodnota = a_oHodnota;
        }

        public string Name { get; private set; }
        public int Size { get; private set; }

        public object Value
        {
            get { return _oHodnota; }
            set
            {
                _oHodnota = value;
                p_Zmenene = true;
            }
        }

        /// <summary>Hodnotu nastavil volajúci (zapíše sa pri Add/Update).</summary>
        internal bool p_Zmenene { get; private set; }

        internal void m_Nastav(object a_o)
        {
            _oHodnota = a_o;
            p_Zmenene = false;
        }
    }

    public class UserFields
    {
        internal UserFields(Fields a_f) { Fields = a_f; }
        public Fields Fields { get; private set; }
    }
}
