/*
 * Builds ISO 20022 pain.001.001.03 credit-transfer XML files for one payment series, in two
 * layouts. Both methods run the same steps: read the series' transactions into dtErr, its due-date
 * groups into dtData and a total, and stop with a localized message if dtErr comes back as a
 * single ERR cell. They then reserve the next file name and gather company, bank and address data.
 * The group header and one PmtInf per dtData row are built as markup strings, parsed under the
 * Document root, written as indented UTF-8 and marked read-only. They share the class's query-text
 * fields and callaza_i_sErrMsg.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic; // Pre prácu s Genericky Listom
using System.IO;
using System.Xml;
using CALLAZA.Base.DataAccess;
using CALLAZA.Base.Utils;
using SAPbouiCOM;
using SAPbobsCOM;
using CALLAZA.Base; // Zakomentuj pri niektorých kompiláciach (relevantné len pri použití formCrystal z Base)
using CrystalDecisions.CrystalReports.Engine; // Pre v9.1.5 používa sa z namespace prame Base
using CrystalDecisions.Shared; // Pre v9.1.5 používa sa z namespace prame Base
using CrystalDecisions.Windows.Forms; // Pre v9.1.5 používa sa z namespace prame Base
using Microsoft.VisualBasic;
using DataTable = System.Data.DataTable;

namespace CALLAZA.BANKA // Uprav podľa tvojho Addonu na toho konkrétneho zákazníka
{
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
	{
		/// <summary>
		/// Builds a pain.001.001.03 credit-transfer file for one payment series and saves it
		/// read-only. Returns true only when the file was written; on any exception the partly
		/// written file is deleted, the series rows are removed by callaza_i_sSelectDeleteBABO1 and
		/// the message is shown.
		/// </summary>
		public bool CALLAZA_m_CreateFile_SEPA04(string callaza_a_sStrOut,
												string callaza_a_sPathOut,
												string callaza_a_sFileName,
												string callaza_a_sExt,
												int callaza_a_iLength,
												string callaza_a_sPayMethCod,
												bool callaza_a_bGroupPayments,
												string callaza_a_sSeries,
												out string callaza_a_sOutputFile)
		{
			// Set to true only after the file is written and its attributes are set, so every
			// early return and exception path returns false.
			bool bOutput = false;

			callaza_a_sOutputFile = "";

			// Stays null until the file writer is created; the catch block uses this to decide
			// whether a file may exist on disk.
			XmlTextWriter clsW = null;

			string sQ;
			DataTable dtData = null;
			DataTable dtErr = null;

			int iCount = 0;
			string sFirst = "";
			string sParm01;
			decimal nParm01;
			Hashtable htInfo;
			Hashtable htBPInfo;
			Hashtable htBPBankInfo;
			string sQuot = "\"";
			// Text fields are cut to these lengths with PadRight, Substring and Trim. A
			// 50-character street keeps its first 35 characters, while "Main St" is padded to 35
			// and trimmed back to "Main St", so short values are never lost.
			int iMaxTag = 35;
			int iMaxName = 70;
			string sName;
			string sStreet;
			string sZip;
			string sCity;
			string sCountry;
			Hashtable htComp;
			string sCityCo;
			string sNow;
			string sEId;
			XmlDocument clsXDoc;
			string sX;
			XmlElement clsXElem;
			XmlDocumentFragment clsXFrag1;
			XmlDocumentFragment clsXFrag2;
			XmlDocumentFragment clsXFrag5;
			string sXHead;
			string sXmlPmtInf;
			string sAllPmtInf;
			int iNoTrans;
			string sOut;


			try
			{
				iCount = 0;
				sX = "";
				// Placeholders are replaced as plain text and the Grouped flag becomes "1" or "0".
				// Later code reads dtErr as one row per transaction, using its DueDate, CardCode,
				// Avizo, VarSym, ConsSym, DocCur, Amount, Charges, CardName, IBAN and Pozn
				// columns.
				sParm01 = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				sParm01 = sParm01.Replace("callaza_parameter(Grouped)", (callaza_a_bGroupPayments == true) ? "1" : "0");
				dtErr = CALLAZA_m_GetDataTable(sParm01);
				// dtData gives one row per payment group; this method reads only its DueDate and
				// InstP columns.
				sParm01 = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				dtData = CALLAZA_m_GetDataTable(sParm01);
				sParm01 = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				// The first value of this query is parsed as a decimal and used only as the header
				// CtrlSum.
				nParm01 = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(sParm01));
				// The transaction query reports a rejection by returning exactly one row with one
				// column named ERR. That cell is a message key resolved under "CALLAZA_SP", and
				// any "%par1%" in the text becomes a line break. A result of any other shape is
				// treated as transaction data.
				if (dtErr != null)
				{
					if (dtErr.Rows.Count == 1)
					{
						if (dtErr.Columns.Count == 1)
						{
							if (dtErr.Columns[0].ColumnName == "ERR")
							{
								sParm01 = dtErr.Rows[0][0].ToString();
								callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
																							"CALLAZA_SP",
																							sParm01);
								callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", Constants.vbNewLine);
								CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,
																							1,
																							"OK",
																							"",
																							"");
								// Returns false with callaza_a_sOutputFile still empty; the
								// finally block still releases both tables.
								return bOutput;
							}
						}
					}
				}
				// The file number is taken only after the error check, so a rejected series does
				// not use up a number. On failure the method returns false with
				// callaza_a_sOutputFile still empty.
				if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut,
												callaza_a_sPathOut,
												callaza_a_sFileName,
												callaza_a_sExt,
												callaza_a_iLength,
												callaza_a_sSeries,
												out callaza_a_sFileName))
				{
					return bOutput;
				}

				// The last callaza_a_iLength characters of the generated name are the sequence
				// part; this throws if the name is shorter than callaza_a_iLength.
				sEId = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
				// No separator is inserted, so a path without a trailing separator joins directly
				// onto the name. From here on, callaza_a_sOutputFile holds this path even if a
				// later step fails, so callers must check the return value rather than the path.
				callaza_a_sOutputFile = callaza_a_sPathOut +
										callaza_a_sFileName +
										callaza_a_sExt;

				//Mám zatí jen informace o moji firmě, jinou nemá zadanou, nebudu odchytávat chyby
				htInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);

				// sX serves as the ref buffer for both admin lookups. The company name is cleaned,
				// recoded and cut to 70 characters, and is reused as InitgPty and Dbtr name.
				CALLAZA_m_GetAdminInfo("CompanyName", ref sX);
				sName = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sX), "", false);
				sName = sName.PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim();

				//Adresa A8.1
				CALLAZA_m_GetCompanyAddresses(out sStreet, out sZip, out sCity, true);
				// sCity is only used in the "anything filled in" tests; the town written to the
				// file comes from htComp instead.
				sStreet = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sStreet).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
				sZip = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sZip).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
				CALLAZA_m_GetAdminInfo("Country", ref sX);
				// The country value is recoded but neither cleaned nor cut.
				sCountry = CALLAZA_m_PrekodujRetazec(sX, "", false);

				// Adresa A9 - POZOR DEFFICIT IN ERRORS
				htComp = CALLAZA_m_CompanyAddresseADM1(); // vrati zipcode, state, street, city, country
				// If htComp has no "city" entry, the Hashtable indexer returns null and ToString
				// throws, which sends the run to the catch path.
				sCityCo = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htComp["city"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);


				// Local time without an offset, written as CreDtTm.
				sNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				// sEId becomes a run identifier of the form yyyyMMdd-HHmmss-<sequence>. MsgId,
				// each PmtInfId and each InstrId carry it, so all ids of one file share this
				// prefix.
				sEId = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + sEId;

				//Create the xml document, make it indented.
				clsXDoc = new XmlDocument();
				// The root is parsed from text so that the pain.001.001.03 default namespace is
				// declared on Document. The final content is assigned through clsXElem.InnerXml,
				// so it is parsed beneath this root element.
				sXmlPmtInf = "<?xml version='1.0' encoding='UTF-8'?>";
				sXmlPmtInf += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>";
				sXmlPmtInf += "</Document>";

				clsXDoc.LoadXml(sXmlPmtInf);
				clsXElem = clsXDoc.DocumentElement;
				// Fragments are filled by assigning InnerXml, which parses the concatenated text.
				// Values such as DocCur, IBAN, BIC, zipcode and countrycode are inserted as they
				// are. If the assembled text is not well-formed XML, the assignment throws and the
				// catch path runs.
				clsXFrag1 = clsXDoc.CreateDocumentFragment(); //End
				clsXFrag2 = clsXDoc.CreateDocumentFragment(); //Head

				//Hlava/Head
				sXHead = "<GrpHdr>";
				sX = "MS-" + sEId;
				// MsgId is "MS-", the run identifier, "-", the add-on version number and a
				// trailing "N".
				sXHead += "<MsgId>" + sX + "-" + _sAddonVersionNum + "N</MsgId>";
				sXHead += "<CreDtTm>" + sNow + "</CreDtTm>";
				// This count equals the number of CdtTrfTxInf written only when every DueDate in
				// dtErr appears in exactly one dtData row. Transactions are selected per group by
				// that date.
				sX = dtErr.Rows.Count.ToString();
				sXHead += "<NbOfTxs>" + sX + "</NbOfTxs>";
				// CtrlSum comes from a separate query (callaza_i_sSelectSepa_02), not from adding
				// up the written amounts, so it must match the sum of all InstdAmt values in the
				// file.
				sX = CALLAZA_m_TransformNumberToString(nParm01, 2);
				sXHead += "<CtrlSum>" + sX + "</CtrlSum>";
				sXHead += "<InitgPty>";
				sXHead += "<Nm>" + sName + "</Nm>";
				// The company bank's spec1 flag picks the address style in the header, in each
				// Dbtr and in each Cdtr. "Y" writes town and country from the ADM1 address.
				// Otherwise the country is written with street and zip as AdrLine lines, but only
				// when street, zip or city is non-empty. If only the city is filled, PstlAdr holds
				// just Ctry.
				if (htInfo["spec1"].ToString() == "Y")
				{
					sXHead += "<PstlAdr>";
					sXHead += "<TwnNm>" + sCityCo + "</TwnNm>";
					sXHead += "<Ctry>" + sCountry + "</Ctry>";
					sXHead += "</PstlAdr>";
				}
				else
				{  // Ak je cokolvek vyplnene
					if (sStreet + sZip + sCity != "")
					{
						sXHead += "<PstlAdr>";
						sXHead += "<Ctry>" + sCountry + "</Ctry>";
						if (sStreet != "")
						{
							sXHead += "<AdrLine>" + sStreet + "</AdrLine>";
						}
						if (sZip != "")
						{
							sXHead += "<AdrLine>" + sZip + "</AdrLine>";
						}
						sXHead += "</PstlAdr>";
					}

				}
				sXHead += "<Id>";
				sXHead += "<OrgId>";
				sXHead += "<Othr>";
				sX = "ORGID-PLACEHOLDER";
				sXHead += "<Id>" + sX + "</Id>";
				sXHead += "</Othr>";
				sXHead += "</OrgId>";
				sXHead += "</Id>";
				sXHead += "</InitgPty>";
				sXHead += "</GrpHdr>";
				// Parsing the header here checks it is well-formed before the payments are built;
				// its InnerXml is read back when the body is assembled.
				clsXFrag2.InnerXml = sXHead;

				//Payments
				clsXFrag5 = clsXDoc.CreateDocumentFragment();
				sAllPmtInf = "";
				// Each dtData row becomes one PmtInf. iCount numbers the groups from 1 in row
				// order and appears in PmtInfId and InstrId.
				foreach (DataRow dtPlatba in dtData.Rows)
				{
					iCount++;
					sOut = "";
					// DueDate is kept as text; it drives the dtErr filter and, converted, the
					// ReqdExctnDt.
					sFirst = dtPlatba["DueDate"].ToString();
					iNoTrans = 0;
					// DataTable.Select with a DueDate equality filter. iNoTrans restarts at 1 for
					// each group.
					foreach (DataRow dtRow in dtErr.Select("DueDate='" + sFirst + "'"))
					{
						iNoTrans++;
						// Partner master data and bank data are looked up again for every
						// transaction row, even for repeated CardCodes.
						htBPInfo = CALLAZA_m_GetBPInfo(dtRow["CardCode"].ToString());
						htBPBankInfo = CALLAZA_m_GetBPBankInfo(dtRow);

						sXmlPmtInf = "<CdtTrfTxInf>";
						sXmlPmtInf += "<PmtId>";
						// For the third transaction of the second group, InstrId is "IN-<run
						// id>-2-3".
						sX = "IN-" + sEId + "-" + iCount.ToString() + "-" + iNoTrans.ToString();
						sXmlPmtInf += "<InstrId>" + sX + "</InstrId>";
						sX = "";
						// Avizo is used when non-empty, otherwise VarSym. Either is left-padded
						// with zeros to 10 characters and its leftmost 10 are kept: VarSym "1234"
						// gives "/VS0000001234". Avizo is tested without Trim, unlike ConsSym
						// below.
						if (dtRow["Avizo"].ToString() != "")
						{
							sX += "/VS" + dtRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							sX += "/VS" + dtRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						// ConsSym "308" gives "/KS0308", and a value longer than 4 keeps its first
						// 4 characters. A blank ConsSym still writes the bare "/KS" marker, so the
						// id is e.g. "/VS0000001234/KS".
						if (dtRow["ConsSym"].ToString().Trim() != "")
						{
							sX += "/KS" + dtRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
						}
						else
						{
							sX += "/KS";
						}
						sXmlPmtInf += "<EndToEndId>" + sX + "</EndToEndId>";
						sXmlPmtInf += "</PmtId>";
						sXmlPmtInf += "<Amt>";
						sParm01 = dtRow["DocCur"].ToString();
						sXmlPmtInf += "<InstdAmt Ccy=" + sQuot + sParm01 + sQuot + ">";
						// Amount is parsed and written with 2 decimals in the row's own DocCur
						// currency, while the debtor account currency below is fixed.
						sX = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtRow["Amount"].ToString()), 2);
						sXmlPmtInf += sX + "</InstdAmt>";
						sXmlPmtInf += "</Amt>";
						// Charge bearer is mapped per transaction from the row's Charges value by
						// CALLAZA_m_KodPoplatkovIso.
						sParm01 = CALLAZA_m_KodPoplatkovIso(dtRow["Charges"].ToString());
						sXmlPmtInf += "<ChrgBr>" + sParm01 + "</ChrgBr>";
						sXmlPmtInf += "<CdtrAgt>";
						sXmlPmtInf += "<FinInstnId>";
						sParm01 = htBPBankInfo["swift"].ToString();
						sXmlPmtInf += "<BIC>" + sParm01 + "</BIC>";
						sXmlPmtInf += "</FinInstnId>";
						sXmlPmtInf += "</CdtrAgt>";
						sXmlPmtInf += "<Cdtr>";
						// BNBU is compared case-insensitively. "Y" names the creditor with the
						// bank account name; otherwise CardName is used. Both go through the
						// PreXML2 cleaner and are cut to 70 characters.
						if (htBPInfo["BNBU"].ToString().ToUpper() == "Y")
						{
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(htBPBankInfo["acctname"].ToString()).PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim(), "", false);

						}
						else
						{
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(dtRow["CardName"].ToString()).PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim(), "", false);
						}
						sXmlPmtInf += "<Nm>" + sParm01 + "</Nm>";

						// The creditor address style follows the company bank's spec1 flag, not a
						// setting of the partner. "Y" gives StrtNm, TwnNm and Ctry.
						if (htInfo["spec1"].ToString() == "Y")
						{
							sXmlPmtInf += "<PstlAdr>";
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htBPInfo["street"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
							sXmlPmtInf += "<StrtNm>" + sParm01 + "</StrtNm>";
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(htBPInfo["city"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
							sXmlPmtInf += "<TwnNm>" + sParm01 + "</TwnNm>";
							sParm01 = htBPInfo["countrycode"].ToString();
							sXmlPmtInf += "<Ctry>" + sParm01 + "</Ctry>";
							sXmlPmtInf += "</PstlAdr>";
						}
						else
						{
							// The non-spec1 layout writes PstCd and Ctry uncut, and TwnNm and
							// AdrLine cut to 35. These elements are written even when the partner
							// fields are empty.
							sXmlPmtInf += "<PstlAdr>";
							sParm01 = htBPInfo["zipcode"].ToString();
							sXmlPmtInf += "<PstCd>" + sParm01 + "</PstCd>";
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htBPInfo["city"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
							sXmlPmtInf += "<TwnNm>" + sParm01 + "</TwnNm>";
							sParm01 = htBPInfo["countrycode"].ToString();
							sXmlPmtInf += "<Ctry>" + sParm01 + "</Ctry>";
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htBPInfo["street"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
							sXmlPmtInf += "<AdrLine>" + sParm01 + "</AdrLine>";
							sXmlPmtInf += "</PstlAdr>";
						}
						sXmlPmtInf += "</Cdtr>";
						sXmlPmtInf += "<CdtrAcct>";
						sXmlPmtInf += "<Id>";
						// Only spaces are removed from the creditor IBAN; no other reformatting is
						// done.
						sParm01 = (dtRow["IBAN"].ToString()).Replace(" ", "");
						sXmlPmtInf += "<IBAN>" + sParm01 + "</IBAN>";
						sXmlPmtInf += "</Id>";
						sXmlPmtInf += "</CdtrAcct>";
						// Remittance info is added only when the cleaned and recoded Pozn is
						// non-empty.
						sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(dtRow["Pozn"].ToString()), "", false);
						if (sParm01 != "")
						{
							sXmlPmtInf += "<RmtInf>";
							sXmlPmtInf += "<Ustrd>" + sParm01 + "</Ustrd>";
							sXmlPmtInf += "</RmtInf>";
						}

						sXmlPmtInf += "</CdtTrfTxInf>";

						sOut += sXmlPmtInf;
					}

					// HLAVICKA ROW
					sXmlPmtInf = "<PmtInf>";
					// The group header is assembled after its transactions because the collected
					// sOut must be appended at its end, after DbtrAgt.
					sX = "PM-" + sEId + "-" + iCount.ToString();
					sXmlPmtInf += "<PmtInfId>" + sX + "</PmtInfId>";
					sXmlPmtInf += "<PmtMtd>TRF</PmtMtd>";
					sXmlPmtInf += "<BtchBookg>false</BtchBookg>";
					sXmlPmtInf += "<PmtTpInf>";
					sXmlPmtInf += "<InstrPrty>NORM</InstrPrty>";
					sXmlPmtInf += "<SvcLvl>";
					sXmlPmtInf += "<Cd>SEPA</Cd>";
					sXmlPmtInf += "</SvcLvl>";
					// InstP "1" marks the group as instant by adding LclInstrm INST; any other
					// value leaves PmtTpInf with priority and service level only.
					if (dtPlatba["InstP"].ToString() == "1")
					{
						sXmlPmtInf += "<LclInstrm>";
						sXmlPmtInf += "<Cd>INST</Cd>";
						sXmlPmtInf += "</LclInstrm>";
					}
					sXmlPmtInf += "</PmtTpInf>";


					// The DueDate text is converted by CALLAZA_m_DateToSep with "-" as separator
					// for ReqdExctnDt.
					sParm01 = CALLAZA_m_DateToSep(sFirst, "-");
					sXmlPmtInf += "<ReqdExctnDt>" + sParm01 + "</ReqdExctnDt>";

					sXmlPmtInf += "<Dbtr>";
					sXmlPmtInf += "<Nm>" + sName + "</Nm>";
					// With spec1 other than "Y", the debtor address is written only when the
					// cleaned street is non-empty. PstCd is taken from htComp uncut.
					if (htInfo["spec1"].ToString() == "Y")
					{
						sXmlPmtInf += "<PstlAdr>";
						sXmlPmtInf += "<TwnNm>" + sCityCo + "</TwnNm>";
						sXmlPmtInf += "<Ctry>" + sCountry + "</Ctry>";
						sXmlPmtInf += "</PstlAdr>";
					}
					else
					{
						// Zip and town come from the ADM1 address, while the street comes from
						// CALLAZA_m_GetCompanyAddresses.
						if (sStreet != "")
						{
							sXmlPmtInf += "<PstlAdr>";
							sXmlPmtInf += "<PstCd>" + htComp["zipcode"].ToString() + "</PstCd>";
							sXmlPmtInf += "<TwnNm>" + sCityCo + "</TwnNm>";
							sXmlPmtInf += "<Ctry>" + sCountry + "</Ctry>";
							sXmlPmtInf += "<AdrLine>" + sStreet + "</AdrLine>";
							sXmlPmtInf += "</PstlAdr>";
						}
					}
					sXmlPmtInf += "</Dbtr>";

					sXmlPmtInf += "<DbtrAcct>";
					sXmlPmtInf += "<Id>";
					// The company bank IBAN, BIC and bank name come from htInfo, read once for the
					// payment method and reused by every group.
					sParm01 = (htInfo["iban"].ToString()).Replace(" ", "");
					sXmlPmtInf += "<IBAN>" + sParm01 + "</IBAN>";
					sXmlPmtInf += "</Id>";
					//kod meny z konštanty
					sParm01 = "EUR";
					sXmlPmtInf += "<Ccy>" + sParm01 + "</Ccy>";
					sXmlPmtInf += "</DbtrAcct>";
					sXmlPmtInf += "<DbtrAgt>";
					sXmlPmtInf += "<FinInstnId>";
					sParm01 = htInfo["swift"].ToString();
					sXmlPmtInf += "<BIC>" + sParm01 + "</BIC>";
					// The debtor bank name is cleaned, recoded and cut to 70 characters.
					sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htInfo["bankname"].ToString()).PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim(), "", false);
					sXmlPmtInf += "<Nm>" + sParm01 + "</Nm>";
					sXmlPmtInf += "</FinInstnId>";
					sXmlPmtInf += "</DbtrAgt>";
					sXmlPmtInf += sOut;

					sXmlPmtInf += "</PmtInf>";

					sAllPmtInf += sXmlPmtInf;
				}

				// All groups are parsed in one assignment, so an error in any group aborts the
				// whole file.
				clsXFrag5.InnerXml = sAllPmtInf;

				//Stred
				sXmlPmtInf = "<CstmrCdtTrfInitn>";
				// Group header first, then every PmtInf, inside CstmrCdtTrfInitn.
				sXmlPmtInf += clsXFrag2.InnerXml;
				sXmlPmtInf += clsXFrag5.InnerXml;
				sXmlPmtInf += "</CstmrCdtTrfInitn>";

				clsXFrag1.InnerXml = sXmlPmtInf;
				clsXElem.InnerXml = clsXFrag1.InnerXml;
				// XmlTextWriter(string, Encoding) creates the file or overwrites an existing one
				// at this path.
				clsW = new XmlTextWriter(callaza_a_sOutputFile, System.Text.Encoding.UTF8);
				clsW.Formatting = Formatting.Indented;

				// WriteContentTo writes the document's children, including the declaration parsed
				// from the root text, through the indented writer.
				clsXDoc.WriteContentTo(clsW);
				clsW.Flush();
				clsW.Close();
				// Attributes are changed only after Close, so the writer no longer holds the file.
				File.SetAttributes(callaza_a_sOutputFile, FileAttributes.ReadOnly |
														   FileAttributes.Archive);

				bOutput = true;
			}
			catch (Exception callaza_l_excError)
			{
				// A non-null writer means the file may already exist on disk. It is closed and
				// deleted, and the path is re-assigned to the same value. Failures here are
				// swallowed so the original exception message is still shown.
				if (clsW != null)
				{
					try
					{
						clsW.Close();
						File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut +
														callaza_a_sFileName +
														callaza_a_sExt);
					}
					catch
					{
					}
				}
				try
				{
					if (callaza_a_sSeries != "")
					{
						// This statement uses the bare "callaza_parameter" placeholder rather than
						// the "(Series)" form used by the select queries. Errors from the delete
						// are ignored.
						sQ = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter",
																callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand(sQ);
					}
				}
				catch
				{
				}

				// The exception text is shown in the application message box and the method falls
				// through to return false.
				CALLAZA_p_SboApplication.MessageBox(callaza_l_excError.Message, 1, "", "", "");
			}

			finally
			{
				// Runs on the early returns as well as after success or failure.
				CALLAZA_m_ReleaseDataTable(dtErr);
				CALLAZA_m_ReleaseDataTable(dtData);
			}

			return bOutput;

		}

		/// <summary>
		/// Same output as CALLAZA_m_CreateFile_SEPA04 with a different layout: each PmtInf carries
		/// its own NbOfTxs and CtrlSum, ChrgBr is fixed to SLEV at PmtInf level, the header has no
		/// InitgPty Id, the debtor agent has no Nm, and the EndToEndId also carries the /SS part.
		/// </summary>
		public bool CALLAZA_m_CreateFile_SEPACB(string callaza_a_sStrOut,
												string callaza_a_sPathOut,
												string callaza_a_sFileName,
												string callaza_a_sExt,
												int callaza_a_iLength,
												string callaza_a_sPayMethCod,
												bool callaza_a_bGroupPayments,
												string callaza_a_sSeries,
												out string callaza_a_sOutputFile)
		{
			// The flow matches CALLAZA_m_CreateFile_SEPA04 step for step; the comments below cover
			// only where the output differs.
			bool bOutput = false;

			callaza_a_sOutputFile = "";

			XmlTextWriter clsW = null;

			string sQ;
			DataTable dtData = null;
			DataTable dtErr = null;

			int iCount = 0;
			string sFirst = "";
			string sParm01;
			decimal nParm01;
			Hashtable htInfo;
			Hashtable htBPInfo;
			Hashtable htBPBankInfo;
			string sQuot = "\"";
			int iMaxTag = 35;
			int iMaxName = 70;
			string sName;
			string sStreet;
			string sZip;
			string sCity;
			string sCountry;
			Hashtable htComp;
			string sCityCo;
			string sNow;
			string sEId;
			XmlDocument clsXDoc;
			string sX;
			XmlElement clsXElem;
			XmlDocumentFragment clsXFrag1;
			XmlDocumentFragment clsXFrag2;
			XmlDocumentFragment clsXFrag5;
			string sXHead;
			string sXmlPmtInf;
			string sAllPmtInf;
			int iNoTrans;
			// The per-group CtrlSum is read from the dtData row's Amount column, not added up from
			// the transactions, so the query must keep it equal to the group's InstdAmt total.
			decimal nPmtSum;
			string sOut;


			try
			{
				// Same three queries, error protocol and ordering as the other layout: the file
				// number is reserved only after the ERR check passes.
				iCount = 0;
				sX = "";
				sParm01 = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				sParm01 = sParm01.Replace("callaza_parameter(Grouped)", (callaza_a_bGroupPayments == true) ? "1" : "0");
				dtErr = CALLAZA_m_GetDataTable(sParm01);
				sParm01 = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				dtData = CALLAZA_m_GetDataTable(sParm01);
				sParm01 = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				nParm01 = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(sParm01));
				if (dtErr != null)
				{
					if (dtErr.Rows.Count == 1)
					{
						if (dtErr.Columns.Count == 1)
						{
							if (dtErr.Columns[0].ColumnName == "ERR")
							{
								sParm01 = dtErr.Rows[0][0].ToString();
								callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
																							"CALLAZA_SP",
																							sParm01);
								callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", Constants.vbNewLine);
								CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,
																							1,
																							"OK",
																							"",
																							"");
								return bOutput;
							}
						}
					}
				}
				if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut,
												callaza_a_sPathOut,
												callaza_a_sFileName,
												callaza_a_sExt,
												callaza_a_iLength,
												callaza_a_sSeries,
												out callaza_a_sFileName))
				{
					return bOutput;
				}

				// Throws if the generated name is shorter than callaza_a_iLength, which sends the
				// run to the catch path.
				sEId = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
				callaza_a_sOutputFile = callaza_a_sPathOut +
										callaza_a_sFileName +
										callaza_a_sExt;

				//Mám zatí jen informace o moji firmě, jinou nemá zadanou, nebudu odchytávat chyby
				htInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);

				CALLAZA_m_GetAdminInfo("CompanyName", ref sX);
				sName = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sX), "", false);
				sName = sName.PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim();

				//Adresa A8.1
				CALLAZA_m_GetCompanyAddresses(out sStreet, out sZip, out sCity, true);
				sStreet = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sStreet).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
				sZip = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sZip).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);
				CALLAZA_m_GetAdminInfo("Country", ref sX);
				// Here the country is used exactly as read, without recoding.
				sCountry = sX;

				// Adresa A9 - POZOR DEFFICIT IN ERRORS
				htComp = CALLAZA_m_CompanyAddresseADM1(); // vrati zipcode, state, street, city, country
				sCityCo = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(htComp["city"].ToString()).PadRight(iMaxTag, ' ')
								.Substring(0, iMaxTag)
								.Trim(), "", false);


				sNow = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				sEId = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + sEId;

				//Create the xml document, make it indented.
				clsXDoc = new XmlDocument();
				sXmlPmtInf = "<?xml version='1.0' encoding='UTF-8'?>";
				sXmlPmtInf += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>";
				sXmlPmtInf += "</Document>";

				clsXDoc.LoadXml(sXmlPmtInf);
				clsXElem = clsXDoc.DocumentElement;
				clsXFrag1 = clsXDoc.CreateDocumentFragment(); //End
				clsXFrag2 = clsXDoc.CreateDocumentFragment(); //Head

				//Hlava/Head
				sXHead = "<GrpHdr>";
				sX = "MS-" + sEId;
				sXHead += "<MsgId>" + sX + "-" + _sAddonVersionNum + "N</MsgId>";
				sXHead += "<CreDtTm>" + sNow + "</CreDtTm>";
				// The header NbOfTxs still counts all dtErr rows, while each PmtInf also carries
				// its own count below.
				sX = dtErr.Rows.Count.ToString();
				sXHead += "<NbOfTxs>" + sX + "</NbOfTxs>";
				sX = CALLAZA_m_TransformNumberToString(nParm01, 2);
				sXHead += "<CtrlSum>" + sX + "</CtrlSum>";
				sXHead += "<InitgPty>";
				sXHead += "<Nm>" + sName + "</Nm>";
				if (htInfo["spec1"].ToString() == "Y")
				{
					sXHead += "<PstlAdr>";
					sXHead += "<TwnNm>" + sCityCo + "</TwnNm>";
					sXHead += "<Ctry>" + sCountry + "</Ctry>";
					sXHead += "</PstlAdr>";
				}
				else
				{  // Ak je cokolvek vyplnene
					if (sStreet + sZip + sCity != "")
					{
						sXHead += "<PstlAdr>";
						sXHead += "<Ctry>" + sCountry + "</Ctry>";
						if (sStreet != "")
						{
							sXHead += "<AdrLine>" + sStreet + "</AdrLine>";
						}
						if (sZip != "")
						{
							sXHead += "<AdrLine>" + sZip + "</AdrLine>";
						}
						sXHead += "</PstlAdr>";
					}
				}
				// InitgPty ends after the name and optional address; no Id block is written in
				// this layout.
				sXHead += "</InitgPty>";
				sXHead += "</GrpHdr>";
				clsXFrag2.InnerXml = sXHead;

				//Payments
				clsXFrag5 = clsXDoc.CreateDocumentFragment();
				sAllPmtInf = "";
				foreach (DataRow dtPlatba in dtData.Rows)
				{
					iCount++;
					sOut = "";
					sFirst = dtPlatba["DueDate"].ToString();
					nPmtSum = CALLAZA_m_ParseDecimal(dtPlatba["Amount"].ToString());
					iNoTrans = 0;
					// The matches are kept in aFnd1 so their Length can be reused as the group's
					// NbOfTxs after the loop.
					DataRow[] aFnd1 = dtErr.Select("DueDate='" + sFirst + "'");
					foreach (DataRow dtRow in aFnd1)
					{
						iNoTrans++;
						htBPInfo = CALLAZA_m_GetBPInfo(dtRow["CardCode"].ToString());
						htBPBankInfo = CALLAZA_m_GetBPBankInfo(dtRow);

						sXmlPmtInf = "<CdtTrfTxInf>";
						sXmlPmtInf += "<PmtId>";
						sX = "IN-" + sEId + "-" + iCount.ToString() + "-" + iNoTrans.ToString();
						sXmlPmtInf += "<InstrId>" + sX + "</InstrId>";
						sX = "";
						if (dtRow["Avizo"].ToString() != "")
						{
							sX += "/VS" + dtRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							sX += "/VS" + dtRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						// SpecSym is padded to 10 like VarSym, and a blank value writes the bare
						// "/SS". The order is VS, SS, KS, for example
						// "/VS0000001234/SS0000000055/KS0308" or "/VS0000001234/SS/KS".
						if (dtRow["SpecSym"].ToString().Trim() != "")
						{
							sX += "/SS" + dtRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							sX += "/SS";
						}
						if (dtRow["ConsSym"].ToString().Trim() != "")
						{
							sX += "/KS" + dtRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
						}
						else
						{
							sX += "/KS";
						}
						sXmlPmtInf += "<EndToEndId>" + sX + "</EndToEndId>";
						sXmlPmtInf += "</PmtId>";
						sXmlPmtInf += "<Amt>";
						sParm01 = dtRow["DocCur"].ToString();
						sXmlPmtInf += "<InstdAmt Ccy=" + sQuot + sParm01 + sQuot + ">";
						sX = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtRow["Amount"].ToString()), 2);
						sXmlPmtInf += sX + "</InstdAmt>";
						sXmlPmtInf += "</Amt>";
						// Unlike the other layout, no per-transaction ChrgBr is written; the group
						// carries SLEV instead.
						sXmlPmtInf += "<CdtrAgt>";
						sXmlPmtInf += "<FinInstnId>";
						sParm01 = htBPBankInfo["swift"].ToString();
						sXmlPmtInf += "<BIC>" + sParm01 + "</BIC>";
						sXmlPmtInf += "</FinInstnId>";
						sXmlPmtInf += "</CdtrAgt>";
						sXmlPmtInf += "<Cdtr>";
						if (htBPInfo["BNBU"].ToString().ToUpper() == "Y")
						{
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(htBPBankInfo["acctname"].ToString()).PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim(), "", false);
						}
						else
						{
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(dtRow["CardName"].ToString()).PadRight(iMaxName, ' ')
								.Substring(0, iMaxName)
								.Trim(), "", false);
						}
						sXmlPmtInf += "<Nm>" + sParm01 + "</Nm>";

						// Here the creditor address appears only with spec1 "Y", as town and
						// country. Otherwise Cdtr holds just Nm.
						if (htInfo["spec1"].ToString() == "Y")
						{
							sXmlPmtInf += "<PstlAdr>";
							sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(htBPInfo["city"].ToString()).PadRight(iMaxTag, ' ')
							.Substring(0, iMaxTag)
							.Trim(), "", false);
							sXmlPmtInf += "<TwnNm>" + sParm01 + "</TwnNm>";
							sParm01 = htBPInfo["countrycode"].ToString();
							sXmlPmtInf += "<Ctry>" + sParm01 + "</Ctry>";
							sXmlPmtInf += "</PstlAdr>";
						}
						sXmlPmtInf += "</Cdtr>";
						sXmlPmtInf += "<CdtrAcct>";
						sXmlPmtInf += "<Id>";
						sParm01 = (dtRow["IBAN"].ToString()).Replace(" ", "");
						sXmlPmtInf += "<IBAN>" + sParm01 + "</IBAN>";
						sXmlPmtInf += "</Id>";
						sXmlPmtInf += "</CdtrAcct>";
						sParm01 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(dtRow["Pozn"].ToString()), "", false);
						if (sParm01 != "")
						{
							sXmlPmtInf += "<RmtInf>";
							sXmlPmtInf += "<Ustrd>" + sParm01 + "</Ustrd>";
							sXmlPmtInf += "</RmtInf>";
						}

						sXmlPmtInf += "</CdtTrfTxInf>";
						sOut += sXmlPmtInf;
					}
					// HLAVICKA ROW
					sXmlPmtInf = "<PmtInf>";
					// PmtInfId is "PM-", the run identifier and the 1-based group number, e.g.
					// "PM-<run id>-2".
					sX = "PM-" + sEId + "-" + iCount.ToString();
					sXmlPmtInf += "<PmtInfId>" + sX + "</PmtInfId>";
					sXmlPmtInf += "<PmtMtd>TRF</PmtMtd>";
					sXmlPmtInf += "<BtchBookg>false</BtchBookg>";
					// Group NbOfTxs and CtrlSum are placed after BtchBookg and before PmtTpInf.
					iNoTrans = aFnd1.Length;
					sX = iNoTrans.ToString();
					sXmlPmtInf += "<NbOfTxs>" + sX + "</NbOfTxs>";
					sX = CALLAZA_m_TransformNumberToString(nPmtSum, 2);
					sXmlPmtInf += "<CtrlSum>" + sX + "</CtrlSum>";


					// PmtTpInf has no InstrPrty in this layout, only the SEPA service level and
					// the optional INST local instrument.
					sXmlPmtInf += "<PmtTpInf>";
					sXmlPmtInf += "<SvcLvl>";
					sXmlPmtInf += "<Cd>SEPA</Cd>";
					sXmlPmtInf += "</SvcLvl>";
					if (dtPlatba["InstP"].ToString() == "1")
					{
						sXmlPmtInf += "<LclInstrm>";
						sXmlPmtInf += "<Cd>INST</Cd>";
						sXmlPmtInf += "</LclInstrm>";
					}
					sXmlPmtInf += "</PmtTpInf>";


					sParm01 = CALLAZA_m_DateToSep(sFirst, "-");
					sXmlPmtInf += "<ReqdExctnDt>" + sParm01 + "</ReqdExctnDt>";

					sXmlPmtInf += "<Dbtr>";
					sXmlPmtInf += "<Nm>" + sName + "</Nm>";
					// The debtor address ignores spec1. It gives country plus street and zip as
					// AdrLine lines whenever street, zip or city is non-empty.
					if (sStreet + sZip + sCity != "")
					{
						sXmlPmtInf += "<PstlAdr>";
						sXmlPmtInf += "<Ctry>" + sCountry + "</Ctry>";
						if (sStreet != "")
						{
							sXmlPmtInf += "<AdrLine>" + sStreet + "</AdrLine>";
						}
						if (sZip != "")
						{
							sXmlPmtInf += "<AdrLine>" + sZip + "</AdrLine>";
						}
						sXmlPmtInf += "</PstlAdr>";
					}

					sXmlPmtInf += "</Dbtr>";

					sXmlPmtInf += "<DbtrAcct>";
					sXmlPmtInf += "<Id>";
					sParm01 = (htInfo["iban"].ToString()).Replace(" ", "");
					sXmlPmtInf += "<IBAN>" + sParm01 + "</IBAN>";
					sXmlPmtInf += "</Id>";
					sParm01 = "EUR";
					sXmlPmtInf += "<Ccy>" + sParm01 + "</Ccy>";
					sXmlPmtInf += "</DbtrAcct>";
					sXmlPmtInf += "<DbtrAgt>";
					sXmlPmtInf += "<FinInstnId>";
					sParm01 = htInfo["swift"].ToString();
					sXmlPmtInf += "<BIC>" + sParm01 + "</BIC>";
					sXmlPmtInf += "</FinInstnId>";
					sXmlPmtInf += "</DbtrAgt>";
					// A fixed SLEV charge bearer sits after DbtrAgt and before the transactions,
					// so it applies to the whole group.
					sParm01 = "SLEV";
					sXmlPmtInf += "<ChrgBr>" + sParm01 + "</ChrgBr>";

					sXmlPmtInf += sOut;
					sXmlPmtInf += "</PmtInf>";
					sAllPmtInf += sXmlPmtInf;
				}

				clsXFrag5.InnerXml = sAllPmtInf;

				//Stred
				sXmlPmtInf = "<CstmrCdtTrfInitn>";
				sXmlPmtInf += clsXFrag2.InnerXml;
				sXmlPmtInf += clsXFrag5.InnerXml;
				sXmlPmtInf += "</CstmrCdtTrfInitn>";

				clsXFrag1.InnerXml = sXmlPmtInf;
				clsXElem.InnerXml = clsXFrag1.InnerXml;
				// Writing and read-only marking work exactly as in CALLAZA_m_CreateFile_SEPA04.
				clsW = new XmlTextWriter(callaza_a_sOutputFile, System.Text.Encoding.UTF8);
				clsW.Formatting = Formatting.Indented;

				clsXDoc.WriteContentTo(clsW);
				clsW.Flush();
				clsW.Close();
				File.SetAttributes(callaza_a_sOutputFile, FileAttributes.ReadOnly |
														   FileAttributes.Archive);

				bOutput = true;
			}
			catch (Exception callaza_l_excError)
			{
				// Cleanup on failure mirrors the other layout: it closes and deletes the file if
				// the writer was opened, then deletes the series rows and shows the error.
				if (clsW != null)
				{
					try
					{
						clsW.Close();
						File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut +
														callaza_a_sFileName +
														callaza_a_sExt);
					}
					catch
					{
					}
				}
				try
				{
					if (callaza_a_sSeries != "")
					{
						sQ = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter",
																callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand(sQ);
					}
				}
				catch
				{
				}

				CALLAZA_p_SboApplication.MessageBox(callaza_l_excError.Message, 1, "", "", "");
			}

			finally
			{
				CALLAZA_m_ReleaseDataTable(dtErr);
				CALLAZA_m_ReleaseDataTable(dtData);
			}

			return bOutput;

		}
	}
}
