/*
 * Builds a bank payment-order file for one payment series, in one of two formats: a line-based
 * text file written in code page 852, or an ISO 20022 pain.001.001.03 credit-transfer XML file.
 * The text file starts with a header of numbered tags and then has one SWIFT-style message block
 * per payment. Both methods load the series' payment rows with the same statement template and
 * stop with a message box when the result is a one-cell ERR table. Only then do they ask
 * CALLAZA_m_GetNextFileNameDB for the next file name and write the file. Company, own-bank,
 * business-partner and partner-bank data come from Hashtables returned by inherited helpers, and
 * the code upper-cases, pads and cuts them to fixed widths. On success the file is marked
 * read-only and archive; on an exception the partial file is deleted, the series' delete statement
 * runs, the message is shown and false is returned.
 */
using System;
using System.Data;
using DataTable = System.Data.DataTable; // SAPbouiCOM has a DataTable too
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using SAPbouiCOM;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
	{
		/// <summary>
		/// Writes the text variant. The file gets a header with the total sum, the payment count,
		/// the own bank and the company, then one block per payment row, each opened with
		/// {1:…}{2:…}{4: and closed by the next block's "-}$" prefix or, after the last row, by
		/// "-}". It returns true only after the file is written and its attributes are set; the out
		/// parameter holds the full path once the file has been opened.
		/// </summary>
		private bool CALLAZA_m_CreateFile_MC_CSOBCZ( string callaza_a_sStrOut,
			string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
			int callaza_a_iLength, string callaza_a_sPayMethCod,
			bool callaza_a_bGroupPayments, string callaza_a_sSeries,
			out string callaza_a_sOutputFile)
		{
			//Lokalne premenne
			bool callaza_l_bRetOK = false; //Navratovy kod
			// Initialised first, because an out parameter must be assigned on every path,
			// including the early returns and the catch.
			callaza_a_sOutputFile = "";
			// Kept null until the file is opened, so the catch can tell whether there is a partial
			// file to close and delete.
			System.IO.StreamWriter objStreamWriter = null;
			// The caller's extension is replaced, so this format always writes files ending in
			// .CFA, and the file-number lookup below also receives .CFA.
			callaza_a_sExt = ".CFA";
			//
			DataTable objRSSS = null;
			string callaza_l_sMyVar = "";
			string callaza_l_sFileName = "";
			int callaza_l_i = 0;
			string callaza_l_sSQL;

			//Spracovanie
			try
			{
				//Premenne
				callaza_l_i = 0;
				objRSSS = new DataTable();

				//Vygenerovanie dalsiu radu/spravy a hlavicka suboru/davky
				if( callaza_a_bGroupPayments )
				{
					// Single quotes in the series are doubled so that the value stays inside an
					// SQL string literal when it replaces the placeholder.
					callaza_l_sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
					// The Grouped placeholder gets "1" here and "0" in the other branch. That is
					// the only difference between the two branches.
					callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(Grouped)", "1");//1 - bolo zadane Group
					objRSSS = CALLAZA_m_GetDataTable(callaza_l_sSQL);
				}
				else
				{
					callaza_l_sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
					callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(Grouped)", "0");//Nebolo zadane Group
					objRSSS = CALLAZA_m_GetDataTable(callaza_l_sSQL);
				}

				//Kontrola, ci vratony datatable (objRSSS) nieje chyba
				if( (objRSSS != null) && (objRSSS.Rows.Count == 1) && (objRSSS.Columns.Count == 1) && (objRSSS.Columns[0].ColumnName == "ERR") )
				{
					//Predavany parameter funkcie schranenny do stringu (cislo chyby)
					callaza_l_sMyVar = objRSSS.Rows[0][0].ToString();
					//Chybove oznamenie
					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness( callaza_i_clsAddOn.CALLAZA_p_AddOnCode , "CALLAZA_SP", callaza_l_sMyVar );
					// The message text from the language table can contain %par1%, which is turned
					// into a line break before display.
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
					CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg ,  1 , "OK", "" , "" );
					//Koniec funkcie
					return callaza_l_bRetOK;
				}

				//Vygenerovanie cislenia suboru
				if( CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false )
				{
					// No file has been created yet, so returning here leaves nothing to clean up.
					return callaza_l_bRetOK;
				}
				//Long enough filename
				callaza_l_sFileName = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
				//
				objStreamWriter = new StreamWriter( callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.GetEncoding(852) ); //852
				callaza_a_sOutputFile =  callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

				//Obtain info from ADM1, etc.

				//Ziskat vlastne info: Firma = Name, RC, DIC, ICO, adresa, mesto, PSC, stat
				Hashtable callaza_l_objAdminInfo = CALLAZA_m_GetMyBankInfo( callaza_a_sPayMethCod, false );
				//Ziskat firemne info: Add Adress in CompanyInfo
				string callaza_l_sStreet = ""; string callaza_l_sCityZip = ""; string callaza_l_sCountry = "";	
				// The last argument is false here, while the XML variant passes true.
				CALLAZA_m_GetCompanyAddresses( out callaza_l_sStreet, out callaza_l_sCityZip, out callaza_l_sCountry, false );
				//
				//Normalize length
				callaza_l_sStreet = callaza_l_sStreet.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
				callaza_l_sCityZip = callaza_l_sCityZip.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
				callaza_l_sCountry = callaza_l_sCountry.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();

				//Suma za vsetky polozky
				callaza_l_sSQL = this.callaza_i_sSelectMC3_2_03.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
				// Reads a single value, the sum over the series. It is parsed as a decimal for the
				// :02: tag.
				string callaza_l_sSumme = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSQL);
				//
				string callaza_l_sShortNote = "";

				//Hlavicka dokumentu
				//------------------
				objStreamWriter.WriteLine("");	
				callaza_l_sMyVar = ":01:";
				objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );		
				callaza_l_sMyVar = ":02:";
				// Two decimals, dots replaced by commas, and right-padded to 17 characters, so the
				// :02: line has a fixed width.
				callaza_l_sFileName = CALLAZA_m_TransformNumberToString( CALLAZA_m_ParseDecimal(callaza_l_sSumme), 2, false).Replace(".", ",").PadRight(17, ' ');
				callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
				objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
				//
				callaza_l_sMyVar = ":03:";
				// Payment count, left-padded with zeros to five digits; 7 rows give "00007".
				callaza_l_sFileName = objRSSS.Rows.Count.ToString().PadLeft(5, '0');
				callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
				objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
				//
				//Kod banky
				callaza_l_sMyVar = ":04:";
				callaza_l_sFileName = callaza_l_objAdminInfo["swift"].ToString().ToUpper();
				// Only an empty code is padded, to 11 spaces. A code that is present is written at
				// its own length.
				if( callaza_l_sFileName.Length == 0 ) {
					callaza_l_sFileName = callaza_l_sFileName.PadRight(11, ' ');
				}
				callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
				objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
				//
				//Prikazce
				callaza_l_sMyVar = ":05:";
				// CALLAZA_m_GetAdminInfo fills the variable by ref. The same 35-character rule as
				// for the address applies to the name.
				CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sFileName);
				callaza_l_sFileName = callaza_l_sFileName.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
				callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
				objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
				//
				//Ulica
				if( callaza_l_sStreet != "" )
				{
					callaza_l_sMyVar = callaza_l_sStreet;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
				}
				//
				//PSC a Mesto
				if( callaza_l_sCityZip != "" )
				{
					callaza_l_sMyVar = callaza_l_sCityZip;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
				}
				//
				//Krajina                                
				if( callaza_l_sCountry != "" )
				{
					callaza_l_sMyVar = callaza_l_sCountry;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
				}
				//
				//Nazov suboru
				callaza_l_sMyVar = ":07:";
				// The numbered file name with its .CFA extension, not the full path.
				callaza_l_sFileName = callaza_a_sFileName + callaza_a_sExt;
				callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
				objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));

				//loop cez dtb s platbami
				//-----------------------
				foreach (DataRow callaza_l_drwSL in objRSSS.Rows)
				{
					callaza_l_i = callaza_l_i + 1;
					//
					//Ziskat info k BP, pol. BP sa caka vyplneny
					Hashtable bpInfo = CALLAZA_m_GetBPInfo( callaza_l_drwSL["CardCode"].ToString() );
					//
					//Ziskat info k BP Banke
					Hashtable callaza_l_objBPBankHt;
					// The partner bank data come from the payment row itself, while the partner
					// data are looked up by CardCode.
					callaza_l_objBPBankHt = CALLAZA_m_GetBPBankInfo( callaza_l_drwSL );
					//
					if( callaza_l_i == 1 )
						callaza_l_sMyVar = "";
					else
						callaza_l_sMyVar = "-}$";
					callaza_l_sMyVar = callaza_l_sMyVar + "{1:F01";
					// The own bank code is forced to exactly four characters: "75" becomes "0075",
					// and a longer code keeps its first four.
					callaza_l_sFileName = callaza_l_objAdminInfo["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					callaza_l_sMyVar = callaza_l_sMyVar + "XXXXAXXX";
					callaza_l_sMyVar = callaza_l_sMyVar + "0001";
					callaza_l_sMyVar = callaza_l_sMyVar + "000001" + "}";
					//
					callaza_l_sMyVar = callaza_l_sMyVar + "{2:I100";
					callaza_l_sFileName = callaza_l_objBPBankHt["swift"].ToString().ToUpper();
					// Builds a 12-character receiver address from the partner's BIC by inserting
					// "A" after the eighth character. "ABCDEFGH" gives "ABCDEFGHAXXX", "ABCDEF"
					// gives "ABCDEFXXAXXX", and "ABCDEFGH123" gives "ABCDEFGHA123".
					if( callaza_l_sFileName.Length <= 8 ) {
						callaza_l_sFileName = callaza_l_sFileName.PadRight(8, 'X')  + "AXXX";
					} else {
						callaza_l_sFileName = callaza_l_sFileName.PadRight(11, 'X');
						callaza_l_sFileName = callaza_l_sFileName.Substring(0,8) + "A" + callaza_l_sFileName.Substring(8,3);
					}
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					callaza_l_sMyVar = callaza_l_sMyVar + "N";
					callaza_l_sMyVar = callaza_l_sMyVar + "1}";
					//
					callaza_l_sMyVar = callaza_l_sMyVar + "{4:";
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//
					//Variabilny symbol
					callaza_l_sMyVar = ":20:";
					// The Avizo value fills exactly 16 characters: it is padded with spaces or
					// cut.
					callaza_l_sFileName = callaza_l_drwSL["Avizo"].ToString().PadRight(16, ' ').Substring(0, 16);
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//
					//Datum splatnosti; mena; suma
					callaza_l_sMyVar = ":32A:";
					callaza_l_sFileName = callaza_l_drwSL["DueDate"].ToString();
					// Keeps the first eight characters of DueDate in the same order. A shorter
					// value throws and ends in the catch, which removes the file.
					callaza_l_sFileName = callaza_l_sFileName.Substring(0,4) + callaza_l_sFileName.Substring(4,2) + callaza_l_sFileName.Substring(6,2);
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					callaza_l_sFileName = callaza_l_drwSL["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;					
					//
					callaza_l_sFileName = CALLAZA_m_TransformNumberToString( CALLAZA_m_ParseDecimal(callaza_l_drwSL["Amount"].ToString()) , 2, false).Replace(".", ",");
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
					//
					//Prikazce
					callaza_l_sMyVar = ":50:";
					CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sFileName);
					callaza_l_sFileName = callaza_l_sFileName.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//Ulica
					if( callaza_l_sStreet != "" )
					{
						callaza_l_sMyVar = callaza_l_sStreet;
						objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					}
					//
					//PSC a Mesto
					if( callaza_l_sCityZip != "" )
					{
						callaza_l_sMyVar = callaza_l_sCityZip;
						objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					}
					//
					//Krajina                                
					if( callaza_l_sCountry != "" )
					{
						callaza_l_sMyVar = callaza_l_sCountry;
						objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					}
					//
					//Ucet odosielatela
					callaza_l_sMyVar = ":52D:";
					// The sender account is written as a six-digit prefix and a ten-digit number,
					// both zero-padded on the left, giving 16 digits in total.
					callaza_l_sFileName = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_objAdminInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					callaza_l_sFileName = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_objAdminInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//
					//Ucet prijemcu
					if (callaza_l_drwSL["Charges"].ToString() == "BEN")
						callaza_l_sMyVar = "0000000000000000";
					else
					{
						callaza_l_sFileName = CALLAZA_m_GetPrefixOnlyFromAccount( callaza_l_objAdminInfo["account"].ToString() ).PadLeft(6, '0').Substring(0, 6);
						callaza_l_sMyVar = callaza_l_sFileName;
						callaza_l_sFileName = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_objAdminInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
						callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					}
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );	
					//
					//Dve meny
					callaza_l_sFileName = callaza_l_drwSL["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
					// The line carries the row's currency twice, separated by a space, for example
					// "EUR EUR".
					callaza_l_sMyVar = callaza_l_sFileName + " ";
					callaza_l_sFileName = callaza_l_drwSL["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//Typ platby Konst - 120
					if (callaza_l_drwSL["ConsSym"].ToString() != "") {
						// Pads the constant symbol to four characters and drops the first one.
						// "308" becomes "0308" and then "308", "8" becomes "008", and "1234"
						// becomes "234". Without a constant symbol, 120 is written.
						callaza_l_sMyVar = callaza_l_drwSL["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3) + " ";
					} else {
						callaza_l_sMyVar = "120 ";
					}
					// The partner's country and the partner bank's country follow as two
					// upper-case letters each, separated by a space.
					callaza_l_sFileName = bpInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName + " ";
					callaza_l_sFileName = callaza_l_objBPBankHt["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;		
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//
					//Banka prijemcu
					//SWIFT
					callaza_l_sMyVar = ":57A:";
					callaza_l_sFileName = callaza_l_objBPBankHt["swift"].ToString().ToUpper();
					// Unlike the {2: header, this pads with spaces and keeps the BIC's own
					// characters. A 6-character code becomes 8 characters, and a 9- or
					// 10-character code becomes 11.
					if(callaza_l_sFileName.Length <= 8) {
						callaza_l_sFileName = callaza_l_sFileName.PadRight(8, ' ');
					} else {
						callaza_l_sFileName = callaza_l_sFileName.PadRight(11, ' ');
					}
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//Banka prijemcu
					//Name
					callaza_l_sMyVar = ":57D:";
					// The bank name may take up to 140 characters on one line.
					callaza_l_sFileName = callaza_l_objBPBankHt["name"].ToString().ToUpper().PadRight(140, ' ').Substring(0, 140).Trim(); //bank name
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//
					//Street
					callaza_l_sFileName = callaza_l_objBPBankHt["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
					// The bank's town line is written only when the bank has a street.
					if( callaza_l_sFileName.Length > 0 ) //jej adresa
					{
						callaza_l_sMyVar = callaza_l_sFileName;
						objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
						//
						//PSC a Mesto
						callaza_l_sFileName = callaza_l_objBPBankHt["zipcode"].ToString() + " " + callaza_l_objBPBankHt["city"].ToString();
						if( callaza_l_sFileName.Length > 0 ) {
							callaza_l_sMyVar = callaza_l_sFileName.PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
							objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
						}
						// Text longer than 35 characters continues on a second line with
						// characters 36 to 70. A 50-character value gives 35 characters, then 15.
						if( callaza_l_sFileName.Length > 35 )
						{
							callaza_l_sMyVar = callaza_l_sFileName.PadRight(70, ' ').Substring(35).Trim().ToUpper();
							objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
						}
					}
					//
					//Ucet prijemcu v tvare IBAN
					callaza_l_sMyVar = ":59:";
					callaza_l_sMyVar = callaza_l_sMyVar + "/";
					// Spaces are removed from the IBAN, which is upper-cased after the slash.
					callaza_l_sFileName = callaza_l_drwSL["IBAN"].ToString().Replace(" ", "").ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
					//
					if( bpInfo["BNBU"].ToString().ToUpper() == "Y" ) {
						callaza_l_sFileName = callaza_l_objBPBankHt["acctname"].ToString().ToUpper().PadRight(140, ' ').Substring(0, 140).Trim();
					} else {
						callaza_l_sFileName = bpInfo["name"].ToString().ToUpper().PadRight(140, ' ').Substring(0, 140).Trim();
					}
					callaza_l_sMyVar = callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
					//
					//Street
					callaza_l_sFileName = bpInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
					if (callaza_l_sFileName.Length > 0)
					{
						callaza_l_sMyVar = callaza_l_sFileName;
						objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
						//
						//PSC a Mesto
						callaza_l_sFileName = bpInfo["zipcode"].ToString() + " " + bpInfo["city"].ToString();
						if (callaza_l_sFileName.Length > 0)
						{
							callaza_l_sMyVar = callaza_l_sFileName.PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
							objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
						}
						if (callaza_l_sFileName.Length > 35)
						{
							callaza_l_sMyVar = callaza_l_sFileName.PadRight(70, ' ').Substring(35).Trim().ToUpper();
							objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
						}
					}
					//
					//Norm. symbol
					//Info o platbe
					callaza_l_sMyVar = ":70:";
					//Grupovane platby
					if (callaza_a_bGroupPayments)
					{
						//
						//Pokus o najdenie syntaxe SKIP/VS1234567890/SS1234567890/KS1234

						int callaza_l_iLine = 0;
						// Collects the variable symbols of the grouped payments into lines of up
						// to 35 characters, with at most four lines. The first line carries the
						// :70: prefix.
						callaza_l_sFileName = "";
						//
						DataTable callaza_l_dtbVarSym;
						// Selects the payments merged into this grouped row by matching the row's
						// due date, IBAN, account, bank code, partner, currency and charges, each
						// with doubled quotes.
						callaza_l_sSQL = this.callaza_i_sSelectMC3_2_04.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(DueDate)", callaza_l_drwSL["DueDate"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(IBAN)", callaza_l_drwSL["IBAN"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(Account)", callaza_l_drwSL["Account"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(BankCode)", callaza_l_drwSL["BankCode"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(CardName)", callaza_l_drwSL["CardName"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(CardCode)", callaza_l_drwSL["CardCode"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(DocCur)", callaza_l_drwSL["DocCur"].ToString().Replace("'", "''"));
						callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(Charges)", callaza_l_drwSL["Charges"].ToString().Replace("'", "''"));
						callaza_l_dtbVarSym = CALLAZA_m_GetDataTable(callaza_l_sSQL);
						//
						if (callaza_l_dtbVarSym.Rows.Count > 1)
						{
							foreach (DataRow callaza_l_drwVS in callaza_l_dtbVarSym.Rows)
							{
								// Once four lines have been written, any further symbols are
								// dropped.
								if (callaza_l_iLine >= 4)
									break; //koniec cyklu

								callaza_l_sShortNote = callaza_l_drwVS["VarSym"].ToString().Trim();
								//
								if (callaza_l_sFileName.Length < 35 - callaza_l_sShortNote.Length)
								{
									callaza_l_sFileName = callaza_l_sFileName + callaza_l_sShortNote + " ";
								}
								else if (callaza_l_sFileName.Length == 35 - callaza_l_sShortNote.Length)
								{
									callaza_l_sFileName = callaza_l_sFileName + callaza_l_sShortNote;
								}
								else
								{
									callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
									objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
									callaza_l_iLine++;
									callaza_l_sMyVar = "";
									callaza_l_sFileName = callaza_l_sShortNote + @";" ;
								}
							}
							//
							//Pridat aj zvysok, ak tam nejaky je
							if ((callaza_l_iLine < 4) && (callaza_l_sFileName != ""))
							{
								callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
								objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false) );
							}
						}
						else
						{
							callaza_l_sShortNote = callaza_l_drwSL["VarSym"].ToString().Trim();
							callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sShortNote;
							objStreamWriter.WriteLine( CALLAZA_m_PrekodujRetazec( callaza_l_sMyVar, "", false) );
						}
					}
					else
					{
						callaza_l_sShortNote = callaza_l_drwSL["VarSym"].ToString().Trim();
						callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sShortNote;
						objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
					}
					//
					//Who wants to pay fees
					callaza_l_sMyVar = ":71A:";
					// Charges are cut or padded to three upper-case characters.
					callaza_l_sFileName = callaza_l_drwSL["Charges"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//Special conditions; SWIFT
					callaza_l_sMyVar = ":72:";
					// Fixed content for the :72: line.
					callaza_l_sFileName = "00 00 00 00";
					callaza_l_sMyVar = callaza_l_sMyVar + callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//space
					callaza_l_sFileName = "";
					callaza_l_sMyVar = callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));	
					//
					//Norm. symbol
					callaza_l_sFileName = callaza_l_drwSL["VarSym"].ToString().Trim();
					callaza_l_sMyVar = callaza_l_sFileName;
					objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
					//
					//
					//End of file
					if (callaza_l_i == objRSSS.Rows.Count)
					{
						callaza_l_sMyVar = "-}";
						objStreamWriter.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sMyVar, "", false));
					}
				}
				//
				objStreamWriter.Flush();
				// The writer is closed before the attributes change, so the read-only flag is set
				// on a finished file.
				objStreamWriter.Close();

				//Synch. with ReadOnly
				File.SetAttributes( callaza_a_sOutputFile,
					FileAttributes.ReadOnly | FileAttributes.Archive );
				//
				callaza_l_bRetOK = true;
			}
			catch( Exception ex )
			{
				// On failure after the file was opened, the writer is closed and the file deleted.
				// Errors from this are swallowed so the original message is still shown.
				if( objStreamWriter != null )
				{
					try
					{
						objStreamWriter.Close();
						// The path is rebuilt from the current file name and extension and stored
						// in the out parameter before the delete.
						File.Delete( callaza_a_sOutputFile = callaza_a_sPathOut
							+ callaza_a_sFileName + callaza_a_sExt );
					}
					catch { }
				}
				try
				{
					// Runs the series' delete statement, with quotes doubled, only when a series
					// was given. Its own errors are ignored.
					if( callaza_a_sSeries != "" ) {
						callaza_l_sSQL = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries.Replace("'", "''"));
						CALLAZA_m_ExecSQLCommand(callaza_l_sSQL);
					}
				}
				catch	{ }
				// Reached after the cleanup. The return below then reports false. A null payment
				// table also ends up here, through the exception raised when its rows are read.
				CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
			}
			return callaza_l_bRetOK;
		}
		/// <summary>
		/// Writes the SEPA XML variant. It builds the group header and one PmtInf block per
		/// due-date row as XML text, assembles them under the pain.001 root and saves the document
		/// in UTF-8 with indentation. Unlike the text variant it keeps the caller's extension, and
		/// it releases both data tables in finally.
		/// </summary>
		public bool CALLAZA_m_CreateFile_SEPA05( string callaza_a_sStrOut,
			string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
			int callaza_a_iLength, string callaza_a_sPayMethCod,
			bool callaza_a_bGroupPayments, string callaza_a_sSeries,
			out string callaza_a_sOutputFile)
		{
			//Premenne
			bool callaza_l_bRetOK = false; 
			callaza_a_sOutputFile = "";
			System.Xml.XmlTextWriter objXmlTextWriter = null;
			string callaza_l_sSQL;
			DataTable callaza_l_dtbPLPR = null;
			DataTable callaza_l_dtbSepa = null;

			//Spracovanie
			try
			{
				//Premenne
				int callaza_l_i = 0;
				string callaza_l_sMyVar = "";
				string callaza_l_sFileName;

				//Vygenerovanie dalsiu radu/spravy a hlavicka suboru/davky
				//Vytiahnut detail z tabulku na vystup do suboru
				callaza_l_sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
				// The same payment-row template as the text variant, with Grouped set from the
				// flag.
				callaza_l_sSQL = callaza_l_sSQL.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");  //0 - grouping was not chosen; 1 - grouping was chosen.
				callaza_l_dtbPLPR = CALLAZA_m_GetDataTable(callaza_l_sSQL);
				//
				callaza_l_sSQL = this.callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
				// One row per due date of the series. Each row becomes one PmtInf block, and its
				// InstP column selects instant payment.
				callaza_l_dtbSepa = CALLAZA_m_GetDataTable(callaza_l_sSQL);
				//
				callaza_l_sSQL = this.callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''")); //celkovyp pocet vsetkych transakcii
				// A single value parsed as a decimal. It is written as CtrlSum and is not
				// recomputed from the rows.
				decimal callaza_l_dTotSum = CALLAZA_m_ParseDecimal( CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSQL) );

				//Kontrola, ci vratony datatable (callaza_l_dtbPLPR) nieje chyba
				if( (callaza_l_dtbPLPR != null) && (callaza_l_dtbPLPR.Rows.Count == 1) && (callaza_l_dtbPLPR.Columns.Count == 1) && (callaza_l_dtbPLPR.Columns[0].ColumnName == "ERR") )
				{
					//Predavany parameter funkcie schranenny do stringu (cislo chyby)
					callaza_l_sMyVar = callaza_l_dtbPLPR.Rows[0][0].ToString();
					//Chybove oznamenie
					callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness( callaza_i_clsAddOn.CALLAZA_p_AddOnCode , "CALLAZA_SP", callaza_l_sMyVar );
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
					CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg ,  1 , "OK", "" , "" );
					//Koniec funkcie
					return callaza_l_bRetOK;
				}

				//Vygenerovanie cislenia suboru
				if( CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false )
				{
					return callaza_l_bRetOK;
				}
				//Long enough filename
				string callaza_l_sMsgInfIm = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
				// The caller's extension is kept here, unlike the text variant.
				callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

				//Ziskat vlastne info: Firma = Name, RC, DIC, ICO, adresa, mesto, PSC, stat
				Hashtable callaza_l_objPLPRHt = CALLAZA_m_GetMyBankInfo( callaza_a_sPayMethCod, false );

				//Ziskat vlastne info: Name, RC, DIC, ICO, adresa, mesto, PSC, stat
				string callaza_l_sQuote = "\"";
				// 35 characters for address parts and the town, and 70 for names.
				int callaza_l_iNameLen = 35;
				int callaza_l_iNameLenMax = 70;
				CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sMyVar);
				// The company name is cleaned for XML, passed through CALLAZA_m_PrekodujRetazec
				// and then limited to 70 characters.
				string callaza_l_sCompName = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_sMyVar), "", false);
				callaza_l_sCompName = callaza_l_sCompName.PadRight( callaza_l_iNameLenMax , ' ').Substring( 0 , callaza_l_iNameLenMax ).Trim();
				//
				//Ziskat firemne info: Add Adress in CompanyInfo
				string callaza_l_sCompStreet;
				string callaza_l_sCompCityZip;
				string callaza_l_sCompCountry;
				// The last argument is true here, while the text variant passes false.
				CALLAZA_m_GetCompanyAddresses( out callaza_l_sCompStreet, out callaza_l_sCompCityZip, out callaza_l_sCompCountry, true );
				//Normalize length
				callaza_l_sCompStreet = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_sCompStreet).PadRight(callaza_l_iNameLen, ' ').Substring(0, callaza_l_iNameLen).Trim() ,"", false);
				callaza_l_sCompCityZip = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_sCompCityZip).PadRight(callaza_l_iNameLen, ' ').Substring(0, callaza_l_iNameLen).Trim() , "" , false);
				// The Country value is written as the debtor's Ctry code. The country from the
				// address call is used only to decide whether an address block is written at all.
				CALLAZA_m_GetAdminInfo("Country", ref callaza_l_sMyVar);
				string callaza_l_sCompCountryCode = callaza_l_sMyVar;
				//
				Hashtable callaza_l_objCompAddress = CALLAZA_m_CompanyAddresseADM1();
				string callaza_l_sCompCity = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_objCompAddress["city"].ToString()).PadRight(callaza_l_iNameLen, ' ').Substring(0, callaza_l_iNameLen).Trim() , "" , false);
				// Get datetime
				string callaza_l_sCreDtTm = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");//Get type date for MS and PMT
				// Shared stem of the message, payment and instruction IDs: the time stamp plus the
				// file-number suffix. The MS-, PM- and IN- prefixes keep the three kinds apart.
				string callaza_l_sMSMPMT_Umbrella = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + callaza_l_sMsgInfIm;

				//============================
				//Vynorovanie XML pre SEPA CCT
				//============================
				XmlDocument objXmlDoc = new XmlDocument(); //XML Document

				//XML hlavicky a footer
				callaza_l_sMyVar = "<?xml version='1.0' encoding='UTF-8'?>";
				// The root element carries the pain.001.001.03 default namespace and schema
				// location. The empty Document is loaded first and filled later through InnerXml.
				callaza_l_sMyVar = callaza_l_sMyVar + "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>";
				callaza_l_sMyVar = callaza_l_sMyVar + "</Document>";
				objXmlDoc.LoadXml(callaza_l_sMyVar);

				// The root element's content is replaced at the end, so the XML declaration and
				// root loaded here stay in place.
				XmlElement objXmlRoot = objXmlDoc.DocumentElement; //document element is a readonly property

				//XML fragmenty
				XmlDocumentFragment objXmlFrag = objXmlDoc.CreateDocumentFragment();
				XmlDocumentFragment objXmlFragGroupHeader = objXmlDoc.CreateDocumentFragment();
				XmlDocumentFragment objXmlFragPmtFragments = objXmlDoc.CreateDocumentFragment();

				//------------------------------
				//Group Header jedna (v inom XML subore moze byt aj viac)
				//
				callaza_l_sMyVar = "<GrpHdr>";
				//Message Identification
				callaza_l_sFileName = "MS" + "-" + callaza_l_sMSMPMT_Umbrella;
				// The message ID ends with _sAddonVersionNum followed by "N".
				callaza_l_sMyVar = callaza_l_sMyVar + "<MsgId>" + callaza_l_sFileName + "-" + _sAddonVersionNum + "N"  + "</MsgId>";
				//Creation date and time
				callaza_l_sMyVar = callaza_l_sMyVar + "<CreDtTm>" + callaza_l_sCreDtTm + "</CreDtTm>";
				//
				//Number of Transactions
				callaza_l_sFileName = callaza_l_dtbPLPR.Rows.Count.ToString();
				callaza_l_sMyVar = callaza_l_sMyVar + "<NbOfTxs>" + callaza_l_sFileName + "</NbOfTxs>";
				//Control Sum
				callaza_l_sFileName = CALLAZA_m_TransformNumberToString(callaza_l_dTotSum, 2);
				callaza_l_sMyVar = callaza_l_sMyVar + "<CtrlSum>" + callaza_l_sFileName + "</CtrlSum>";
				//Prikazce platby nastran tohoto
				callaza_l_sMyVar = callaza_l_sMyVar + "<InitgPty>";
				callaza_l_sMyVar = callaza_l_sMyVar + "<Nm>" + callaza_l_sCompName + "</Nm>";
				//
				callaza_l_sMyVar = callaza_l_sMyVar + "<Id>";
				//
				callaza_l_sMyVar = callaza_l_sMyVar + "<OrgId>";
				callaza_l_sMyVar = callaza_l_sMyVar + "<Othr>";
				CALLAZA_m_GetAdminInfo("AdditionalIdNumber", ref callaza_l_sFileName);
				// Spaces are removed, then the value is zero-padded to ten characters and cut to
				// the first ten: "123 456" becomes "0000123456".
				callaza_l_sFileName = callaza_l_sFileName.Replace(" ", "").PadLeft(10, '0').Substring(0, 10);
				callaza_l_sMyVar = callaza_l_sMyVar + "<Id>" + callaza_l_sFileName + "</Id>";
				callaza_l_sMyVar = callaza_l_sMyVar + "</Othr>";
				callaza_l_sMyVar = callaza_l_sMyVar + "</OrgId>";
				//
				callaza_l_sMyVar = callaza_l_sMyVar + "</Id>";
				callaza_l_sMyVar = callaza_l_sMyVar + "</InitgPty>";
				//
				callaza_l_sMyVar = callaza_l_sMyVar + "</GrpHdr>";
				// Assigning InnerXml parses the text. Malformed markup, for example from an
				// uncleaned value, throws an XmlException here and ends in the catch.
				objXmlFragGroupHeader.InnerXml = callaza_l_sMyVar;
				//

				//Castka za jeden radek ObdA_prikaz
				//---------------------------------
				string callaza_l_sTempMyVar = "";
				string callaza_l_sTempMyVarMain = "";
				string callaza_l_sTxInfMain = "";
				//
				string callaza_l_sCreDtBfore;
				// callaza_l_i numbers the PmtInf blocks from 1. Each block collects all payment
				// rows with the same DueDate string.
				foreach (DataRow callaza_l_drwSepa in callaza_l_dtbSepa.Rows)
				{
					callaza_l_i = callaza_l_i + 1;
					//
					callaza_l_sTxInfMain = "";
					//
					callaza_l_sCreDtBfore = callaza_l_drwSepa["DueDate"].ToString();
					// Restarts at 1 for each due date, so instruction IDs look like IN-…-2-3 for
					// the third payment of the second block.
					int callaza_l_iSidebCnt = 0;
					// The DueDate text goes straight into a DataTable filter expression, so it
					// must match the payment rows' DueDate values as compared by DataTable.Select.
					DataRow[] callaza_l_arrDataRows = callaza_l_dtbPLPR.Select("DueDate='" + callaza_l_sCreDtBfore + "'");
					//
					//Platby s rovnakym datumom splatnosti
					foreach (DataRow callaza_l_drwPLPR in callaza_l_arrDataRows)
					{
						//
						callaza_l_iSidebCnt = callaza_l_iSidebCnt + 1;
						//
						//Ziskat info k BP, pol. BP sa caka vyplneny
						Hashtable callaza_l_objBPHt = CALLAZA_m_GetBPInfo( callaza_l_drwPLPR["CardCode"].ToString() );
						//
						//Ziskat info k BP Banke
						Hashtable callaza_l_objBPBankHt;
						callaza_l_objBPBankHt = CALLAZA_m_GetBPBankInfo( callaza_l_drwPLPR );
						//
						callaza_l_sTempMyVar = "<CdtTrfTxInf>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PmtId>";
						callaza_l_sMyVar = "IN" + "-" + callaza_l_sMSMPMT_Umbrella + "-" + callaza_l_i.ToString() + "-" + callaza_l_iSidebCnt.ToString();
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<InstrId>" + callaza_l_sMyVar + "</InstrId>";
						callaza_l_sMyVar = "";
						//
						//VS, pripadne doplnit o neho avizo
						if( callaza_l_drwPLPR["Avizo"].ToString() != "" ) {
							callaza_l_sMyVar = callaza_l_sMyVar + "/VS" + callaza_l_drwPLPR["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
						} else {
							callaza_l_sMyVar = callaza_l_sMyVar + "/VS" + callaza_l_drwPLPR["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						//
						//SS (short optional reference for utility payments):
						if( callaza_l_drwPLPR["SpecSym"].ToString().Trim() != "" ) {
							callaza_l_sMyVar = callaza_l_sMyVar + "/SS" + callaza_l_drwPLPR["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						} else {
							callaza_l_sMyVar = callaza_l_sMyVar + "/SS";
						}
						//
						//Konst:
						if( callaza_l_drwPLPR["ConsSym"].ToString().Trim() != "" ) {
							// KS keeps its first four characters after zero-padding: "308" becomes
							// "0308".
							callaza_l_sMyVar = callaza_l_sMyVar + "/KS" + callaza_l_drwPLPR["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
						} else {
							callaza_l_sMyVar = callaza_l_sMyVar + "/KS";
						}
						//
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<EndToEndId>" + callaza_l_sMyVar + "</EndToEndId>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PmtId>";
						//
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Amt>";
						callaza_l_sMyVar = callaza_l_drwPLPR["DocCur"].ToString();
						// The currency code is written into the Ccy attribute unchanged.
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<InstdAmt Ccy=" + callaza_l_sQuote + callaza_l_sMyVar + callaza_l_sQuote + ">";
						// The amount has two decimals, in the format
						// CALLAZA_m_TransformNumberToString gives without its third argument.
						callaza_l_sMyVar = CALLAZA_m_TransformNumberToString( CALLAZA_m_ParseDecimal(callaza_l_drwPLPR["Amount"].ToString()), 2);
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + callaza_l_sMyVar + "</InstdAmt>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</Amt>";
						//
						callaza_l_sMyVar = callaza_l_drwPLPR["Charges"].ToString();
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<ChrgBr>" + callaza_l_sMyVar + "</ChrgBr>";
						//
						//Banka prijemcu
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<CdtrAgt>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<FinInstnId>";
						// The partner bank's BIC is written as stored, without the padding used in
						// the text variant.
						callaza_l_sMyVar = callaza_l_objBPBankHt["swift"].ToString();
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<BIC>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + callaza_l_sMyVar + "</BIC>";
						//
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</FinInstnId>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</CdtrAgt>";
						//
						//Prijemca
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Cdtr>";
						//
						if( callaza_l_objBPHt["BNBU"].ToString().ToUpper() == "Y" ) {
							callaza_l_sMyVar = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2( callaza_l_objBPBankHt["acctname"].ToString() ).PadRight( callaza_l_iNameLenMax , ' ').Substring( 0 , callaza_l_iNameLenMax ).Trim(),"", false);
						} else {
							callaza_l_sMyVar = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML2( callaza_l_drwPLPR["CardName"].ToString() ).PadRight( callaza_l_iNameLenMax , ' ').Substring( 0 , callaza_l_iNameLenMax ).Trim(), "", false);
						}
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Nm>" + callaza_l_sMyVar + "</Nm>";
						//Podmienka if - podiel na vystupe zavisi od nastavenia platobnej metody
						if( callaza_l_objPLPRHt["spec1"].ToString() == "Y" )
						{
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PstlAdr>";
							callaza_l_sMyVar = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML2( callaza_l_objBPHt["city"].ToString() ).PadRight( callaza_l_iNameLen , ' ').Substring( 0 , callaza_l_iNameLen ).Trim(),"", false);
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<TwnNm>" + callaza_l_sMyVar + "</TwnNm>";
							callaza_l_sMyVar = callaza_l_objBPHt["countrycode"].ToString();
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Ctry>" + callaza_l_sMyVar + "</Ctry>";
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PstlAdr>";
						}
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</Cdtr>";
						//
						//Ucet prijemcu
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<CdtrAcct>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Id>";
						callaza_l_sMyVar = callaza_l_drwPLPR["IBAN"].ToString().Replace(" ", "");
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<IBAN>" + callaza_l_sMyVar + "</IBAN>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</Id>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</CdtrAcct>";
						//
						callaza_l_sMyVar = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML(callaza_l_drwPLPR["Pozn"].ToString()), "", false);
						if(callaza_l_sMyVar != "")
						{
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<RmtInf>";
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Ustrd>" + callaza_l_sMyVar + "</Ustrd>";
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</RmtInf>";
						}
						//
						//
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</CdtTrfTxInf>";
						//
						callaza_l_sTxInfMain = callaza_l_sTxInfMain + callaza_l_sTempMyVar;
					}
					//
					//Platba jednej CreDate
					callaza_l_sTempMyVar = "<PmtInf>";
					// Payment-information ID of this block, numbered by callaza_l_i.
					callaza_l_sMyVar = "PM" + "-" + callaza_l_sMSMPMT_Umbrella + "-" + callaza_l_i.ToString();
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PmtInfId>" + callaza_l_sMyVar + "</PmtInfId>";
					//
					//Platobna metoda
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PmtMtd>TRF</PmtMtd>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<BtchBookg>false</BtchBookg>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PmtTpInf>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<InstrPrty>NORM</InstrPrty>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<SvcLvl>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Cd>SEPA</Cd>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</SvcLvl>";
					//
					//Okamzita platba
					if (callaza_l_drwSepa["InstP"].ToString() == "1")
					{
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<LclInstrm>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Cd>INST</Cd>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</LclInstrm>";
					}
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PmtTpInf>";
					//
					//Reqd exec
					callaza_l_sMyVar = CALLAZA_m_DateToSep( callaza_l_sCreDtBfore, "-" );
					// The requested execution date is the block's due date after
					// CALLAZA_m_DateToSep with "-".
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<ReqdExctnDt>" + callaza_l_sMyVar + "</ReqdExctnDt>";
					//
					//Platitel
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Dbtr>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Nm>" + callaza_l_sCompName + "</Nm>";
					//Podmienka if - podiel na vystupe zavisi od nastavenia platobnej metody
					if( callaza_l_objPLPRHt["spec1"].ToString() == "Y" )
					{
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PstlAdr>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<TwnNm>" + callaza_l_sCompCity + "</TwnNm>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Ctry>" + callaza_l_sCompCountryCode + "</Ctry>";
						callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PstlAdr>";
					}
					else
					{
						if(callaza_l_sCompStreet + callaza_l_sCompCityZip + callaza_l_sCompCountry != "")
						{
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<PstlAdr>";
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Ctry>" + callaza_l_sCompCountryCode + "</Ctry>";
							if(callaza_l_sCompStreet!="")
								callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<AdrLine>" + callaza_l_sCompStreet + "</AdrLine>";
							if(callaza_l_sCompCityZip!="")
								callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<AdrLine>" + callaza_l_sCompCityZip + "</AdrLine>";
							callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PstlAdr>";
						}
					}
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</Dbtr>";
					//
					//Ucet odosielatela
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<DbtrAcct>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<Id>";
					// Own IBAN with spaces removed, from the payment method's bank data.
					callaza_l_sMyVar = callaza_l_objPLPRHt["iban"].ToString().Replace(" ","");
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<IBAN>" + callaza_l_sMyVar + "</IBAN>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</Id>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</DbtrAcct>";
					//
					//
					//Banka odosielatela
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<DbtrAgt>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<FinInstnId>";
					//
					callaza_l_sMyVar = callaza_l_objPLPRHt["swift"].ToString();
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "<BIC>" + callaza_l_sMyVar + "</BIC>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</FinInstnId>";
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</DbtrAgt>";
					//
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + callaza_l_sTxInfMain;
					//
					//Platba jednej CreDate
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</PmtInf>";
					// Blocks are concatenated in the order of the due-date rows.
					callaza_l_sTempMyVarMain = callaza_l_sTempMyVarMain + callaza_l_sTempMyVar;;
					//
				}

				//Pridaj dokopy
				objXmlFragPmtFragments.InnerXml = callaza_l_sTempMyVarMain;
				//
				// --------------
				// --------------
				//Dopridat
				callaza_l_sTempMyVar = "<CstmrCdtTrfInitn>";		//povinny hlavny node rootu
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + objXmlFragGroupHeader.InnerXml;
					callaza_l_sTempMyVar = callaza_l_sTempMyVar + objXmlFragPmtFragments.InnerXml;
				callaza_l_sTempMyVar = callaza_l_sTempMyVar + "</CstmrCdtTrfInitn>";
				objXmlFrag.InnerXml = callaza_l_sTempMyVar;
				//
				//
				objXmlRoot.InnerXml = objXmlFrag.InnerXml;
				//


				//Save file
				objXmlTextWriter = new XmlTextWriter( callaza_a_sOutputFile, System.Text.Encoding.UTF8 );
				objXmlTextWriter.Formatting = Formatting.Indented;
				// WriteContentTo writes the XML declaration node and the root, not just the root.
				objXmlDoc.WriteContentTo(objXmlTextWriter);
				//
				objXmlTextWriter.Flush();
				// The writer is closed before the attributes change, so the read-only flag is set
				// on a finished file.
				objXmlTextWriter.Close();

				//Synch. with ReadOnly
				File.SetAttributes( callaza_a_sOutputFile, FileAttributes.ReadOnly | FileAttributes.Archive );
				//
				callaza_l_bRetOK = true;
			}
			catch( Exception ex )
			{
				if( objXmlTextWriter != null )
				{
					try
					{
						objXmlTextWriter.Close();
						// The path is rebuilt from the current file name and extension and stored
						// in the out parameter before the delete.
						File.Delete( callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt );
					}
					catch { }
				}
				try
				{
					// The same series delete as in the text variant, with its own errors ignored.
					if( callaza_a_sSeries != "" ) {
						callaza_l_sSQL = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries.Replace("'", "''"));
						CALLAZA_m_ExecSQLCommand(callaza_l_sSQL);
					}
				}
				catch	{ }
				CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
			}
			finally
			{
				// Runs on every path, including the early returns, so both tables are handed to
				// CALLAZA_m_ReleaseDataTable even when they are still null.
				CALLAZA_m_ReleaseDataTable(callaza_l_dtbPLPR);
				CALLAZA_m_ReleaseDataTable(callaza_l_dtbSepa);
			}
			// Stays false unless the file was written and its attributes set.
			return callaza_l_bRetOK;
		}
	}
}
