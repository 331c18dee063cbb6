/*
 * Builds a SEPA credit-transfer payment file in the ISO 20022 pain.001.001.03 XML layout for one
 * payment series and writes it to disk. Three queries supply the transaction rows, one row per due
 * date with its sum and instant flag, and the file-wide total. The method then asks the database
 * for the next file name and gathers company and bank data. It concatenates XML text for a group
 * header followed by one PmtInf block per due date, each holding that date's CdtTrfTxInf entries.
 * The text is parsed into an XmlDocument, written as indented UTF-8 and marked read-only; on an
 * exception the partial file is removed and a cleanup statement runs for the series.
 */
using System;
using System.Xml;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Collections;

using SAPbouiCOM;
using SAPbobsCOM;

using CALLAZA.Base;
using CALLAZA.Base.DataStructures;

namespace CALLAZA.BANKA
{
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness 
	{
        /// <summary>
        /// Returns true only when the file was written. When it returns false before a file name is
        /// chosen, callaza_a_sOutputFile stays empty. Errors are reported to the user through
        /// message boxes rather than thrown to the caller.
        /// </summary>
        public bool CALLAZA_m_CreateFile_CitiBank_SX(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, 
		int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
		{
			//----------
			// local definitions
			//----------
			bool				callaza_c_bRetValue			= false;

			// parameters initialization
			callaza_a_sOutputFile = "";

			// variables definition
			XmlTextWriter		callaza_l_XmlOut			= null;
			
			string				callaza_l_sSql				= "";
			System.Data.DataTable	callaza_l_oTable			= null;
			System.Data.DataTable	callaza_l_SED01Table		= null;
			// Single quotes are doubled before the series is pasted into the SQL templates below,
			// so O'X becomes O''X. A null series becomes an empty string here.
			string				callaza_l_sSeriesSql		= (callaza_a_sSeries ?? "").Replace("'", "''");

			// variables for correct naming 
			string				callaza_l_sIndex			= "";

			decimal				callaza_l_dTotalAmount;

			bool				callaza_l_bCheckZlozenky;
			bool				callaza_l_bZlozenky;

			// variables don't forget to release after use
			System.Collections.ArrayList	callaza_l_arrZlozenka;
			System.Collections.Hashtable callaza_l_htCompanyBankInfo;
			System.Collections.Hashtable callaza_l_htBPBankInfo;
			System.Collections.Hashtable callaza_l_htBPInfo;

			string				callaza_l_sUniversal;
			int					callaza_l_iNAZVI;
			int					callaza_l_iMESTO;
			string				callaza_l_sNAZVI;
			string				callaza_l_sUlica;
			string				callaza_l_sMESTO;
			string				callaza_l_sAddressRest;
			string				callaza_l_sCOUNT;

			Hashtable			callaza_l_htAddresses;
			string				callaza_l_sCity;

			bool				callaza_l_bCreateOnlyOneElementRMT;
			string				callaza_l_sCurrency;
			string				callaza_l_sChrgBenefits;
			string				callaza_l_sDataTimeCreation;
			string				callaza_l_sFileNameID;

			XmlDocument callaza_l_oXMLDoc;
			XmlElement callaza_l_oRoot;
			XmlDocumentFragment callaza_l_oXFragement;
			XmlDocumentFragment callaza_l_oXFragementBody;
			XmlDocumentFragment callaza_l_oXFragementGrpBody;
				
			string callaza_l_sBeginPmtInf;
			string callaza_l_sDueDate;
			decimal callaza_l_dDueDateAmount;
			int callaza_l_iCountPmtInf;
			// holding value for pmtinf
			string callaza_l_sPmtInf;
			// holding value for cdtrftx
			string callaza_l_sCdtTrfTxInf;

			string callaza_l_sXmlDebitOperation;
			int callaza_l_iCountDbtTrfTxInf; 

			string callaza_l_sErrCode;

			bool callaza_l_bDestUseAddressOnCountry;

			try
			{
				callaza_l_iCountPmtInf = 0;
				callaza_l_sUniversal = "";

				// The transaction query takes the series and the grouping flag as text
				// substitutions, 1 for grouped payments and 0 otherwise.
				callaza_l_sSql = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_l_sSeriesSql);
				callaza_l_sSql = callaza_l_sSql.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");
				callaza_l_oTable = CALLAZA_m_GetDataTable(callaza_l_sSql);

				// One row per due date; each row's DueDate, Amount and InstP drive one PmtInf
				// block below.
				callaza_l_sSql = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_l_sSeriesSql);
				callaza_l_SED01Table = CALLAZA_m_GetDataTable(callaza_l_sSql);

				callaza_l_sSql = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_l_sSeriesSql);
				// The file-wide total used as the group header CtrlSum comes from the first value
				// of a separate query rather than from summing the rows.
				callaza_l_dTotalAmount = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSql));

				// A result shaped as a single ERR column with a single row reports a failure from
				// the query. Its value is a message code, translated into text with %par1% turned
				// into a line break and shown to the user. The method then returns false with no
				// file written, and the finally block still releases both tables.
				if (callaza_l_oTable != null && callaza_l_oTable.Rows.Count == 1 && callaza_l_oTable.Columns.Count == 1 && callaza_l_oTable.Columns[0].ColumnName == "ERR")
				{
					callaza_l_sErrCode = callaza_l_oTable.Rows[0][0].ToString();
					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
					CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
					return callaza_c_bRetValue;
				}

				// The database supplies the next file name, overwriting callaza_a_sFileName; a
				// false return stops the export with nothing written.
				if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
					return callaza_c_bRetValue;

				// The trailing callaza_a_iLength characters of the new name form the file index,
				// e.g. name PAY0007 with length 4 gives 0007. The index becomes part of every
				// message, block and instruction identifier.
				callaza_l_sIndex = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
				callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

				// Remittance lines from JDT1 are read only for ungrouped payments, and only when
				// all four listed user columns exist as counted by m_ExistsUserColumns.
				callaza_l_bCheckZlozenky = !callaza_a_bGroupPayments && m_ExistsUserColumns("JDT1", "'CALLAZA_BZPP1','CALLAZA_BZPP2','CALLAZA_BZPP3','CALLAZA_BZPP4'") == 4;
				callaza_l_bZlozenky = false;
				callaza_l_arrZlozenka = new System.Collections.ArrayList();

				callaza_l_htCompanyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);

				// These are length limits for the PadRight/Substring/Trim pattern below: pad to
				// the limit, cut to exactly that many characters, then strip the spaces. An
				// 80-character name keeps its first 70 characters, and a 10-character name keeps
				// its 10 with surrounding spaces removed.
				callaza_l_iMESTO = 35;
				callaza_l_iNAZVI = 70;

				CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sUniversal);
				callaza_l_sNAZVI = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_l_sUniversal), "", false);
				callaza_l_sNAZVI = callaza_l_sNAZVI.PadRight(callaza_l_iNAZVI, ' ').Substring(0, callaza_l_iNAZVI).Trim();

				// Street and city are cut to 35 characters before recoding, while the company name
				// above is recoded first and cut afterwards.
				CALLAZA_m_GetCompanyAddresses(out callaza_l_sUlica, out callaza_l_sMESTO, out callaza_l_sAddressRest, true);
				callaza_l_sUlica = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_l_sUlica).
					PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);
				callaza_l_sMESTO = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_l_sMESTO).
					PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);

				CALLAZA_m_GetAdminInfo("Country", ref callaza_l_sUniversal);
				callaza_l_sCOUNT = callaza_l_sUniversal;

				// The ADM1 address data provides the city that the debtor address uses when the
				// bank's spec1 flag is Y.
				callaza_l_htAddresses = CALLAZA_m_CompanyAddresseADM1();
				callaza_l_sCity = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_l_htAddresses["city"].ToString()).
					PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);

				// This stays true until the first transaction is processed, so ChrgBr for the
				// whole file is taken from the Charges column of the first transaction row. If
				// there are no rows it stays SHAR.
				callaza_l_bCreateOnlyOneElementRMT = true;
				// All instructed amounts and the debtor account are declared in euros.
				callaza_l_sCurrency = "EUR";

				callaza_l_sChrgBenefits = "SHAR";

				// Creation time is local time in ISO form. The ID combines date, time and file
				// index in the pattern yyyyMMdd-HHmmss-0007.
				callaza_l_sDataTimeCreation = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				callaza_l_sFileNameID = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + callaza_l_sIndex;

				callaza_l_oXMLDoc = new XmlDocument();
				// An empty Document root carrying the pain.001.001.03 namespace is parsed first;
				// all content is later inserted under it.
				callaza_l_sPmtInf = "<?xml version='1.0' encoding='UTF-8'?>";
				callaza_l_sPmtInf += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>";
				callaza_l_sPmtInf += "</Document>";
				callaza_l_oXMLDoc.LoadXml( callaza_l_sPmtInf );

				callaza_l_oRoot = callaza_l_oXMLDoc.DocumentElement;
				
				callaza_l_oXFragement = callaza_l_oXMLDoc.CreateDocumentFragment();
				callaza_l_oXFragementGrpBody = callaza_l_oXMLDoc.CreateDocumentFragment();

				// group header
				callaza_l_sPmtInf = "<GrpHdr>";
				callaza_l_sPmtInf += "<MsgId>MS-";
				// MsgId is MS-, then the file ID, the add-on version number and a closing N.
				callaza_l_sPmtInf += callaza_l_sFileNameID + "-" + _sAddonVersionNum + "N";
				callaza_l_sPmtInf += "</MsgId>";
				callaza_l_sPmtInf += "<CreDtTm>";
				callaza_l_sPmtInf += callaza_l_sDataTimeCreation;
				callaza_l_sPmtInf += "</CreDtTm>";
				callaza_l_sPmtInf += "<NbOfTxs>";
				// NbOfTxs counts every transaction row of the file, across all due dates.
				callaza_l_sUniversal = callaza_l_oTable.Rows.Count.ToString();
				callaza_l_sPmtInf += callaza_l_sUniversal ;
				callaza_l_sPmtInf += "</NbOfTxs>";
				callaza_l_sPmtInf += "<CtrlSum>";
				callaza_l_sUniversal = CALLAZA_m_TransformNumberToString( callaza_l_dTotalAmount, 2 );
				callaza_l_sPmtInf += callaza_l_sUniversal;
				callaza_l_sPmtInf += "</CtrlSum>";

				callaza_l_sPmtInf += "<InitgPty>";
				callaza_l_sPmtInf += "<Nm>";
				callaza_l_sPmtInf += callaza_l_sNAZVI;
				callaza_l_sPmtInf += "</Nm>";
				callaza_l_sPmtInf += "</InitgPty>";
				callaza_l_sPmtInf += "</GrpHdr>";
				// Assigning InnerXml parses the text, so malformed markup raises an exception here
				// and goes to the catch block.
				callaza_l_oXFragementGrpBody.InnerXml = callaza_l_sPmtInf;

				callaza_l_oXFragementBody = callaza_l_oXMLDoc.CreateDocumentFragment();
				callaza_l_sPmtInf = "";
				// callaza_l_iCountPmtInf numbers the due-date blocks from 1, and
				// callaza_l_iCountDbtTrfTxInf numbers the transactions within each block from 1.
				foreach (System.Data.DataRow r0 in callaza_l_SED01Table.Rows)
				{
					callaza_l_iCountPmtInf++;
					callaza_l_sXmlDebitOperation = "";

					callaza_l_sDueDate = r0["DueDate"].ToString();
					callaza_l_dDueDateAmount = CALLAZA_m_ParseDecimal(r0["Amount"].ToString());
					callaza_l_iCountDbtTrfTxInf = 0;
					// Transactions are matched to this block by exact text equality of the DueDate
					// column, so both queries must format the date identically.
					System.Data.DataRow[] aDateRows = callaza_l_oTable.Select("DueDate='" + callaza_l_sDueDate + "'");
					foreach (System.Data.DataRow r in aDateRows)
					{
						callaza_l_iCountDbtTrfTxInf++;

						// BP info
						callaza_l_htBPInfo = CALLAZA_m_GetBPInfo(r["CardCode"].ToString());
						// Bank data is taken from the whole transaction row, while general partner
						// data is looked up by CardCode alone.
						callaza_l_htBPBankInfo = CALLAZA_m_GetBPBankInfo(r);

						callaza_l_sCdtTrfTxInf = "<CdtTrfTxInf>";

						callaza_l_sCdtTrfTxInf += "<PmtId>";
						callaza_l_sUniversal = "IN-" + callaza_l_sFileNameID + "-" + callaza_l_iCountPmtInf.ToString() + "-" + callaza_l_iCountDbtTrfTxInf.ToString();  
						callaza_l_sCdtTrfTxInf += "<InstrId>" + callaza_l_sUniversal + "</InstrId>";

						callaza_l_sUniversal = "";
						// The end-to-end reference has /VS, /SS and /KS parts, and VS prefers
						// Avizo over VarSym. VS and SS are zero-padded on the left or cut to 10
						// characters, and KS to 4. For example, VarSym 12345 with empty SpecSym
						// and ConsSym 308 gives /VS0000012345/SS/KS0308.
						if (r["Avizo"].ToString() != "")
						{
							callaza_l_sUniversal += "/VS" + r["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							callaza_l_sUniversal += "/VS" + r["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}

						if (r["SpecSym"].ToString().Trim() != "")
							callaza_l_sUniversal += "/SS" + r["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						else
							callaza_l_sUniversal += "/SS";

						if (r["ConsSym"].ToString().Trim() != "")
							callaza_l_sUniversal += "/KS" + r["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
						else
							callaza_l_sUniversal += "/KS";

						callaza_l_sCdtTrfTxInf += "<EndToEndId>" + callaza_l_sUniversal + "</EndToEndId>";
						callaza_l_sCdtTrfTxInf += "</PmtId>";

						callaza_l_sCdtTrfTxInf += "<Amt>";
						if (callaza_l_bCreateOnlyOneElementRMT)
						{
							// The Charges value of the row is translated to its ISO charge-bearer
							// code by CALLAZA_m_KodPoplatkovIso.
							callaza_l_sChrgBenefits = CALLAZA_m_KodPoplatkovIso(r["Charges"].ToString());
							callaza_l_bCreateOnlyOneElementRMT = false;
						}
						// (char)34 places double quotes around the currency attribute value.
						callaza_l_sCdtTrfTxInf += "<InstdAmt Ccy=" + (char)34 + callaza_l_sCurrency + (char)34 + ">";

						// Amounts are parsed and reformatted with two decimals.
						callaza_l_sUniversal = CALLAZA_m_TransformNumberToString(
						CALLAZA_m_ParseDecimal(r["Amount"].ToString()), 2);
						callaza_l_sCdtTrfTxInf += callaza_l_sUniversal;
						callaza_l_sCdtTrfTxInf += "</InstdAmt>";
						callaza_l_sCdtTrfTxInf += "</Amt>";

						callaza_l_sCdtTrfTxInf += "<CdtrAgt>";
						callaza_l_sCdtTrfTxInf += "<FinInstnId>";
						callaza_l_sUniversal = callaza_l_htBPBankInfo["swift"].ToString();
						callaza_l_sCdtTrfTxInf += "<BIC>" + callaza_l_sUniversal + "</BIC>";
						callaza_l_sCdtTrfTxInf += "</FinInstnId>";
						callaza_l_sCdtTrfTxInf += "</CdtrAgt>";

						callaza_l_sCdtTrfTxInf += "<Cdtr>";
						
						// When the partner's BNBU flag is Y, the bank account name replaces the
						// partner name as creditor name. Either name is cut to 70 characters.
						if (callaza_l_htBPInfo["BNBU"].ToString().ToUpper() == "Y")
						{
							callaza_l_sUniversal  = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML2(callaza_l_htBPBankInfo["acctname"].ToString()).
								PadRight(callaza_l_iNAZVI, ' ').Substring(0, callaza_l_iNAZVI).Trim(), "", false);
							callaza_l_sCdtTrfTxInf += "<Nm>" + callaza_l_sUniversal + "</Nm>";
						}
						else 
						{
							callaza_l_sUniversal  = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML2(r["CardName"].ToString()).
								PadRight(callaza_l_iNAZVI, ' ').Substring(0, callaza_l_iNAZVI).Trim(), "", false);
							callaza_l_sCdtTrfTxInf += "<Nm>" + callaza_l_sUniversal + "</Nm>";
						}

						// The company bank's spec1 flag selects a structured address with TwnNm
						// and Ctry. Otherwise a line address is written: Ctry, then street and
						// city as AdrLine elements, each left out when empty. The same flag shapes
						// the debtor address later.
						callaza_l_bDestUseAddressOnCountry = callaza_l_htCompanyBankInfo["spec1"].ToString() == "Y";
						if (callaza_l_bDestUseAddressOnCountry)
						{
							callaza_l_sCdtTrfTxInf += "<PstlAdr>";

							callaza_l_sUniversal = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML2(callaza_l_htBPInfo["city"].ToString()).
								PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);
							callaza_l_sCdtTrfTxInf += "<TwnNm>" + callaza_l_sUniversal + "</TwnNm>";

							callaza_l_sUniversal = callaza_l_htBPInfo["countrycode"].ToString();
							callaza_l_sCdtTrfTxInf += "<Ctry>" + callaza_l_sUniversal + "</Ctry>";

							callaza_l_sCdtTrfTxInf += "</PstlAdr>";
						}
						else 
						{
							callaza_l_sCdtTrfTxInf += "<PstlAdr>";
							callaza_l_sUniversal = callaza_l_htBPInfo["countrycode"].ToString();
							callaza_l_sCdtTrfTxInf += "<Ctry>" + callaza_l_sUniversal + "</Ctry>";

							callaza_l_sUniversal = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_htBPInfo["street"].ToString()).
								PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);
							if (callaza_l_sUniversal != "")
								callaza_l_sCdtTrfTxInf += "<AdrLine>" + callaza_l_sUniversal + "</AdrLine>";

							callaza_l_sUniversal = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_htBPInfo["city"].ToString()).
								PadRight(callaza_l_iMESTO, ' ').Substring(0, callaza_l_iMESTO).Trim(), "", false);
							if (callaza_l_sUniversal != "")
								callaza_l_sCdtTrfTxInf += "<AdrLine>" + callaza_l_sUniversal + "</AdrLine>";
							callaza_l_sCdtTrfTxInf += "</PstlAdr>";
						}

						callaza_l_sCdtTrfTxInf += "</Cdtr>";


						callaza_l_sCdtTrfTxInf += "<CdtrAcct>";
						callaza_l_sCdtTrfTxInf += "<Id>";
						// Spaces are removed from the IBAN, which comes from the transaction row
						// rather than from the partner bank data.
						callaza_l_sUniversal = r["IBAN"].ToString().Replace(" ", "");
						callaza_l_sCdtTrfTxInf += "<IBAN>" + callaza_l_sUniversal + "</IBAN>";
						callaza_l_sCdtTrfTxInf += "</Id>";
						callaza_l_sCdtTrfTxInf += "</CdtrAcct>";

						// RmtInf - Ustrd
						// 1. pozn vo veci platby
						// 2. VS
						// 3. SS
						callaza_l_bZlozenky = false;
						// Remittance lines are looked up for each transaction only when the column
						// check passed. The flag reset just above keeps an earlier row's result
						// from carrying over.
						if (callaza_l_bCheckZlozenky)
						{
							// The returned list must hold at least four entries. Entries 1 to 3
							// decide whether it is used; entry 0 alone does not.
							callaza_l_arrZlozenka = m_GetZlozenka(r);

							for (int i = 1; i < 4; i++ )
							if (callaza_l_arrZlozenka[i].ToString() != "")
							{
								callaza_l_bZlozenky = true;
								break;
							}
						}

						// With remittance lines, every non-empty entry from 0 to 3 becomes an
						// Ustrd line. Otherwise the lines are the note Pozn when not empty, then
						// /EMCV/ with the same VS value as the end-to-end ID, then /EMCS/ with SS
						// or nothing.
						if (callaza_l_bZlozenky)
						{
							callaza_l_sCdtTrfTxInf += "<RmtInf>";
							for (int i = 0; i < 4; i++)
							if (callaza_l_arrZlozenka[i].ToString() != "")
							{
								callaza_l_sUniversal  = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_arrZlozenka[i].ToString()), "", false);
								callaza_l_sCdtTrfTxInf += "<Ustrd>" + callaza_l_sUniversal + "</Ustrd>";
							}
							callaza_l_sCdtTrfTxInf += "</RmtInf>";
						} // end zlozenka
						else 
						{
							callaza_l_sCdtTrfTxInf += "<RmtInf>";
							// 1. pozn
							callaza_l_sUniversal = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(r["Pozn"].ToString()), "", false);
							if (callaza_l_sUniversal != "")
								callaza_l_sCdtTrfTxInf += "<Ustrd>" + callaza_l_sUniversal + "</Ustrd>";

							// 2. VS
							if (r["Avizo"].ToString() != "")
							{
								callaza_l_sUniversal = "/EMCV/" + r["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
							}
							else
							{
								callaza_l_sUniversal = "/EMCV/" + r["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
							}
							callaza_l_sCdtTrfTxInf += "<Ustrd>" + callaza_l_sUniversal + "</Ustrd>";

							// 3. SS
							if (r["SpecSym"].ToString().Trim() != "")
								callaza_l_sUniversal = "/EMCS/" + r["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
							else
								callaza_l_sUniversal = "/EMCS/";
							callaza_l_sCdtTrfTxInf += "<Ustrd>" + callaza_l_sUniversal + "</Ustrd>";

							callaza_l_sCdtTrfTxInf += "</RmtInf>";
						}

						callaza_l_sCdtTrfTxInf += "</CdtTrfTxInf>";

						// Transactions are collected as text first because the block header built
						// below needs their count.
						callaza_l_sXmlDebitOperation += callaza_l_sCdtTrfTxInf;

					} // loop pre jednotný datum splatnosti v LOTe

					// The header is assembled after the transaction loop. Its NbOfTxs is the
					// number of matched rows, while CtrlSum is the Amount of the due-date row
					// itself, so the two queries must agree for the block to balance.
					callaza_l_sBeginPmtInf = "<PmtInf>";

					callaza_l_sBeginPmtInf += "<PmtInfId>";
					callaza_l_sUniversal = "PM-" + callaza_l_sFileNameID + "-" + callaza_l_iCountPmtInf.ToString();
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</PmtInfId>";

					callaza_l_sBeginPmtInf += "<PmtMtd>TRF</PmtMtd>";

					callaza_l_sBeginPmtInf += "<NbOfTxs>";
					callaza_l_sUniversal = aDateRows.Length.ToString();
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</NbOfTxs>";

					callaza_l_sBeginPmtInf += "<CtrlSum>";
					callaza_l_sUniversal = CALLAZA_m_TransformNumberToString(callaza_l_dDueDateAmount, 2);
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</CtrlSum>";

					callaza_l_sBeginPmtInf += "<PmtTpInf>";
					callaza_l_sBeginPmtInf += "<SvcLvl>";
					callaza_l_sBeginPmtInf += "<Cd>SEPA</Cd>";
					callaza_l_sBeginPmtInf += "</SvcLvl>";
					// inštantná platba
					if (r0["InstP"].ToString() == "1")
					{
						// Reached only when the due-date row's InstP is 1, marking the block as an
						// instant payment.
						callaza_l_sBeginPmtInf += "<LclInstrm>";
						callaza_l_sBeginPmtInf += "<Cd>INST</Cd>";
						callaza_l_sBeginPmtInf += "</LclInstrm>";
					}
					callaza_l_sBeginPmtInf += "</PmtTpInf>";

					callaza_l_sBeginPmtInf += "<ReqdExctnDt>";
					// The due date is rewritten with hyphen separators for ReqdExctnDt.
					callaza_l_sUniversal = CALLAZA_m_DateToSep(callaza_l_sDueDate, "-");
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</ReqdExctnDt>";

					callaza_l_sBeginPmtInf += "<Dbtr>";
					
					callaza_l_sBeginPmtInf += "<Nm>";
					callaza_l_sBeginPmtInf += callaza_l_sNAZVI;
					callaza_l_sBeginPmtInf += "</Nm>";

					// With spec1 Y, the debtor address is the ADM1 city plus country. Otherwise a
					// line address is written only when street, city or the remaining address part
					// is non-empty, and it holds the country plus street and city lines.
					if (callaza_l_htCompanyBankInfo["spec1"].ToString() == "Y")
					{
						callaza_l_sBeginPmtInf += "<PstlAdr>";
						
						callaza_l_sBeginPmtInf += "<TwnNm>";
						callaza_l_sBeginPmtInf += callaza_l_sCity;
						callaza_l_sBeginPmtInf += "</TwnNm>";

						callaza_l_sBeginPmtInf += "<Ctry>";
						callaza_l_sBeginPmtInf += callaza_l_sCOUNT;
						callaza_l_sBeginPmtInf += "</Ctry>";

						callaza_l_sBeginPmtInf += "</PstlAdr>";

					}
					else if (callaza_l_sUlica + callaza_l_sMESTO + callaza_l_sAddressRest != "")
					{
						callaza_l_sBeginPmtInf += "<PstlAdr>";

						callaza_l_sBeginPmtInf += "<Ctry>";
						callaza_l_sBeginPmtInf += callaza_l_sCOUNT;
						callaza_l_sBeginPmtInf += "</Ctry>";
							
						if (callaza_l_sUlica != "")
							callaza_l_sBeginPmtInf += "<AdrLine>" + callaza_l_sUlica + "</AdrLine>";

						if (callaza_l_sMESTO != "")
							callaza_l_sBeginPmtInf += "<AdrLine>" + callaza_l_sMESTO + "</AdrLine>";

						callaza_l_sBeginPmtInf += "</PstlAdr>";
					}

					callaza_l_sBeginPmtInf += "</Dbtr>";

					callaza_l_sBeginPmtInf += "<DbtrAcct>";
					callaza_l_sBeginPmtInf += "<Id>";
					// Debtor IBAN and BIC come from the company bank data for the chosen payment
					// method.
					callaza_l_sUniversal = callaza_l_htCompanyBankInfo["iban"].ToString().Replace(" ", "");
					callaza_l_sBeginPmtInf += "<IBAN>";
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</IBAN>";
					callaza_l_sBeginPmtInf += "</Id>";

					callaza_l_sBeginPmtInf += "<Ccy>";
					callaza_l_sBeginPmtInf += callaza_l_sCurrency;
					callaza_l_sBeginPmtInf += "</Ccy>";
					callaza_l_sBeginPmtInf += "</DbtrAcct>";

					callaza_l_sBeginPmtInf += "<DbtrAgt>";
					callaza_l_sBeginPmtInf += "<FinInstnId>";
					callaza_l_sUniversal = callaza_l_htCompanyBankInfo["swift"].ToString();
					callaza_l_sBeginPmtInf += "<BIC>";
					callaza_l_sBeginPmtInf += callaza_l_sUniversal;
					callaza_l_sBeginPmtInf += "</BIC>";
					callaza_l_sBeginPmtInf += "</FinInstnId>";
					callaza_l_sBeginPmtInf += "</DbtrAgt>";

					callaza_l_sBeginPmtInf += "<ChrgBr>";
					callaza_l_sBeginPmtInf += callaza_l_sChrgBenefits;
					callaza_l_sBeginPmtInf += "</ChrgBr>";

					// Each block is its header, the collected transactions and the closing tag. It
					// is appended to callaza_l_sPmtInf, which holds all blocks in due-date order.
					callaza_l_sUniversal = callaza_l_sBeginPmtInf;
					callaza_l_sBeginPmtInf = "";

					callaza_l_sUniversal += callaza_l_sXmlDebitOperation;

					callaza_l_sUniversal += "</PmtInf>";


					callaza_l_sPmtInf += callaza_l_sUniversal;

				} // loop cez datumy splatnosti v LOTe
				
				// All blocks are parsed as one fragment, then wrapped together with the group
				// header in CstmrCdtTrfInitn, which replaces the content of the Document root.
				callaza_l_oXFragementBody.InnerXml = callaza_l_sPmtInf;

				callaza_l_sPmtInf = "<CstmrCdtTrfInitn>";
				callaza_l_sPmtInf += callaza_l_oXFragementGrpBody.InnerXml;
				callaza_l_sPmtInf += callaza_l_oXFragementBody.InnerXml;
				callaza_l_sPmtInf += "</CstmrCdtTrfInitn>";

				callaza_l_oXFragement.InnerXml = callaza_l_sPmtInf;
				callaza_l_oRoot.InnerXml = callaza_l_oXFragement.InnerXml;
				
				// zapísať do výstupného súboru
				callaza_l_XmlOut = new XmlTextWriter(callaza_a_sOutputFile, Encoding.UTF8);
				callaza_l_XmlOut.Formatting = Formatting.Indented;

				// Writes the XML declaration loaded at the start together with the Document
				// element, indented and UTF-8 encoded.
				callaza_l_oXMLDoc.WriteContentTo( callaza_l_XmlOut);

				callaza_l_XmlOut.Flush();
				callaza_l_XmlOut.Close();

				// set atributes
				File.SetAttributes(callaza_a_sOutputFile, FileAttributes.ReadOnly | FileAttributes.Archive);

				callaza_c_bRetValue = true;
			}
			catch(System.Exception callaza_l_oExcpt)
			{
				// Delete file if it exists.
				if (callaza_l_XmlOut != null)
				{
					// If the writer was opened, it is closed, callaza_a_sOutputFile is set back to
					// the full path, and the partly written file is deleted. Errors here are
					// ignored so the remaining cleanup still runs.
					try
					{
						callaza_l_XmlOut.Close();
						File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt); 
					}
					catch {}
				}

				try
				{
					// For a non-empty series, a cleanup statement runs with the escaped series
					// substituted for callaza_parameter; its own errors are ignored.
					if (callaza_a_sSeries != "") 
					{
						callaza_l_sSql = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_l_sSeriesSql);
						CALLAZA_m_ExecSQLCommand(callaza_l_sSql);
					}
				}
				catch {}

				// The exception text is shown to the user, and the method falls through to return
				// false.
				CALLAZA_p_SboApplication.MessageBox(callaza_l_oExcpt.Message, 1, "", "", "");
			}
			finally 
			{
				// release tables
				CALLAZA_m_ReleaseDataTable(callaza_l_oTable);
				// Together with the release above, this runs on every path, including the early
				// returns inside the try block.
				CALLAZA_m_ReleaseDataTable(callaza_l_SED01Table);
			}

			return callaza_c_bRetValue;
		}

	}
}
