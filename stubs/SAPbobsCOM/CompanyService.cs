// Stand-in of the ERP's DI API (SAPbobsCOM), company service part: CompanyService, AdminInfo and
// the business services the project asks for. Not the vendor's interop.
//   ElectronicCommunicationActionsService - e-document actions in ECM2 and their logs in ECM3
//     (statuses and log types stored as the letters listed in c_asStav / c_asLog below);
//     "not found" is COMException -2028 like the DI API's.
//   ElectronicFileFormatsService - format packages (.SPP) in OFRM; the name comes from Flow.xml.
//   IdentificationCodeService - identification codes in OIDC.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Xml;

namespace SAPbobsCOM
{
    /// <summary>
    /// GetBusinessService hands out three services, each of which keeps the Company and works on
    /// its tables through m_Riadky, m_Skalar, m_Vloz and m_DalsiKluc. Writes run inside
    /// Company.m_Zapis. The ECM service wraps that call in m_Vykonaj, so a failure is rethrown as a
    /// COMException carrying the code and text from GetLastError. The other two services throw from
    /// GetLastErrorCode and GetLastErrorDescription instead. ECM enum values are stored as letters
    /// picked by array index, and an out-of-range value is stored as N. On reading, an unknown
    /// letter gives index -1, which Math.Max raises to 1. Update, delete and log calls first load
    /// the action by AbsEntry, so a missing action throws -2028 before anything is written.
    /// </summary>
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
            // Only these three services exist here, and any other ServiceTypes value throws code
            // -1, whereas the DI API's CompanyService provides many more business services.
            throw new COMException("Služba " + a_typ + " nie je v tejto náhrade DI API.", -1);
        }

        /// <summary>Údaje firmy z OADM.</summary>
        public AdminInfo GetAdminInfo()
        {
            Dictionary<string, object> r = _company.m_PrvyRiadok("OADM");
            if (r == null) throw new COMException("OADM nemá riadok.", -2028);
            // Only four AdminInfo values are filled from OADM in this stub, while the DI API's
            // AdminInfo carries many more company settings.
            AdminInfo a = new AdminInfo();
            a.CompanyName = Documents.m_Txt(r, "CompnyName");
            a.Address = Documents.m_Txt(r, "CompnyAddr");
            a.AccountSegmentsSeparator = Documents.m_Txt(r, "ActSep");
            a.DisplayCurrencyontheRight = Documents.m_Txt(r, "CurOnRight") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
            return a;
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
        /// <summary>ECM2.ActStatus podľa EcmActionStatusEnum (index = hodnota).</summary>
        private static readonly string[] c_asStav = { "", "N", "P", "E", "O", "S", "D", "W", "A", "I", "R", "X", "C", "B", "Q", "M" };
        /// <summary>ECM3.LogType podľa EcmActionLogTypeEnum.</summary>
        private static readonly string[] c_asLog = { "", "S", "R", "I", "N", "W", "E" };
        /// <summary>ECM2.GenType podľa EcmActionGenerationTypeEnum.</summary>
        private static readonly string[] c_asGen = { "", "N", "L", "G" };

        private readonly Company _company;

        internal ElectronicCommunicationActionsService(Company a_company) { _company = a_company; }

        public object GetDataInterface(ElectronicCommunicationActionsServiceDataInterfaces a_typ)
        {
            switch (a_typ)
            {
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmAction:
                    return new EcmAction(_company.m_UzivatelskePolia("ECM2"));
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionParams: return new EcmActionParams();
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionDocParams: return new EcmActionDocParams();
                case ElectronicCommunicationActionsServiceDataInterfaces.ecasEcmActionLog: return new EcmActionLog();
            }
            throw new COMException("Rozhranie " + a_typ + " nie je v tejto náhrade DI API.", -1);
        }

        /// <summary>Akcia k dokladu {protokol, typ, DocEntry}; najnovšia, ak je ich viac.</summary>
        public EcmAction GetEcmActionByDoc(EcmActionDocParams a_par)
        {
            object o = _company.m_Skalar("SELECT MAX(\"AbsEntry\") FROM \"ECM2\" WHERE \"Code\" = :p0 AND \"SrcObjType\" = :p1 AND \"SrcObjAbs\" = :p2",
                a_par.Protocol ?? "", a_par.SourceType ?? "", a_par.SourceObject);
            if (o == null || o == DBNull.Value) throw m_Nenaslo();
            return m_Nacitaj(Documents.m_Int(o));
        }

        public EcmAction GetEcmAction(EcmActionParams a_par)
        {
            return m_Nacitaj(a_par.ActionID);
        }

        /// <summary>Založí akciu (ECM2); k jednému dokladu a protokolu smie byť len jedna.</summary>
        public EcmAction AddEcmAction(EcmAction a_act)
        {
            if ((a_act.Protocol ?? "").Length == 0) throw new COMException("Akcia nemá protokol.", -5002);
            int iAbs = 0;
            m_Vykonaj(delegate
            {
                object oJe = _company.m_Skalar("SELECT COUNT(*) FROM \"ECM2\" WHERE \"Code\" = :p0 AND \"SrcObjType\" = :p1 AND \"SrcObjAbs\" = :p2",
                    a_act.Protocol, a_act.SourceType ?? "", a_act.SourceObject);
                if (Documents.m_Int(oJe) > 0)
                    throw new COMException("Doklad " + a_act.SourceType + "/" + a_act.SourceObject + " už má akciu protokolu " + a_act.Protocol + ".", -5002);
                iAbs = _company.m_DalsiKluc("ECM2", "AbsEntry", null);
                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                m_Pol(h, "AbsEntry", iAbs);
                m_Pol(h, "Code", a_act.Protocol);
                m_Pol(h, "ActType", (int)a_act.Type);
                m_Pol(h, "SrcObjType", a_act.SourceType ?? "");
                m_Pol(h, "SrcObjAbs", a_act.SourceObject);
                m_Pol(h, "IsRemoved", "N");
                m_Pol(h, "IsCanceled", "N");
                m_Pol(h, "Environment", a_act.Environment);
                m_Pol(h, "BPLId", a_act.BusinessPlace);
                m_Pol(h, "BatchLine", a_act.DocumentBatchLine);
                m_Pol(h, "PeriodNum", a_act.PeriodNumber);
                m_Pol(h, "PeriodYear", a_act.PeriodYear);
                m_Pol(h, "CreateDate", DateTime.Today);
                m_Stav(h, a_act);
                foreach (Field f in a_act.UserFields.p_Zoznam)
                    if (f.p_Zmenene) m_Pol(h, f.Name, f.Value);
                _company.m_Vloz("ECM2", h);
            });
            return m_Nacitaj(iAbs);
        }

        /// <summary>Zapíše stav, správu, identifikátory a zmenené užívateľské polia akcie.</summary>
        public void UpdateEcmAction(EcmAction a_act)
        {
            m_Nacitaj(a_act.ActionID);
            m_Vykonaj(delegate
            {
                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                m_Stav(h, a_act);
                m_Pol(h, "UpdateDate", DateTime.Today);
                foreach (Field f in a_act.UserFields.p_Zoznam)
                    if (f.p_Zmenene) m_Pol(h, f.Name, f.Value);
                List<string> sady = new List<string>();
                object[] hodnoty = new object[h.Count + 1];
                for (int i = 0; i < h.Count; i++)
                {
                    sady.Add("\"" + h[i].Key + "\" = :p" + i.ToString(CultureInfo.InvariantCulture));
                    hodnoty[i] = _company.m_Orez("ECM2", h[i].Key, h[i].Value);
                }
                hodnoty[h.Count] = a_act.ActionID;
                _company.m_Vykonaj("UPDATE \"ECM2\" SET " + string.Join(", ", sady) + " WHERE \"AbsEntry\" = :p"
                    + h.Count.ToString(CultureInfo.InvariantCulture), hodnoty);
            });
        }

        /// <summary>Odstráni akciu aj s jej logom.</summary>
        public void DeleteEcmAction(EcmAction a_act)
        {
            m_Nacitaj(a_act.ActionID);
            m_Vykonaj(delegate
            {
                _company.m_Vykonaj("DELETE FROM \"ECM3\" WHERE \"AbsEntry\" = :p0", a_act.ActionID);
                _company.m_Vykonaj("DELETE FROM \"ECM2\" WHERE \"AbsEntry\" = :p0", a_act.ActionID);
            });
        }

        /// <summary>Pridá riadok logu (ECM3) k akcii.</summary>
        public object AddEcmActionLog(EcmActionLog a_log)
        {
            m_Nacitaj(a_log.ActionID);
            DateTime teraz = DateTime.Now;
            int iLog = 0;
            m_Vykonaj(delegate
            {
                iLog = _company.m_DalsiKluc("ECM3", "LogNum", "\"AbsEntry\" = :p0", a_log.ActionID);
                int iTyp = (int)a_log.Type;
                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                m_Pol(h, "AbsEntry", a_log.ActionID);
                m_Pol(h, "LogNum", iLog);
                m_Pol(h, "LogType", iTyp > 0 && iTyp < c_asLog.Length ? c_asLog[iTyp] : "N");
                m_Pol(h, "LogMessage", a_log.Message ?? "");
                m_Pol(h, "LogData", a_log.Data ?? "");
                m_Pol(h, "LogOpDate", teraz.Date);
                m_Pol(h, "LogOpTS", teraz.Hour * 10000 + teraz.Minute * 100 + teraz.Second);
                m_Pol(h, "ExportFile", a_log.ExportFile ?? "");
                m_Pol(h, "CreateDate", teraz.Date);
                _company.m_Vloz("ECM3", h);
            });
            a_log.LogID = iLog;
            a_log.LogDate = teraz.Date;
            return a_log;
        }

        /// <summary>Logy akcie v poradí; akcia bez logov je "nenašlo sa" (-2028).</summary>
        public EcmActionLogCollection GetEcmActionLogList(EcmAction a_act)
        {
            List<EcmActionLog> lst = new List<EcmActionLog>();
            foreach (Dictionary<string, object> r in _company.m_Riadky(
                "SELECT * FROM \"ECM3\" WHERE \"AbsEntry\" = :p0 ORDER BY \"LogNum\"", a_act.ActionID))
            {
                EcmActionLog l = new EcmActionLog();
                l.ActionID = a_act.ActionID;
                l.LogID = Documents.m_Int(Company.m_Hodnota(r, "LogNum", 0));
                l.Type = (EcmActionLogTypeEnum)Math.Max(1, Array.IndexOf(c_asLog, Documents.m_Txt(r, "LogType")));
                l.Message = Documents.m_Txt(r, "LogMessage");
                l.Data = Convert.ToString(Company.m_Hodnota(r, "LogData", ""));
                l.ExportFile = Documents.m_Txt(r, "ExportFile");
                object oDen = Company.m_Hodnota(r, "LogOpDate", null);
                l.LogDate = oDen is DateTime ? (DateTime)oDen : new DateTime(1899, 12, 30);
                lst.Add(l);
            }
            if (lst.Count == 0) throw m_Nenaslo();
            return new EcmActionLogCollection(lst);
        }

        private EcmAction m_Nacitaj(int a_iAbs)
        {
            List<Dictionary<string, object>> lst = _company.m_Riadky("SELECT * FROM \"ECM2\" WHERE \"AbsEntry\" = :p0", a_iAbs);
            if (lst.Count == 0) throw m_Nenaslo();
            Dictionary<string, object> r = lst[0];
            EcmAction a = new EcmAction(_company.m_UzivatelskePolia("ECM2"));
            a.ActionID = a_iAbs;
            a.Protocol = Documents.m_Txt(r, "Code");
            a.Type = (EcmActionTypeEnum)Documents.m_Int(Company.m_Hodnota(r, "ActType", 0));
            a.SourceType = Documents.m_Txt(r, "SrcObjType");
            a.SourceObject = Documents.m_Int(Company.m_Hodnota(r, "SrcObjAbs", 0));
            a.Status = (EcmActionStatusEnum)Math.Max(1, Array.IndexOf(c_asStav, Documents.m_Txt(r, "ActStatus")));
            a.Message = Documents.m_Txt(r, "Message");
            a.ObjectID = Documents.m_Txt(r, "ObjectID");
            a.AssignedID = Documents.m_Txt(r, "AssignedID");
            a.GenerationType = (EcmActionGenerationTypeEnum)Math.Max(1, Array.IndexOf(c_asGen, Documents.m_Txt(r, "GenType")));
            a.IsRemoved = Documents.m_Txt(r, "IsRemoved") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
            a.IsCanceled = Documents.m_Txt(r, "IsCanceled") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
            a.Environment = Documents.m_Int(Company.m_Hodnota(r, "Environment", 0));
            a.BusinessPlace = Documents.m_Int(Company.m_Hodnota(r, "BPLId", 0));
            a.DocumentBatchLine = Documents.m_Int(Company.m_Hodnota(r, "BatchLine", -1));
            a.PeriodNumber = Documents.m_Int(Company.m_Hodnota(r, "PeriodNum", -1));
            a.PeriodYear = Documents.m_Int(Company.m_Hodnota(r, "PeriodYear", -1));
            foreach (Field f in a.UserFields.p_Zoznam)
                f.m_Nastav(Company.m_Hodnota(r, f.Name, ""));
            return a;
        }

        private static void m_Stav(List<KeyValuePair<string, object>> a_h, EcmAction a_act)
        {
            int iStav = (int)a_act.Status;
            int iGen = (int)a_act.GenerationType;
            m_Pol(a_h, "ActStatus", iStav > 0 && iStav < c_asStav.Length ? c_asStav[iStav] : "N");
            m_Pol(a_h, "Message", a_act.Message ?? "");
            m_Pol(a_h, "ObjectID", a_act.ObjectID ?? "");
            m_Pol(a_h, "AssignedID", a_act.AssignedID ?? "");
            m_Pol(a_h, "GenType", iGen > 0 && iGen < c_asGen.Length ? c_asGen[iGen] : "N");
        }

        private static void m_Pol(List<KeyValuePair<string, object>> a_lst, string a_sStlpec, object a_o)
        {
            a_lst.Add(new KeyValuePair<string, object>(a_sStlpec, a_o));
        }

        /// <summary>Zápis služby: chyba sa vráti ako COMException s kódom ako v DI API.</summary>
        private void m_Vykonaj(Action a_praca)
        {
            if (_company.m_Zapis(a_praca) != 0)
            {
                int iKod; string sText;
                _company.GetLastError(out iKod, out sText);
                throw new COMException(sText, iKod);
            }
        }

        internal static COMException m_Nenaslo()
        {
            return new COMException("No matching records found (ODBC -2028)", -2028);
        }
    }

    public class EcmAction
    {
        internal EcmAction(Fields a_polia)
        {
            Protocol = ""; SourceType = ""; Message = ""; ObjectID = ""; AssignedID = "";
            Status = EcmActionStatusEnum.lasNew;
            GenerationType = EcmActionGenerationTypeEnum.lgtNotRelevant;
            DocumentBatchLine = -1; PeriodNumber = -1; PeriodYear = -1;
            UserFields = a_polia;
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
        /// <summary>Užívateľské polia akcie (stĺpce U_* v ECM2).</summary>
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
        internal EcmActionLog() { Message = ""; Data = ""; ExportFile = ""; Type = EcmActionLogTypeEnum.altNote; }

        public int ActionID { get; set; }
        public int LogID { get; internal set; }
        public EcmActionLogTypeEnum Type { get; set; }
        public string Message { get; set; }
        public string Data { get; set; }
        public DateTime LogDate { get; internal set; }
        /// <summary>Meno exportovaného súboru (ECM3.ExportFile); EcmTracker ho nastavuje reflexiou.</summary>
        public string ExportFile { get; set; }
    }

    public class EcmActionLogCollection
    {
        private readonly List<EcmActionLog> _lst;

        internal EcmActionLogCollection(List<EcmActionLog> a_lst) { _lst = a_lst; }

        public int Count { get { return _lst.Count; } }
        public EcmActionLog Item(int a_i) { return _lst[a_i]; }
    }

    // ------------------------------------------------------------------ electronic file formats (OFRM)

    public class ElectronicFileFormatsService
    {
        private readonly Company _company;

        internal ElectronicFileFormatsService(Company a_company) { _company = a_company; }

        public object GetDataInterface(ElectronicFileFormatsServiceDataInterfaces a_typ)
        {
            // The argument is ignored here and an ImportFileParam is always returned, whereas the
            // DI API returns the data interface that the argument names.
            return new ImportFileParam();
        }

        /// <summary>Formáty (balíky) v OFRM.</summary>
        public ElectronicFileFormatsParams GetElectronicFileFormatList()
        {
            List<ElectronicFileFormatParams> lst = new List<ElectronicFileFormatParams>();
            foreach (Dictionary<string, object> r in _company.m_Riadky(
                "SELECT \"AbsEntry\", \"Name\" FROM \"OFRM\" WHERE \"FrmatType\" = 'P' ORDER BY \"AbsEntry\""))
                lst.Add(new ElectronicFileFormatParams(Documents.m_Int(r["AbsEntry"]), Documents.m_Txt(r, "Name")));
            return new ElectronicFileFormatsParams(lst);
        }

        /// <summary>Naimportuje balík .SPP: meno z Flow.xml, obsah a jeho SHA1 do OFRM.</summary>
        public void AddElectronicFileFormat(ImportFileParam a_par)
        {
            string sCesta = (a_par.FilePath ?? "").Trim();
            if (!File.Exists(sCesta)) throw new COMException("Súbor " + sCesta + " neexistuje.", -5002);
            byte[] obsah = File.ReadAllBytes(sCesta);
            string sMeno;
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(obsah, false), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry flow = null;
                    foreach (ZipArchiveEntry e in zip.Entries)
                        if (string.Equals(e.FullName, "Flow.xml", StringComparison.OrdinalIgnoreCase)) flow = e;
                    if (flow == null) throw new InvalidDataException("v balíku chýba Flow.xml");
                    using (Stream st = flow.Open())
                    using (XmlReader rd = XmlReader.Create(st))
                    {
                        rd.MoveToContent();
                        sMeno = (rd.GetAttribute("name") ?? "").Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new COMException("Súbor " + sCesta + " nie je balík formátu: " + ex.Message, -5002);
            }
            if (sMeno.Length == 0) throw new COMException("Balík " + sCesta + " nemá meno formátu.", -5002);
            string sHash;
            using (SHA1 sha = SHA1.Create())
                sHash = BitConverter.ToString(sha.ComputeHash(obsah)).Replace("-", "");

            if (_company.m_Zapis(delegate
            {
                object oJe = _company.m_Skalar("SELECT COUNT(*) FROM \"OFRM\" WHERE \"Name\" = :p0", sMeno);
                if (Documents.m_Int(oJe) > 0) throw new COMException("Formát '" + sMeno + "' už existuje.", -5002);
                int iAbs = _company.m_DalsiKluc("OFRM", "AbsEntry", null);
                _company.m_Vloz("OFRM", new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("AbsEntry", iAbs), new KeyValuePair<string, object>("Name", sMeno),
                    new KeyValuePair<string, object>("FrmatType", "P"), new KeyValuePair<string, object>("Hash", sHash),
                    new KeyValuePair<string, object>("FileContnt", obsah) });
            }) != 0)
                throw new COMException(_company.GetLastErrorDescription(), _company.GetLastErrorCode());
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

    // ------------------------------------------------------------------ identification codes (OIDC)

    public class IdentificationCodeService
    {
        private readonly Company _company;

        internal IdentificationCodeService(Company a_company) { _company = a_company; }

        public object GetDataInterface(IdentificationCodeServiceDataInterfaces a_typ)
        {
            // The argument is ignored here and an IdentificationCode is always returned, whereas
            // the DI API returns the data interface that the argument names.
            return new IdentificationCode();
        }

        public IdentificationCodes GetList()
        {
            List<IdentificationCode> lst = new List<IdentificationCode>();
            foreach (Dictionary<string, object> r in _company.m_Riadky(
                "SELECT \"Code\", \"Codelist\", \"Descr\" FROM \"OIDC\" ORDER BY \"AbsEntry\""))
            {
                IdentificationCode k = new IdentificationCode();
                k.Code = Documents.m_Txt(r, "Code");
                k.Codelist = (IdentificationCodeTypeEnum)Documents.m_Int(r["Codelist"]);
                k.Description = Documents.m_Txt(r, "Descr");
                lst.Add(k);
            }
            return new IdentificationCodes(lst);
        }

        /// <summary>Pridá kód; ten istý kód v tom istom zozname smie byť len raz.</summary>
        public void Add(IdentificationCode a_kod)
        {
            if ((a_kod.Code ?? "").Trim().Length == 0) throw new COMException("Kód je prázdny.", -5002);
            if (_company.m_Zapis(delegate
            {
                object oJe = _company.m_Skalar("SELECT COUNT(*) FROM \"OIDC\" WHERE \"Code\" = :p0 AND \"Codelist\" = :p1",
                    a_kod.Code.Trim(), (int)a_kod.Codelist);
                if (Documents.m_Int(oJe) > 0) throw new COMException("Kód '" + a_kod.Code + "' už existuje.", -5002);
                int iAbs = _company.m_DalsiKluc("OIDC", "AbsEntry", null);
                _company.m_Vloz("OIDC", new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("AbsEntry", iAbs), new KeyValuePair<string, object>("Code", a_kod.Code.Trim()),
                    new KeyValuePair<string, object>("Codelist", (int)a_kod.Codelist),
                    new KeyValuePair<string, object>("Descr", a_kod.Description ?? "") });
            }) != 0)
                throw new COMException(_company.GetLastErrorDescription(), _company.GetLastErrorCode());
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
