// Stand-in of the ERP's DI API (SAPbobsCOM), attachments and messages part: Attachments2 and
// Messages as the project uses them. Not the vendor's interop.
// Attachments2.Add copies each file into the attachments folder (OADP.AttachPath) and records it
// in OATC/ATC1. Messages.Add checks the internal recipients against OUSR and writes the message to
// OALR (text), ALR2/ALR3 (linked data column), AOB1 (recipients) and ALR1 (e-mails to be sent).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    /// <summary>
    /// Attachments2.Add and Messages.Add both hand their private m_Zapis to Company.m_Zapis and
    /// return its result. m_Zapis checks every line or recipient first: attachment files are also
    /// copied in that loop, and recipients are only checked. Rows are inserted after that, under a
    /// key taken from m_DalsiKluc, and the method ends by passing the new key to m_NovyKluc.
    /// Attachments2_Lines and Recipients start with one entry already in their list, and their
    /// properties read and write whichever entry the last Add made current. Callers therefore fill
    /// the first entry and call Add only before each further one. Invalid input is thrown as
    /// COMException -5002.
    /// </summary>
    public class Attachments2
    {
        private readonly Company _company;

        internal Attachments2(Company a_company)
        {
            _company = a_company;
            Lines = new Attachments2_Lines();
        }

        public Attachments2_Lines Lines { get; private set; }

        /// <summary>Skopíruje súbory do adresára príloh a zapíše ich; kľúč v Company.GetNewObjectKey.</summary>
        public int Add()
        {
            return _company.m_Zapis(m_Zapis);
        }

        private void m_Zapis()
        {
            string sCiel = Convert.ToString(Company.m_Hodnota(_company.m_PrvyRiadok("OADP"), "AttachPath", "")).Trim();
            if (sCiel.Length == 0)
                throw new COMException("Adresár príloh (OADP.AttachPath) nie je nastavený.", -5002);

            int iAbs = _company.m_DalsiKluc("OATC", "AbsEntry", null);
            List<List<KeyValuePair<string, object>>> lstRiadky = new List<List<KeyValuePair<string, object>>>();
            int n = 0;
            foreach (Attachments2_Lines.Riadok r in Lines.p_Riadky)
            {
                n++;
                string sMeno = (r.FileName ?? "").Trim() + ((r.FileExtension ?? "").Trim().Length > 0 ? "." + r.FileExtension.Trim() : "");
                if (sMeno.Length == 0)
                    throw new COMException("Príloha " + n + ": chýba meno súboru.", -5002);
                string sZdroj = Path.Combine((r.SourcePath ?? "").Trim(), sMeno);
                string sKam = Path.Combine(sCiel, sMeno);
                if (!File.Exists(sZdroj))
                    throw new COMException("Príloha " + n + ": súbor " + sZdroj + " neexistuje.", -5002);
                bool bTen = string.Equals(Path.GetFullPath(sZdroj), Path.GetFullPath(sKam), StringComparison.OrdinalIgnoreCase);
                if (!bTen)
                {
                    if (File.Exists(sKam) && r.Override != BoYesNoEnum.tYES)
                        throw new COMException("Príloha " + n + ": súbor " + sKam + " už v adresári príloh je.", -5002);
                    Directory.CreateDirectory(sCiel);
                    File.Copy(sZdroj, sKam, true);
                }

                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                h.Add(new KeyValuePair<string, object>("AbsEntry", iAbs));
                h.Add(new KeyValuePair<string, object>("Line", n));
                h.Add(new KeyValuePair<string, object>("srcPath", (r.SourcePath ?? "").Trim()));
                h.Add(new KeyValuePair<string, object>("trgtPath", sCiel));
                h.Add(new KeyValuePair<string, object>("FileName", (r.FileName ?? "").Trim()));
                h.Add(new KeyValuePair<string, object>("FileExt", (r.FileExtension ?? "").Trim()));
                h.Add(new KeyValuePair<string, object>("Date", DateTime.Today));
                h.Add(new KeyValuePair<string, object>("Override", r.Override == BoYesNoEnum.tYES ? "Y" : "N"));
                lstRiadky.Add(h);
            }

            _company.m_Vloz("OATC", new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("AbsEntry", iAbs) });
            foreach (List<KeyValuePair<string, object>> h in lstRiadky) _company.m_Vloz("ATC1", h);
            _company.m_NovyKluc(iAbs.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Súbory prílohy; prvý riadok existuje, Add pridá ďalší.</summary>
    public class Attachments2_Lines
    {
        internal class Riadok
        {
            public string SourcePath = "", FileName = "", FileExtension = "";
            public BoYesNoEnum Override = BoYesNoEnum.tNO;
        }

        private readonly List<Riadok> _lst = new List<Riadok>();
        private int _iAktualny;

        internal Attachments2_Lines()
        {
            _lst.Add(new Riadok());
        }

        internal IList<Riadok> p_Riadky { get { return _lst; } }

        public void Add()
        {
            _lst.Add(new Riadok());
            _iAktualny = _lst.Count - 1;
        }

        public string SourcePath { get { return _lst[_iAktualny].SourcePath; } set { _lst[_iAktualny].SourcePath = value ?? ""; } }
        public string FileName { get { return _lst[_iAktualny].FileName; } set { _lst[_iAktualny].FileName = value ?? ""; } }
        public string FileExtension { get { return _lst[_iAktualny].FileExtension; } set { _lst[_iAktualny].FileExtension = value ?? ""; } }
        public BoYesNoEnum Override { get { return _lst[_iAktualny].Override; } set { _lst[_iAktualny].Override = value; } }
    }

    // ------------------------------------------------------------------ messages

    public class Messages
    {
        private readonly Company _company;
        private readonly List<string[]> _lstStlpce = new List<string[]>();

        internal Messages(Company a_company)
        {
            _company = a_company;
            Recipients = new Recipients();
            Subject = ""; MessageText = "";
            Priority = BoMsgPriorities.pr_Normal;
        }

        public string Subject { get; set; }
        public string MessageText { get; set; }
        public BoMsgPriorities Priority { get; set; }
        public Recipients Recipients { get; private set; }

        /// <summary>Dátový stĺpec správy s odkazom na objekt (text odkazu, typ a kľúč objektu).</summary>
        public void AddDataColumn(string a_sStlpec, string a_sOdkaz, BoObjectTypes a_typ, string a_sKluc)
        {
            _lstStlpce.Add(new string[] { a_sStlpec ?? "", a_sOdkaz ?? "", ((int)a_typ).ToString(CultureInfo.InvariantCulture), a_sKluc ?? "" });
        }

        /// <summary>Odošle správu; 0 = v poriadku, inak kód chyby (Company.GetLastError).</summary>
        public int Add()
        {
            return _company.m_Zapis(m_Zapis);
        }

        private void m_Zapis()
        {
            if ((Subject ?? "").Trim().Length == 0)
                throw new COMException("Správa nemá predmet.", -5002);

            // internal recipients must be users of the company
            HashSet<string> hsUziv = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Dictionary<string, object> r in _company.m_Riadky("SELECT \"USER_CODE\" FROM \"OUSR\""))
                hsUziv.Add(Convert.ToString(Company.m_Hodnota(r, "USER_CODE", "")).Trim());
            int n = 0;
            foreach (Recipients.Prijemca p in Recipients.p_Zoznam)
            {
                n++;
                if (p.UserType == BoMsgRcpTypes.rt_InternalUser && !hsUziv.Contains((p.UserCode ?? "").Trim()))
                    throw new COMException("Príjemca " + n + ": užívateľ '" + p.UserCode + "' neexistuje.", -5002);
                if (p.SendEmail == BoYesNoEnum.tYES && (p.EmailAddress ?? "").Trim().Length == 0)
                    throw new COMException("Príjemca " + n + ": e-mail bez adresy.", -5002);
            }

            int iKod = _company.m_DalsiKluc("OALR", "Code", null);
            DateTime teraz = DateTime.Now;
            List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
            h.Add(new KeyValuePair<string, object>("Code", iKod));
            h.Add(new KeyValuePair<string, object>("Type", "M"));
            h.Add(new KeyValuePair<string, object>("Priority", ((int)Priority).ToString(CultureInfo.InvariantCulture)));
            h.Add(new KeyValuePair<string, object>("Subject", Subject.Length > 254 ? Subject.Substring(0, 254) : Subject));
            h.Add(new KeyValuePair<string, object>("UserText", MessageText ?? ""));
            h.Add(new KeyValuePair<string, object>("DataCols", _lstStlpce.Count));
            h.Add(new KeyValuePair<string, object>("DataSource", "O"));
            h.Add(new KeyValuePair<string, object>("CreateDate", teraz.Date));
            _company.m_Vloz("OALR", h);

            for (int i = 0; i < _lstStlpce.Count; i++)
            {
                string[] s = _lstStlpce[i];
                _company.m_Vloz("ALR2", new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("Code", iKod), new KeyValuePair<string, object>("Location", i),
                    new KeyValuePair<string, object>("ColName", s[0]), new KeyValuePair<string, object>("Link", "Y") });
                _company.m_Vloz("ALR3", new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("Code", iKod), new KeyValuePair<string, object>("Location", i),
                    new KeyValuePair<string, object>("Line", 0), new KeyValuePair<string, object>("Value", s[1]),
                    new KeyValuePair<string, object>("ObjType", s[2]), new KeyValuePair<string, object>("KeyStr", s[3]) });
            }

            int iMail = 0;
            foreach (Recipients.Prijemca p in Recipients.p_Zoznam)
            {
                _company.m_Vloz("AOB1", new List<KeyValuePair<string, object>> {
                    new KeyValuePair<string, object>("AlertCode", iKod),
                    new KeyValuePair<string, object>("ObjType", ((int)p.UserType).ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, object>("ObjCode", p.UserCode ?? ""),
                    new KeyValuePair<string, object>("ObjName", p.NameTo ?? ""),
                    new KeyValuePair<string, object>("SendIntrnl", p.SendInternal == BoYesNoEnum.tYES ? "Y" : "N"),
                    new KeyValuePair<string, object>("SendEMail", p.SendEmail == BoYesNoEnum.tYES ? "Y" : "N"),
                    new KeyValuePair<string, object>("E_Mail", p.EmailAddress ?? "") });
                if (p.SendEmail == BoYesNoEnum.tYES)
                    _company.m_Vloz("ALR1", new List<KeyValuePair<string, object>> {
                        new KeyValuePair<string, object>("Code", iKod), new KeyValuePair<string, object>("LineId", iMail++),
                        new KeyValuePair<string, object>("NameTo", p.NameTo ?? ""),
                        new KeyValuePair<string, object>("Address", p.EmailAddress.Trim()),
                        new KeyValuePair<string, object>("Status", "U") });
            }
            _company.m_NovyKluc(iKod.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Príjemcovia správy; prvý riadok existuje, Add pridá ďalší.</summary>
    public class Recipients
    {
        internal class Prijemca
        {
            public BoMsgRcpTypes UserType = BoMsgRcpTypes.rt_InternalUser;
            public string NameTo = "", EmailAddress = "", UserCode = "";
            public BoYesNoEnum SendEmail = BoYesNoEnum.tNO, SendInternal = BoYesNoEnum.tNO;
        }

        private readonly List<Prijemca> _lst = new List<Prijemca>();
        private int _iAktualny;

        internal Recipients()
        {
            _lst.Add(new Prijemca());
        }

        internal IList<Prijemca> p_Zoznam { get { return _lst; } }

        public void Add()
        {
            _lst.Add(new Prijemca());
            _iAktualny = _lst.Count - 1;
        }

        public BoMsgRcpTypes UserType { get { return _lst[_iAktualny].UserType; } set { _lst[_iAktualny].UserType = value; } }
        public string NameTo { get { return _lst[_iAktualny].NameTo; } set { _lst[_iAktualny].NameTo = value ?? ""; } }
        public string EmailAddress { get { return _lst[_iAktualny].EmailAddress; } set { _lst[_iAktualny].EmailAddress = value ?? ""; } }
        public BoYesNoEnum SendEmail { get { return _lst[_iAktualny].SendEmail; } set { _lst[_iAktualny].SendEmail = value; } }
        public BoYesNoEnum SendInternal { get { return _lst[_iAktualny].SendInternal; } set { _lst[_iAktualny].SendInternal = value; } }
        public string UserCode { get { return _lst[_iAktualny].UserCode; } set { _lst[_iAktualny].UserCode = value ?? ""; } }
    }
}
