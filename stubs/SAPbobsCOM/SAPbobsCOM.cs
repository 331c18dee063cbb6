// Stand-in of the ERP's DI API (SAPbobsCOM): only the members the project calls.
// Not the vendor's interop: in the real DI API these are COM interfaces with coclasses
// (CompanyClass ...); here they are plain classes of the same names, so `new Company()`,
// `(Recordset)company.GetBusinessObject(BoObjectTypes.BoRecordset)` and the casts of the
// service objects fit the callers. Enum values are the SDK's where the code casts numbers.
using System;
using System.Collections.Generic;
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
        icsIdentificationCode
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
        private int _iChyba;
        private string _sChyba = "";
        private string _sNovyKluc = "";

        public string Server { get; set; }
        public string CompanyDB { get; set; }
        public BoDataServerTypes DbServerType { get; set; }
        public bool UseTrusted { get; set; }
        public string DbUserName { get; set; }
        public string DbPassword { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string LicenseServer { get; set; }
        public string SLDServer { get; set; }
        public BoSuppLangs language { get; set; }

        public bool Connected { get; private set; }
        public string CompanyName { get; private set; }
        public bool InTransaction { get; private set; }

        public Company()
        {
            Server = ""; CompanyDB = ""; DbUserName = ""; DbPassword = ""; UserName = ""; Password = "";
            LicenseServer = ""; SLDServer = ""; CompanyName = "";
            DbServerType = BoDataServerTypes.dst_MSSQL2019;
            language = BoSuppLangs.ln_English;
        }

        public int Connect()
        {
            Connected = true;
            return 0;
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public object GetBusinessObject(BoObjectTypes a_typ)
        {
            switch (a_typ)
            {
                case BoObjectTypes.BoRecordset: return new Recordset(this);
                case BoObjectTypes.oDrafts: return new Documents(this, a_typ);
                case BoObjectTypes.oAttachments2: return new Attachments2(this);
                case BoObjectTypes.oMessages: return new Messages(this);
            }
            throw new COMException("Objekt " + a_typ + " táto náhrada DI API nepozná.", -1);
        }

        public CompanyService GetCompanyService()
        {
            return new CompanyService(this);
        }

        public void StartTransaction()
        {
            InTransaction = true;
        }

        public void EndTransaction(BoWfTransOpt a_volba)
        {
            InTransaction = false;
        }

        public void GetLastError(out int a_iKod, out string a_sText)
        {
            a_iKod = _iChyba;
            a_sText = _sChyba;
        }

        public int GetLastErrorCode() { return _iChyba; }
        public string GetLastErrorDescription() { return _sChyba; }
        public string GetNewObjectKey() { return _sNovyKluc; }

        internal void m_Chyba(int a_iKod, string a_sText) { _iChyba = a_iKod; _sChyba = a_sText ?? ""; }
        internal void m_NovyKluc(string a_sKluc) { _sNovyKluc = a_sKluc ?? ""; }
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

        public void DoQuery(string a_sSql)
        {
            throw new COMException("Recordset.DoQuery: databáza ešte nie je pripojená.", -1);
        }

        public void MoveNext()
        {
            if (_iRiadok < _lstRiadky.Count) _iRiadok++;
            Fields.m_Riadok(EoF ? null : _lstRiadky[_iRiadok]);
        }
    }

    public class Fields
    {
        private readonly List<Field> _lst = new List<Field>();

        public int Count { get { return _lst.Count; } }

        public Field Item(object a_index)
        {
            if (a_index is string)
            {
                foreach (Field f in _lst)
                    if (string.Equals(f.Name, (string)a_index, StringComparison.OrdinalIgnoreCase)) return f;
                throw new COMException("Pole '" + a_index + "' neexistuje.", -1);
            }
            int i = Convert.ToInt32(a_index);
            if (i < 0 || i >= _lst.Count) throw new COMException("Pole " + i + " neexistuje.", -1);
            return _lst[i];
        }

        internal void m_Pridaj(Field a_f) { _lst.Add(a_f); }

        internal void m_Riadok(object[] a_ao)
        {
            for (int i = 0; i < _lst.Count; i++)
                _lst[i].Value = a_ao == null || i >= a_ao.Length ? null : a_ao[i];
        }
    }

    public class Field
    {
        internal Field(string a_sMeno, int a_iVelkost, object a_oHodnota)
        {
            Name = a_sMeno;
            Size = a_iVelkost;
            Value = a_oHodnota;
        }

        public string Name { get; private set; }
        public int Size { get; private set; }
        public object Value { get; set; }
    }

    public class UserFields
    {
        internal UserFields() { Fields = new Fields(); }
        public Fields Fields { get; private set; }
    }

    // ------------------------------------------------------------------ documents (drafts)

    public class Documents
    {
        private readonly Company _company;

        internal Documents(Company a_company, BoObjectTypes a_typ)
        {
            _company = a_company;
            DocObjectCode = a_typ;
            Lines = new Document_Lines();
            DownPaymentsToDraw = new DownPaymentsToDraw();
            CardCode = ""; NumAtCard = ""; FiscalDocNum = ""; DocCurrency = ""; Comments = ""; JournalMemo = "";
        }

        public BoObjectTypes DocObjectCode { get; set; }
        public BoDocumentTypes DocType { get; set; }
        public string CardCode { get; set; }
        public BoYesNoEnum ReserveInvoice { get; set; }
        public DownPaymentTypeEnum DownPaymentType { get; set; }
        public string NumAtCard { get; set; }
        public string FiscalDocNum { get; set; }
        public DateTime TaxDate { get; set; }
        public DateTime DocDate { get; set; }
        public DateTime VatDate { get; set; }
        public DateTime DocDueDate { get; set; }
        public string DocCurrency { get; set; }
        public string Comments { get; set; }
        public string JournalMemo { get; set; }
        public int AttachmentEntry { get; set; }
        public double DocTotal { get; private set; }
        public Document_Lines Lines { get; private set; }
        public DownPaymentsToDraw DownPaymentsToDraw { get; private set; }

        public int Add()
        {
            _company.m_Chyba(-1, "Documents.Add: databáza ešte nie je pripojená.");
            return -1;
        }

        public bool GetByKey(int a_iDocEntry)
        {
            return false;
        }
    }

    public class Document_Lines
    {
        internal Document_Lines() { }

        public void Add() { }
        public void SetCurrentLine(int a_iRiadok) { }

        public string ItemCode { get; set; }
        public string WarehouseCode { get; set; }
        public double Quantity { get; set; }
        public string FreeText { get; set; }
        public string AccountCode { get; set; }
        public string ItemDescription { get; set; }
        public string VatGroup { get; set; }
        public string CostingCode { get; set; }
        public double UnitPrice { get; set; }
        public double DiscountPercent { get; set; }
        public double LineTotal { get; set; }
        public int BaseType { get; set; }
        public int BaseEntry { get; set; }
        public int BaseLine { get; set; }
        public UserFields UserFields { get; private set; }
    }

    public class DownPaymentsToDraw
    {
        internal DownPaymentsToDraw() { }

        public void Add() { }
        public int DocEntry { get; set; }
        public double AmountToDraw { get; set; }
    }

    // ------------------------------------------------------------------ attachments

    public class Attachments2
    {
        private readonly Company _company;

        internal Attachments2(Company a_company)
        {
            _company = a_company;
            Lines = new Attachments2_Lines();
        }

        public Attachments2_Lines Lines { get; private set; }

        public int Add()
        {
            _company.m_Chyba(-1, "Attachments2.Add: databáza ešte nie je pripojená.");
            return -1;
        }
    }

    public class Attachments2_Lines
    {
        internal Attachments2_Lines() { }

        public void Add() { }
        public string SourcePath { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public BoYesNoEnum Override { get; set; }
    }

    // ------------------------------------------------------------------ messages

    public class Messages
    {
        private readonly Company _company;

        internal Messages(Company a_company)
        {
            _company = a_company;
            Recipients = new Recipients();
            Subject = ""; MessageText = "";
        }

        public string Subject { get; set; }
        public string MessageText { get; set; }
        public BoMsgPriorities Priority { get; set; }
        public Recipients Recipients { get; private set; }

        public void AddDataColumn(string a_sStlpec, string a_sOdkaz, BoObjectTypes a_typ, string a_sKluc) { }

        public int Add()
        {
            _company.m_Chyba(-1, "Messages.Add: databáza ešte nie je pripojená.");
            return -1;
        }
    }

    public class Recipients
    {
        internal Recipients() { }

        public void Add() { }
        public BoMsgRcpTypes UserType { get; set; }
        public string NameTo { get; set; }
        public string EmailAddress { get; set; }
        public BoYesNoEnum SendEmail { get; set; }
        public BoYesNoEnum SendInternal { get; set; }
        public string UserCode { get; set; }
    }

    // ------------------------------------------------------------------ company service

    public class CompanyService
    {
        private readonly Company _company;

        internal CompanyService(Company a_company) { _company = a_company; }

        public object GetBusinessService(ServiceTypes a_typ)
        {
            switch (a_typ)
            {
                case ServiceTypes.ElectronicCommunicationActionsService: return new ElectronicCommunicationActionsService(_company);
                case ServiceTypes.ElectronicFileFormatsService: return new ElectronicFileFormatsService(_company);
                case ServiceTypes.IdentificationCodeService: return new IdentificationCodeService(_company);
            }
            throw new COMException("Služba " + a_typ + " nie je v tejto náhrade DI API.", -1);
        }

        public AdminInfo GetAdminInfo()
        {
            return new AdminInfo();
        }
    }

    public class AdminInfo
    {
        internal AdminInfo() { CompanyName = ""; Address = ""; AccountSegmentsSeparator = ""; }

        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string AccountSegmentsSeparator { get; set; }
        public BoYesNoEnum DisplayCurrencyontheRight { get; set; }
    }

    // ------------------------------------------------------------------ ECM actions (ECM2/ECM3)

    public class ElectronicCommunicationActionsService
    {
        private readonly Company _company;

        internal ElectronicCommunicationActionsService(Company a_company) { _company = a_company; }

        public object GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces a_typ)
        {
            switch (a_typ)
            {
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmAction: return new EcmAction();
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionParams: return new EcmActionParams();
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionDocParams: return new EcmActionDocParams();
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionLog: return new EcmActionLog();
            }
            throw new COMException("Rozhranie " + a_typ + " nie je v tejto náhrade DI API.", -1);
        }

        public EcmAction GetEcmActionByDoc(EcmActionDocParams a_par) { throw m_Nenaslo(); }
        public EcmAction GetEcmAction(EcmActionParams a_par) { throw m_Nenaslo(); }
        public EcmAction AddEcmAction(EcmAction a_act) { throw m_Nenaslo(); }
        public void UpdateEcmAction(EcmAction a_act) { throw m_Nenaslo(); }
        public void DeleteEcmAction(EcmAction a_act) { throw m_Nenaslo(); }
        public object AddEcmActionLog(EcmActionLog a_log) { throw m_Nenaslo(); }
        public EcmActionLogCollection GetEcmActionLogList(EcmAction a_act) { throw m_Nenaslo(); }

        internal static COMException m_Nenaslo()
        {
            return new COMException("No matching records found (ODBC -2028)", -2028);
        }
    }

    public class EcmAction
    {
        internal EcmAction()
        {
            Protocol = ""; SourceType = ""; Message = ""; ObjectID = ""; AssignedID = "";
            UserFields = new Fields();
        }

        public int ActionID { get; internal set; }
        public string Protocol { get; set; }
        public EcmActionTypeEnum Type { get; set; }
        public string SourceType { get; set; }
        public int SourceObject { get; set; }
        public EcmActionStatusEnum Status { get; set; }
        public string Message { get; set; }
        public string ObjectID { get; set; }
        public string AssignedID { get; set; }
        public EcmActionGenerationTypeEnum GenerationType { get; set; }
        public BoYesNoEnum IsRemoved { get; internal set; }
        public BoYesNoEnum IsCanceled { get; internal set; }
        public int Environment { get; set; }
        public int BusinessPlace { get; set; }
        public int DocumentBatchLine { get; set; }
        public int PeriodNumber { get; set; }
        public int PeriodYear { get; set; }
        public Fields UserFields { get; private set; }
    }

    public class EcmActionParams
    {
        internal EcmActionParams() { }
        public int ActionID { get; set; }
    }

    public class EcmActionDocParams
    {
        internal EcmActionDocParams() { Protocol = ""; SourceType = ""; }
        public string Protocol { get; set; }
        public string SourceType { get; set; }
        public int SourceObject { get; set; }
    }

    public class EcmActionLog
    {
        internal EcmActionLog() { Message = ""; Data = ""; ExportFile = ""; }

        public int ActionID { get; set; }
        public int LogID { get; internal set; }
        public EcmActionLogTypeEnum Type { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }
        public DateTime LogDate { get; internal set; }
        /// <summary>EcmTracker sets it through reflection when the interop has it.</summary>
        public string ExportFile { get; set; }
    }

    public class EcmActionLogCollection
    {
        private readonly List<EcmActionLog> _lst;

        internal EcmActionLogCollection(List<EcmActionLog> a_lst) { _lst = a_lst; }

        public int Count { get { return _lst.Count; } }
        public EcmActionLog Item(int a_i) { return _lst[a_i]; }
    }

    // ------------------------------------------------------------------ electronic file formats

    public class ElectronicFileFormatsService
    {
        private readonly Company _company;

        internal ElectronicFileFormatsService(Company a_company) { _company = a_company; }

        public object GetDataInterface(ElectronicFileFormatsServiceDataInterfaces a_typ)
        {
            return new ImportFileParam();
        }

        public ElectronicFileFormatsParams GetElectronicFileFormatList()
        {
            return new ElectronicFileFormatsParams(new List<ElectronicFileFormatParams>());
        }

        public void AddElectronicFileFormat(ImportFileParam a_par)
        {
            throw new COMException("AddElectronicFileFormat: databáza ešte nie je pripojená.", -1);
        }
    }

    public class ImportFileParam
    {
        internal ImportFileParam() { FilePath = ""; }
        public string FilePath { get; set; }
    }

    public class ElectronicFileFormatsParams
    {
        private readonly List<ElectronicFileFormatParams> _lst;

        internal ElectronicFileFormatsParams(List<ElectronicFileFormatParams> a_lst) { _lst = a_lst; }

        public int Count { get { return _lst.Count; } }
        public ElectronicFileFormatParams Item(int a_i) { return _lst[a_i]; }
    }

    public class ElectronicFileFormatParams
    {
        internal ElectronicFileFormatParams(int a_iId, string a_sMeno) { FormatID = a_iId; Name = a_sMeno; }
        public int FormatID { get; private set; }
        public string Name { get; private set; }
    }

    // ------------------------------------------------------------------ identification codes

    public class IdentificationCodeService
    {
        private readonly Company _company;

        internal IdentificationCodeService(Company a_company) { _company = a_company; }

        public object GetDataInterface(IdentificationCodeServiceDataInterfaces a_typ)
        {
            return new IdentificationCode();
        }

        public IdentificationCodes GetList()
        {
            return new IdentificationCodes(new List<IdentificationCode>());
        }

        public void Add(IdentificationCode a_kod)
        {
            throw new COMException("IdentificationCodeService.Add: databáza ešte nie je pripojená.", -1);
        }
    }

    public class IdentificationCodes
    {
        private readonly List<IdentificationCode> _lst;

        internal IdentificationCodes(List<IdentificationCode> a_lst) { _lst = a_lst; }

        public int Count { get { return _lst.Count; } }
        public IdentificationCode Item(int a_i) { return _lst[a_i]; }
    }

    public class IdentificationCode
    {
        internal IdentificationCode() { Code = ""; Description = ""; }
        public string Code { get; set; }
        public IdentificationCodeTypeEnum Codelist { get; set; }
        public string Description { get; set; }
    }
}
