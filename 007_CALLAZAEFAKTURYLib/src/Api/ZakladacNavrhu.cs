/*
 * Creates an SAP Business One draft document (ODRF) from a received, stored e-invoice message
 * through DI-API and returns its DocEntry, a log text and notes. m_Zaloz checks the connection and
 * licence, gets the prepared PodkladDokladu from Efaktura, applies an optional type override and
 * goods-receipt link, stores the attachments, builds and adds the draft, then records the
 * message-to-draft link. Building goes header, lines (from the message, a down-payment request or
 * a goods receipt), down-payment deductions, due date, Add, then a total check. Field setters run
 * through m_Skus, m_Datum and m_Cislo, so a field that fails to set becomes a note in the shared
 * _lstPozn list and the draft is still added. COM objects are released in finally blocks through
 * m_Pusti.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using CALLAZA.EFAKTURY.Lib.Flow;
using CALLAZA.EFAKTURY.Lib.Xml;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// Vyrobí v SAPe predbežne zadaný doklad (ODRF) podľa prijatej správy.
    /// </summary>
    public class ZakladacNavrhu
    {
        /// <summary>
        /// Supplies the DI-API company, the SQL connection and the licence check used by every
        /// step.
        /// </summary>
        private readonly EfakturaKontext _kontext;
        /// <summary>
        /// Notes collected during one m_Zaloz call; cleared at its start and copied into the result
        /// in its finally block, so one instance must not run two m_Zaloz calls at the same time.
        /// </summary>
        private readonly List<string> _lstPozn = new List<string>();

        public ZakladacNavrhu(EfakturaKontext a_kontext)
        {
            // Rejected here so that later _kontext uses never need a null check.
            if (a_kontext == null) throw new ArgumentNullException("a_kontext");
            _kontext = a_kontext;
        }

        /// <summary>Založí doklad pre uložený XML zo správy a_sCode.</summary>
        public VysledokNavrhu m_Zaloz(string a_sCode)
        {
            // An empty type means the type decided while preparing from the message is kept.
            return m_Zaloz(a_sCode, "");
        }

        /// <summary>
        /// Založí doklad pre uložený XML zo správy a_sCode.
        /// a_sObjTyp (napr. "20") prepíše typ dokladu podľa voľby z menu.
        /// </summary>
        public VysledokNavrhu m_Zaloz(string a_sCode, string a_sObjTyp)
        {
            // A goods-receipt key of 0 means lines come from the message, not from a receipt.
            return m_Zaloz(a_sCode, a_sObjTyp, 0);
        }

        /// <summary>
        /// Založí doklad pre uložený XML zo správy a_sCode.
        /// a_iPrijemka (DocEntry otvorenej príjemky) značí, že riadky
        /// dokladu sa berú z nevyfakturovaných riadkov príjemky.
        /// </summary>
        public VysledokNavrhu m_Zaloz(string a_sCode, string a_sObjTyp, int a_iPrijemka)
        {
            // Each exit path returns this same object, and the finally block fills its log and
            // notes even after an early return or exception.
            VysledokNavrhu v_res = new VysledokNavrhu();
            // Notes left over from an earlier call on this instance are dropped here.
            _lstPozn.Clear();
            System.Text.StringBuilder v_log = new System.Text.StringBuilder();
            // Kept to report the run time in milliseconds at the end of the log.
            DateTime v_start = DateTime.Now;

            v_log.AppendLine("eFAKTURA - predbežne zadaný doklad z prijatej správy");
            v_log.AppendLine("Spustené : " + v_start.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
            v_log.AppendLine("Správa   : " + a_sCode);
            // Null and whitespace-only type overrides both count as no override.
            v_log.AppendLine("Typ      : " + ((a_sObjTyp ?? "").Trim().Length > 0 ? a_sObjTyp.Trim() + " (vynútený z menu)" : "(podľa správy)"));
            v_log.AppendLine();

            try
            {
                // Without a DI-API company nothing can be created, so the call ends before the
                // licence check and the message are touched.
                if (_kontext.p_Company == null)
                {
                    v_res.p_Chyba = "Nie je pripojenie DI-API - doklad sa založiť nedá.";
                    return v_res;
                }

                // Voľba zo zablokovaného menu ide tiež cez m_Zaloz - cesta bez
                // licencie tu končí.
                string sDoSap;
                // The licence check gives the reason text through sDoSap, which becomes both the
                // error and a log line.
                if (!_kontext.m_Licencie().m_SmieDoSap(out sDoSap))
                {
                    v_res.p_Chyba = sDoSap;
                    v_log.AppendLine("LICENCIA : " + sDoSap);
                    return v_res;
                }

                Efaktura v_ef = new Efaktura(_kontext);
                // Reads the stored XML for a_sCode and maps it into a document basis; p_OK false
                // means it cannot be built, with an optional reason in p_Chyba.
                PodkladDokladu v_p = v_ef.m_PodkladDokladu(a_sCode);
                if (!v_p.p_OK)
                {
                    v_res.p_Chyba = v_p.p_Chyba.Length > 0
                        ? v_p.p_Chyba
                        : "Z tejto správy sa doklad zostaviť nedá.";
                    return v_res;
                }

                // The menu choice overrides the type from the message, so it also takes part in
                // the ObjType 163 refusal below.
                if ((a_sObjTyp ?? "").Trim().Length > 0) v_p.p_ObjTyp = a_sObjTyp.Trim();

                // Only positive keys count; this setting later makes m_Riadky take lines from the
                // receipt and skips the total check.
                if (a_iPrijemka > 0)
                {
                    v_p.p_PrijemkaEntry = a_iPrijemka;
                    v_log.AppendLine("Väzba   : príjemka DocEntry " + a_iPrijemka + " - riadky sa berú z nej, nie zo správy");
                    v_log.AppendLine();
                }

                // Checked after the override, so forcing type 163 from the menu is refused as
                // well.
                if (v_p.p_ObjTyp == "163")
                {
                    v_res.p_Chyba = "Opravná faktúra (ObjType 163) sa z prijatej správy nezakladá - potrebuje väzbu na pôvodný doklad. Zaúčtujte ju v SAP ručne.";
                    return v_res;
                }

                v_log.AppendLine("Podklad  :");
                v_log.AppendLine("  partner   : " + v_p.p_CardCode);
                v_log.AppendLine("  číslo     : " + v_p.p_CisloDodavatela + (v_p.p_VarSymbol.Length > 0 ? "   VS " + v_p.p_VarSymbol : ""));
                v_log.AppendLine("  ObjType   : " + v_p.p_ObjTyp + (v_p.p_Rezervujuca ? "   REZERVUJÚCA faktúra" : "") + "   koreň " + v_p.p_Koren);
                v_log.AppendLine("  druh      : " + (v_p.p_JeTovarovy ? "tovarový" : "službový") + (v_p.p_Druh.Length > 0 ? "   (U_CALLAZA_DRUH " + v_p.p_Druh + ")" : "   (podľa riadkov)"));
                v_log.AppendLine("  dátumy    : doklad " + v_p.p_DatumDokladu + "   DPH " + v_p.p_DatumDph + "   splatnosť " + v_p.p_Splatnost + "   účtovanie " + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + " (deň spracovania)");
                if (v_p.p_ZalPoziadavka > 0)
                    v_log.AppendLine("  záloha    : z uhradenej požiadavky DocEntry " + v_p.p_ZalPoziadavka + "   (riadky sa berú z nej, nie zo správy)");
                v_log.AppendLine("  riadkov   : " + v_p.p_Riadky.Count + "   príloh " + v_p.p_Prilohy.Count + (v_p.p_Zalohy.Count > 0 ? "   odpočtov zálohy " + v_p.p_Zalohy.Count : ""));

                if (v_p.p_Neplatca) v_log.AppendLine("  DPH       : sme NEPLATCA - ceny prepočítané na sumu s daňou, kód DPH nulový");
                // Notes raised while the basis was built come first, before any notes from
                // creating the draft.
                foreach (string v_s in v_p.p_Poznamky) _lstPozn.Add(v_s);
                foreach (ZalohaDokladu v_Z in v_p.p_Zalohy)
                    v_log.AppendLine("  záloha    : " + v_Z.p_Cislo + "   náš doklad " + v_Z.p_DocEntry + "   suma " + v_Z.p_Suma);

                v_log.AppendLine();

                // Attachments are created first so their AbsEntry can be put on the draft header;
                // 0 means none were stored, with the reason left in the notes.
                v_res.p_Priloh = m_ZalozPrilohy(v_p);

                string sOdmlcka = "";
                // Returns the new draft DocEntry, or 0 with a DI-API or exception text in
                // sOdmlcka.
                v_res.p_DocEntry = m_ZalozDoklad(v_p, v_res.p_Priloh, out sOdmlcka);

                // Any key of 0 or less counts as failure; the link below is then never written.
                if (v_res.p_DocEntry <= 0)
                {
                    v_res.p_Chyba = sOdmlcka.Length > 0 ? sOdmlcka : "Doklad sa nezaložil a SAP nepovedal prečo.";
                    return v_res;
                }

                // Väzba správy na založený doklad.
                XmlIoRepository v_rep = new XmlIoRepository(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_Platform, _kontext.p_CompanyDb);
                // A non-empty returned string is taken as an error text; the draft stays created
                // and the failed link only becomes a note.
                string sVazba = v_rep.m_SetDoklad(a_sCode, "112", v_res.p_DocEntry);
                if (!string.IsNullOrEmpty(sVazba)) _lstPozn.Add("väzba na správu sa nezapísala - " + sVazba);
            }
            catch (Exception e)
            {
                // Any exception outside m_ZalozDoklad ends up here as the error; notes gathered so
                // far are still returned by the finally block.
                v_res.p_Chyba = "Predbežne zadaný doklad sa nepodarilo založiť: " + e.Message;
            }
            finally
            {
                // Runs on every path, including early returns, so notes from a partial run still
                // reach the caller.
                foreach (string v_Poz in _lstPozn) v_res.p_Poznamky.Add(v_Poz);

                v_log.AppendLine("Výsledok :");
                v_log.AppendLine("  DocEntry  : " + v_res.p_DocEntry + (v_res.p_DocEntry > 0 ? "   (ODRF, predbežne zadaný)" : ""));
                v_log.AppendLine("  prílohy   : AbsEntry " + v_res.p_Priloh);
                if (v_res.p_Chyba.Length > 0) v_log.AppendLine("  CHYBA     : " + v_res.p_Chyba);
                foreach (string v_s in v_res.p_Poznamky) v_log.AppendLine("  poznámka  : " + v_s);
                v_log.AppendLine();
                // The run time is taken from two separate DateTime.Now reads, so it can differ
                // slightly from the printed end time.
                v_log.AppendLine("Ukončené : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "   trvalo " + (int)(DateTime.Now - v_start).TotalMilliseconds + " ms");

                v_res.p_Log = v_log.ToString();
            }

            return v_res;
        }

        /// <summary>
        /// Založí predbežne zadaný doklad z podkladu a vráti jeho DocEntry,
        /// pri chybe 0 a popis chyby v a_sChyba.
        /// </summary>
        private int m_ZalozDoklad(PodkladDokladu a_p, int a_iPriloh, out string a_sChyba)
        {
            // Set first so the out parameter has a value on every path, including the exception
            // path.
            a_sChyba = "";
            Documents v_doc = null;

            try
            {
                // Predbežne zadaný doklad - ODRF.
                v_doc = (Documents)_kontext.p_Company.GetBusinessObject(BoObjectTypes.oDrafts);
                // Maps the ObjType text to a DI-API object type; unknown or empty types become a
                // purchase invoice.
                BoObjectTypes v_Typ = m_ObjektDokladu(a_p);
                // DocObjectCode tells the draft which real document type it represents and is set
                // before any other field.
                v_doc.DocObjectCode = v_Typ;
                // Rezervujúca faktúra - len pre faktúry.
                if (a_p.p_Rezervujuca && (v_Typ == BoObjectTypes.oPurchaseInvoices || v_Typ == BoObjectTypes.oInvoices))
                    m_Skus("rezervujúca faktúra", delegate { v_doc.ReserveInvoice = BoYesNoEnum.tYES; });

                // Pri príjemke sa druh dokladu určí podľa jej hlavičky (S = službový).
                bool v_Tovar = a_p.p_JeTovarovy;
                // A linked goods receipt overrides the goods/service kind from the message with
                // the one from the receipt header.
                if (a_p.p_PrijemkaEntry > 0)
                {
                    string[] hp = new Efaktura(_kontext).m_HlavickaPrijemky(a_p.p_PrijemkaEntry);
                    // A missing header keeps the message kind; a null kind field counts as "I", so
                    // only "S" (any case, trimmed) gives a service document.
                    if (hp != null) v_Tovar = (hp[4] ?? "I").Trim().ToUpperInvariant() != "S";
                }
                // The kind decides which line fields m_Riadky fills: item, quantity and price for
                // goods, account and line total for services.
                v_doc.DocType = v_Tovar ? BoDocumentTypes.dDocument_Items : BoDocumentTypes.dDocument_Service;

                v_doc.CardCode = a_p.p_CardCode;

                // The header fills reference numbers, dates, currency and notes; each field
                // failure only becomes a note.
                m_Hlavicka(v_doc, a_p);
                // Attached only when m_ZalozPrilohy returned a positive AbsEntry.
                if (a_iPriloh > 0) m_Skus("prílohy", delegate { v_doc.AttachmentEntry = a_iPriloh; });

                // Lines must exist before deductions and before the draft is added; failures from
                // the down-payment or receipt paths throw and are caught below.
                m_Riadky(v_doc, a_p);
                m_Zalohy(v_doc, a_p);

                // The due date is applied here again after the lines and deductions are filled.
                m_Splatnost(v_doc, a_p);

                // A non-zero return from Add means DI-API refused the draft; its last error code
                // and text are returned.
                if (v_doc.Add() != 0)
                {
                    a_sChyba = "DI-API [" + _kontext.p_Company.GetLastErrorCode() + "] " + _kontext.p_Company.GetLastErrorDescription();
                    return 0;
                }

                int iEntry;
                // The new key arrives as a string; if it does not parse as an integer the draft
                // exists but the method still reports 0.
                if (!int.TryParse(_kontext.p_Company.GetNewObjectKey(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iEntry))
                {
                    a_sChyba = "Doklad vznikol, ale SAP nevrátil jeho kľúč.";
                    return 0;
                }

                // Súčet dokladu sa porovná so sumou zo správy.
                m_PorovnajCelok(iEntry, a_p);
                // Total mismatches found above are notes only and never change the returned key.
                return iEntry;
            }
            catch (Exception x)
            {
                // Exceptions thrown while filling fields, such as an empty down-payment request or
                // a wrong receipt partner, end here.
                a_sChyba = "Hlavička alebo riadky: " + x.Message;
                return 0;
            }
            finally
            {
                // Releases the COM draft object on every path, successful or not.
                m_Pusti(v_doc);
            }
        }

        // ========================================================
        //  HLAVIČKA
        // ========================================================

        private void m_Hlavicka(Documents a_doc, PodkladDokladu a_p)
        {
            // Pri zálohovej faktúre (204) je druh zálohy faktúra.
            Documents a_docdochithozalohu = a_doc;
            PodkladDokladu a_pasdf = a_p;
            // Only for ObjType 204 (down-payment invoice), whatever form the type text has after
            // trimming.
            if ((a_pasdf.p_ObjTyp ?? "").Trim() == "204")
                m_Skus("druh zálohy", delegate { a_docdochithozalohu.DownPaymentType = DownPaymentTypeEnum.dptInvoice; });

            // Ref. číslo dodávateľa je prednostne variabilný symbol, číslo
            // dokladu do KV prednostne číslo dodávateľa.
            string sCislo = (a_p.p_VarSymbol ?? "").Trim();
            string sCisloDo = (a_p.p_CisloDodavatela ?? "").Trim();
            // Example: VS "123" and supplier number "FA-9" give NumAtCard "123" and FiscalDocNum
            // "FA-9"; with no VS both become "FA-9".
            string sCislo2 = sCislo.Length > 0 ? sCislo : sCisloDo;
            string sDoKv = sCisloDo.Length > 0 ? sCisloDo : sCislo;
            // Both fields are skipped when both sources are empty, leaving SAP defaults.
            if (sCislo2.Length > 0)
                m_Skus("ref. číslo dodávateľa", delegate { a_docdochithozalohu.NumAtCard = m_Orez(sCislo2, 100); });
            if (sDoKv.Length > 0)
                m_Skus("číslo dokladu do KV", delegate { a_docdochithozalohu.FiscalDocNum = m_Orez(sDoKv, 50); });

            // Dates are set before currency and notes; m_Datumy also sets the due date.
            m_Datumy(a_doc, a_p);

            if ((a_p.p_Mena ?? "").Trim().Length > 0)
                m_Skus("mena", delegate { a_docdochithozalohu.DocCurrency = a_pasdf.p_Mena.Trim(); });

            // Poznámka ide do komentára aj do popisu účtovného zápisu.
            string sPozn = (a_p.p_Poznamka ?? "").Trim();
            if (sPozn.Length > 0)
            {
                // A note of 300 characters becomes 254 characters and goes into both Comments and
                // JournalMemo.
                string sZ = m_Orez(sPozn, 254);
                m_Skus("poznámky", delegate { a_docdochithozalohu.Comments = sZ; });
                m_Skus("popis účtovného zápisu", delegate { a_docdochithozalohu.JournalMemo = sZ; });
            }
        }

        /// <summary>
        /// Porovná súčet založeného dokladu so sumou zo správy
        /// (cbc:PayableAmount). Pri príjemke, zálohovej faktúre a odpočte
        /// záloh sa nekontroluje.
        /// </summary>
        private void m_PorovnajCelok(int a_iEntry, PodkladDokladu a_p)
        {
            // These three cases are skipped because their lines do not come from the message
            // amounts, so PayableAmount would not match line by line.
            if (a_p.p_PrijemkaEntry > 0) return;
            if (a_p.p_ObjTyp == "204") return;
            if (a_p.p_Zalohy.Count > 0) return;
            string sSpolu = (a_p.p_Spolu ?? "").Trim();
            if (sSpolu.Length == 0) return;

            // Accepts a comma decimal separator; text that cannot be parsed gives 0 and ends the
            // check below.
            double dOd = m_Dbl(sSpolu);
            // Amounts under half a cent count as zero and are not compared.
            if (Math.Abs(dOd) < 0.005) return;

            Documents v_doc = null;
            try
            {
                v_doc = (Documents)_kontext.p_Company.GetBusinessObject(BoObjectTypes.oDrafts);
                // The draft is read back by key because DocTotal is computed by SAP during Add; a
                // missing draft ends the check quietly.
                if (!v_doc.GetByKey(a_iEntry)) return;
                double dKd = v_doc.DocTotal;
                // Example: message 120.50 and draft 120.49 differ by 0.01, which is at least
                // 0.005, so a note is added.
                if (Math.Abs(dKd - dOd) < 0.005) return;
                _lstPozn.Add("Doklad je spolu " + dKd.ToString("0.00", CultureInfo.InvariantCulture)
                    + ", správa hovorí " + dOd.ToString("0.00", CultureInfo.InvariantCulture)
                    + " (cbc:PayableAmount). Skontroluj ho pred pridaním.");
            }
            catch { /* kontrola nikdy nepreruší založenie dokladu */ }
            finally { m_Pusti(v_doc); }
        }

        private void m_Datumy(Documents a_doc, PodkladDokladu a_p)
        {
            // Dátum účtovania je deň spracovania.
            Documents a_docdochitk = a_doc;
            PodkladDokladu a_pasdf = a_p;
            // TaxDate takes the document date from the message; an invalid date only adds a note.
            m_Datum("dátum dokladu", a_pasdf.p_DatumDokladu, delegate(DateTime d) { a_docdochitk.TaxDate = d; });
            // The posting date is always today, whatever date the message carries.
            m_Skus("dátum účtovania", delegate { a_docdochitk.DocDate = DateTime.Today; });
            m_Datum("dátum DPH", a_pasdf.p_DatumDph, delegate(DateTime d) { a_docdochitk.VatDate = d; });
            // The due date is set here and again in m_ZalozDoklad after the lines are filled.
            m_Splatnost(a_doc, a_p);
        }

        private void m_Splatnost(Documents a_doc, PodkladDokladu a_p)
        {
            Documents a_docdo = a_doc;
            PodkladDokladu a_p2 = a_p;
            // m_Datum ignores anything that is not 8 characters, so an empty due date sets nothing
            // here.
            m_Datum("splatnosť", a_p2.p_Splatnost, delegate(DateTime d) { a_docdo.DocDueDate = d; });
            // With no due date in the message the document date is used instead.
            if ((a_p2.p_Splatnost ?? "").Trim().Length == 0)
                m_Datum("splatnosť", a_p2.p_DatumDokladu, delegate(DateTime d) { a_docdo.DocDueDate = d; });
        }

        // ========================================================
        //  ODPOČET ZÁLOH
        // ========================================================

        private void m_Zalohy(Documents a_doc, PodkladDokladu a_p)
        {
            // Without deductions DownPaymentsToDraw is left untouched.
            if (a_p.p_Zalohy.Count == 0) return;

            // Odpočet záloh ide cez DownPaymentsToDraw; prvé miesto už
            // existuje, každé ďalšie pridá Add.
            DownPaymentsToDraw v_dp = a_doc.DownPaymentsToDraw;
            // Tracks whether the pre-existing first row of DownPaymentsToDraw is still unused, so
            // Add is called only from the second filled row on.
            bool v_bNove = true;
            int n = 0;
            foreach (ZalohaDokladu v_z in a_p.p_Zalohy)
            {
                n++;
                // n still counts skipped deductions, so note labels match the position in
                // p_Zalohy, not the row number.
                if (v_z.p_DocEntry <= 0) continue;    // bez čísla dokladu sa nedá napárovať
                // Skipped deductions never call Add, so no empty rows are left behind.
                if (!v_bNove) v_dp.Add();
                v_bNove = false;

                ZalohaDokladu zz = v_z;
                // Example label: "záloha 2 (ZF-5)" for the second deduction with number "ZF-5", or
                // just "záloha 2" without a number.
                string sOrez = "záloha " + n + (zz.p_Cislo.Length > 0 ? " (" + zz.p_Cislo + ")" : "");
                m_Skus(sOrez, delegate { v_dp.DocEntry = zz.p_DocEntry; });
                // With no amount only DocEntry is set and the amount to draw is left to SAP.
                if (zz.p_Suma.Length > 0)
                    m_Cislo(sOrez + " suma", zz.p_Suma, delegate(double d) { v_dp.AmountToDraw = d; });
            }
        }

        // ========================================================
        //  RIADKY ZÁLOHOVEJ FAKTÚRY
        // ========================================================

        /// <summary>
        /// Riadky zálohovej faktúry sa neberú zo správy, ale z uhradenej
        /// požiadavky na zálohu p_ZalPoziadavka - každý riadok sa na ňu odkazuje.
        /// </summary>
        private void m_RiadkyZoZalohy(Documents a_doc, PodkladDokladu a_p)
        {
            // Each returned row carries the request line number in index 0; rows come from the
            // paid down-payment request p_ZalPoziadavka.
            IList<string[]> lst = new Efaktura(_kontext).m_RiadkyPoziadavky(a_p.p_ZalPoziadavka);
            // Thrown rather than noted, so m_ZalozDoklad returns 0 and no draft is added.
            if (lst.Count == 0)
                throw new InvalidOperationException("Požiadavka na zálohu " + a_p.p_ZalPoziadavka + " nemá riadky - zálohová faktúra sa z nej zostaviť nedá.");

            Document_Lines ln = a_doc.Lines;
            bool novy = true;
            int n = 0;
            foreach (string[] r in lst)
            {
                n++;
                // The Lines collection starts with one empty line, so Add is needed only from the
                // second row on.
                if (!novy) ln.Add();
                novy = false;

                // A line number that cannot be parsed becomes 0, which points at the first line of
                // the request.
                int iRiadok = m_Int(r[0]);
                int iEntry = a_p.p_ZalPoziadavka;
                string sOrez = "riadok " + n + " zo zálohy";

                // BaseType, BaseEntry and BaseLine together link the draft line to the request
                // line, so SAP copies the line data from it.
                m_Skus(sOrez + " typ", delegate { ln.BaseType = (int)BoObjectTypes.oPurchaseDownPayments; });
                m_Skus(sOrez + " doklad", delegate { ln.BaseEntry = iEntry; });
                m_Skus(sOrez + " číslo", delegate { ln.BaseLine = iRiadok; });
            }
        }

        private static int m_Int(string a_s)
        {
            int i;
            // Null, blank or non-numeric text gives 0 instead of an exception.
            return int.TryParse((a_s ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        // ========================================================
        //  RIADKY Z PRÍJEMKY
        // ========================================================

        /// <summary>
        /// Riadky faktúry sa naviažu na nevyfakturované riadky príjemky
        /// p_PrijemkaEntry. Súčet riadkov príjemky sa porovná so správou.
        /// </summary>
        private void m_RiadkyZPrijemky(Documents a_doc, PodkladDokladu a_p)
        {
            Efaktura v_ef = new Efaktura(_kontext);
            // Each row has the receipt line number in index 0 and its amount in index 2.
            IList<string[]> lst = v_ef.m_RiadkyPrijemky(a_p.p_PrijemkaEntry);
            if (lst.Count == 0)
                throw new InvalidOperationException("Príjemka DocEntry " + a_p.p_PrijemkaEntry + " nemá ani jeden nevyfakturovaný riadok - faktúra sa z nej zostaviť nedá.");

            // Príjemka musí patriť partnerovi zo správy.
            string[] hp = v_ef.m_HlavickaPrijemky(a_p.p_PrijemkaEntry);
            // A missing header skips the partner check; a blank partner in the header also skips
            // it.
            if (hp != null)
            {
                string sKarta = (hp[0] ?? "").Trim();
                // The partner comparison ignores case and surrounding spaces; a mismatch stops the
                // draft.
                if (sKarta.Length > 0 && !string.Equals(sKarta, (a_p.p_CardCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException("Príjemka je od partnera " + sKarta + ", ale správa je od " + a_p.p_CardCode + ". Faktúra sa na ňu naviazať nedá.");
            }

            Document_Lines ln = a_doc.Lines;
            bool novy = true;
            int n = 0;
            double dSucet = 0;
            foreach (string[] r in lst)
            {
                n++;
                if (!novy) ln.Add();
                novy = false;

                // As in the down-payment path, an unparsable line number becomes 0.
                int iRiadok = m_Int(r[0]);
                int iEntry = a_p.p_PrijemkaEntry;
                string sOrez = "riadok " + n + " z príjemky";

                // Links the line to the goods receipt so its open quantity and price are taken
                // over.
                m_Skus(sOrez + " typ", delegate { ln.BaseType = (int)BoObjectTypes.oPurchaseDeliveryNotes; });
                m_Skus(sOrez + " doklad", delegate { ln.BaseEntry = iEntry; });
                m_Skus(sOrez + " číslo", delegate { ln.BaseLine = iRiadok; });

                // Súčet riadkov príjemky na porovnanie so správou.
                dSucet += m_Dbl(r[2]);
            }

            // The mismatch is only a note; the lines stay linked.
            m_PorovnajSoSpravou(a_p, dSucet);
        }

        private void m_PorovnajSoSpravou(PodkladDokladu a_p, double a_dSucet)
        {
            double dSprava = 0;
            // Adds the amounts of the message lines; unparsable amounts count as 0.
            foreach (RiadokDokladu rr in a_p.p_Riadky) dSprava += m_Dbl(rr.p_Suma);

            // Bez sumy v správe nemá čo porovnávať.
            if (dSprava <= 0) return;
            // Sums within half a cent match; example: 100.00 and 100.004 give no note.
            if (Math.Abs(dSprava - a_dSucet) < 0.005) return;

            _lstPozn.Add("Súčet riadkov príjemky je " + a_dSucet.ToString("0.00", CultureInfo.InvariantCulture)
                + ", správa hovorí " + dSprava.ToString("0.00", CultureInfo.InvariantCulture)
                + ". Skontroluj faktúru pred pridaním.");
        }

        private static double m_Dbl(string a_s)
        {
            double d;
            // Spaces are removed and a comma becomes a dot, so "1 234,50" is read as 1234.5;
            // failure returns 0.
            return double.TryParse((a_s ?? "").Trim().Replace(" ", "").Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        private void m_Riadky(Documents a_doc, PodkladDokladu a_p)
        {
            // Down-payment invoices take lines only from the request and lines from a receipt only
            // when linked; both skip m_PorovnajRiadky.
            if (a_p.p_ObjTyp == "204") { m_RiadkyZoZalohy(a_doc, a_p); return; }
            if (a_p.p_PrijemkaEntry > 0) { m_RiadkyZPrijemky(a_doc, a_p); return; }

            Document_Lines v_ln = a_doc.Lines;
            bool v_bTovar = a_p.p_JeTovarovy;

            bool v_bNove = true;
            int n = 0;
            // The first pass uses the line Lines already has; every later message line calls Add
            // first.
            foreach (RiadokDokladu v_r in a_p.p_Riadky)
            {
                n++;
                if (!v_bNove) v_ln.Add();
                v_bNove = false;

                RiadokDokladu rr = v_r;
                string sOrez = "riadok " + n;

                // Goods lines carry item, warehouse, quantity, price and discount; service lines
                // carry account and a line total.
                if (v_bTovar)
                {
                    m_Skus(sOrez + " položka", delegate { v_ln.ItemCode = rr.p_Item; });
                    if (rr.p_Sklad.Length > 0) m_Skus(sOrez + " sklad", delegate { v_ln.WarehouseCode = rr.p_Sklad; });
                    m_Cislo(sOrez + " množstvo", rr.p_Mnozstvo, delegate(double d) { v_ln.Quantity = d; });
                    if (rr.p_Popis.Length > 0)
                    {
                        string sF = m_Orez(rr.p_Popis, 100);
                        m_Skus(sOrez + " popis", delegate { v_ln.FreeText = sF; });
                    }
                }
                else
                {
                    if (rr.p_Ucet.Length > 0) m_Skus(sOrez + " účet", delegate { v_ln.AccountCode = rr.p_Ucet; });
                    if (rr.p_Popis.Length > 0)
                    {
                        m_Skus(sOrez + " popis", delegate { v_ln.ItemDescription = m_Orez(rr.p_Popis, 100); });
                    }
                }

                // VAT group and cost centre are set only when given, for both kinds.
                if (rr.p_Dph.Length > 0) m_Skus(sOrez + " kód DPH", delegate { v_ln.VatGroup = rr.p_Dph; });
                if (rr.p_Stredisko.Length > 0) m_Skus(sOrez + " stredisko", delegate { v_ln.CostingCode = rr.p_Stredisko; });

                if (v_bTovar)
                {
                    m_Cislo(sOrez + " cena", rr.p_Cena, delegate(double d) { v_ln.UnitPrice = d; });
                    // A missing discount is sent as "0", so the discount percent is always set on
                    // goods lines.
                    m_Cislo(sOrez + " rabat", rr.p_Rabat.Length > 0 ? rr.p_Rabat : "0", delegate(double d) { v_ln.DiscountPercent = d; });
                }
                else
                {
                    // Service lines use the line amount, falling back to the unit price when the
                    // amount is empty.
                    string sPolozka = rr.p_Suma.Length > 0 ? rr.p_Suma : rr.p_Cena;
                    m_Cislo(sOrez + " suma", sPolozka, delegate(double d) { v_ln.LineTotal = d; });
                }

                // Poznámka riadka do UDF.
                if (rr.p_Poznamka.Length > 0)
                {
                    // Written directly rather than through m_Skus, so a failure leaves no note.
                    try { v_ln.UserFields.Fields.Item("U_CALLAZA_FPOZN").Value = rr.p_Poznamka; }
                    catch { /* pole chýba - poznámka sa nezapíše */ }
                }
            }

            // Compares the lines just filled in memory, before Add, with the message amounts.
            m_PorovnajRiadky(a_doc, a_p);
        }

        /// <summary>
        /// Porovná sumy riadkov dokladu so sumami riadkov zo správy a
        /// rozdiely (vypísaných najviac päť) pridá do poznámok.
        /// </summary>
        private void m_PorovnajRiadky(Documents a_doc, PodkladDokladu a_p)
        {
            Document_Lines ln = a_doc.Lines;
            double dDoklad = 0, dSprava = 0;
            List<string> lst = new List<string>();

            // Line n of the draft is paired with message line n, relying on one draft line per
            // message line in the same order.
            for (int n = 0; n < a_p.p_Riadky.Count; n++)
            {
                string sSprava = (a_p.p_Riadky[n].p_Suma ?? "").Trim();

                double dRiadok;
                try
                {
                    // If any line cannot be read, the whole check stops without a note.
                    ln.SetCurrentLine(n);
                    dRiadok = ln.LineTotal;
                }
                catch
                {
                    return;               // riadky sa nedajú zistiť, kontrola končí
                }

                dDoklad += dRiadok;

                // A message line without an amount still adds the draft amount to the document
                // total but is not compared.
                if (sSprava.Length == 0) continue;    // riadok v správe sumu nemá
                double dS = m_Dbl(sSprava);
                dSprava += dS;
                // Differences of half a cent or more are listed.
                if (Math.Abs(dRiadok - dS) >= 0.005)
                    lst.Add("riadok " + (n + 1) + ": doklad " + dRiadok.ToString("0.00", CultureInfo.InvariantCulture)
                           + ", správa " + dS.ToString("0.00", CultureInfo.InvariantCulture));
            }

            // No line differences means no note, even if totals differ by accumulated rounding.
            if (lst.Count == 0) return;

            // Ak doklad nemá sumy riadkov vôbec, nesúlad sa nehlási.
            if (Math.Abs(dDoklad) < 0.005 && Math.Abs(dSprava) > 0.005) return;

            // Example: 7 differing lines out of 10 give 5 listed notes plus a summary "7 z 10,
            // vypísaných 5".
            int iVypis = Math.Min(lst.Count, 5);
            for (int n = 0; n < iVypis; n++) _lstPozn.Add(lst[n]);
            _lstPozn.Add("Sumy riadkov nesedia so správou (" + lst.Count + " z " + a_p.p_Riadky.Count
                + (lst.Count > iVypis ? ", vypísaných " + iVypis : "") + "). Doklad spolu "
                + dDoklad.ToString("0.00", CultureInfo.InvariantCulture) + ", správa "
                + dSprava.ToString("0.00", CultureInfo.InvariantCulture)
                + ". Skontroluj ho pred pridaním.");
        }

        // ========================================================
        //  TYP DOKLADU
        // ========================================================
        private static BoObjectTypes m_ObjektDokladu(PodkladDokladu a_p)
        {
            // Numeric codes map to DI-API types; any other value falls to the default branch.
            string sTyp = (a_p.p_ObjTyp ?? "").Trim();
            switch (sTyp)
            {
                case "13":
                    return BoObjectTypes.oInvoices;
                case "14":
                    return BoObjectTypes.oCreditNotes;
                case "18":
                    return BoObjectTypes.oPurchaseInvoices;
                case "19":
                    return BoObjectTypes.oPurchaseCreditNotes;
                case "20":
                    return BoObjectTypes.oPurchaseDeliveryNotes;
                case "21":
                    return BoObjectTypes.oPurchaseReturns;
                case "22":
                    return BoObjectTypes.oPurchaseOrders;
                case "163":
                    return BoObjectTypes.oCorrectionPurchaseInvoice;
                case "204":
                    return BoObjectTypes.oPurchaseDownPayments;
                default:
                    // Only an empty type looks at the XML root name, and a root containing
                    // "CreditNote" in any case becomes a purchase credit note.
                    if (sTyp.Length == 0 && (a_p.p_Koren ?? "").IndexOf("CreditNote", StringComparison.OrdinalIgnoreCase) >= 0)
                        return BoObjectTypes.oPurchaseCreditNotes;
                    // Every other unknown type, such as "99", becomes a purchase invoice.
                    return BoObjectTypes.oPurchaseInvoices;
            }
        }

        // ========================================================
        //  PRÍLOHY
        // ========================================================

        private int m_ZalozPrilohy(PodkladDokladu a_p)
        {
            // Returns 0 both for no attachments and for every failure below; reasons go to the
            // notes.
            if (a_p.p_Prilohy.Count == 0) return 0;

            Attachments2 v_at = null;

            try
            {
                // Adresár príloh z OADP. Ak nie je nastavený, prílohy sa
                // nevložia a doklad sa založí aj tak.
                string sDir = PeppolPaths.m_PrilohyAdresar(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb);
                // An empty folder path from OADP.AttachPath means no attachment is stored, while
                // the draft is still created.
                if (sDir.Length == 0)
                {
                    _lstPozn.Add("prílohy sa nevložili - OADP.AttachPath nie je nastavený");
                    return 0;
                }

                List<PrilohaDokladu> lst = new List<PrilohaDokladu>();
                foreach (PrilohaDokladu at in a_p.p_Prilohy)
                {
                    // The file name on disk is the name plus the extension when one is given, e.g.
                    // "faktura" and "pdf" give "faktura.pdf".
                    string sMeno = at.p_Meno + (at.p_Pripona.Length > 0 ? "." + at.p_Pripona : "");
                    // Príloha bez vlastnej cesty sa hľadá v adresári príloh.
                    string sCesta = (at.p_Cesta ?? "").Trim();
                    // Attachments without their own path are looked up in the OADP folder.
                    if (sCesta.Length == 0) sCesta = sDir;
                    // Missing files are skipped with a note; the rest are still attached.
                    if (!File.Exists(Path.Combine(sCesta, sMeno)))
                    {
                        _lstPozn.Add("príloha " + sMeno + " na disku nie je" + (sCesta == sDir ? "" : " (" + sCesta + ")"));
                        continue;
                    }

                    // The resolved folder is written back into the attachment so SourcePath below
                    // uses it.
                    at.p_Cesta = sCesta;
                    lst.Add(at);
                }
                // When no file was found, no attachment object is created.
                if (lst.Count == 0) return 0;

                v_at = (Attachments2)_kontext.p_Company.GetBusinessObject(BoObjectTypes.oAttachments2);

                // The first file fills the existing line and each later one calls Add first.
                bool novy = true;
                foreach (PrilohaDokladu r in lst)
                {
                    if (!novy) v_at.Lines.Add();
                    novy = false;
                    v_at.Lines.SourcePath = r.p_Cesta;
                    v_at.Lines.FileName = r.p_Meno;
                    v_at.Lines.FileExtension = r.p_Pripona;
                    // Existing files with the same name are not overwritten.
                    v_at.Lines.Override = BoYesNoEnum.tNO;
                }

                // A failed Add only becomes a note and the draft is created without attachments.
                if (v_at.Add() != 0)
                {
                    _lstPozn.Add("prílohy sa nezaložili - [" + _kontext.p_Company.GetLastErrorCode() + "] " + _kontext.p_Company.GetLastErrorDescription());
                    return 0;
                }

                int iAbs;
                // The returned AbsEntry goes into the draft header as AttachmentEntry.
                if (!int.TryParse(_kontext.p_Company.GetNewObjectKey(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iAbs))
                {
                    _lstPozn.Add("prílohy vznikli, ale SAP nevrátil ich kľúč.");
                    return 0;
                }

                return iAbs;
            }
            catch (Exception x)
            {
                _lstPozn.Add("prílohy sa nezaložili - " + x.Message);
                return 0;
            }
            finally { m_Pusti(v_at); }
        }

        // ========================================================
        //  POMOCNÉ
        // ========================================================

        /// <summary>
        /// Nastavenie poľa, ktoré zlyhá, sa zapíše do poznámok a doklad sa
        /// založí aj tak.
        /// </summary>
        private void m_Skus(string a_sPole, Dosad a_akcia)
        {
            // Any exception from the setter becomes a note "field: message", so one bad field does
            // not stop the draft.
            try { a_akcia(); }
            catch (Exception x) { _lstPozn.Add(a_sPole + ": " + x.Message); }
        }

        /// <summary>
        /// Expects dates as 8-character yyyyMMdd text; other lengths, including empty, are skipped
        /// with no note.
        /// </summary>
        private void m_Datum(string a_sPole, string a_s8, DosadDatum a_akcia)
        {
            string s = (a_s8 ?? "").Trim();
            if (s.Length != 8) return;

            DateTime d;
            // Eight characters that are not a valid date, such as a month of 13, add a note and
            // skip the setter.
            if (!DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                _lstPozn.Add(a_sPole + ": '" + s + "' nie je dátum.");
                return;
            }
            m_Skus(a_sPole, delegate { a_akcia(d); });
        }

        /// <summary>
        /// Empty input sets nothing; unparsable text adds a note with the cleaned value.
        /// </summary>
        private void m_Cislo(string a_sPole, string a_s, DosadCislo a_akcia)
        {
            // Ordinary and non-breaking spaces are removed so "1 234,5" becomes "1234,5".
            string s = (a_s ?? "").Trim().Replace(" ", "").Replace("\u00A0", "");
            if (s.Length == 0) return;
            // The comma becomes a dot before invariant parsing, so "1234,5" is read as 1234.5.
            s = s.Replace(',', '.');

            double d;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                _lstPozn.Add(a_sPole + ": '" + s + "' nie je číslo.");
                return;
            }
            m_Skus(a_sPole, delegate { a_akcia(d); });
        }

        private static string m_Orez(string a_s, int a_iMax)
        {
            string s = a_s ?? "";
            // Null becomes empty; text longer than a_iMax is cut to its first a_iMax characters,
            // e.g. 300 characters with a limit of 100 gives 100.
            return s.Length > a_iMax ? s.Substring(0, a_iMax) : s;
        }

        private static void m_Pusti(object a_o)
        {
            if (a_o == null) return;
            // Any release error is ignored so cleanup in a finally block never throws.
            try { Marshal.ReleaseComObject(a_o); }
            catch { }
        }

        /// <summary>
        /// Parameterless setters for m_Skus; the two below carry the parsed number or date into the
        /// setter.
        /// </summary>
        private delegate void Dosad();
        private delegate void DosadCislo(double a_d);
        private delegate void DosadDatum(DateTime a_d);
    }
}
