/*
 * Builds a CitiBank credit-transfer XML file in the ISO 20022 pain.001.001.03 layout from payment
 * rows that the class's SQL text reads for one series. Three queries feed it: a table of
 * individual payments, a table of due dates, and a single control sum. Each due date becomes one
 * PmtInf block. That block carries the debtor details taken from the company and its own bank,
 * followed by one CdtTrfTxInf for each payment with that due date. The XML is built as strings,
 * parsed into document fragments, merged under the root, and written as an indented UTF-8 file
 * that is then marked read-only.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using CALLAZA.SAP;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// Summary description for Bussiness rules.
	/// </summary>
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        /// <summary>
        /// Returns true only when the file was written completely; every early exit and every
        /// exception returns false. The incoming file name is passed to CALLAZA_m_GetNextFileNameDB
        /// and overwritten by its out value, and callaza_a_sOutputFile stays empty until that name
        /// is known.
        /// </summary>
        public bool CALLAZA_m_CreateFile_CitiBank_ZX(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, 
                                                 int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, 
                                                 string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // Holds the result and becomes true only after the file has been written and marked
            // read-only, so every earlier return reports false.
            bool            bellerror           = false;
            callaza_a_sOutputFile = "";

            // Stays null until the output file is opened, which lets the catch block tell whether
            // a partly written file exists and must be deleted.
            XmlTextWriter   swout               = null;
            string          sSelect             = null;
            DataTable       dtSourceSTRO        = null;
            DataTable       dtSourcePLPR        = null;
            Int32           ilp;
            string          sFileName;
            string          sErrMsg;
            decimal         ctrlSum;
            bool            bZlozenky;
            bool            bZlozenky2;
            ArrayList       zlozenka;
            Hashtable       mybbankinfo;
            Hashtable       bpbankinfo;
            Hashtable       bpinfo;
            string          separator;
            int             maxadr;
            int             maxnm;
            string          cmpnm = "";
            string          cmpcadr1;
            string          cmpcadr2;
            string          cmpccountry;
            string          cmpccountry_adm1 = "";
            Hashtable       aHashTabAdm1;
            string          ccity_adm1 = "";
            string          msgid;
            string          ss;
            string          pss1;
            string          pss2;
                
            string          xsdate;

            XmlDocument     srcdoc;
            XmlElement root     ;

            XmlDocumentFragment  dcdata1;
            XmlDocumentFragment  dcdata2;
            XmlDocumentFragment  dcall;

            string zss;
            int svc;
            bool bPmtInf;

            // Doubling single quotes keeps the series value inside the SQL string literal it
            // replaces, so O'B becomes O''B; a null series is treated as empty text.
            string sSeriesSql = (callaza_a_sSeries ?? "").Replace("'", "''");

            try
            {
                //export header to XML
                ilp = 0;
                ss = "";
                // The query text receives the literal 1 or 0 depending on
                // callaza_a_bGroupPayments, and the same flag later switches off structured
                // remittance lines.
                sSelect = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", sSeriesSql);
                sSelect = sSelect.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");
                dtSourcePLPR = this.CALLAZA_m_GetDataTable(sSelect);

                //-------------------------------------------------------
                sSelect = this.callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", sSeriesSql);
                //-------------------------------------------------------

                dtSourceSTRO = this.CALLAZA_m_GetDataTable(sSelect);

                //-------------------------------------------------------
                sSelect = this.callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", sSeriesSql);
                // The control sum comes from its own query rather than from adding up the Amount
                // column, and it is written to CtrlSum as returned.
                ctrlSum = this.CALLAZA_m_ParseDecimal(this.CALLAZA_m_GetFirstValueFromRecord(sSelect));
                //-------------------------------------------------------

                if ((dtSourcePLPR != null && dtSourcePLPR.Rows.Count == 1) && (dtSourcePLPR.Columns.Count == 1 && dtSourcePLPR.Columns[0].ColumnName == "ERR"))
                {
                    //show error message
                    sErrMsg = dtSourcePLPR.Rows[0][0].ToString();
                    this.callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(this.callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrMsg);
                    // Each %par1% in the looked-up text becomes a line break before the message
                    // box shows it.
                    this.callaza_i_sErrMsg = this.callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    this.CALLAZA_p_SboApplication.MessageBox(this.callaza_i_sErrMsg, 1, "OK", "", "");

                    return bellerror;
                }

                //----------------------------------------------------------------
                //export header to XML
                //----------------------------------------------------------------
                if (this.CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false)
                    return bellerror;

                // Takes the last callaza_a_iLength characters of the reserved name as the sequence
                // used in the message ids, so CITI000123 with length 6 gives 000123. A name
                // shorter than that length throws and ends in the catch.
                sFileName = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Path, name and extension are joined with no separator added, so the pieces must
                // already carry their slash and dot.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                    
                // Structured remittance lines are considered only for ungrouped payments, and only
                // when JDT1 has all four CALLAZA_BZPP user columns.
                bZlozenky = (callaza_a_bGroupPayments == false) && ((this.m_ExistsUserColumns("JDT1", "'CALLAZA_BZPP1','CALLAZA_BZPP2','CALLAZA_BZPP3','CALLAZA_BZPP4'") == 4));
                    
                bZlozenky2 = false;
                zlozenka = new ArrayList();

                //----------------------------------------------------------------
                mybbankinfo = new Hashtable();
                // The payment method code selects the company's own bank. Its iban, swift and
                // spec1 entries feed the debtor account, the debtor agent and the choice of postal
                // address layout.
                mybbankinfo = this.CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);

                // A double quote used to wrap the Ccy attribute value of each amount.
                zss = "\"";

                CALLAZA_m_GetAdminInfo("CompanyName", ref cmpnm);                    
                cmpnm = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(cmpnm), "", false);
                maxnm = 70;
                // Padding to 70 and then cutting to 70 caps the length without failing on short
                // names. An 80-character name keeps its first 70 characters, and a 20-character
                // name comes back unchanged apart from trailing blanks.
                cmpnm = cmpnm.PadRight(maxnm, ' ').Substring(0, maxnm).Trim();
                
                this.CALLAZA_m_GetCompanyAddresses(out cmpcadr1, out cmpcadr2, out cmpccountry, true);

                maxadr = 35;
                // Address lines are capped at 35 characters the same pad, cut and trim way, after
                // cleaning and before recoding.
                cmpcadr1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(cmpcadr1).PadRight(maxadr, ' ').Substring(0, maxadr).Trim(), "", false);
                cmpcadr2 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(cmpcadr2).PadRight(maxadr, ' ').Substring(0, maxadr).Trim(), "", false);
                                    
                // The admin country is what the debtor Ctry element receives. The country from
                // CALLAZA_m_GetCompanyAddresses only helps decide whether an address block is
                // written at all.
                CALLAZA_m_GetAdminInfo("Country", ref cmpccountry_adm1);

                aHashTabAdm1 = CALLAZA_m_CompanyAddresseADM1();
                // If the table has no city entry, ToString on the null lookup throws and the whole
                // export fails through the catch.
                ccity_adm1   = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(aHashTabAdm1["city"].ToString()).PadRight(maxadr, ' ').Substring(0, maxadr).Trim(), "", false);

                // Local time with no offset, in the form shown by the trailing comment.
                xsdate       = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); //2013-10-30T13:24:15
                // With sequence 000123 this has the form yyyyMMdd-HHmmss-000123. It prefixes
                // MsgId, PmtInfId and InstrId, so all ids in one file share one stamp.
                msgid        = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + sFileName;

                srcdoc       = new XmlDocument();
                // The empty Document root declares pain.001.001.03 as the default namespace, and
                // all content is later parsed under this root.
                ss           = "<?xml version='1.0' encoding='UTF-8'?>" + 
                               "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03'>" +
                               "</Document>";
                srcdoc.LoadXml(ss);

                root         = srcdoc.DocumentElement;                    
                // dcdata1 holds the group header and dcdata2 the payment blocks; both only carry
                // markup until they are merged at the end.
                dcdata1      = srcdoc.CreateDocumentFragment();
                dcdata2      = srcdoc.CreateDocumentFragment();

                //GrpHdr ----------------------------------------------------
                ss           = "<GrpHdr>";
                pss1         =      "MS-" + msgid;
                // MsgId is MS-, then msgid, then the add-on version number and a closing N.
                ss = ss          + "<MsgId>"  + pss1 + "-" + this._sAddonVersionNum + "N</MsgId>";
                ss = ss          + "<CreDtTm>" + xsdate + "</CreDtTm>";
                // NbOfTxs counts every row of the payment table, whichever due dates the loop
                // below later visits.
                pss2         = dtSourcePLPR.Rows.Count.ToString();
                ss = ss          + "<NbOfTxs>" + pss2 + "</NbOfTxs>";
                pss2         = this.CALLAZA_m_TransformNumberToString(ctrlSum, 2);
                ss = ss          + "<CtrlSum>" + pss2 + "</CtrlSum>";
                ss = ss + "<InitgPty>";
                ss = ss +   "<Nm>" + cmpnm + "</Nm>";
                ss = ss + "</InitgPty>";
                ss = ss + "</GrpHdr>";

                // Setting InnerXml parses the string. A value that breaks the markup therefore
                // throws XmlException here or at a later assignment, and the export fails through
                // the catch.
                dcdata1.InnerXml = ss;

                //od tu dalsi blok - pain.001.001.03 - stredny elementu
                dcdata2 = srcdoc.CreateDocumentFragment();

                // Collects the CdtTrfTxInf markup of the current due date and is emptied after
                // each PmtInf is closed.
                separator = "";
                foreach (DataRow itm in dtSourceSTRO.Rows)
                {
                    // ilp numbers due-date blocks from 1 and svc numbers payments within a block
                    // from 1. The second payment of the third block gets InstrId IN-msgid-3-2 and
                    // sits in PmtInfId PM-msgid-3.
                    ilp = ilp + 1;
                    ss = "";
                    string dsDat = itm["DueDate"].ToString();
                    svc = 0;

                    // The filter compares against the DueDate text of the date row. A date with no
                    // matching payments still yields a PmtInf, but with no transactions.
                    foreach (DataRow itm2 in dtSourcePLPR.Select("DueDate='" + dsDat + "'"))
                    {
                        svc = svc + 1;

                        // Partner data is looked up by card code and bank data from the whole row.
                        // The code reads BNBU, city and countrycode from the first result and
                        // swift and acctname from the second.
                        bpinfo = this.CALLAZA_m_GetBPInfo(itm2["CardCode"].ToString());
                        bpbankinfo = this.CALLAZA_m_GetBPBankInfo(itm2);


                        //--------- blok zaciatocny transakcia
                        ss = "<CdtTrfTxInf>";
                        ss = ss + "<PmtId>";

                        pss1 = "IN-" + msgid + "-" + ilp.ToString() + "-" + svc.ToString();
                        ss = ss + "<InstrId>" + pss1 + "</InstrId>";

                        pss1 = "";
                        // Avizo takes precedence over VarSym. Either is zero-padded to 10 and cut
                        // to its first 10 characters, so Avizo 12345 gives /VS0000012345.
                        if (itm2["Avizo"].ToString() != "")
                        {
                            pss1 = pss1 + "/VS" + itm2["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                        }
                        else
                        {
                            pss1 = pss1 + "/VS" + itm2["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                        }

                        if (itm2["SpecSym"].ToString().Trim() != "")
                        {
                            // Empty symbols still emit their labels, so an empty SpecSym and
                            // ConsSym 308 append /SS/KS0308.
                            pss1 = pss1 + "/SS" + itm2["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                        }
                        else
                        {
                            pss1 = pss1 + "/SS";
                        }

                        // ConsSym is padded and cut to 4 characters, unlike the 10 used for VS and
                        // SS.
                        if (itm2["ConsSym"].ToString().Trim() != "")
                        {
                            pss1 = pss1 + "/KS" + itm2["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                        }
                        else
                        {
                            pss1 = pss1 + "/KS";
                        }

                        ss = ss + "<EndToEndId>" + pss1 + "</EndToEndId>";
                        ss = ss + "</PmtId>";



                        ss = ss + "<Amt>";


                        pss1 = itm2["DocCur"].ToString();
                        // The currency code from DocCur goes into the Ccy attribute between the
                        // zss quotes.
                        ss = ss + "<InstdAmt Ccy=" + zss + pss1 + zss + ">";
                        
                        // The Amount text is parsed to a decimal and formatted with 2 as the
                        // second argument, just as CtrlSum is.
                        pss1 = this.CALLAZA_m_TransformNumberToString(this.CALLAZA_m_ParseDecimal(itm2["Amount"].ToString()), 2);
                        ss = ss + pss1 + "</InstdAmt>";

                        ss = ss + "</Amt>";
                        // The Charges value passes through CALLAZA_m_KodPoplatkovIso before it is
                        // written as ChrgBr.
                        pss1 = this.CALLAZA_m_KodPoplatkovIso(itm2["Charges"].ToString());
                        ss = ss + "<ChrgBr>" + pss1 + "</ChrgBr>";


                        ss = ss + "<CdtrAgt>";
                        ss = ss + "<FinInstnId>";
                        pss1 = bpbankinfo["swift"].ToString();
                        ss = ss + "<BIC>" + pss1 + "</BIC>";
                        ss = ss + "</FinInstnId>";
                        ss = ss + "</CdtrAgt>";


                        ss = ss + "<Cdtr>";

                        // When the partner's BNBU is Y the bank account name is used, otherwise
                        // CardName. Both are capped at 70 characters and cleaned with the PreXML2
                        // variant, not the one used for company data.
                        if (bpinfo["BNBU"].ToString().ToUpper() == "Y")
                        {
                            pss1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(bpbankinfo["acctname"].ToString()).PadRight(maxnm, ' ').Substring(0, maxnm).Trim(), "", false);
                        }
                        else
                        {
                            pss1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(itm2["CardName"].ToString()).PadRight(maxnm, ' ').Substring(0, maxnm).Trim(), "", false);
                        }


                        ss = ss + "<Nm>" + pss1 + "</Nm>";

                        // Only when the own bank's spec1 is Y does the creditor get a postal
                        // address, holding just the town and country code; otherwise Cdtr has only
                        // a name.
                        if (mybbankinfo["spec1"].ToString() == "Y")
                        {
                            ss = ss + "<PstlAdr>";

                                pss1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(bpinfo["city"].ToString()).PadRight(maxadr, ' ').Substring(0, maxadr).Trim(), "", false);
                                ss = ss + "<TwnNm>" + pss1 + "</TwnNm>";

                                //explicitne na poziadanie banky posielame len ISO
                                pss1 = bpinfo["countrycode"].ToString(); 
                                ss = ss + "<Ctry>" + pss1 + "</Ctry>";

                            ss = ss + "</PstlAdr>";
                        }

                        ss = ss + "</Cdtr>";

                        ss = ss + "<CdtrAcct>";
                        ss = ss + "<Id>";
                        ss = ss + "<Othr>";
                        // The creditor IBAN is written as it comes from the row, while the debtor
                        // IBAN below has its spaces removed.
                        pss1 = itm2["IBAN"].ToString();
                        ss = ss + "<Id>" + pss1 + "</Id>";
                        ss = ss + "</Othr>";
                        ss = ss + "</Id>";
                        ss = ss + "</CdtrAcct>";

                        //RemittanceInformation
                        bPmtInf = false;
                        // The four structured lines are used only when at least one is non-empty;
                        // otherwise the free-text fallback below runs.
                        if (bZlozenky)
                        {
                            zlozenka = this.m_GetZlozenka(itm2);

                            // Indexes 0 to 3 are read directly, so m_GetZlozenka must return at
                            // least four items or the export throws.
                            for (int izl = 0; izl < 4; izl++)
                            {
                                if (zlozenka[izl].ToString() != "")
                                {
                                    bPmtInf = true;
                                    break;
                                }
                            }
                        }

                        if (bPmtInf)
                        {
                            ss = ss + "<RmtInf>";
                            // Only non-empty lines become Ustrd, so values in the first and third
                            // slots yield two Ustrd elements.
                            for (int izl = 0; izl < 4; izl++)
                            {
                                if (zlozenka[izl].ToString() != "")
                                {
                                    pss1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(zlozenka[izl].ToString()), "", false);
                                    ss = ss + "<Ustrd>" + pss1 + "</Ustrd>";
                                }
                            }
                            ss = ss + "</RmtInf>";
                        }
                        else
                        {
                            // The fallback writes Pozn when it is non-empty and then always writes
                            // /EMCV/ and /EMCS/ lines that mirror VS and SS. VarSym 987 with no
                            // Avizo gives /EMCV/0000000987.
                            ss = ss + "<RmtInf>";
                            //-------------------------------------------------------------------------------
                            // Pozn so zakoncenym \r necita, ale \r\n je v poriadku
                            //-------------------------------------------------------------------------------
                            pss1 = this.CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(itm2["Pozn"].ToString()), "", false);
                                        
                            if (pss1 != "")
                            {
                                ss = ss + "<Ustrd>" + pss1 + "</Ustrd>";
                            }

                            if (itm2["Avizo"].ToString() != "")
                            {
                                pss1 = "/EMCV/" +  itm2["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                            }
                            else
                            {
                                pss1 = "/EMCV/" +  itm2["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                            }
                            ss = ss + "<Ustrd>" + pss1 + "</Ustrd>";

                            if (itm2["SpecSym"].ToString().Trim() != "")
                            {
                                pss1 = "/EMCS/" + itm2["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                            }
                            else
                            {
                                pss1 = "/EMCS/";
                            }
                            ss = ss + "<Ustrd>" + pss1 + "</Ustrd>";

                            ss = ss + "</RmtInf>";
                        }
                        //---------- blok zaciatocny sprava okolo
                        ss = ss + "</CdtTrfTxInf>";
                        //---------- blok zaciatocny transakcia

                        separator = separator + ss;
                    }

                    //--------- blok zaciatocny sprava okolo
                    ss = "<PmtInf>";

                    // The PmtInf header is built after its transactions have been gathered, and
                    // those transactions are appended at the end of the block.
                    pss1 = "PM-" + msgid + "-" + ilp.ToString();
                    ss = ss + "<PmtInfId>" + pss1 + "</PmtInfId>";
                    ss = ss + "<PmtMtd>TRF</PmtMtd>";
                    ss = ss + "<PmtTpInf>";
                    ss = ss + "<LclInstrm>";
                    // The same proprietary local instrument code is written for every block.
                    ss = ss + "<Prtry>CITI574</Prtry>";
                    ss = ss + "</LclInstrm>";
                    ss = ss + "</PmtTpInf>";

                    // The execution date is converted from the block's due-date text using - as
                    // the separator.
                    pss1 = this.CALLAZA_m_DateToSep(dsDat, "-");
                    ss = ss + "<ReqdExctnDt>" + pss1 + "</ReqdExctnDt>";

                    ss = ss + "<Dbtr>";
                    ss = ss +   "<Nm>" + cmpnm + "</Nm>";

                    // With spec1 Y the debtor gets the admin city and country. Otherwise address
                    // lines are written when any company address part is non-empty, and with none
                    // there is no PstlAdr.
                    if (mybbankinfo["spec1"].ToString() == "Y")
                    {
                        ss = ss + "<PstlAdr>";
                        ss = ss +   "<TwnNm>" + ccity_adm1 + "</TwnNm>";
                        ss = ss +   "<Ctry>" + cmpccountry_adm1 + "</Ctry>";
                        ss = ss + "</PstlAdr>";
                    }
                    else if ((cmpcadr1 + cmpcadr2 + cmpccountry) != "")
                    {

                        ss = ss + "<PstlAdr>";

                        ss = ss +   "<Ctry>" + cmpccountry_adm1 + "</Ctry>";
                        if (cmpcadr1 != "")
                        {
                            ss = ss + "<AdrLine>" + cmpcadr1 + "</AdrLine>";
                        }
                        if (cmpcadr2 != "")
                        {
                            ss = ss + "<AdrLine>" + cmpcadr2 + "</AdrLine>";
                        }
                        ss = ss +   "</PstlAdr>";
                    }

                    ss = ss + "</Dbtr>";

                    ss = ss + "<DbtrAcct>";
                    ss = ss +   "<Id>";
                    ss = ss +     "<Othr>";
                    // Spaces are stripped from the own IBAN before it is written.
                    pss1 = mybbankinfo["iban"].ToString().Replace(" ", "");
                    ss = ss +       "<Id>"    + pss1 + "</Id>";
                    ss = ss +     "</Othr>";
                    ss = ss +     "</Id>";
                    ss = ss +   "</DbtrAcct>";

                    ss = ss + "<DbtrAgt>";
                    ss = ss +   "<FinInstnId>";
                    pss1 = mybbankinfo["swift"].ToString();
                    ss = ss +     "<BIC>" + pss1 + "</BIC>";
                    ss = ss +   "</FinInstnId>";
                    ss = ss + "</DbtrAgt>";

                    ss = ss + separator;

                    ss = ss + "</PmtInf>";
                    //--------- blok zaciatocny sprava okolo

                    dcdata2.InnerXml = dcdata2.InnerXml + ss;

                    separator = "";
                }
                
                // The group header and the payment blocks are wrapped in CstmrCdtTrfInitn, which
                // replaces the root's content.
                dcall = srcdoc.CreateDocumentFragment();
                ss =     "<CstmrCdtTrfInitn>";
                ss = ss + dcdata1.InnerXml;
                ss = ss + dcdata2.InnerXml;
                ss = ss + "</CstmrCdtTrfInitn>";

                dcall.InnerXml = ss;
                // This parse runs in the context of the root, which carries the default
                // pain.001.001.03 namespace.
                root.InnerXml = dcall.InnerXml;

                // Creates or overwrites the file at the reserved path; from here on the catch
                // treats the file as existing.
                swout = new XmlTextWriter(callaza_a_sOutputFile, System.Text.Encoding.UTF8);
                swout.Formatting = System.Xml.Formatting.Indented;

                // Writes the declaration loaded earlier, followed by the Document element.
                srcdoc.WriteContentTo(swout);

                swout.Flush();
                swout.Close();

                // Marks the finished file read-only and archive, which is the last step before
                // success is reported.
                System.IO.File.SetAttributes(callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive);

                bellerror = true;
                //----------------------------------------------------------------
            }
            catch (Exception callaza_l_e)
            {
                try
                {
                    // A partly written file is closed and deleted. Its path is rebuilt from the
                    // parts and stored in the out value, and any failure here is swallowed so the
                    // original error still reaches the user.
                    if (swout != null)
                    {
                        swout.Close();

                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                }
                catch { }
                try
                {
                    // Runs callaza_i_sSelectDeleteBABO1 for the series. A null series also passes
                    // this test and runs it with the empty text that sSeriesSql holds.
                    if (callaza_a_sSeries != "")//z formu vyplnenej je new "", z data banky zo selektu je reel
                    {
                        sSelect = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", sSeriesSql);
                        this.CALLAZA_m_ExecSQLCommand(sSelect);
                    }
                }
                catch { }
                // Shows the exception message; the method then returns false because the result
                // flag was never set.
                this.CALLAZA_p_SboApplication.MessageBox(callaza_l_e.Message, 1, "", "", "");                
            }
            finally
            {
                // Runs on every path, including the ERR return and exceptions, so either table may
                // still be null if the failure came before its query.
                this.CALLAZA_m_ReleaseDataTable(dtSourcePLPR);
                this.CALLAZA_m_ReleaseDataTable(dtSourceSTRO);
            }
                        
            return bellerror;
        }
    }
}
