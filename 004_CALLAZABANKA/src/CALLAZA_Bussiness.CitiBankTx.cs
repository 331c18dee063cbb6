/*
 * Builds an ISO 20022 pain.001.001.03 credit transfer file for one payment series and writes it to
 * disk as read-only. Three queries supply the inputs: the payment rows, one row per due date with
 * that group's amount, and the overall control sum. The group header is written first. Then each
 * due date gets one PmtInf block, which holds a CdtTrfTxInf entry for every payment row that
 * shares that date. Each block is built as text, parsed into XmlDocumentFragment objects, joined,
 * and set as the content of the Document element. If anything throws, a partly written file is
 * deleted and a cleanup command runs for the series.
 */
using CALLAZA.Base;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace CALLAZA.BANKA
{
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
	{
		/// <summary>
		/// Returns true only once the file has been written. The out path is set to empty on entry
		/// and is filled in as soon as a file name is obtained, so it can hold a path even when the
		/// method returns false.
		/// </summary>
		public bool CALLAZA_m_CreateFile_CitiBank_TX(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
		{
			bool result = false;
			callaza_a_sOutputFile = "";
			XmlTextWriter xmlTextWriter = null;
			string text2;
			DataTable dataTable = null;
			DataTable dataTable2 = null;
			try
			{
				int num = 0;
				string text = "";
				// Each query template holds placeholder tokens that are replaced with plain text.
				// The series goes in as given, and the grouping flag goes in as "1" or "0".
				text2 = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				text2 = text2.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");
				dataTable = CALLAZA_m_GetDataTable(text2);
				text2 = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				dataTable2 = CALLAZA_m_GetDataTable(text2);
				text2 = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				// This total feeds the group header CtrlSum directly. It is not recomputed from
				// the rows.
				decimal num2 = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(text2));
				// A result with one row and a single column named ERR carries an error code
				// instead of data. The code is turned into a message in which "%par1%" becomes a
				// line break. No file is written and the method returns false.
				if (dataTable != null && dataTable.Rows.Count == 1 && dataTable.Columns.Count == 1 && dataTable.Columns[0].ColumnName == "ERR")
				{
					string callaza_a_sErrCode = dataTable.Rows[0][0].ToString();
					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_a_sErrCode);
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
					base.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
				}
				else
				{
					// The next file name replaces the passed name. On failure the method returns
					// false without showing a message here, but the finally block still releases
					// both tables.
					if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
					{
						return result;
					}
					// Takes the last iLength characters of the name as a suffix for the message
					// stamp. For example, "CITI00042" with length 5 gives "00042". A name shorter
					// than iLength throws, and the catch block handles it.
					string text3 = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
					callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
					// Remittance lines from m_GetZlozenka are used only for ungrouped payments,
					// and only when all four user columns exist on JDT1.
					bool flag = !callaza_a_bGroupPayments && m_ExistsUserColumns("JDT1", "'CALLAZA_BZPP1','CALLAZA_BZPP2','CALLAZA_BZPP3','CALLAZA_BZPP4'") == 4;
					bool flag2 = false;
					ArrayList arrayList = new ArrayList();
					Hashtable hashtable = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod, false);
					string text5 = "\"";
					// These widths cap addresses and cities at 35 characters and names at 70.
					// PadRight followed by Substring and Trim truncates without throwing on short
					// values: "Main St" is padded to 35 characters and then trimmed back to "Main
					// St".
					int num3 = 35;
					int num4 = 70;
					CALLAZA_m_GetAdminInfo("CompanyName", ref text);
					string text6 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(text), "", false);
					text6 = text6.PadRight(num4, ' ').Substring(0, num4).Trim();
					// The third address line is never truncated or re-encoded. It is used only in
					// the debtor address emptiness test.
					CALLAZA_m_GetCompanyAddresses(out var callaza_a_sInfo, out var callaza_a_sInfo2, out var callaza_a_sInfo3, true);
					callaza_a_sInfo = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_sInfo).PadRight(num3, ' ').Substring(0, num3)
						.Trim(), "", false);
					callaza_a_sInfo2 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_sInfo2).PadRight(num3, ' ').Substring(0, num3)
						.Trim(), "", false);
					CALLAZA_m_GetAdminInfo("Country", ref text);
					// The country is copied out because the shared text variable is reused for
					// every later value.
					string text7 = text;
					Hashtable hashtable2 = CALLAZA_m_CompanyAddresseADM1();
					string text8 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(hashtable2["city"].ToString()).PadRight(num3, ' ').Substring(0, num3)
						.Trim(), "", false);
					// Only the first transaction row sets the currency and charge-bearer code, and
					// they then apply to every PmtInf block. The local currency and "SHAR" stay in
					// effect only if no transaction row is ever reached.
					bool flag3 = true;
					string text9 = CALLAZA_p_AddOn.CALLAZA_p_LocalCurrency;
					string text10 = "SHAR";
					string text11 = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
					// This stamp (date-time, a dash, then the file suffix) is the shared base for
					// MsgId, InstrId and PmtInfId.
					string text12 = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + text3;
					XmlDocument xmlDocument = new XmlDocument();
					string text13 = "<?xml version='1.0' encoding='UTF-8'?>";
					text13 += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>";
					text13 += "</Document>";
					xmlDocument.LoadXml(text13);
					XmlElement documentElement = xmlDocument.DocumentElement;
					XmlDocumentFragment xmlDocumentFragment = xmlDocument.CreateDocumentFragment();
					XmlDocumentFragment xmlDocumentFragment2 = xmlDocument.CreateDocumentFragment();
					text13 = "<GrpHdr>";
					text = "MS-" + text12;
					text13 = text13 + "<MsgId>" + text + "-" + _sAddonVersionNum + "N</MsgId>";
					text13 += "<CreDtTm>" + text11 + "</CreDtTm>";
					// NbOfTxs here counts every payment row, whether or not its due date appears
					// in the due-date table.
					text = dataTable.Rows.Count.ToString();
					text13 = text13 + "<NbOfTxs>" + text + "</NbOfTxs>";
					text = CALLAZA_m_TransformNumberToString(num2, 2);
					text13 = text13 + "<CtrlSum>" + text + "</CtrlSum>";
					text13 += "<InitgPty>";
					text13 = text13 + "<Nm>" + text6 + "</Nm>";
					text13 += "</InitgPty>";
					text13 += "</GrpHdr>";
					xmlDocumentFragment2.InnerXml = text13;
					XmlDocumentFragment xmlDocumentFragment3 = xmlDocument.CreateDocumentFragment();
					string text14 = "";
					// The counter num numbers the due-date groups from 1. The inner counter num5
					// numbers the rows within a group, so the third row of group 2 gets InstrId
					// "IN-<stamp>-2-3".
					foreach (DataRow row in dataTable2.Rows)
					{
						num++;
						string text15 = "";
						string text16 = row["DueDate"].ToString();
						int num5 = 0;
						// Rows are matched by comparing the DueDate text as a string literal in a
						// DataTable filter expression.
						DataRow[] array = dataTable.Select("DueDate='" + text16 + "'");
						foreach (DataRow dataRow in array)
						{
							num5++;
							Hashtable callaza_a_htBPInfo = CALLAZA_m_GetBPInfo(dataRow["CardCode"].ToString());
							Hashtable callaza_a_htBankInfo = CALLAZA_m_GetBPBankInfo(dataRow);
							text13 = "<CdtTrfTxInf>";
							text13 += "<PmtId>";
							text = "IN-" + text12 + "-" + num.ToString() + "-" + num5;
							text13 = text13 + "<InstrId>" + text + "</InstrId>";
							text = "";
							// EndToEndId joins three parts: "/VS" with Avizo (or VarSym when Avizo
							// is empty), "/SS" with SpecSym, and "/KS" with ConsSym. Each value is
							// zero-padded, and a longer value keeps only its leftmost characters.
							// For example, VarSym "123", an empty SpecSym and ConsSym "8" give
							// "/VS0000000123/SS/KS0008".
							text = ((!(dataRow["Avizo"].ToString() != "")) ? (text + "/VS" + dataRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10)) : (text + "/VS" + dataRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10)));
							text = ((!(dataRow["SpecSym"].ToString().Trim() != "")) ? (text + "/SS") : (text + "/SS" + dataRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10)));
							text = ((!(dataRow["ConsSym"].ToString().Trim() != "")) ? (text + "/KS") : (text + "/KS" + dataRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4)));
							text13 = text13 + "<EndToEndId>" + text + "</EndToEndId>";
							text13 += "</PmtId>";
							text13 += "<Amt>";
							if (flag3)
							{
								text9 = dataRow["DocCur"].ToString();
								text10 = CALLAZA_m_KodPoplatkovIso(dataRow["Charges"].ToString());
								flag3 = false;
							}
							text13 = text13 + "<InstdAmt Ccy=" + text5 + text9 + text5 + ">";
							decimal num6 = CALLAZA_m_ParseDecimal(dataRow["Amount"].ToString());
							text = CALLAZA_m_TransformNumberToString(num6, 2);
							text13 = text13 + text + "</InstdAmt>";
							text13 += "</Amt>";
							text13 += "<CdtrAgt>";
							text13 += "<FinInstnId>";
							// BIC is written only when the bank info has one. The member id is the
							// cleaned bank code padded or cut to 4 characters.
							text = callaza_a_htBankInfo["swift"].ToString();
							if (text != "")
							{
								text13 = text13 + "<BIC>" + text + "</BIC>";
							}
							text13 += "<ClrSysMmbId>";
							text = CALLAZA_m_GetPureBankCode(dataRow["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
							text13 = text13 + "<MmbId>" + text + "</MmbId>";
							text13 += "</ClrSysMmbId>";
							text = callaza_a_htBankInfo["name"].ToString();
							if (text != "")
							{
								text13 = text13 + "<Nm>" + text + "</Nm>";
							}
							text13 += "<PstlAdr>";
							// When the own bank's "spec1" is "Y", the creditor agent gets a town,
							// and the creditor address below uses structured StrtNm/TwnNm/Ctry.
							// Otherwise the creditor gets Ctry plus AdrLine lines.
							if (hashtable["spec1"].ToString() == "Y")
							{
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(callaza_a_htBankInfo["city"].ToString()).PadRight(num3, ' ').Substring(0, num3)
									.Trim(), "", false);
								text13 = text13 + "<TwnNm>" + text + "</TwnNm>";
							}
							text = callaza_a_htBankInfo["countrycode"].ToString();
							text13 = text13 + "<Ctry>" + text + "</Ctry>";
							text13 += "</PstlAdr>";
							text13 += "</FinInstnId>";
							text13 += "</CdtrAgt>";
							text13 += "<Cdtr>";
							// A case-insensitive "Y" in BNBU uses the account holder name from the
							// bank info; any other value uses the row's CardName.
							if (callaza_a_htBPInfo["BNBU"].ToString().ToUpper() == "Y")
							{
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(callaza_a_htBankInfo["acctname"].ToString()).PadRight(num4, ' ').Substring(0, num4)
									.Trim(), "", false);
							}
							else
							{
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2(dataRow["CardName"].ToString()).PadRight(num4, ' ').Substring(0, num4)
									.Trim(), "", false);
							}
							text13 = text13 + "<Nm>" + text + "</Nm>";
							if (hashtable["spec1"].ToString() == "Y")
							{
								text13 += "<PstlAdr>";
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_htBPInfo["street"].ToString()).PadRight(num3, ' ').Substring(0, num3)
									.Trim(), "", false);
								if (text != "")
								{
									text13 = text13 + "<StrtNm>" + text + "</StrtNm>";
								}
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_htBPInfo["city"].ToString()).PadRight(num3, ' ').Substring(0, num3)
									.Trim(), "", false);
								text13 = text13 + "<TwnNm>" + text + "</TwnNm>";
								text = callaza_a_htBPInfo["countrycode"].ToString();
								text13 = text13 + "<Ctry>" + text + "</Ctry>";
								text13 += "</PstlAdr>";
							}
							else
							{
								text13 += "<PstlAdr>";
								text = callaza_a_htBPInfo["countrycode"].ToString();
								text13 = text13 + "<Ctry>" + text + "</Ctry>";
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_htBPInfo["street"].ToString()).PadRight(num3, ' ').Substring(0, num3)
									.Trim(), "", false);
								if (text != "")
								{
									text13 = text13 + "<AdrLine>" + text + "</AdrLine>";
								}
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(callaza_a_htBPInfo["city"].ToString()).PadRight(num3, ' ').Substring(0, num3)
									.Trim(), "", false);
								if (text != "")
								{
									text13 = text13 + "<AdrLine>" + text + "</AdrLine>";
								}
								text13 += "</PstlAdr>";
							}
							text13 += "</Cdtr>";
							text13 += "<CdtrAcct>";
							text13 += "<Id>";
							text13 += "<Othr>";
							// The account is written unchanged under Othr/Id, not as an IBAN.
							text = dataRow["Account"].ToString();
							text13 = text13 + "<Id>" + text + "</Id>";
							text13 += "</Othr>";
							text13 += "</Id>";
							text13 += "</CdtrAcct>";
							// flag2 is reset for every row. It becomes true only when entry 1, 2
							// or 3 of the list is non-empty; entry 0 alone does not count. Once
							// flag2 is true, all four entries are written when non-empty.
							flag2 = false;
							if (flag)
							{
								arrayList = m_GetZlozenka(dataRow);
								for (int j = 1; j < 4; j++)
								{
									if (arrayList[j].ToString() != "")
									{
										flag2 = true;
										break;
									}
								}
							}
							if (flag2)
							{
								text13 += "<RmtInf>";
								for (int k = 0; k < 4; k++)
								{
									if (arrayList[k].ToString() != "")
									{
										text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(arrayList[k].ToString()), "", false);
										text13 = text13 + "<Ustrd>" + text + "</Ustrd>";
									}
								}
								text13 += "</RmtInf>";
							}
							else
							{
								// The fallback always writes the /EMCV/ and /EMCS/ lines, so
								// RmtInf is never empty. The note comes first and is written only
								// when non-empty.
								text13 += "<RmtInf>";
								text = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(dataRow["Pozn"].ToString()), "", false);
								if (text != "")
								{
									text13 = text13 + "<Ustrd>" + text + "</Ustrd>";
								}
								text = ((!(dataRow["Avizo"].ToString() != "")) ? ("/EMCV/" + dataRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10)) : ("/EMCV/" + dataRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10)));
								text13 = text13 + "<Ustrd>" + text + "</Ustrd>";
								text = ((!(dataRow["SpecSym"].ToString().Trim() != "")) ? "/EMCS/" : ("/EMCS/" + dataRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10)));
								text13 = text13 + "<Ustrd>" + text + "</Ustrd>";
								text13 += "</RmtInf>";
							}
							text13 += "</CdtTrfTxInf>";
							// Transactions are buffered because the PmtInf header, including its
							// count, has to come before them in the XML.
							text15 += text13;
						}
						text13 = "<PmtInf>";
						text = "PM-" + text12 + "-" + num;
						text13 = text13 + "<PmtInfId>" + text + "</PmtInfId>";
						text13 += "<PmtMtd>TRF</PmtMtd>";
						text = array.Length.ToString();
						text13 = text13 + "<NbOfTxs>" + text + "</NbOfTxs>";
						// The group CtrlSum comes from the due-date row's Amount. It is not summed
						// from the transactions just written.
						decimal num7 = CALLAZA_m_ParseDecimal(row["Amount"].ToString());
						text = CALLAZA_m_TransformNumberToString(num7, 2);
						text13 = text13 + "<CtrlSum>" + text + "</CtrlSum>";
						text13 += "<PmtTpInf>";
						text13 += "<LclInstrm>";
						text13 += "<Prtry>CITI555</Prtry>";
						text13 += "</LclInstrm>";
						text13 += "</PmtTpInf>";
						text = CALLAZA_m_DateToSep(text16, "-");
						text13 = text13 + "<ReqdExctnDt>" + text + "</ReqdExctnDt>";
						text13 += "<Dbtr>";
						text13 = text13 + "<Nm>" + text6 + "</Nm>";
						// With "spec1" set, the debtor address holds town and country. Otherwise
						// it holds country and address lines, but only if some company address
						// line is non-empty; if all are empty, PstlAdr is left out.
						if (hashtable["spec1"].ToString() == "Y")
						{
							text13 += "<PstlAdr>";
							text13 = text13 + "<TwnNm>" + text8 + "</TwnNm>";
							text13 = text13 + "<Ctry>" + text7 + "</Ctry>";
							text13 += "</PstlAdr>";
						}
						else if (callaza_a_sInfo + callaza_a_sInfo2 + callaza_a_sInfo3 != "")
						{
							text13 += "<PstlAdr>";
							text13 = text13 + "<Ctry>" + text7 + "</Ctry>";
							if (callaza_a_sInfo != "")
							{
								text13 = text13 + "<AdrLine>" + callaza_a_sInfo + "</AdrLine>";
							}
							if (callaza_a_sInfo2 != "")
							{
								text13 = text13 + "<AdrLine>" + callaza_a_sInfo2 + "</AdrLine>";
							}
							text13 += "</PstlAdr>";
						}
						text13 += "</Dbtr>";
						text13 += "<DbtrAcct>";
						text13 += "<Id>";
						// Spaces are stripped from the IBAN. The account currency is the one taken
						// from the first transaction row.
						text = hashtable["iban"].ToString().Replace(" ", "");
						text13 = text13 + "<IBAN>" + text + "</IBAN>";
						text13 += "</Id>";
						text13 = text13 + "<Ccy>" + text9 + "</Ccy>";
						text13 += "</DbtrAcct>";
						text13 += "<DbtrAgt>";
						text13 += "<FinInstnId>";
						text = hashtable["swift"].ToString();
						text13 = text13 + "<BIC>" + text + "</BIC>";
						text13 += "</FinInstnId>";
						text13 += "</DbtrAgt>";
						text13 = text13 + "<ChrgBr>" + text10 + "</ChrgBr>";
						text13 += text15;
						text13 += "</PmtInf>";
						text14 += text13;
					}
					xmlDocumentFragment3.InnerXml = text14;
					// The group header goes before all PmtInf blocks, matching the element order
					// the schema expects.
					text13 = "<CstmrCdtTrfInitn>";
					text13 += xmlDocumentFragment2.InnerXml;
					text13 += xmlDocumentFragment3.InnerXml;
					text13 += "</CstmrCdtTrfInitn>";
					xmlDocumentFragment.InnerXml = text13;
					documentElement.InnerXml = xmlDocumentFragment.InnerXml;
					// Writing with WriteContentTo also outputs the XML declaration node that was
					// loaded with the skeleton. The file is then marked read-only.
					xmlTextWriter = new XmlTextWriter(callaza_a_sOutputFile, Encoding.UTF8);
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlDocument.WriteContentTo(xmlTextWriter);
					xmlTextWriter.Flush();
					xmlTextWriter.Close();
					File.SetAttributes(callaza_a_sOutputFile, FileAttributes.ReadOnly | FileAttributes.Archive);
					result = true;
				}
			}
			catch (Exception ex)
			{
				// If the writer was opened, it is closed and the partial file is deleted. The path
				// is rebuilt from the name returned by the file-name lookup.
				if (xmlTextWriter != null)
				{
					try
					{
						xmlTextWriter.Close();
						callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
						File.Delete(callaza_a_sOutputFile);
					}
					catch
					{
					}
				}
				try
				{
					// This template is filled by replacing the bare "callaza_parameter" token.
					// Both cleanup steps swallow their own errors, so the error message is always
					// shown and the method returns false.
					if (callaza_a_sSeries != "")
					{
						text2 = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand(text2);
					}
				}
				catch
				{
				}
				base.CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
			}
			finally
			{
				// Runs on every exit path, including the early return after a failed file-name
				// lookup.
				CALLAZA_m_ReleaseDataTable(dataTable);
				CALLAZA_m_ReleaseDataTable(dataTable2);
			}
			return result;
		}
	}
}
