// Stand-in of the ERP's DI API (SAPbobsCOM), documents part: the Documents object as the project
// uses it (drafts, oDrafts) with Document_Lines and DownPaymentsToDraw. Not the vendor's interop.
// Add writes the draft to the host's tables ODRF (header), DRF1 (lines) and DRF9 (down payments
// drawn); a line based on another document takes what it lacks from that document's line; totals
// and VAT (OVTG.Rate) are counted as the ERP counts them. GetByKey reads the draft back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SAPbobsCOM
{
    /// <summary>
    /// Setting a property of Lines or DownPaymentsToDraw writes into the entry at the current index
    /// of a list. Setting Quantity, UnitPrice, LineTotal or AmountToDraw also marks that value as
    /// given; an unmarked value is taken from the base line or from the whole down payment instead.
    /// Add hands m_Zapis to Company.m_Zapis, which runs it in a transaction and turns any thrown
    /// COMException into the returned code. m_Zapis checks the partner in OCRD and takes MAX+1 as
    /// the new DocEntry, then builds every line and drawn down payment before it inserts the
    /// header, lines and down payments. For example, 2 at 10.00 with a 10% discount gives price 9
    /// and line total 18.00, and a VAT group with Rate 20 adds 3.60.
    /// </summary>
    public class Documents
    {
        private readonly Company _company;
        private readonly string _sHlavicka;
        private readonly string _sRiadky;
        private readonly string _sZalohy;

        internal Documents(Company a_company, BoObjectTypes a_typ)
        {
            _company = a_company;
            // predbežne zadané doklady (drafts)
            _sHlavicka = "ODRF";
            _sRiadky = "DRF1";
            _sZalohy = "DRF9";
            DocObjectCode = BoObjectTypes.oInvoices;
            Lines = new Document_Lines(a_company, _sRiadky);
            DownPaymentsToDraw = new DownPaymentsToDraw();
            CardCode = ""; NumAtCard = ""; FiscalDocNum = ""; DocCurrency = ""; Comments = ""; JournalMemo = "";
            ReserveInvoice = BoYesNoEnum.tNO;
        }

        /// <summary>Typ dokladu, ktorým sa draft stane (ODRF.ObjType).</summary>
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
        /// <summary>
        /// DocTotal has no public setter here, so it only holds what Add computed or GetByKey read,
        /// unlike the DI API, where a caller can also set it.
        /// </summary>
        public double DocTotal { get; private set; }
        public Document_Lines Lines { get; private set; }
        public DownPaymentsToDraw DownPaymentsToDraw { get; private set; }

        /// <summary>Zapíše doklad; 0 = v poriadku (kľúč v Company.GetNewObjectKey), inak kód chyby.</summary>
        public int Add()
        {
            return _company.m_Zapis(m_Zapis);
        }

        /// <summary>Načíta doklad podľa DocEntry; false, ak nie je.</summary>
        public bool GetByKey(int a_iDocEntry)
        {
            List<Dictionary<string, object>> lstH = _company.m_Riadky(
                "SELECT * FROM \"" + _sHlavicka + "\" WHERE \"DocEntry\" = :p0", a_iDocEntry);
            if (lstH.Count == 0) return false;
            Dictionary<string, object> h = lstH[0];

            DocObjectCode = (BoObjectTypes)m_Int(Company.m_Hodnota(h, "ObjType", "13"));
            DocType = Convert.ToString(Company.m_Hodnota(h, "DocType", "I")) == "S" ? BoDocumentTypes.dDocument_Service : BoDocumentTypes.dDocument_Items;
            CardCode = m_Txt(h, "CardCode");
            ReserveInvoice = m_Txt(h, "isIns") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
            DownPaymentType = m_Txt(h, "DpmType") == "I" ? DownPaymentTypeEnum.dptInvoice : DownPaymentTypeEnum.dptRequest;
            NumAtCard = m_Txt(h, "NumAtCard");
            FiscalDocNum = m_Txt(h, "FiscDocNum");
            TaxDate = m_Datum(h, "TaxDate");
            DocDate = m_Datum(h, "DocDate");
            VatDate = m_Datum(h, "VatDate");
            DocDueDate = m_Datum(h, "DocDueDate");
            DocCurrency = m_Txt(h, "DocCur");
            Comments = m_Txt(h, "Comments");
            JournalMemo = m_Txt(h, "JrnlMemo");
            AttachmentEntry = m_Int(Company.m_Hodnota(h, "AtcEntry", 0));
            DocTotal = m_Dbl(Company.m_Hodnota(h, "DocTotal", 0));

            // Only the lines' standard columns are read back here; their user fields and the drawn
            // down payments are not filled from the database, unlike the DI API, where GetByKey
            // fills the whole object.
            Lines.m_Nacitaj(_company.m_Riadky(
                "SELECT * FROM \"" + _sRiadky + "\" WHERE \"DocEntry\" = :p0 ORDER BY \"LineNum\"", a_iDocEntry));
            return true;
        }

        private void m_Zapis()
        {
            string sCard = (CardCode ?? "").Trim();
            List<Dictionary<string, object>> lstOp = _company.m_Riadky(
                "SELECT \"CardCode\", \"CardName\" FROM \"OCRD\" WHERE \"CardCode\" = :p0", sCard);
            if (sCard.Length == 0 || lstOp.Count == 0)
                throw new COMException("Neplatný kód obchodného partnera '" + sCard + "'.", -10);
            string sCardName = Convert.ToString(Company.m_Hodnota(lstOp[0], "CardName", ""));

            int iEntry = _company.m_DalsiKluc(_sHlavicka, "DocEntry", null);
            string sObjTyp = ((int)DocObjectCode).ToString(CultureInfo.InvariantCulture);

            // riadky: čo riadok nemá, vezme sa z riadku dokladu, na ktorý sa odkazuje
            double dBezDph = 0, dDph = 0;
            List<List<KeyValuePair<string, object>>> lstRiadky = new List<List<KeyValuePair<string, object>>>();
            IList<Document_Lines.Riadok> riadky = Lines.p_Riadky;
            for (int n = 0; n < riadky.Count; n++)
            {
                Document_Lines.Riadok r = riadky[n];
                Dictionary<string, object> zaklad = null;
                if (r.BaseType > 0 && r.BaseEntry > 0)
                {
                    zaklad = m_RiadokZakladu(r.BaseType, r.BaseEntry, r.BaseLine);
                    if (zaklad == null)
                        throw new COMException("Riadok " + (n + 1) + ": základný doklad " + r.BaseType + "/" + r.BaseEntry
                            + " riadok " + r.BaseLine + " neexistuje.", -5002);
                }

                string sItem = m_Prve(r.ItemCode, zaklad, "ItemCode");
                string sPopis = m_Prve(r.ItemDescription, zaklad, "Dscription");
                string sDph = m_Prve(r.VatGroup, zaklad, "VatGroup");
                string sUcet = m_Prve(r.AccountCode, zaklad, "AcctCode");
                string sSklad = m_Prve(r.WarehouseCode, zaklad, "WhsCode");
                double dMnoz = r.p_MaMnozstvo ? r.Quantity : m_Dbl(Company.m_Hodnota(zaklad, "Quantity", DocType == BoDocumentTypes.dDocument_Items ? 1 : 0));
                double dCena = r.p_MaCenu ? r.UnitPrice : m_Dbl(Company.m_Hodnota(zaklad, "PriceBefDi", Company.m_Hodnota(zaklad, "Price", 0)));
                double dZlava = r.DiscountPercent;
                double dCenaPoZlave = Math.Round(dCena * (1 - dZlava / 100.0), 6);
                double dSuma;
                if (r.p_MaSumu) dSuma = r.LineTotal;
                else if (r.p_MaCenu || zaklad == null) dSuma = Math.Round(dMnoz * dCenaPoZlave, 2);
                else dSuma = m_Dbl(Company.m_Hodnota(zaklad, "LineTotal", Math.Round(dMnoz * dCenaPoZlave, 2)));
                double dSadzba = sDph.Length > 0 ? m_SadzbaDph(sDph) : 0;
                double dRiadokDph = Math.Round(dSuma * dSadzba / 100.0, 2);
                dBezDph += dSuma;
                dDph += dRiadokDph;

                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                m_Pol(h, "DocEntry", iEntry);
                m_Pol(h, "LineNum", n);
                m_Pol(h, "ObjType", sObjTyp);
                m_Pol(h, "ItemCode", sItem);
                m_Pol(h, "Dscription", sPopis);
                m_Pol(h, "Quantity", (decimal)dMnoz);
                m_Pol(h, "PriceBefDi", (decimal)dCena);
                m_Pol(h, "DiscPrcnt", (decimal)dZlava);
                m_Pol(h, "Price", (decimal)dCenaPoZlave);
                m_Pol(h, "LineTotal", (decimal)dSuma);
                m_Pol(h, "VatGroup", sDph);
                m_Pol(h, "VatPrcnt", (decimal)dSadzba);
                m_Pol(h, "VatSum", (decimal)dRiadokDph);
                m_Pol(h, "AcctCode", sUcet);
                m_Pol(h, "WhsCode", sSklad);
                m_Pol(h, "OcrCode", r.CostingCode ?? "");
                m_Pol(h, "FreeTxt", r.FreeText ?? "");
                m_Pol(h, "BaseType", r.BaseType > 0 ? r.BaseType : -1);
                m_Pol(h, "BaseEntry", r.BaseEntry > 0 ? (object)r.BaseEntry : null);
                m_Pol(h, "BaseLine", r.BaseType > 0 ? (object)r.BaseLine : null);
                foreach (Field f in r.p_UzivatelskePolia)
                    if (f.p_Zmenene) m_Pol(h, f.Name, f.Value);
                lstRiadky.Add(h);
            }

            // odpočet záloh: bez sumy sa čerpá celá záloha (ODPO.DocTotal)
            double dZalohy = 0;
            List<List<KeyValuePair<string, object>>> lstZalohy = new List<List<KeyValuePair<string, object>>>();
            IList<DownPaymentsToDraw.Zaloha> zalohy = DownPaymentsToDraw.p_Zalohy;
            for (int n = 0; n < zalohy.Count; n++)
            {
                DownPaymentsToDraw.Zaloha z = zalohy[n];
                if (z.DocEntry <= 0) continue;
                List<Dictionary<string, object>> lstZal = _company.m_Riadky(
                    "SELECT * FROM \"ODPO\" WHERE \"DocEntry\" = :p0", z.DocEntry);
                if (lstZal.Count == 0)
                    throw new COMException("Záloha " + z.DocEntry + " (ODPO) neexistuje.", -5002);
                double dSuma = z.p_MaSumu ? z.AmountToDraw : m_Dbl(Company.m_Hodnota(lstZal[0], "DocTotal", 0));
                dZalohy += dSuma;
                List<KeyValuePair<string, object>> h = new List<KeyValuePair<string, object>>();
                m_Pol(h, "DocEntry", iEntry);
                m_Pol(h, "LineNum", lstZalohy.Count);
                m_Pol(h, "BaseAbs", z.DocEntry);
                m_Pol(h, "DrawnSum", (decimal)dSuma);
                lstZalohy.Add(h);
            }

            double dSpolu = Math.Round(dBezDph + dDph - dZalohy, 2);
            DateTime dnes = DateTime.Today;
            List<KeyValuePair<string, object>> hl = new List<KeyValuePair<string, object>>();
            m_Pol(hl, "DocEntry", iEntry);
            // DocNum is the same number as DocEntry here, while the DI API takes DocNum from the
            // document's numbering series.
            m_Pol(hl, "DocNum", iEntry);
            m_Pol(hl, "ObjType", sObjTyp);
            m_Pol(hl, "DocType", DocType == BoDocumentTypes.dDocument_Service ? "S" : "I");
            m_Pol(hl, "DocStatus", "O");
            m_Pol(hl, "CardCode", sCard);
            m_Pol(hl, "CardName", sCardName);
            m_Pol(hl, "NumAtCard", NumAtCard ?? "");
            m_Pol(hl, "FiscDocNum", FiscalDocNum ?? "");
            m_Pol(hl, "isIns", ReserveInvoice == BoYesNoEnum.tYES ? "Y" : "N");
            m_Pol(hl, "DpmType", DocObjectCode == BoObjectTypes.oPurchaseDownPayments
                ? (DownPaymentType == DownPaymentTypeEnum.dptInvoice ? "I" : "R") : null);
            m_Pol(hl, "DocDate", m_Den(DocDate, dnes));
            m_Pol(hl, "TaxDate", m_Den(TaxDate, m_Den(DocDate, dnes)));
            m_Pol(hl, "VatDate", m_Den(VatDate, m_Den(TaxDate, m_Den(DocDate, dnes))));
            m_Pol(hl, "DocDueDate", m_Den(DocDueDate, m_Den(DocDate, dnes)));
            m_Pol(hl, "DocCur", DocCurrency ?? "");
            m_Pol(hl, "Comments", Comments ?? "");
            m_Pol(hl, "JrnlMemo", JournalMemo ?? "");
            m_Pol(hl, "AtcEntry", AttachmentEntry > 0 ? (object)AttachmentEntry : null);
            m_Pol(hl, "VatSum", (decimal)Math.Round(dDph, 2));
            m_Pol(hl, "DpmAmnt", (decimal)Math.Round(dZalohy, 2));
            m_Pol(hl, "DocTotal", (decimal)dSpolu);

            _company.m_Vloz(_sHlavicka, hl);
            foreach (List<KeyValuePair<string, object>> h in lstRiadky) _company.m_Vloz(_sRiadky, h);
            foreach (List<KeyValuePair<string, object>> h in lstZalohy) _company.m_Vloz(_sZalohy, h);

            DocTotal = dSpolu;
            _company.m_NovyKluc(iEntry.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Riadok základného dokladu (tabuľka riadkov podľa typu objektu).</summary>
        private Dictionary<string, object> m_RiadokZakladu(int a_iTyp, int a_iEntry, int a_iRiadok)
        {
            string sTab;
            if (!c_dicRiadky.TryGetValue(a_iTyp, out sTab))
                throw new COMException("Základný doklad typu " + a_iTyp + " táto náhrada DI API nepozná.", -5002);
            List<Dictionary<string, object>> lst = _company.m_Riadky(
                "SELECT * FROM \"" + sTab + "\" WHERE \"DocEntry\" = :p0 AND \"LineNum\" = :p1", a_iEntry, a_iRiadok);
            return lst.Count > 0 ? lst[0] : null;
        }

        private static readonly Dictionary<int, string> c_dicRiadky = new Dictionary<int, string>
        {
            { 13, "INV1" }, { 14, "RIN1" }, { 18, "PCH1" }, { 19, "RPC1" }, { 20, "PDN1" }, { 21, "RPD1" },
            { 22, "POR1" }, { 112, "DRF1" }, { 163, "CPI1" }, { 203, "DPI1" }, { 204, "DPO1" }
        };

        private double m_SadzbaDph(string a_sSkupina)
        {
            object o = _company.m_Skalar("SELECT \"Rate\" FROM \"OVTG\" WHERE \"Code\" = :p0", a_sSkupina);
            if (o == null || o == DBNull.Value)
                throw new COMException("Daňová skupina '" + a_sSkupina + "' neexistuje (OVTG).", -5002);
            return m_Dbl(o);
        }

        private static void m_Pol(List<KeyValuePair<string, object>> a_lst, string a_sStlpec, object a_o)
        {
            a_lst.Add(new KeyValuePair<string, object>(a_sStlpec, a_o));
        }

        private static string m_Prve(string a_s, Dictionary<string, object> a_zaklad, string a_sStlpec)
        {
            if (!string.IsNullOrEmpty(a_s)) return a_s;
            return Convert.ToString(Company.m_Hodnota(a_zaklad, a_sStlpec, ""), CultureInfo.InvariantCulture);
        }

        private static DateTime m_Den(DateTime a_d, DateTime a_dInak)
        {
            return a_d.Year < 1900 ? a_dInak : a_d.Date;
        }

        internal static string m_Txt(Dictionary<string, object> a_r, string a_sStlpec)
        {
            return Convert.ToString(Company.m_Hodnota(a_r, a_sStlpec, ""), CultureInfo.InvariantCulture).Trim();
        }

        private static DateTime m_Datum(Dictionary<string, object> a_r, string a_sStlpec)
        {
            object o = Company.m_Hodnota(a_r, a_sStlpec, null);
            return o is DateTime ? (DateTime)o : new DateTime(1899, 12, 30);
        }

        internal static int m_Int(object a_o)
        {
            int i;
            return int.TryParse(Convert.ToString(a_o, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        internal static double m_Dbl(object a_o)
        {
            if (a_o == null || a_o == DBNull.Value) return 0;
            return Convert.ToDouble(a_o, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Riadky dokladu; prvý riadok existuje, Add pridá ďalší a nastaví ho ako aktuálny.</summary>
    public class Document_Lines
    {
        internal class Riadok
        {
            public string ItemCode = "", WarehouseCode = "", FreeText = "", AccountCode = "", ItemDescription = "",
                VatGroup = "", CostingCode = "";
            public double Quantity, UnitPrice, DiscountPercent, LineTotal;
            public bool p_MaMnozstvo, p_MaCenu, p_MaSumu;
            public int BaseType, BaseEntry, BaseLine;
            public Fields p_Polia;
            public IList<Field> p_UzivatelskePolia { get { return p_Polia == null ? new List<Field>() : p_Polia.p_Zoznam; } }
        }

        private readonly Company _company;
        private readonly string _sTabulka;
        private readonly List<Riadok> _lst = new List<Riadok>();
        private int _iAktualny;

        internal Document_Lines(Company a_company, string a_sTabulka)
        {
            _company = a_company;
            _sTabulka = a_sTabulka;
            _lst.Add(new Riadok());
        }

        internal IList<Riadok> p_Riadky { get { return _lst; } }

        private Riadok R { get { return _lst[_iAktualny]; } }

        public void Add()
        {
            _lst.Add(new Riadok());
            _iAktualny = _lst.Count - 1;
        }

        public void SetCurrentLine(int a_iRiadok)
        {
            if (a_iRiadok < 0 || a_iRiadok >= _lst.Count)
                throw new COMException("Riadok " + a_iRiadok + " neexistuje.", -1);
            _iAktualny = a_iRiadok;
        }

        public string ItemCode { get { return R.ItemCode; } set { R.ItemCode = value ?? ""; } }
        public string WarehouseCode { get { return R.WarehouseCode; } set { R.WarehouseCode = value ?? ""; } }
        public double Quantity { get { return R.Quantity; } set { R.Quantity = value; R.p_MaMnozstvo = true; } }
        public string FreeText { get { return R.FreeText; } set { R.FreeText = value ?? ""; } }
        public string AccountCode { get { return R.AccountCode; } set { R.AccountCode = value ?? ""; } }
        public string ItemDescription { get { return R.ItemDescription; } set { R.ItemDescription = value ?? ""; } }
        public string VatGroup { get { return R.VatGroup; } set { R.VatGroup = value ?? ""; } }
        public string CostingCode { get { return R.CostingCode; } set { R.CostingCode = value ?? ""; } }
        public double UnitPrice { get { return R.UnitPrice; } set { R.UnitPrice = value; R.p_MaCenu = true; } }
        public double DiscountPercent { get { return R.DiscountPercent; } set { R.DiscountPercent = value; } }
        public double LineTotal { get { return R.LineTotal; } set { R.LineTotal = value; R.p_MaSumu = true; } }
        public int BaseType { get { return R.BaseType; } set { R.BaseType = value; } }
        public int BaseEntry { get { return R.BaseEntry; } set { R.BaseEntry = value; } }
        public int BaseLine { get { return R.BaseLine; } set { R.BaseLine = value; } }

        /// <summary>Užívateľské polia riadku (stĺpce U_* tabuľky riadkov).</summary>
        public UserFields UserFields
        {
            get
            {
                if (R.p_Polia == null) R.p_Polia = _company.m_UzivatelskePolia(_sTabulka);
                return new UserFields(R.p_Polia);
            }
        }

        /// <summary>Riadky načítané z databázy (GetByKey).</summary>
        internal void m_Nacitaj(List<Dictionary<string, object>> a_lst)
        {
            _lst.Clear();
            foreach (Dictionary<string, object> d in a_lst)
            {
                Riadok r = new Riadok();
                r.ItemCode = Documents.m_Txt(d, "ItemCode");
                r.ItemDescription = Documents.m_Txt(d, "Dscription");
                r.WarehouseCode = Documents.m_Txt(d, "WhsCode");
                r.AccountCode = Documents.m_Txt(d, "AcctCode");
                r.VatGroup = Documents.m_Txt(d, "VatGroup");
                r.CostingCode = Documents.m_Txt(d, "OcrCode");
                r.FreeText = Documents.m_Txt(d, "FreeTxt");
                r.Quantity = Documents.m_Dbl(Company.m_Hodnota(d, "Quantity", 0));
                r.UnitPrice = Documents.m_Dbl(Company.m_Hodnota(d, "PriceBefDi", 0));
                r.DiscountPercent = Documents.m_Dbl(Company.m_Hodnota(d, "DiscPrcnt", 0));
                r.LineTotal = Documents.m_Dbl(Company.m_Hodnota(d, "LineTotal", 0));
                r.BaseType = Documents.m_Int(Company.m_Hodnota(d, "BaseType", -1));
                r.BaseEntry = Documents.m_Int(Company.m_Hodnota(d, "BaseEntry", 0));
                r.BaseLine = Documents.m_Int(Company.m_Hodnota(d, "BaseLine", 0));
                _lst.Add(r);
            }
            if (_lst.Count == 0) _lst.Add(new Riadok());
            _iAktualny = 0;
        }
    }

    /// <summary>Zálohy čerpané v doklade; prvé miesto existuje, Add pridá ďalšie.</summary>
    public class DownPaymentsToDraw
    {
        internal class Zaloha
        {
            public int DocEntry;
            public double AmountToDraw;
            public bool p_MaSumu;
        }

        private readonly List<Zaloha> _lst = new List<Zaloha>();
        private int _iAktualny;

        internal DownPaymentsToDraw()
        {
            _lst.Add(new Zaloha());
        }

        internal IList<Zaloha> p_Zalohy { get { return _lst; } }

        public void Add()
        {
            _lst.Add(new Zaloha());
            _iAktualny = _lst.Count - 1;
        }

        public int DocEntry { get { return _lst[_iAktualny].DocEntry; } set { _lst[_iAktualny].DocEntry = value; } }

        public double AmountToDraw
        {
            get { return _lst[_iAktualny].AmountToDraw; }
            set { _lst[_iAktualny].AmountToDraw = value; _lst[_iAktualny].p_MaSumu = true; }
        }
    }
}
