/*
 * Builds bank payment-order files from the rows of one payment series in three layouts: tag and
 * value on alternating lines, fixed-width records with a header and a trailer, and numbered
 * key:value lines framed by ### and $$$. Each method fills the shared query template
 * callaza_i_sSelectPLPR_01 with the series and a grouped flag, and stops with a message if the
 * query returns a single ERR cell. It then takes the next file name from
 * CALLAZA_m_GetNextFileNameDB and writes the rows through an ASCII StreamWriter. A finished file
 * is closed and marked read-only. On an exception the partial file is deleted and
 * callaza_i_sSelectDeleteBABO1 is run for the series.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {

        /// <summary>
        /// Writes the tag-line layout. For each payment row it writes a tag number on one line and
        /// its value on the next, for tags 0 to 22 with 2, 12 and 14 left out, and closes the
        /// record with a "-1" line. Returns true only when the whole file was written and marked
        /// read-only. It returns false after an ERR result, after a failed file-name request or
        /// after any exception; in the last case callaza_a_sOutputFile names the file that the
        /// catch block tried to delete.
        /// </summary>
        private bool CALLAZA_m_CreateFile_CitiDirect_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // Stays false until the last step of the try block, so every early return and the
            // catch path report failure.
            bool callaza_l_bRet = false;
            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_sw = null;
            // The caller's extension is overwritten here, so this layout always produces .IMP. The
            // same value is passed to CALLAZA_m_GetNextFileNameDB and is used in the output path
            // and in the catch block's delete.
            callaza_a_sExt = ".IMP";

            string callaza_l_sSelect;
            try
            {
                int callaza_l_iRowCount = 0;
                DataTable callaza_l_tDataTable12 = new DataTable();
                string callaza_l_sRet;
                string callaza_l_sRet1;
                string callaza_l_sType;
                DataTable callaza_l_tDataTable1 = new DataTable();
                // Both branches fill the same template and differ only in the grouped flag: "1"
                // when payments are grouped and "0" otherwise. The series text is substituted
                // verbatim into the SQL text.
                if (callaza_a_bGroupPayments)
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                else
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                // A result of exactly one row and one column named ERR is treated as an error code
                // rather than payment data. The message looked up for that code has %par1% turned
                // into a line break and is shown, and the method returns false before any file
                // name is requested or file created. A null table skips this check, and the loop
                // below then throws, which sends control to the catch block.
                if (callaza_l_tDataTable1 != null && callaza_l_tDataTable1.Rows.Count == 1 && callaza_l_tDataTable1.Columns.Count == 1 && callaza_l_tDataTable1.Columns[0].ColumnName == "ERR")
                {
                    string callaza_l_sErrCode = callaza_l_tDataTable1.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return callaza_l_bRet;
                }

                // The base name goes in and the generated name comes back through the same
                // parameter. From here on callaza_a_sFileName holds the numbered name used for the
                // path and for the catch block's delete. A false result ends the method with no
                // file written.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return callaza_l_bRet;
                }

                // Substring throws if the generated name is shorter than callaza_a_iLength, and
                // that exception is handled by the catch block.
                callaza_l_sRet = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // append is false, so an existing file with this name is overwritten. If that file
                // is still read-only from an earlier run, opening it throws and the catch path
                // runs. Encoding.ASCII writes any non-ASCII character as '?'.
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable callaza_l_hMyBankInfo;
                Hashtable callaza_l_hBPBankInfo;
                Hashtable callaza_l_hBPInfo;
                // The own-bank table is looked up once for the whole file, because the debit
                // account is the same for every record; partner data is looked up per row below.
                callaza_l_hMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);
                foreach (DataRow callaza_l_drv1 in callaza_l_tDataTable1.Rows)
                {
                    callaza_l_iRowCount++;
                    // The partner table supplies the BNBU, street, city and countrycode keys. The
                    // partner bank table, built from the whole row, supplies the acctname, name,
                    // street, city, countrycode and swift keys read below.
                    callaza_l_hBPInfo = CALLAZA_m_GetBPInfo(callaza_l_drv1["CardCode"].ToString());
                    callaza_l_hBPBankInfo = CALLAZA_m_GetBPBankInfo(callaza_l_drv1);
                    // Each field is written as two lines, the tag number first and then its value.
                    // Tags 0 and 1 carry fixed text.
                    callaza_l_sType = "0";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = "CITIBANK BRATISLAVA";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "1";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = "TT";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "3";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // The pattern PadRight(n).Substring(0, n).Trim(), used throughout, caps a
                    // value at n characters without throwing on shorter input and then drops the
                    // padding. The written value is therefore at most n long with no trailing
                    // spaces; a 20-character code keeps its first 16.
                    callaza_l_sRet = callaza_l_drv1["CardCode"].ToString().PadRight(16, ' ').Substring(0, 16).Trim();
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "4";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // Currency keeps a fixed width of three because no Trim follows, so a
                    // two-letter value is written with one trailing space.
                    callaza_l_sRet = callaza_l_drv1["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "5";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // JPY amounts are formatted with 0 decimals and every other currency with 2.
                    // The test is an exact, case-sensitive comparison against the raw DocCur text.
                    callaza_l_sRet = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_drv1["Amount"].ToString()), callaza_l_drv1["DocCur"].ToString() == "JPY" ? 0 : 2, false);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "6";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // The date is cut by character position, joining characters 6–7, 4–5 and 2–3
                    // with slashes. An eight-character year-month-day value therefore becomes
                    // day/month/two-digit year. A value shorter than 8 characters makes Substring
                    // throw, and the catch block then deletes the file.
                    callaza_l_sRet1 = callaza_l_drv1["DueDate"].ToString();
                    callaza_l_sRet = callaza_l_sRet1.Substring(6, 2) + "/" +
                                    callaza_l_sRet1.Substring(4, 2) + "/" +
                                    callaza_l_sRet1.Substring(2, 2);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "7";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // Only the account-number part of the company's own account is written here,
                    // left-padded with zeros to 10 digits. A longer value keeps its first 10
                    // characters.
                    callaza_l_sRet = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_hMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "8";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // Spaces inside the IBAN are removed before it is capped at 34 characters.
                    callaza_l_sRet = callaza_l_drv1["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34).Trim();
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "9";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // When the partner's BNBU value is Y in any case, the bank-account holder name
                    // replaces the partner name. Either way the text is capped at 35 characters
                    // first, so CALLAZA_m_PrekodujRetazec receives at most 35 characters.
                    if (callaza_l_hBPInfo["BNBU"].ToString().ToUpper() == "Y")
                    {
                        callaza_l_sRet = callaza_l_hBPBankInfo["acctname"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        callaza_l_sRet = callaza_l_drv1["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    // Counts the lines already written in this tag-9 block, starting at 1 for the
                    // name line. Each non-empty street, city and country line adds one; empty ones
                    // are left out rather than written blank.
                    int callaza_l_iIndex = 1;
                    callaza_l_sRet = callaza_l_hBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    callaza_l_sRet = callaza_l_hBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    callaza_l_sRet = callaza_l_hBPInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }

                    // Pads the block to four lines by writing 4 minus the counter empty lines.
                    // With a name and a street only, the counter is 2 and two blank lines follow;
                    // with all three address parts it is 4 and nothing is added.
                    if (callaza_l_iIndex < 4)
                    {
                        for (int callaza_l_iIt = callaza_l_iIndex + 1; callaza_l_iIt <= 4; callaza_l_iIt++)
                        {
                            callaza_l_sw.WriteLine("");
                        }
                    }
                    callaza_l_sType = "10";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // The bank block has no fixed first line, so its counter starts at 0 and the
                    // same padding below fills it up to four lines.
                    callaza_l_iIndex = 0;
                    callaza_l_sRet = callaza_l_hBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    callaza_l_sRet = callaza_l_hBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    callaza_l_sRet = callaza_l_hBPBankInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    callaza_l_sRet = callaza_l_hBPBankInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sRet != "")
                    {
                        callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                        callaza_l_sw.WriteLine(callaza_l_sRet);
                        callaza_l_iIndex++;
                    }
                    // With a bank name and city only, the counter is 2 and two blank lines are
                    // added. With no bank data at all, four empty lines are written.
                    if (callaza_l_iIndex < 4)
                    {
                        for (int callaza_l_iIt = callaza_l_iIndex + 1; callaza_l_iIt <= 4; callaza_l_iIt++)
                        {
                            callaza_l_sw.WriteLine("");
                        }
                    }
                    callaza_l_sType = "11";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = "N";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "13";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // Charges is written at a fixed width of three characters, padded with spaces
                    // when shorter.
                    callaza_l_sRet = callaza_l_drv1["Charges"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "15";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = "4";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "16";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = callaza_l_drv1["DocNum"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "17";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // A non-empty Avizo takes precedence over VarSym for tag 17; the other two
                    // layouts make the same choice.
                    if (callaza_l_drv1["Avizo"].ToString() != "")
                    {
                        callaza_l_sRet = callaza_l_drv1["Avizo"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        callaza_l_sRet = callaza_l_drv1["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "18";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // The note is capped at 35 characters before CALLAZA_m_PrekodujRetazec, like
                    // the name and address lines.
                    callaza_l_sRet = callaza_l_drv1["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "19";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // Tag 19 is written with an empty value line, which keeps the tag and value
                    // lines paired.
                    callaza_l_sRet = "";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "20";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // ConsSym is padded to four digits and its first character is dropped, leaving
                    // three. "8" becomes "0008" and then "008", "308" stays "308", and a longer
                    // value such as "12345" becomes "234". An empty ConsSym gets the fixed value
                    // 120.
                    if (callaza_l_drv1["ConsSym"].ToString() != "")
                    {
                        callaza_l_sRet = callaza_l_drv1["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    }
                    else
                    {
                        callaza_l_sRet = "120";
                    }
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "21";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    callaza_l_sRet = "IS";
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    callaza_l_sType = "22";
                    callaza_l_sw.WriteLine(callaza_l_sType);
                    // The partner bank's SWIFT code is capped at 11 characters.
                    callaza_l_sRet = callaza_l_hBPBankInfo["swift"].ToString().PadRight(11, ' ').Substring(0, 11).Trim();
                    callaza_l_sw.WriteLine(callaza_l_sRet);
                    // Ends the record for this row; the next row starts again at tag 0.
                    callaza_l_sw.WriteLine("-1");
                }
                // The writer is closed before the attributes change, and read-only is set only
                // after writing has finished. An earlier failure therefore leaves a writable file
                // that the catch block can delete.
                callaza_l_sw.Flush();
                callaza_l_sw.Close();
                System.IO.File.SetAttributes(callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);

                callaza_l_bRet = true;
            }
            catch (Exception ex)
            {
                // Cleans up after a failure that happened once the file was open. The writer is
                // closed so the file can be deleted, and errors during this cleanup are swallowed
                // so the original exception's message is still the one shown.
                if (callaza_l_sw != null)
                {
                    try
                    {
                        callaza_l_sw.Close();
                        callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                        System.IO.File.Delete(callaza_a_sOutputFile);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // With a non-empty series, callaza_i_sSelectDeleteBABO1 is run with the series
                    // in place of its placeholder. Any error from it is ignored, and the original
                    // exception's message is shown afterwards.
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSelect = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
                    }
                }
                catch
                {
                }
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bRet;
        }

        /// <summary>
        /// Writes the fixed-width layout: one header record, one detail record per payment row and
        /// a trailer with the row count and the amount total, each on its own line with no
        /// separators between fields. Unlike the tag-line layout, the caller's extension is used as
        /// given. The ERR check, file naming, read-only marking and failure cleanup work as in the
        /// tag-line layout.
        /// </summary>
        private bool CALLAZA_m_CreateFile_Derby_T(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            bool callaza_l_bRet = false;
            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_sw = null;
            string callaza_l_sSelect;
            try
            {
                int callaza_l_iRowCount = 0;
                string callaza_l_sRet;
                string callaza_l_sBP;
                int callaza_l_iAmount;
                // Amounts are held as whole minor units in an int, so the running total stays
                // exact only while it fits in int.MaxValue, 2,147,483,647.
                int callaza_l_iAmountSum = 0;
                DataTable callaza_l_tDataTable1 = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                else
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                if (callaza_l_tDataTable1 != null && callaza_l_tDataTable1.Rows.Count == 1 && callaza_l_tDataTable1.Columns.Count == 1 && callaza_l_tDataTable1.Columns[0].ColumnName == "ERR")
                {
                    string callaza_l_sErrCode = callaza_l_tDataTable1.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return callaza_l_bRet;
                }

                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return callaza_l_bRet;
                }

                callaza_l_sRet = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable callaza_l_hMyBankInfo;
                callaza_l_hMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);

                // The header holds record code 00, the fixed sequence 000001, the current date
                // formatted by CALLAZA_m_Date1To2 with an empty separator, and the company name
                // padded or cut to exactly 20 characters.
                callaza_l_sBP = "00";                  // Record code
                callaza_l_sBP += "000001";
                callaza_l_sBP += CALLAZA_m_Date1To2(CALLAZA_m_GetCurrentDateForSQL(false), "", false);
                callaza_l_sBP += CALLAZA_p_SboCompany.CompanyName.PadRight(20, ' ').Substring(0, 20);
                callaza_l_sw.WriteLine(callaza_l_sBP);
                foreach (DataRow callaza_l_drv1 in callaza_l_tDataTable1.Rows)
                {
                    callaza_l_iRowCount++;
                    // The amount is multiplied by 100 and formatted with 0 decimals before being
                    // parsed back to an int, so 12.5 gives 1250.0 before formatting. The same int
                    // goes into the record and into the total, which keeps the trailer sum equal
                    // to the sum of the detail amounts.
                    callaza_l_iAmount = CALLAZA_m_ParseInt(CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_drv1["Amount"].ToString()) * 100, 0));
                    callaza_l_iAmountSum += callaza_l_iAmount;
                    callaza_l_sBP = "11";                      // Predikat
                    callaza_l_sBP += CALLAZA_m_Date1To2(callaza_l_drv1["DueDate"].ToString(), "", false);   // Datum uskutocnenia platby
                    // The row's sequence number within the file is 1-based and zero-padded to 8
                    // digits; the third row writes 00000003.
                    callaza_l_sBP += callaza_l_iRowCount.ToString().PadLeft(8, '0');
                    // Each account takes 16 characters: a 6-digit prefix and a 10-digit number,
                    // each left-padded with zeros. If the helpers return 19 and 123456, the field
                    // is 000019 followed by 0000123456.
                    callaza_l_sRet = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_hMyBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sRet += CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_hMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sBP += callaza_l_sRet.ToString();
                    // The counterparty account uses the same 16-character layout, taken from the
                    // row's Account column rather than the own-bank table.
                    callaza_l_sRet = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_drv1["Account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sRet += CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_drv1["Account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sBP += callaza_l_sRet.ToString();
                    // The bank code takes 7 characters: three fixed zeros and the value from
                    // CALLAZA_m_GetPureBankCode, padded or cut to 4.
                    callaza_l_sBP += "000" + CALLAZA_m_GetPureBankCode(callaza_l_drv1["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                    // The amount in minor units is zero-padded to 15 digits. No Substring follows,
                    // so a longer value widens the record.
                    callaza_l_sBP += callaza_l_iAmount.ToString().PadLeft(15, '0');
                    callaza_l_sBP += callaza_l_drv1["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    // Two consecutive 10-character fields are both filled from SpecSym.
                    callaza_l_sBP += callaza_l_drv1["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sBP += callaza_l_drv1["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    // A non-empty Avizo takes precedence over VarSym, and either one is
                    // zero-padded or cut to 10 characters.
                    if (callaza_l_drv1["Avizo"].ToString() != "")
                    {
                        callaza_l_sBP += callaza_l_drv1["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    else
                    {
                        callaza_l_sBP += callaza_l_drv1["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    // Here ConsSym fills a 10-character zero-padded field, not the three-character
                    // form used in the other layouts.
                    callaza_l_sBP += callaza_l_drv1["ConsSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    // The 20-character text field uses the note when there is one and the document
                    // number otherwise, left-aligned and padded with spaces.
                    if (callaza_l_drv1["Pozn"].ToString() != "")
                    {
                        callaza_l_sBP += callaza_l_drv1["Pozn"].ToString().PadRight(20, ' ').Substring(0, 20);
                    }
                    else
                    {
                        callaza_l_sBP += callaza_l_drv1["DocNum"].ToString().PadRight(20, ' ').Substring(0, 20);
                    }
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                }
                // The trailer holds predicate 51, the row count padded to 5 digits and the amount
                // total padded to 20. With no rows the file still gets the header and a trailer of
                // 5100000 followed by twenty zeros.
                callaza_l_sBP = "51";                  // Predikat
                callaza_l_sBP += callaza_l_iRowCount.ToString().PadLeft(5, '0');
                callaza_l_sBP += callaza_l_iAmountSum.ToString().PadLeft(20, '0');
                callaza_l_sw.WriteLine(callaza_l_sBP);
                callaza_l_sw.Flush();
                callaza_l_sw.Close();
                // Read-only is set only after the writer is closed, as in the tag-line layout, so
                // the catch block can still delete a partial file.
                System.IO.File.SetAttributes(callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);

                callaza_l_bRet = true;
            }
            catch (Exception ex)
            {
                // Closes and deletes the partial file, then removes the series through
                // callaza_i_sSelectDeleteBABO1. Errors during both steps are ignored before the
                // original message is shown.
                if (callaza_l_sw != null)
                {
                    try
                    {
                        callaza_l_sw.Close();
                        callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                        System.IO.File.Delete(callaza_a_sOutputFile);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSelect = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
                    }
                }
                catch
                {
                }
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bRet;
        }

        private bool CALLAZA_m_CreateFile_Derby_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            bool callaza_l_bRet = false;
            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_sw = null;

            string callaza_l_sSelect;
            try
            {
                int callaza_l_iRowCount = 0;
                DataTable callaza_l_tDataTable12 = new DataTable();
                string callaza_l_sRet;
                string callaza_l_sBP;
                DataTable callaza_l_tDataTable1 = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                else
                {
                    callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_tDataTable1 = CALLAZA_m_GetDataTable(callaza_l_sSelect);
                }
                if (callaza_l_tDataTable1 != null && callaza_l_tDataTable1.Rows.Count == 1 && callaza_l_tDataTable1.Columns.Count == 1 && callaza_l_tDataTable1.Columns[0].ColumnName == "ERR")
                {
                    string callaza_l_sErrCode = callaza_l_tDataTable1.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return callaza_l_bRet;
                }

                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return callaza_l_bRet;
                }

                callaza_l_sRet = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable callaza_l_hMyBankInfo;
                Hashtable callaza_l_hBPBankInfo;
                Hashtable callaza_l_hBPInfo;
                callaza_l_hMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);
                foreach (DataRow callaza_l_drv1 in callaza_l_tDataTable1.Rows)
                {
                    callaza_l_iRowCount++;
                    callaza_l_hBPInfo = CALLAZA_m_GetBPInfo(callaza_l_drv1["CardCode"].ToString());
                    callaza_l_hBPBankInfo = CALLAZA_m_GetBPBankInfo(callaza_l_drv1);
                    // Marks the start of a block. With no rows, the loop writes nothing and the
                    // file is created empty.
                    callaza_l_sBP = "###";
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "01:" + "356";                              // System
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "02:" + "www";                               // Version
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The reference is the current date string minus its first two characters,
                    // followed by the row number padded to 4 digits. An eight-digit year-month-day
                    // date gives six date digits plus the counter. Rows past 9999 make the counter
                    // five digits long.
                    callaza_l_sRet = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2) + callaza_l_iRowCount.ToString().PadLeft(4, '0');
                    callaza_l_sBP = "03:" + callaza_l_sRet;                     // System reference
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Fields 04 and 05 split the own account into a 6-digit prefix and a 10-digit
                    // number, padded as in the fixed-width layout.
                    callaza_l_sRet = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_hMyBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sBP = "04:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_hMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sBP = "05:" + callaza_l_sRet;                  // Debit account No.
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The amount in minor units is written as a plain integer with no padding and
                    // is computed as in the fixed-width layout, so 12.5 becomes 1250.
                    callaza_l_sRet = CALLAZA_m_ParseInt(CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_drv1["Amount"].ToString()) * 100, 0)).ToString();
                    callaza_l_sBP = "06:" + callaza_l_sRet;                  // Amount
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Currency and charges are written as stored, without padding or a length
                    // limit.
                    callaza_l_sRet = callaza_l_drv1["DocCur"].ToString();
                    callaza_l_sBP = "07:" + callaza_l_sRet;                  // Currency
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_drv1["Charges"].ToString();
                    callaza_l_sBP = "08:" + callaza_l_sRet;            // Cost options
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = "";
                    callaza_l_sBP = "09:" + callaza_l_sRet;            // Payment reference
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "10:" + "1";            // Owner of the account for settlement of the exchange difference
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Fields 11 to 14 describe the partner's bank. They are written even when
                    // empty, so every block has the same number of lines.
                    callaza_l_sRet = callaza_l_hBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "11:" + callaza_l_sRet;            // Name of the bank, where the account for the crediting is kept
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPBankInfo["swift"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "12:" + callaza_l_sRet;             // SWIFT
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPBankInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "13:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPBankInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "14:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Field 15 reuses the bank country code, cut to exactly two characters and
                    // padded with spaces if shorter.
                    callaza_l_sRet = callaza_l_hBPBankInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2);
                    callaza_l_sBP = "15:" + callaza_l_sRet + "";             // Additional information on receiving account
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "16:" + "";                          // Additional information on receiving account
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Field 17 uses the bank-account holder name when BNBU is Y and the partner
                    // name otherwise. Field 41 below always uses the partner name.
                    if (callaza_l_hBPInfo["BNBU"].ToString().ToUpper() == "Y")
                    {
                        callaza_l_sRet = callaza_l_hBPBankInfo["acctname"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        callaza_l_sRet = callaza_l_drv1["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "17:" + callaza_l_sRet;            // Name of the account owner
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Unlike the tag-line layout, an empty street, city or country still produces
                    // its line, with nothing after the colon.
                    callaza_l_sRet = callaza_l_hBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "18:" + callaza_l_sRet;            // Address of the account owner
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "19:" + callaza_l_sRet;            // Address of the account owner
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "20:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_drv1["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34).Trim();
                    callaza_l_sBP = "21:" + callaza_l_sRet;            // Number of destby account
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    if (callaza_l_drv1["ConsSym"].ToString() != "")
                    {
                        callaza_l_sRet = callaza_l_drv1["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    }
                    else
                    {
                        callaza_l_sRet = "120";
                    }
                    callaza_l_sBP = "22:" + callaza_l_sRet;          // Konstatny symbol
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // callaza_l_sRet still holds the field 22 value when it is passed by ref.
                    // Field 23 writes whatever the helper leaves in it, capped at 30 characters.
                    CALLAZA_m_GetAdminInfo("PhoneNumber1", ref callaza_l_sRet);
                    callaza_l_sRet = callaza_l_sRet.PadRight(30, ' ').Substring(0, 30).Trim();
                    callaza_l_sBP = "23:" + callaza_l_sRet;          // Information for suprate
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "24:" + "";                     // Transakcny kod
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The partner's id gets the prefix ID/, and the whole text, prefix included,
                    // is capped at 35 characters.
                    callaza_l_sRet = "ID/" + callaza_l_hBPInfo["id"].ToString();
                    callaza_l_sRet = callaza_l_sRet.PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "25:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Avizo takes precedence over VarSym. The VS/ prefix counts toward the
                    // 35-character limit, which leaves 32 characters for the symbol.
                    if (callaza_l_drv1["Avizo"].ToString() != "")
                    {
                        callaza_l_sRet = "VS/" + callaza_l_drv1["Avizo"].ToString();
                        callaza_l_sRet = callaza_l_sRet.PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        callaza_l_sRet = "VS/" + callaza_l_drv1["VarSym"].ToString();
                        callaza_l_sRet = callaza_l_sRet.PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    callaza_l_sBP = "26:" + callaza_l_sRet;   // Variabilny symbol
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The SS/ prefix is added even when SpecSym is empty, so the line then reads
                    // 27:SS/.
                    callaza_l_sRet = "SS/" + callaza_l_drv1["SpecSym"].ToString();
                    callaza_l_sRet = callaza_l_sRet.PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "27:" + callaza_l_sRet;      // Specificky symbol
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The note is not passed through CALLAZA_m_PrekodujRetazec here, so the ASCII
                    // encoder writes any non-ASCII character in it as '?'.
                    callaza_l_sRet = callaza_l_drv1["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sBP = "28:" + callaza_l_sRet;                 // Display line
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // The due date is formatted by CALLAZA_m_Date1To2 with a dot separator,
                    // whereas the fixed-width layout passes an empty separator.
                    callaza_l_sRet = CALLAZA_m_Date1To2(callaza_l_drv1["DueDate"].ToString(), ".", false);
                    callaza_l_sBP = "29:" + callaza_l_sRet;           // Date of operation
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Fields 30 to 40 carry the same constant values in every block.
                    callaza_l_sRet = "0";
                    callaza_l_sBP = "30:" + callaza_l_sRet;                     // Standing order
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = "0";
                    callaza_l_sBP = "31:" + callaza_l_sRet;           // Frequency of occurrence
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "32:" + "";                             // Type of period
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "33:" + "0";                            // Day in month 1 - 31
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "34:" + "";                              // Eyery month
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "35:" + "";                              // Month in quarter
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "36:" + "";                              // Day 1 - 7
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "37:" + "";                              // Kod poctu opakovani platieb
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "38:" + "0";                             // Pocet opakovani
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "39:" + "4";                             // Kod prenosu
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "40:" + "0";                             // 0 - zaruka uhrady, 1 - zaruka neuhrady
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Fields 41 to 44 repeat the partner name and address. Fields 42 to 44 match
                    // fields 18 to 20, and field 41 always uses CardName whatever BNBU holds.
                    callaza_l_sRet = callaza_l_drv1["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "41:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "42:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "43:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = callaza_l_hBPInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sRet = CALLAZA_m_PrekodujRetazec(callaza_l_sRet, "", false);
                    callaza_l_sBP = "44:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sBP = "45:" + "1";   // 1 adresa partner
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = "0";
                    callaza_l_sBP = "46:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    callaza_l_sRet = "0";
                    callaza_l_sBP = "47:" + callaza_l_sRet;
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                    // Closes the block; the next row opens a new one with ###.
                    callaza_l_sBP = "$$$";
                    callaza_l_sw.WriteLine(callaza_l_sBP);
                }
                // The writer is closed before read-only is set, so a failure at any earlier point
                // leaves a file the catch block can delete.
                callaza_l_sw.Flush();
                callaza_l_sw.Close();
                System.IO.File.SetAttributes(callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);

                callaza_l_bRet = true;
            }
            catch (Exception ex)
            {
                // Closes and deletes the partial file, then removes the series through
                // callaza_i_sSelectDeleteBABO1. Cleanup errors are ignored so the original
                // exception's message is the one shown.
                if (callaza_l_sw != null)
                {
                    try
                    {
                        callaza_l_sw.Close();
                        callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                        System.IO.File.Delete(callaza_a_sOutputFile);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSelect = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
                    }
                }
                catch
                {
                }
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bRet;
        }
    }
}
