/*
 * Writes bank payment files for one payment series. CALLAZA_m_CreateFile_BofA_01 builds a
 * pain.001.001.03 credit-transfer XML with one payment block per due date, and
 * CALLAZA_m_CreateFile_PP01_T writes one semicolon-separated line per payment. Both fill SQL
 * templates with the series and treat a one-row result whose only column is ERR as an error code.
 * Both take the file name from CALLAZA_m_GetNextFileNameDB, write the file and mark it read-only.
 * After an exception they delete the partial file and run the delete statement for the series. The
 * other methods are date, bank-code, file-name and text helpers and a choose-from-list setup.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using SAPbouiCOM;
using SAPbobsCOM;
using System.Data;
using DataTable = System.Data.DataTable; // SAPbouiCOM has a DataTable too

using CALLAZA.Base;
using CALLAZA.Base.Bussiness;
using CALLAZA.Base.StoredProcs;
using Company = CALLAZA.Base.Company;
using MsgBox = CALLAZA.Base.MsgBox;
using System.Xml;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// CALLAZA_Business class contains Business methods
	/// </summary>
	public partial class CALLAZA_Bussiness:CALLAZA.Base.Bussiness.CALLAZA_Bussiness
	{
		#region PUBLIC METHODS

		/// <summary>
		/// Returns true only after the file is written; callaza_a_sOutputFile then holds its full
		/// path. callaza_a_sFileName is a template whose last callaza_a_iLength characters are
		/// replaced by the next file number, and the parameter is overwritten with the numbered
		/// name.
		/// </summary>
		public bool CALLAZA_m_CreateFile_BofA_01(string callaza_a_sStrOut,string callaza_a_sPathOut,
		  string callaza_a_sFileName,string callaza_a_sExt,int callaza_a_iLength,
		  string callaza_a_sPayMethCod,bool callaza_a_bGroupPayments,
		  string callaza_a_sSeries,out string callaza_a_sOutputFile)
		{			
			bool callaza_l_bRetVal = false;
			callaza_a_sOutputFile = "";

			System.Xml.XmlTextWriter callaza_l_XMLwriter = null;

			string callaza_l_sSelect;

			DataTable callaza_l_oTable = null;
			DataTable callaza_l_oTable2 = null;

			try
			{
				int callaza_l_iCntr = 0;

				string callaza_l_sTmp;
				string callaza_l_sErrHa;

				string callaza_l_sCFDKELARClientID = "";

				decimal callaza_l_dCtrlSum;


				// The placeholders are replaced as plain text, so the series goes into the SQL
				// exactly as given. Grouped becomes 1 or 0 from the flag.
				callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)",
				  callaza_a_sSeries);
				callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)",
					(callaza_a_bGroupPayments == true ? "1" : "0"));
				callaza_l_oTable = CALLAZA_m_GetDataTable(callaza_l_sSelect);


				// The second query gives the due dates. Each of its rows becomes one PmtInf block,
				// filled with the rows of the first table that have the same DueDate.
				callaza_l_sSelect = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)",
				  callaza_a_sSeries);
				callaza_l_oTable2 = CALLAZA_m_GetDataTable(callaza_l_sSelect);


				callaza_l_sSelect = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)",callaza_a_sSeries);

				// The control sum is the first value of a third query, not a sum of the rows
				// written below.
				callaza_l_dCtrlSum = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSelect));


				// The stored procedure reports an error as one row with one column named ERR. Its
				// value is a message key looked up under CALLAZA_SP, and %par1% in the text
				// becomes a line break.
				if((callaza_l_oTable!=null) && (callaza_l_oTable.Rows.Count == 1) &&
				   (callaza_l_oTable.Columns.Count == 1) &&
				   (callaza_l_oTable.Columns[0].ColumnName == "ERR"))
				{
					callaza_l_sErrHa = callaza_l_oTable.Rows[0][0].ToString();

					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,"CALLAZA_SP",
						callaza_l_sErrHa);

					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%","\r\n");

					CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"OK","","");
					// Returns here and after a failed file-number call leave through no catch, so
					// no delete statement runs. The finally block still releases both tables.
					return callaza_l_bRetVal;
				}

				//get other data
				if(!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut,callaza_a_sPathOut,callaza_a_sFileName,
				  callaza_a_sExt,callaza_a_iLength,callaza_a_sSeries,out callaza_a_sFileName))
					return callaza_l_bRetVal;

				// The client ID is the numbered tail of the name. With length 6 and the name
				// BA000123 it is 000123.
				callaza_l_sCFDKELARClientID = callaza_a_sFileName.Substring(callaza_a_sFileName.Length-
				  callaza_a_iLength);

				// The path is used as a plain prefix, so callaza_a_sPathOut must end with a
				// directory separator.
				callaza_a_sOutputFile = callaza_a_sPathOut+callaza_a_sFileName+callaza_a_sExt;


				Hashtable callaza_l_oHashtable;
				Hashtable callaza_l_oHashtableBP;
				Hashtable callaza_l_oHashtableBA;

				// The company bank record for the payment method supplies spec1, iban,
				// bankcurrcod, swift and bankname below.
				callaza_l_oHashtable = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod,false);

				string callaza_l_sNumDelim = "\"";
				// The limits are 35 characters for address fields and 70 for names; every cut
				// below pads to the limit before Substring so that short values do not throw.
				int callaza_l_iLenAddr = 35;
				int callaza_l_iLenName = 70;

				string callaza_l_sAdminName="";
				string callaza_l_sAdminAddress;
				string callaza_l_sAdminAddress2;
				string callaza_l_sAdminAddress3;
				string callaza_l_sAdminCountry;
				string callaza_l_sAdminCity;
				string callaza_l_sAdminTmp = "";
				string callaza_l_sMsgDt;
				string callaza_l_sMsgStamp;

				Hashtable callaza_l_oHashAdminAddrInfo;


				CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sAdminTmp);
				// The name is cleaned of XML characters and passed through
				// CALLAZA_m_PrekodujRetazec before it is cut to 70 and trimmed. For example, "Abc"
				// is padded to 70 characters, cut to 70 and trimmed back to "Abc".
				callaza_l_sAdminName = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(
				  callaza_l_sAdminTmp),"",false);
				callaza_l_sAdminName = callaza_l_sAdminName.PadRight(callaza_l_iLenName,' ');
				callaza_l_sAdminName = callaza_l_sAdminName.Substring(0,callaza_l_iLenName).Trim();

				CALLAZA_m_GetCompanyAddresses(out callaza_l_sAdminAddress,
					out callaza_l_sAdminAddress2,out callaza_l_sAdminAddress3,true);
				// For address lines the order differs from the name: they are cleaned and cut
				// first, and CALLAZA_m_PrekodujRetazec runs on the cut text.
				callaza_l_sAdminAddress = CALLAZA_m_PrekodujRetazec(
					CALLAZA_m_OcistiRetazecPreXML(callaza_l_sAdminAddress).PadRight(callaza_l_iLenAddr,' ').
					Substring(0,callaza_l_iLenAddr).Trim(),"",false);
				callaza_l_sAdminAddress2 = CALLAZA_m_PrekodujRetazec(
					CALLAZA_m_OcistiRetazecPreXML(callaza_l_sAdminAddress2).PadRight(callaza_l_iLenAddr,' ').
					Substring(0,callaza_l_iLenAddr).Trim(),"",false);

				// callaza_l_sAdminTmp is reused as the ref buffer. The country is written as
				// returned, without cleaning or cutting.
				CALLAZA_m_GetAdminInfo("Country", ref callaza_l_sAdminTmp);
				callaza_l_sAdminCountry = callaza_l_sAdminTmp;

				// This hash supplies the city here and the zipcode for the debtor address in each
				// payment block.
				callaza_l_oHashAdminAddrInfo  = CALLAZA_m_CompanyAddresseADM1();
				callaza_l_sAdminCity = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(
					callaza_l_oHashAdminAddrInfo["city"].ToString()).PadRight(callaza_l_iLenAddr,' ').
					Substring(0,callaza_l_iLenAddr).Trim(),"",false);

				// Both stamps come from separate DateTime.Now reads. The stamp has the form
				// yyyyMMdd-HHmmss-<client ID> and is the common part of every MsgId, PmtInfId and
				// InstrId.
				callaza_l_sMsgDt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				callaza_l_sMsgStamp = DateTime.Now.ToString("yyyyMMdd-HHmmss")+"-"+callaza_l_sCFDKELARClientID;

				System.Xml.XmlDocument callaza_l_XMLdoc = new System.Xml.XmlDocument();

				// The skeleton declares the pain.001.001.03 namespace on Document; its content is
				// filled in later through InnerXml.
				callaza_l_sSelect = "<?xml version='1.0' encoding='UTF-8'?>";
				callaza_l_sSelect = callaza_l_sSelect
				+"<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" " +
				"xsi:schemaLocation=\"urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd\">";
				callaza_l_sSelect = callaza_l_sSelect+"</Document>";
				callaza_l_XMLdoc.LoadXml(callaza_l_sSelect);


				System.Xml.XmlElement callaza_l_rootNode = callaza_l_XMLdoc.DocumentElement;
				// Each fragment parses the string assigned to its InnerXml. Malformed markup
				// throws there and ends in the catch block.
				System.Xml.XmlDocumentFragment callaza_l_xfrag = callaza_l_XMLdoc.CreateDocumentFragment();

				System.Xml.XmlDocumentFragment callaza_l_xfrag1 = callaza_l_XMLdoc.CreateDocumentFragment();
				System.Xml.XmlDocumentFragment callaza_l_xfrag2 = callaza_l_XMLdoc.CreateDocumentFragment();

				// MsgId is "MS-" + stamp + "-" + _sAddonVersionNum + "N".
				callaza_l_sSelect = "<GrpHdr>";
				callaza_l_sTmp = "MS-" + callaza_l_sMsgStamp;
				callaza_l_sSelect = callaza_l_sSelect+"<MsgId>"+callaza_l_sTmp+"-"+ _sAddonVersionNum + "N" + "</MsgId>";
				callaza_l_sSelect = callaza_l_sSelect+"<CreDtTm>"+callaza_l_sMsgDt+"</CreDtTm>";
				// NbOfTxs counts every row of the first table, while only rows whose DueDate
				// matches a row of the second table become transactions.
				callaza_l_sTmp = callaza_l_oTable.Rows.Count.ToString();
				callaza_l_sSelect = callaza_l_sSelect+"<NbOfTxs>"+callaza_l_sTmp+"</NbOfTxs>";
				callaza_l_sTmp = CALLAZA_m_TransformNumberToString(callaza_l_dCtrlSum, 2);
				callaza_l_sSelect = callaza_l_sSelect+"<CtrlSum>"+callaza_l_sTmp+"</CtrlSum>";

				callaza_l_sSelect = callaza_l_sSelect+"<InitgPty>";
				callaza_l_sSelect = callaza_l_sSelect+"<Nm>"+callaza_l_sAdminName+ "</Nm>";

				// With spec1 = Y, the initiating party gets town, country and the non-empty
				// address lines. Otherwise it gets a postal address only when one of the three
				// lines is non-empty, and then without the town. The third line only enters that
				// test and is never written.
				if(callaza_l_oHashtable["spec1"].ToString() == "Y")
				{
					callaza_l_sSelect = callaza_l_sSelect+"<PstlAdr>";
					callaza_l_sSelect = callaza_l_sSelect+"<TwnNm>"+callaza_l_sAdminCity+ "</TwnNm>";
					callaza_l_sSelect = callaza_l_sSelect+"<Ctry>"+callaza_l_sAdminCountry+ "</Ctry>";
					if(callaza_l_sAdminAddress!="")
						callaza_l_sSelect = callaza_l_sSelect+"<AdrLine>"+callaza_l_sAdminAddress+ "</AdrLine>";
					if(callaza_l_sAdminAddress2!="")
						callaza_l_sSelect = callaza_l_sSelect+"<AdrLine>"+callaza_l_sAdminAddress2+ "</AdrLine>";
					callaza_l_sSelect = callaza_l_sSelect+"</PstlAdr>";
				}
					else if((callaza_l_sAdminAddress+callaza_l_sAdminAddress2+callaza_l_sAdminAddress3)!="")
					{
						callaza_l_sSelect=callaza_l_sSelect+"<PstlAdr>";
						callaza_l_sSelect=callaza_l_sSelect+"<Ctry>"+callaza_l_sAdminCountry+ "</Ctry>";

						if(callaza_l_sAdminAddress!="")
							callaza_l_sSelect = callaza_l_sSelect+"<AdrLine>"+callaza_l_sAdminAddress+ "</AdrLine>";
						if(callaza_l_sAdminAddress2!="")
							callaza_l_sSelect = callaza_l_sSelect+"<AdrLine>"+callaza_l_sAdminAddress2+ "</AdrLine>";

						callaza_l_sSelect = callaza_l_sSelect+"</PstlAdr>";

					}

					callaza_l_sSelect = callaza_l_sSelect + "<Id>";
					callaza_l_sSelect = callaza_l_sSelect + "<OrgId>";
					callaza_l_sSelect = callaza_l_sSelect + "<Othr>";
					callaza_l_sTmp = "YOUR_ORG_ID";
					callaza_l_sSelect = callaza_l_sSelect + "<Id>";
					callaza_l_sSelect = callaza_l_sSelect + callaza_l_sTmp;
					callaza_l_sSelect = callaza_l_sSelect + "</Id>";
					callaza_l_sSelect = callaza_l_sSelect + "</Othr>";
					callaza_l_sSelect = callaza_l_sSelect + "</OrgId>";
					callaza_l_sSelect = callaza_l_sSelect + "</Id>";

					callaza_l_sSelect = callaza_l_sSelect+"</InitgPty>";
					callaza_l_sSelect = callaza_l_sSelect+"</GrpHdr>";

					// The finished header is parsed into its own fragment, so it is checked before
					// any payment block is built.
					callaza_l_xfrag1.InnerXml = callaza_l_sSelect;

					string callaza_l_sTmp30;
					string callaza_l_sCurDueDate;
					int callaza_l_iDueDateCnter;
					string callaza_l_sAmountSum = "";

					// callaza_l_iCntr numbers the blocks 1, 2, … in the order of the second table.
					// callaza_l_sTmp30 collects the block's transactions, which are built before
					// the block header.
					foreach(DataRow callaza_l_Row2 in callaza_l_oTable2.Rows)
					{
						//Process by Due date
						callaza_l_iCntr++;
						callaza_l_sTmp30 = "";

						callaza_l_sCurDueDate = callaza_l_Row2["DueDate"].ToString();

						callaza_l_iDueDateCnter = 0;

						DataRow[] foundRows;
						// The filter compares the DueDate text of the second table with the
						// DueDate column of the first, so both queries must return the date in the
						// same form. A block with no match gets no transactions.
						foundRows = callaza_l_oTable.Select("DueDate='"+callaza_l_sCurDueDate+"'");
						foreach(DataRow row in foundRows)
						{
							callaza_l_iDueDateCnter++;
							//get BP info
							callaza_l_oHashtableBP = CALLAZA_m_GetBPInfo(row["CardCode"].ToString());
							callaza_l_oHashtableBA = CALLAZA_m_GetBPBankInfo(row);

							callaza_l_sSelect = "<CdtTrfTxInf>";
							callaza_l_sSelect = callaza_l_sSelect+"<PmtId>";

							// The third transaction of the second block gets "IN-" + stamp +
							// "-2-3".
							callaza_l_sTmp = "IN-"+callaza_l_sMsgStamp+"-"+callaza_l_iCntr.ToString()+"-"+
							  callaza_l_iDueDateCnter.ToString();
							callaza_l_sSelect = callaza_l_sSelect+"<InstrId>"+callaza_l_sTmp+"</InstrId>";

							callaza_l_sTmp = "";

							// Avizo, or VarSym when Avizo is empty, is padded to 10 with zeros and
							// cut to its first 10 characters. For example, 12345 becomes
							// /VS0000012345.
							if(row["Avizo"].ToString()!="")
								callaza_l_sTmp = callaza_l_sTmp+"/VS"+row["Avizo"].ToString().PadLeft(10,'0').
								  Substring(0,10);
							else
								callaza_l_sTmp = callaza_l_sTmp+"/VS"+row["VarSym"].ToString().PadLeft(10,'0').
								  Substring(0,10);

							// Unlike Avizo, ConsSym is tested after Trim. For example, 308 becomes
							// /KS0308, and an empty symbol leaves /KS alone.
							if(row["ConsSym"].ToString().Trim()!="")
								callaza_l_sTmp = callaza_l_sTmp+"/KS"+row["ConsSym"].ToString().PadLeft(4,'0').
								  Substring(0,4);
							else
								callaza_l_sTmp = callaza_l_sTmp+"/KS";

							callaza_l_sSelect = callaza_l_sSelect+"<EndToEndId>"+callaza_l_sTmp+"</EndToEndId>";
							callaza_l_sSelect = callaza_l_sSelect+"</PmtId>";
							callaza_l_sSelect = callaza_l_sSelect+"<Amt>";

							callaza_l_sTmp = row["DocCur"].ToString();
							// callaza_l_sNumDelim supplies the quotes around the Ccy attribute
							// value.
							callaza_l_sSelect = callaza_l_sSelect+"<InstdAmt Ccy="+callaza_l_sNumDelim+callaza_l_sTmp+callaza_l_sNumDelim+">";

							callaza_l_sTmp = CALLAZA_m_TransformNumberToString(
							  CALLAZA_m_ParseDecimal(row["Amount"].ToString()),2);

							callaza_l_sSelect = callaza_l_sSelect+callaza_l_sTmp+"</InstdAmt>";

							callaza_l_sSelect = callaza_l_sSelect+"</Amt>";

							callaza_l_sTmp = CALLAZA_m_KodPoplatkovIso(row["Charges"].ToString());
							callaza_l_sSelect = callaza_l_sSelect+"<ChrgBr>"+callaza_l_sTmp+"</ChrgBr>";

							callaza_l_sSelect = callaza_l_sSelect+"<CdtrAgt>";

							callaza_l_sSelect = callaza_l_sSelect+"<FinInstnId>";
							callaza_l_sTmp = callaza_l_oHashtableBA["swift"].ToString();

							// A USD payment to a bank with country code US puts the swift value
							// into ClrSysMmbId/MmbId and adds the bank name and country. Every
							// other payment puts it into BIC.
							if(row["DocCur"].ToString() == "USD" && callaza_l_oHashtableBA["countrycode"].ToString() == "US")
							{
								callaza_l_sSelect = callaza_l_sSelect+"<ClrSysMmbId>";
								callaza_l_sSelect = callaza_l_sSelect+"<MmbId>"+callaza_l_sTmp+"</MmbId>";
								callaza_l_sSelect = callaza_l_sSelect+"</ClrSysMmbId>";

								callaza_l_sTmp = callaza_l_oHashtableBA["name"].ToString();
								callaza_l_sSelect = callaza_l_sSelect+"<Nm>"+callaza_l_sTmp+"</Nm>";

								callaza_l_sSelect = callaza_l_sSelect+"<PstlAdr>";
								callaza_l_sTmp = callaza_l_oHashtableBA["countrycode"].ToString();
								callaza_l_sSelect = callaza_l_sSelect+"<Ctry>"+callaza_l_sTmp+"</Ctry>";
								callaza_l_sSelect = callaza_l_sSelect+"</PstlAdr>";
							}
							else
								callaza_l_sSelect = callaza_l_sSelect+"<BIC>"+callaza_l_sTmp+"</BIC>";

							callaza_l_sSelect = callaza_l_sSelect+"</FinInstnId>";

							callaza_l_sSelect = callaza_l_sSelect+"</CdtrAgt>";

							callaza_l_sSelect = callaza_l_sSelect+"<Cdtr>";

							// With BNBU = Y the creditor name comes from the bank account name;
							// otherwise it comes from the row's CardName. Either way it is cut to
							// 70 characters.
							if(callaza_l_oHashtableBP["BNBU"].ToString().ToUpper() == "Y")
							{
								callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(
								  callaza_l_oHashtableBA["acctname"].ToString()).
								  PadRight(callaza_l_iLenName,' ').Substring(0,callaza_l_iLenName).Trim(),"",false);
							}
							else
							{
								callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(
								  row["CardName"].ToString()).PadRight(callaza_l_iLenName,' ').
								  Substring(0,callaza_l_iLenName).Trim(),"",false);
							}

							callaza_l_sSelect = callaza_l_sSelect+"<Nm>" + callaza_l_sTmp + "</Nm>";

							callaza_l_sSelect = callaza_l_sSelect+"<PstlAdr>";

							// The zipcode and country code are written as stored. City and street
							// are cleaned and cut to 35 characters.
							callaza_l_sTmp = callaza_l_oHashtableBP["zipcode"].ToString();
							callaza_l_sSelect = callaza_l_sSelect+"<PstCd>" + callaza_l_sTmp + "</PstCd>";

							callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(
							  callaza_l_oHashtableBP["city"].ToString()).PadRight(callaza_l_iLenAddr,' ').
							  Substring(0,callaza_l_iLenAddr).Trim(),"",false);

							callaza_l_sSelect = callaza_l_sSelect+"<TwnNm>" + callaza_l_sTmp + "</TwnNm>";

							callaza_l_sTmp = callaza_l_oHashtableBP["countrycode"].ToString();
							callaza_l_sSelect = callaza_l_sSelect+"<Ctry>" + callaza_l_sTmp + "</Ctry>";

							callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(
							  callaza_l_oHashtableBP["street"].ToString()).
							  PadRight(callaza_l_iLenAddr,' ').Substring(0,callaza_l_iLenAddr).Trim(),"",false);

							callaza_l_sSelect = callaza_l_sSelect+"<AdrLine>" + callaza_l_sTmp + "</AdrLine>";

							callaza_l_sSelect = callaza_l_sSelect+"</PstlAdr>";
							callaza_l_sSelect = callaza_l_sSelect+"</Cdtr>";

							callaza_l_sSelect = callaza_l_sSelect+"<CdtrAcct>";

							callaza_l_sSelect = callaza_l_sSelect+"<Id>";
							callaza_l_sTmp = row["IBAN"].ToString().Replace(" ","");
							// After spaces are removed, a value of at least 15 characters that
							// starts with two letters is written as IBAN. Anything else, such as
							// 123456/0200, goes into Othr/Id.
							if (callaza_l_sTmp.Length >= 15 &&
							    char.IsLetter(callaza_l_sTmp, 0) &&
							    char.IsLetter(callaza_l_sTmp, 1))
							{
								callaza_l_sSelect = callaza_l_sSelect+"<IBAN>"+callaza_l_sTmp+"</IBAN>";
							}
							else
							{
								callaza_l_sSelect = callaza_l_sSelect+"<Othr>";
								callaza_l_sSelect = callaza_l_sSelect+"<Id>"+callaza_l_sTmp+"</Id>";
								callaza_l_sSelect = callaza_l_sSelect+"</Othr>";
							}
							callaza_l_sSelect = callaza_l_sSelect+"</Id>";

							callaza_l_sSelect = callaza_l_sSelect+"</CdtrAcct>";


							callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(row["Pozn"].ToString())
							  ,"",false);

							// The check is made after cleaning. Cleaning turns characters into
							// spaces without trimming, so a note of only such characters still
							// gives a RmtInf.
							if(callaza_l_sTmp!="")
							{
								callaza_l_sSelect = callaza_l_sSelect+"<RmtInf>";
								callaza_l_sSelect = callaza_l_sSelect+"<Ustrd>"+callaza_l_sTmp+"</Ustrd>";
								callaza_l_sSelect = callaza_l_sSelect+"</RmtInf>";
							}

							callaza_l_sSelect = callaza_l_sSelect+"</CdtTrfTxInf>";
							callaza_l_sTmp30 = callaza_l_sTmp30 + callaza_l_sSelect;
						}

						// The block header is written after its transactions are collected, and
						// the transactions are appended at the end of the header.
						callaza_l_sSelect = "<PmtInf>";
						callaza_l_sTmp = "PM-"+callaza_l_sMsgStamp +"-"+callaza_l_iCntr.ToString();
						callaza_l_sSelect = callaza_l_sSelect+"<PmtInfId>"+callaza_l_sTmp+"</PmtInfId>";
						callaza_l_sSelect = callaza_l_sSelect+"<PmtMtd>TRF</PmtMtd>";
						callaza_l_sSelect = callaza_l_sSelect+"<BtchBookg>false</BtchBookg>";
						callaza_l_sSelect = callaza_l_sSelect+"<PmtTpInf>";
						callaza_l_sSelect = callaza_l_sSelect+"<SvcLvl>";
						callaza_l_sSelect = callaza_l_sSelect+"<Cd>URGP</Cd>";
						callaza_l_sSelect = callaza_l_sSelect+"</SvcLvl>";
						callaza_l_sSelect = callaza_l_sSelect+"</PmtTpInf>";

						// The due date must be 8 characters in yyyyMMdd form. For example,
						// 12345678 becomes 1234-56-78.
						callaza_l_sTmp = CALLAZA_m_DateToSep(callaza_l_sCurDueDate,"-");
						callaza_l_sSelect = callaza_l_sSelect+"<ReqdExctnDt>"+callaza_l_sTmp+"</ReqdExctnDt>";

						callaza_l_sSelect = callaza_l_sSelect+"<Dbtr>";
						callaza_l_sSelect = callaza_l_sSelect+"<Nm>"+callaza_l_sAdminName+"</Nm>";

						// The debtor gets a postal address only when the first company address
						// line is non-empty. Its zipcode comes from the ADM1 hash.
						if(callaza_l_sAdminAddress!="")
						{
							callaza_l_sSelect = callaza_l_sSelect+"<PstlAdr>";
							callaza_l_sSelect=callaza_l_sSelect+"<PstCd>"+callaza_l_oHashAdminAddrInfo["zipcode"].
							  ToString()+"</PstCd>";
							callaza_l_sSelect=callaza_l_sSelect+"<TwnNm>"+callaza_l_sAdminCity+"</TwnNm>";
							callaza_l_sSelect=callaza_l_sSelect+"<Ctry>"+callaza_l_sAdminCountry+ "</Ctry>";

							callaza_l_sSelect=callaza_l_sSelect+"<AdrLine>"+callaza_l_sAdminAddress+"</AdrLine>";

							callaza_l_sSelect = callaza_l_sSelect+"</PstlAdr>";
						}
						callaza_l_sSelect = callaza_l_sSelect+"</Dbtr>";
						callaza_l_sSelect = callaza_l_sSelect+"<DbtrAcct>";
						callaza_l_sSelect = callaza_l_sSelect+"<Id>";
						// The debtor's IBAN and account currency come from the company bank record
						// with spaces removed. The IBAN goes into the IBAN element without the
						// letter check used for creditors.
						callaza_l_sTmp = callaza_l_oHashtable["iban"].ToString().Replace(" ","");
						callaza_l_sSelect = callaza_l_sSelect+"<IBAN>"+callaza_l_sTmp+"</IBAN>";
						callaza_l_sSelect = callaza_l_sSelect+"</Id>";
						callaza_l_sTmp = callaza_l_oHashtable["bankcurrcod"].ToString().Replace(" ","");
						callaza_l_sSelect = callaza_l_sSelect+"<Ccy>"+callaza_l_sTmp+"</Ccy>";
						callaza_l_sSelect = callaza_l_sSelect+"</DbtrAcct>";
						callaza_l_sSelect = callaza_l_sSelect+"<DbtrAgt>";
						callaza_l_sSelect = callaza_l_sSelect+"<FinInstnId>";
						callaza_l_sTmp = callaza_l_oHashtable["swift"].ToString();
						callaza_l_sSelect = callaza_l_sSelect+"<BIC>"+callaza_l_sTmp+"</BIC>";
						// The debtor bank name is cleaned, then cut to 70 characters like the
						// company name.
						callaza_l_sTmp = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(
							callaza_l_oHashtable["bankname"].ToString()).PadRight(callaza_l_iLenName,' ').
							Substring(0,callaza_l_iLenName).Trim(),"",false);

						callaza_l_sSelect = callaza_l_sSelect+"<Nm>"+callaza_l_sTmp+"</Nm>";
						callaza_l_sSelect = callaza_l_sSelect+"</FinInstnId>";
						callaza_l_sSelect = callaza_l_sSelect+"</DbtrAgt>";


						callaza_l_sSelect = callaza_l_sSelect+callaza_l_sTmp30;


						callaza_l_sSelect = callaza_l_sSelect + "</PmtInf>";

						// All blocks are concatenated and parsed once in the fragment below.
						callaza_l_sAmountSum = callaza_l_sAmountSum + callaza_l_sSelect;
					}

					callaza_l_xfrag2.InnerXml = callaza_l_sAmountSum;

					// The header and blocks are wrapped in CstmrCdtTrfInitn and parsed again, and
					// then become the content of the Document root.
					callaza_l_sSelect = "<CstmrCdtTrfInitn>";
					callaza_l_sSelect = callaza_l_sSelect + callaza_l_xfrag1.InnerXml;	//Header
					callaza_l_sSelect = callaza_l_sSelect + callaza_l_xfrag2.InnerXml;	//Payment info
					callaza_l_sSelect = callaza_l_sSelect + "</CstmrCdtTrfInitn>";
					callaza_l_xfrag.InnerXml = callaza_l_sSelect;

					//Fill XMLdocument
					callaza_l_rootNode.InnerXml = callaza_l_xfrag.InnerXml;

					//Save file as UTF-8
					callaza_l_XMLwriter = new System.Xml.XmlTextWriter(callaza_a_sOutputFile,System.Text.Encoding.UTF8);

					//format file
					callaza_l_XMLwriter.Formatting = System.Xml.Formatting.Indented;

					//Save XMLdocument to file
					callaza_l_XMLdoc.WriteContentTo(callaza_l_XMLwriter);

					//close file
					callaza_l_XMLwriter.Flush();
					callaza_l_XMLwriter.Close();

					// The finished file is marked archive and read-only.
					System.IO.File.SetAttributes(callaza_a_sOutputFile,FileAttributes.Archive|FileAttributes.ReadOnly);


				callaza_l_bRetVal = true;
			}
			catch(Exception callaza_a_oEx)
			{
				// The writer is non-null only once the file exists. It is closed and the file
				// deleted, and failures in that cleanup are swallowed.
				if(callaza_l_XMLwriter != null)
				{
					try
					{
						callaza_l_XMLwriter.Close();
						callaza_a_sOutputFile=callaza_a_sPathOut+callaza_a_sFileName+callaza_a_sExt;

						File.Delete(callaza_a_sOutputFile);
					}
					catch
					{
					}
				}

				try{
					// The series' delete statement runs only after an exception and only for a
					// non-empty series; its own failure is ignored. The method then shows the
					// exception text and returns false.
					if(callaza_a_sSeries != "")
					{
						callaza_l_sSelect = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter",callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
					}
				}
				catch
				{}

				CALLAZA_p_SboApplication.MessageBox(callaza_a_oEx.Message,1,"","","");
			}
			finally{
				// This runs on every exit, including the early returns.
				CALLAZA_m_ReleaseDataTable(callaza_l_oTable);
				CALLAZA_m_ReleaseDataTable(callaza_l_oTable2);
			}
			return callaza_l_bRetVal;
		}

		/// <summary>
		/// Returns true only after the file is written. a_bErrSoft is true only when the amount
		/// limit below stops the run.
		/// </summary>
		private bool CALLAZA_m_CreateFile_PP01_T(string callaza_a_sStrOut,string callaza_a_sPathOut,
		  string callaza_a_sFileName,string callaza_a_sExt,int callaza_a_iLength,
		  string callaza_a_sPayMethCod,bool callaza_a_bGroupPayments,
		  string callaza_a_sSeries,out string callaza_a_sOutputFile, out bool a_bErrSoft)
		{			
			bool callaza_l_bRetVal = false;
			callaza_a_sOutputFile = "";
			a_bErrSoft = false;

			StreamWriter oStreamWriter = null;

			string callaza_l_sSelect;

			try{
				string callaza_l_sRecord;
				string callaza_l_sHelpVar;
				string callaza_l_sTmp;

				string callaza_l_sErrHa;

				string callaza_l_sField_Separator=";";

				DataTable callaza_l_oTable = new DataTable();

				Hashtable callaza_l_oHashtableBP;
				Hashtable callaza_l_oHashtableBA;

				// Both branches run the same template, and the Grouped placeholder takes 1 or 0
				// from the flag.
				if(callaza_a_bGroupPayments)
				{
					callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)",
						callaza_a_sSeries);
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)",
						(callaza_a_bGroupPayments == true ? "1" : "0"));
					callaza_l_oTable = CALLAZA_m_GetDataTable(callaza_l_sSelect);

				}
				else
				{
					callaza_l_sSelect = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)",
						callaza_a_sSeries);
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter(Grouped)",
						(callaza_a_bGroupPayments == true ? "1" : "0"));
					callaza_l_oTable = CALLAZA_m_GetDataTable(callaza_l_sSelect);
				}


				if((callaza_l_oTable!=null) && (callaza_l_oTable.Rows.Count == 1) &&
				   (callaza_l_oTable.Columns.Count == 1) &&
				   (callaza_l_oTable.Columns[0].ColumnName == "ERR"))
				{
					callaza_l_sErrHa = callaza_l_oTable.Rows[0][0].ToString();

					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,"CALLAZA_SP",
						callaza_l_sErrHa);

					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%","\r\n");

					CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"OK","","");
					return callaza_l_bRetVal;
				}


				//get other data
				if(!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut,callaza_a_sPathOut,callaza_a_sFileName,
					callaza_a_sExt,callaza_a_iLength,callaza_a_sSeries,out callaza_a_sFileName))
					return callaza_l_bRetVal;

				callaza_l_sTmp=callaza_a_sFileName.Substring(callaza_a_sFileName.Length-
					callaza_a_iLength);

				// The limit is checked after the file number is fetched but before the file is
				// opened, so a row above 15000 stops the run with no file written.
				foreach(DataRow row in callaza_l_oTable.Rows)
				{
					if(CALLAZA_m_ParseDecimal(row["Amount"].ToString()) > 15000)
					{
						callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,callaza_i_sFormName,
							"CALLAZA_m_CreateFile_PP01_T_01");
						CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"OK","","");
						a_bErrSoft = true;
						return callaza_l_bRetVal;
					}
				}


				// false means an existing file is overwritten rather than appended to.
				// Encoding.Default writes in the system's ANSI code page.
				oStreamWriter = new StreamWriter(callaza_a_sPathOut+callaza_a_sFileName+callaza_a_sExt,
					false,System.Text.Encoding.Default);

				callaza_a_sOutputFile=callaza_a_sPathOut+callaza_a_sFileName+callaza_a_sExt;

				//Process DaTable
				foreach(DataRow row in callaza_l_oTable.Rows)
				{
					//get BP info
					callaza_l_oHashtableBP = CALLAZA_m_GetBPInfo(row["CardCode"].ToString());
					callaza_l_oHashtableBA = CALLAZA_m_GetBPBankInfo(row);

					//formatting output record
					callaza_l_sRecord = "";
					// The amount has two decimals with the dot replaced by a comma, so a value
					// formatted as 1234.50 is written as 1234,50.
					callaza_l_sHelpVar = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(
						row["Amount"].ToString()),2);
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar.Replace(".",",")+callaza_l_sField_Separator;

					//IBAN
					callaza_l_sHelpVar = row["IBAN"].ToString().Replace(" ","").ToUpper();
					// The IBAN is written with spaces removed and upper-cased, with no letter
					// check.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//konstantny symbol transakcie
					callaza_l_sHelpVar = row["ConsSym"].ToString().TrimStart(new char[]{'0'});
					// Leading zeros are stripped, so 0308 becomes 308 and 0000 becomes an empty
					// field.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//variabilny symbol transakcie
					if(row["Avizo"].ToString()!="")
						callaza_l_sHelpVar = row["Avizo"].ToString().TrimStart(new char[]{'0'});
					else
						callaza_l_sHelpVar = row["VarSym"].ToString().TrimStart(new char[]{'0'});

					// Avizo replaces VarSym when it is non-empty, as in the XML file, but here
					// without padding or cutting.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//spec symbol transakcie
					callaza_l_sHelpVar = row["SpecSym"].ToString().TrimStart(new char[]{'0'});
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;


					//1. riadok meno a adresa prijemcu

					//meno prijemcu
					if(callaza_l_oHashtableBP["BNBU"].ToString().ToUpper() == "Y")
						callaza_l_sHelpVar = callaza_l_oHashtableBA["acctname"].
						  ToString().Replace(callaza_l_sField_Separator," ").Trim();
					else
						callaza_l_sHelpVar = row["CardName"].ToString().
						  Replace(callaza_l_sField_Separator," ").Trim();

					// The separator in the name is replaced by a space so the name cannot shift
					// the fields. The first 17 characters fill this field.
					if(callaza_l_sHelpVar.Length<=17)
						callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;
					else
						callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar.Substring(0,17)+callaza_l_sField_Separator;

					//finalny obsah pola ulica
					if(callaza_l_sHelpVar.Length>17)
						callaza_l_sHelpVar = callaza_l_sHelpVar.PadRight(34,' ').Substring(17,17).
						  TrimEnd(null);
					else
						callaza_l_sHelpVar = "";

					// Characters 18 to 34 fill the second field. A 20-character name gives 17 and
					// 3 characters, and anything past 34 is dropped.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;



					//2. riadok adresa prijemcu

					//ulica - prefix
					callaza_l_sHelpVar = callaza_l_oHashtableBP["street"].ToString().
					  Replace(callaza_l_sField_Separator," ").PadRight(34,' ').
					  Substring(0,34).Trim();
					// The street is cut to 34 characters, and the field after it, the street
					// number, is always empty.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//ulica - number
					callaza_l_sHelpVar = "";
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//PSC
					callaza_l_sHelpVar = callaza_l_oHashtableBP["zipcode"].ToString().PadLeft(5,'0');
					// The zipcode is left-padded with zeros to 5. For example, 123 becomes 00123,
					// and a longer value is kept whole.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;

					//mesto
					callaza_l_sHelpVar = callaza_l_oHashtableBP["city"].ToString().
					  Replace(callaza_l_sField_Separator," ").PadRight(17,' ').
					  Substring(0,17).Trim();
					// The city is cut to 17 characters.
					callaza_l_sRecord = callaza_l_sRecord+callaza_l_sHelpVar+callaza_l_sField_Separator;


					//poznamka
					callaza_l_sHelpVar = row["Pozn"].ToString().
					  Replace(callaza_l_sField_Separator," ").PadRight(24,' ').
					  Substring(0,24).Trim();
					// The note is cut to 24 characters and ends the line with no trailing
					// separator. An empty note is written as one space, so the last field is never
					// empty.
					callaza_l_sRecord += (callaza_l_sHelpVar.Length == 0 ? " " : callaza_l_sHelpVar);
					oStreamWriter.WriteLine(callaza_l_sRecord);
				}

				//close file
				oStreamWriter.Flush();
				oStreamWriter.Close();

				// The text file is marked archive and read-only.
				File.SetAttributes(callaza_a_sOutputFile,FileAttributes.Archive|FileAttributes.ReadOnly);

				callaza_l_bRetVal = true;
			}
			catch(Exception callaza_a_oEx)
			{
				// The same cleanup as the XML file: the partial file is deleted, then the series'
				// delete statement runs. No table release happens here.
				if(oStreamWriter != null)
				{
					try
					{
						oStreamWriter.Close();
						callaza_a_sOutputFile=callaza_a_sPathOut+callaza_a_sFileName+callaza_a_sExt;

						File.Delete(callaza_a_sOutputFile);
					}
					catch
					{
					}
				}
				try{
					if(callaza_a_sSeries != "")
					{
						callaza_l_sSelect = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter",callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
					}
				}
				catch
				{}

				CALLAZA_p_SboApplication.MessageBox(callaza_a_oEx.Message,1,"","","");
			}
			return callaza_l_bRetVal;
		}

		/// <summary>
		/// Reorders an 8-character yyyyMMdd text. With "." the input 12345678 gives 78.56.1234, or
		/// 78.56.34 when a_bYear4 is false. A shorter input throws in Substring.
		/// </summary>
		private string CALLAZA_m_Date1To2(string callaza_a_sYYYYMMDD,string callaza_a_sSeparator,bool a_bYear4)
		{
			string callaza_l_sRetVal = "";

			if(a_bYear4)
			{
				callaza_l_sRetVal = callaza_a_sYYYYMMDD.Substring(6,2) + callaza_a_sSeparator+
					callaza_a_sYYYYMMDD.Substring(4,2) + callaza_a_sSeparator+
					callaza_a_sYYYYMMDD.Substring(0,4);
			}
			else
			{
				callaza_l_sRetVal = callaza_a_sYYYYMMDD.Substring(6,2) + callaza_a_sSeparator+
					callaza_a_sYYYYMMDD.Substring(4,2) + callaza_a_sSeparator+
					callaza_a_sYYYYMMDD.Substring(2,2);
			}

			return callaza_l_sRetVal;
		}

		/// <summary>
		/// Splits yyyyMMdd with the separator, so 12345678 with "-" gives 1234-56-78.
		/// </summary>
		private string CALLAZA_m_DateToSep(string callaza_a_sYYYYMMDD,string callaza_a_sSeparator)
		{
			string callaza_a_sRetVal = callaza_a_sYYYYMMDD.Substring(0,4)+callaza_a_sSeparator+
				callaza_a_sYYYYMMDD.Substring(4,2)+callaza_a_sSeparator+
				callaza_a_sYYYYMMDD.Substring(6,2);

			return callaza_a_sRetVal;
		}

		/// <summary>
		/// Returns the part before the first "|". ABC|DE gives ABC, |DE gives an empty string, and
		/// a code without "|" is returned whole.
		/// </summary>
		private string CALLAZA_m_GetPureBankCode(string a_sBankCodeCC)
		{
			string callaza_l_sRetVal = "";
			string callaza_l_Delimiter = "|";

			int callaza_l_iPos = a_sBankCodeCC.IndexOf(callaza_l_Delimiter);

			if(callaza_l_iPos>-1)
			{
				if(callaza_l_iPos>0)
					callaza_l_sRetVal = a_sBankCodeCC.Substring(0,callaza_l_iPos);
				else
					callaza_l_sRetVal = "";
			}
			else
				callaza_l_sRetVal = a_sBankCodeCC;

			return callaza_l_sRetVal;
		}

		/// <summary>
		/// Asks the numbering stored procedure for numbers until the numbered name is not yet used
		/// in the output folder. On success a_sFileName gets that name and the method returns true.
		/// Every error shows a message and returns false.
		/// </summary>
		private bool CALLAZA_m_GetNextFileNameDB(string callaza_a_sStrOut,string callaza_a_sPathOut,
		  string callaza_a_sFileName,string callaza_a_sExt,int callaza_a_iLength,string callaza_a_sSeries,
		  out string a_sFileName)
		{			
			bool callaza_l_bRetVal = false;
			CALLAZA_ResultSP callaza_l_oSProc = null;
			a_sFileName = "";

			try{
				string callaza_l_sMesg = "";
				string callaza_l_sTmp;
				string callaza_l_sTmp2;
				System.Collections.ArrayList callaza_l_oArrList=new System.Collections.ArrayList();

				// The prefix is the template without its last callaza_a_iLength characters. A
				// template shorter than that throws here.
				callaza_l_sTmp2 = callaza_a_sFileName.Substring(0,callaza_a_sFileName.Length-
					callaza_a_iLength);

				// The procedure gets the output type, "N" and an empty string, the same on every
				// call of the loop.
				callaza_l_oArrList.Add(callaza_a_sStrOut);
				callaza_l_oArrList.Add("N");
				callaza_l_oArrList.Add("");

				while(a_sFileName=="")
				{
					// The procedure name is built from the add-on's namespace prefix and code, as
					// "sp_" + prefix + code + "_GetNextFile".
					callaza_l_oSProc=CALLAZA_m_RunStoredProcedure("sp_"+CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace+CALLAZA_p_AddOn.CALLAZA_p_AddOnCode+"_GetNextFile",
						callaza_l_oArrList);
					if(callaza_l_oSProc.CALLAZA_p_IsError)
					{
						CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_l_oSProc.CALLAZA_p_ErrorMsg,1,"","","");
						break;
					}
					if(callaza_l_oSProc.CALLAZA_p_ResultTable.Rows.Count>0)
					{
						// A CALLAZA_LogErrCode of "0" means VAL holds the number; any other code
						// ends with message CALLAZA_m_GetNextFileNameDB_02.
						if(callaza_l_oSProc.CALLAZA_p_ResultTable.Rows[0]["CALLAZA_LogErrCode"].ToString()=="0")
						{
							callaza_l_sMesg = callaza_l_oSProc.CALLAZA_p_ResultTable.Rows[0]["VAL"].ToString();
							// A number with more digits than the numbered part can hold ends the
							// run. With length 6, 1234567 is refused.
							if(callaza_l_sMesg.Length>callaza_a_iLength)
							{
								callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,callaza_i_sFormName,
									"CALLAZA_m_GetNextFileNameDB_01");
								CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"","","");
								break;
							}

							// With prefix BA, length 6 and VAL 123, the candidate is BA000123.
							callaza_l_sTmp = callaza_l_sTmp2+callaza_l_sMesg.PadLeft(callaza_a_iLength,'0');

							// If BA000123 plus the extension already exists, the loop asks the
							// procedure again.
							if(CALLAZA_m_IsFileExisting(callaza_a_sPathOut+callaza_l_sTmp,callaza_a_sExt)==false)
							{
								a_sFileName = callaza_l_sTmp;
								callaza_l_bRetVal = true;
								break;
							}
							else
								continue;
						}
						else
						{
							callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,callaza_i_sFormName,
								"CALLAZA_m_GetNextFileNameDB_02");
							CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"","","");
							break;
						}
					}
					// no row from the numbering procedure: no number, no file
					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,callaza_i_sFormName,
						"CALLAZA_m_GetNextFileNameDB_02");
					CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"","","");
					break;
				}
			}
			catch(Exception callaza_a_oEx)
			{
				throw callaza_a_oEx;
			}
			finally
			{
				callaza_l_oSProc=null;
			}
			return callaza_l_bRetVal;
		}

		/// <summary>
		/// Points an edit-text item at a choose-from-list with one condition and returns that list.
		/// An existing list with the given UniqueID is reused, otherwise a new single-selection
		/// list is created for the object type.
		/// </summary>
		public SAPbouiCOM.ChooseFromList CALLAZA_m_ReSetCFL_Item(SAPbouiCOM.Form callaza_a_sboForm,
		  string callaza_a_sItemUID,string callaza_a_sCFLUID,
		  string callaza_a_sObjectType,string callaza_a_sAlias,SAPbouiCOM.BoConditionOperation callaza_a_sboOperation,
		  string callaza_a_sCondVal)
		{
			SAPbouiCOM.ChooseFromList callaza_l_cfl = null;
			SAPbouiCOM.ChooseFromListCreationParams callaza_l_cflc  = (ChooseFromListCreationParams)CALLAZA_p_SboApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_ChooseFromListCreationParams);
			callaza_l_cflc.MultiSelection = false;

			SAPbouiCOM.ChooseFromListCollection callaza_l_cflcoll= callaza_a_sboForm.ChooseFromLists;
			try
			{
				SAPbouiCOM.Conditions callaza_l_chflcond;
				SAPbouiCOM.Condition callaza_l_chflcond2;
				if(callaza_l_cflcoll.Count > 0)
				{
					foreach(SAPbouiCOM.ChooseFromList callaza_l_cfl2 in callaza_l_cflcoll)
					{
						// When more than one list matches, the last one in the collection wins.
						if(callaza_l_cfl2.UniqueID == callaza_a_sCFLUID)
						{
							callaza_l_cfl = callaza_l_cfl2;
						}
					}
				}
				if(callaza_l_cfl != null)
				{
					// The reused list's first condition is overwritten, so the list must already
					// hold at least one condition. Its object type is not changed.
					callaza_l_chflcond = callaza_l_cfl.GetConditions();
					callaza_l_chflcond2 = callaza_l_chflcond.Item(0);
				}
				else
				{
					callaza_l_cflc.ObjectType = callaza_a_sObjectType;
					callaza_l_cflc.UniqueID = callaza_a_sCFLUID;
					callaza_l_cfl = callaza_l_cflcoll.Add(callaza_l_cflc);

					callaza_l_chflcond = callaza_l_cfl.GetConditions();
					callaza_l_chflcond2 = callaza_l_chflcond.Add();
				}
				callaza_l_chflcond2.Alias = callaza_a_sAlias;
				// co_NOT_NULL takes no compared value, so CondVal is set only for other operators.
				if(callaza_a_sboOperation != SAPbouiCOM.BoConditionOperation.co_NOT_NULL)
				{
					callaza_l_chflcond2.Operation = callaza_a_sboOperation;
					callaza_l_chflcond2.CondVal = callaza_a_sCondVal;
				}
				else
				{
					callaza_l_chflcond2.Operation = SAPbouiCOM.BoConditionOperation.co_NOT_NULL;
				}
				// The changed conditions take effect only through SetConditions.
				callaza_l_cfl.SetConditions(callaza_l_chflcond);

				// The item must be an edit text; the cast throws for any other item type.
				SAPbouiCOM.EditText callaza_l_et = (SAPbouiCOM.EditText)callaza_a_sboForm.Items.Item(callaza_a_sItemUID).Specific;
				callaza_l_et.ChooseFromListUID = callaza_a_sCFLUID;
				callaza_l_et.ChooseFromListAlias = callaza_a_sAlias;
			}
			catch(Exception callaza_a_oEx)
			{
				throw callaza_a_oEx;
			}
			return callaza_l_cfl;
		}

		private bool CALLAZA_m_CheckFile(string callaza_a_sFileName)
		{
			bool callaza_l_bRetVal = true;

			// A name exactly as long as callaza_i_iCUFDKELAROutFileSize passes. A longer one shows
			// the message with the limit in %par1% and returns false.
			if(callaza_a_sFileName.Length > callaza_i_iCUFDKELAROutFileSize)
			{
				callaza_l_bRetVal = false;

				callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode,callaza_i_sFormName,
					"CALLAZA_m_CheckFile_01");
				callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%",callaza_i_iCUFDKELAROutFileSize.ToString());
				CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,1,"OK","","");
			}

			return callaza_l_bRetVal;
		}
		#endregion

		/// <summary>
		/// Each of the five characters is replaced by a single space, so the length stays the same.
		/// For example, A&amp;B becomes A B.
		/// </summary>
		public string CALLAZA_m_OcistiRetazecPreXML(string a_sInput)
		{
			string callaza_l_sRetVal = a_sInput;
			try
			{
				callaza_l_sRetVal = callaza_l_sRetVal.Replace("&", " ");
				callaza_l_sRetVal = callaza_l_sRetVal.Replace("<", " ");
				callaza_l_sRetVal = callaza_l_sRetVal.Replace(">", " ");
				callaza_l_sRetVal = callaza_l_sRetVal.Replace("'", " ");
				callaza_l_sRetVal = callaza_l_sRetVal.Replace("\"", " ");
			}
			catch(Exception callaza_a_oEx)
			{
				throw callaza_a_oEx;
			}

			return callaza_l_sRetVal;
		}
	}
}
