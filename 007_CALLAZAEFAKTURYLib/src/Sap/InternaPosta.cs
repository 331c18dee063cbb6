/*
 * Sends a report as one SAP Business One Messages object to a list of recipients separated by ';'
 * or ','. Entries containing '@' become e-mail-only recipients; the rest are internal users
 * addressed by user code. When a numeric object type and a positive DocEntry are known, a data
 * column linked to that document is attached. m_MaSaPoslat decides from a mode and an error flag
 * whether to send at all. m_Posli returns an error text or an empty string instead of throwing,
 * and the COM object is released in every case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    /// <summary>
    /// Interná pošta SAP B1 (Messages) na hlásenia k dokladom.
    /// Prijímateľ s '@' dostane e-mail, ostatní internú správu (UserCode).
    /// Ak je známy doklad, pridá sa dátový stĺpec prepojený na doklad.
    /// </summary>
    public static class InternaPosta
    {
        /// <summary>Rozhodne, či sa má hlásenie poslať (bez dopytu na SAP).
        /// Režim "A" = vždy, "E" = len pri chybe, inak nie.</summary>
        public static bool m_MaSaPoslat(string a_sRezim, string a_sPrijemcovia, bool a_bChyba)
        {
            // With no recipients nothing is sent, whatever the mode.
            if (String.IsNullOrEmpty(a_sPrijemcovia)) { return false; }

            // The mode is trimmed and upper-cased, so " e " behaves like "E". Any other value,
            // including empty, means no message.
            string sRezim = (a_sRezim ?? "").Trim().ToUpperInvariant();

            if (sRezim == "A") { return true; }
            if (sRezim == "E") { return a_bChyba; }
            return false;
        }

        /// <summary>Pošle hlásenie ako správu na zoznam prijímateľov.
        /// Vráti text chyby alebo prázdne (OK); výnimku ďalej nehádže.</summary>
        public static string m_Posli(SAPbobsCOM.Company a_company, string a_sPrijemcovia
            , string a_sPredmet, string a_sText
            , string a_sObjType, int a_iDocEntry)
        {
            // Passes DocNum 0, so the document description leaves out the document number.
            return m_Posli(a_company, a_sPrijemcovia, a_sPredmet, a_sText, a_sObjType, a_iDocEntry, 0);
        }

        /// <summary>Pošle celú správu naraz všetkým prijímateľom.
        /// a_iDocNum sa zobrazí v popise dokladu.</summary>
		public static string m_Posli(SAPbobsCOM.Company a_company, string a_sPrijemcovia
            , string a_sPredmet, string a_sText
            , string a_sObjType, int a_iDocEntry, int a_iDocNum)
        {
            // A missing company is reported as an error. Missing recipients return empty, which
            // the caller reads as success.
            if (a_company == null) { return "notifikacia: nie je Company"; }
            if (String.IsNullOrEmpty(a_sPrijemcovia)) { return ""; }

            List<string> lstKomu = m_Prijemcovia(a_sPrijemcovia);
            // A recipient string made only of separators, such as ";;", splits into nothing, so
            // nothing is sent.
            if (lstKomu.Count == 0) { return ""; }

            string sErr = m_Jeden(a_company, lstKomu, a_sPredmet, a_sText, a_sObjType, a_iDocEntry, a_iDocNum);
            if (sErr.Length != 0) { return "notifikacia sa neodoslala: " + sErr; }
            return "";
        }

        /// <summary>Popis dokladu: skratka typu, číslo dokladu (DocNum) a (typ / DocEntry).</summary>
        private static string m_PopisDokladu(string a_sObjType, int a_iDocEntry, int a_iDocNum)
        {
            NumberFormatInfo inv = NumberFormatInfo.InvariantInfo;
            string sSkr = m_SkratkaTypu(a_sObjType);
            // Example: type "13", DocEntry 250, DocNum 1040 gives "FA 1040   (13 / 250)". With
            // DocNum 0 it gives "FA   (13 / 250)".
            return (a_iDocNum > 0
                     ? sSkr + (" " + a_iDocNum.ToString(inv)) + "   "
                     : sSkr + "   ")
                 + ("(" + a_sObjType + " / " + a_iDocEntry.ToString(inv) + ")");
        }

        private static string m_SkratkaTypu(string a_sObjType)
        {
            // Types outside this list are shown as "doklad " followed by the raw code.
            switch ((a_sObjType ?? "").Trim())
            {
                case "13":       return "FA";
                case "14":       return "DOBROPIS";
                case "165":      return "OFA";
                case "166":      return "SOFA";
                case "203":      return "ZFA";
                case "18":       return "FAD";
                case "19":       return "DOBROPIS D";
                default:         return "doklad " + a_sObjType;
            }
        }

        /// <summary>Jedna správa pre všetkých prijímateľov: e-mailová adresa ako rt_RandomUser,
        /// inak používateľ B1 (UserCode).</summary>
        private static string m_Jeden(SAPbobsCOM.Company a_company, List<string> a_lstKomu
            , string a_sPredmet, string a_sText, string a_sObjType, int a_iDocEntry, int a_iDocNum)
        {
            object comMsg = null;
            try
            {
                SAPbobsCOM.Messages oMessages =
                    (SAPbobsCOM.Messages)a_company.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oMessages);
                // Kept in a variable outside the try so the finally block can release the COM
                // object even when a later step throws.
                comMsg = oMessages;

                // The subject is cut to 254 characters; a null subject becomes empty.
                oMessages.Subject     = m_Skrat(a_sPredmet, 254);
                oMessages.MessageText = a_sText ?? "";
                oMessages.Priority    = SAPbobsCOM.BoMsgPriorities.pr_Normal;

                for (int i = 0; i < a_lstKomu.Count; i++)
                {
                    // The first recipient fills the collection's existing current line. Add
                    // appends a new line before each later recipient is filled in.
                    if (i > 0) { oMessages.Recipients.Add(); }

                    string sKomu = a_lstKomu[i];
                    if (sKomu.IndexOf('@') >= 0)
                    {
                        // e-mailová adresa - posiela sa len e-mailom
                        oMessages.Recipients.UserType = SAPbobsCOM.BoMsgRcpTypes.rt_RandomUser;
                        // The display name is the address itself, cut to 50 characters, while the
                        // full address goes to EmailAddress.
                        oMessages.Recipients.NameTo = m_Skrat(sKomu, 50);
                        oMessages.Recipients.EmailAddress = sKomu;
                        oMessages.Recipients.SendEmail = SAPbobsCOM.BoYesNoEnum.tYES;
                        oMessages.Recipients.SendInternal = SAPbobsCOM.BoYesNoEnum.tNO;
                    }
                    else
                    {
                        oMessages.Recipients.UserType = SAPbobsCOM.BoMsgRcpTypes.rt_InternalUser;
                        oMessages.Recipients.UserCode = sKomu;
                        oMessages.Recipients.SendInternal = SAPbobsCOM.BoYesNoEnum.tYES;
                        oMessages.Recipients.SendEmail = SAPbobsCOM.BoYesNoEnum.tNO;
                    }
                }

                // navigacia z internej posty na doklad - datovy stlpec viazany na doklad
                int iDocType;
                // The column is added only when the type parses as an integer and DocEntry is
                // positive. The parsed number is cast to BoObjectTypes so the column links to that
                // object, keyed by DocEntry written with invariant culture.
                if (!String.IsNullOrEmpty(a_sObjType) && a_iDocEntry > 0
                    && int.TryParse(a_sObjType.Trim(), out iDocType))
                {
                    string sColumnValue = m_PopisDokladu(a_sObjType, a_iDocEntry, a_iDocNum);
                    oMessages.AddDataColumn("Doklad", sColumnValue
                        , (SAPbobsCOM.BoObjectTypes)iDocType
                        , a_iDocEntry.ToString(CultureInfo.InvariantCulture));
                }

                // A non-zero result from Add is turned into the company's last error code and
                // message, joined by a space.
                if (oMessages.Add() != 0)
                {
                    int iCode; string sMsg;
                    a_company.GetLastError(out iCode, out sMsg);
                    return iCode + " " + sMsg;
                }
                return "";
            }
            catch (Exception ex)
            {
                // Any exception, including one from a COM call, is returned as its message text.
                return ex.Message;
            }
            finally
            {
                if (comMsg != null)
                {
                    // Errors during release are ignored so cleanup never replaces the result.
                    try { Marshal.ReleaseComObject(comMsg); } catch { }
                }
            }
        }

        private static List<string> m_Prijemcovia(string a_s)
        {
            List<string> lst = new List<string>();
            // Example: "A; B,,C " gives the list A, B, C; empty pieces are dropped after trimming.
            foreach (string sKus in (a_s ?? "").Split(new char[] { ';', ',' }))
            {
                string s = sKus.Trim();
                if (s.Length > 0) { lst.Add(s); }
            }
            return lst;
        }

        private static string m_Skrat(string a_s, int a_iMax)
        {
            if (a_s == null) { return ""; }
            // Null returns empty, and a non-positive maximum leaves the text uncut.
            return (a_iMax > 0 && a_s.Length > a_iMax) ? a_s.Substring(0, a_iMax) : a_s;
        }
    }
}
