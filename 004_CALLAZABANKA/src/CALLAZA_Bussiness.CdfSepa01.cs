/*
 * Builds bank payment-order files for one payment series in two formats: a comma-delimited ASCII
 * text file with one record per payment, and an ISO 20022 pain.001.001.03 credit-transfer XML
 * file. Both methods put the series and grouping flag into the shared query text
 * callaza_i_sSelectPLPR_01 and treat a one-row, one-column result named ERR as an error code. They
 * then get the next file name from CALLAZA_m_GetNextFileNameDB and look up the paying bank once
 * and each business partner and partner bank per payment row. A finished file is made read-only.
 * On any exception the partial file is deleted and the series' rows are removed with
 * callaza_i_sSelectDeleteBABO1.
 */
using System;
using System.Data;
using DataTable = System.Data.DataTable; // SAPbouiCOM has a DataTable too
using System.Data.SqlClient;
using System.Collections;
using System.Security.Cryptography;
using SAPbouiCOM;
using SBODI = SAPbobsCOM;

using System.Xml;


namespace CALLAZA.BANKA
{		
	
	//------------------------------------+
	public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
	{
		//--------------------------------------+
		private bool			//
			CALLAZA_m_CreateFile_CDF_Z(
				string			callaza_a_sStrOut,
				string			callaza_a_sPathOut,
				string			callaza_a_sFileName,
				string			callaza_a_sExt,
				int				callaza_a_iLength,
				string			callaza_a_sPayMethCod,
				bool			callaza_a_bGroupPayments,
				string			callaza_a_sSeries,
				out string		callaza_a_sOutputFile
			)
		{
			// Writes the text format, one line per payment row with fields in a fixed order, some
			// wrapped in quote marks and some bare. Returns true only after the file is closed and
			// marked read-only. Returns false on an ERR result, when no file name can be obtained,
			// or after an exception.
			bool
				callaza_l_bReturnVal				= false;
		
			// Stays empty until a file path is known, so on the early returns the caller gets "".
			callaza_a_sOutputFile					= "";
			System.IO.StreamWriter callaza_l_clsFile = null;
			string callaza_l_sSQL_Statement; 
			int callaza_l_iCounter;
			string callaza_l_sMyName, callaza_l_sTMP; 
			string callaza_l_sQuoteMark;
			string callaza_l_sDelim;
			string callaza_l_sEndLine;
			string callaza_l_sErrCode;
			//--------
			DataTable callaza_l_dtResults = new DataTable(), 
				callaza_l_dtResults2 = new DataTable();
			Hashtable callaza_l_htMyBankInfo, callaza_l_htBPBankInfo, callaza_l_htBPInfo;
			//
			try 
			{

				callaza_l_iCounter = 0;
				//
				callaza_l_sQuoteMark = "\"";
				callaza_l_sDelim = ",";
				// The ESC character separates sub-lines inside one quoted field, such as name,
				// street, city and country. The record itself ends with the newline that WriteLine
				// adds.
				callaza_l_sEndLine = "\x1B";

				// The two branches differ only in the Grouped value, "1" or "0". The series string
				// is pasted into the SQL text as given.
				if (callaza_a_bGroupPayments)
				{
					callaza_l_sSQL_Statement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
					callaza_l_sSQL_Statement = callaza_l_sSQL_Statement.Replace("callaza_parameter(Grouped)", "1");
					callaza_l_dtResults2 = CALLAZA_m_GetDataTable( callaza_l_sSQL_Statement );
				}
				else
				{
					callaza_l_sSQL_Statement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
					callaza_l_sSQL_Statement = callaza_l_sSQL_Statement.Replace("callaza_parameter(Grouped)", "0"); 
					callaza_l_dtResults2 = CALLAZA_m_GetDataTable( callaza_l_sSQL_Statement );
				}

				//
				// Check errors....
				//
				if (callaza_l_dtResults2 != null && 
					callaza_l_dtResults2.Rows.Count == 1 && 
					callaza_l_dtResults2.Columns.Count == 1 && 
					callaza_l_dtResults2.Columns[0].ColumnName == "ERR")
				{
					// The error convention is a single cell under a column named ERR, holding a
					// code that CALLAZA_m_GetErrMsgBusiness turns into text for the add-on and
					// "CALLAZA_SP".
					callaza_l_sErrCode = callaza_l_dtResults2.Rows[0][0].ToString();
					callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness( callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode );
					// The %par1% placeholder becomes a line break, so the message box shows the
					// text on separate lines.
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace( "%par1%", "\r\n");
					this.CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg, 1, "OK", "", "" );
					// No file exists yet at this point, and returning here does not enter the
					// catch block, so nothing is deleted.
					return callaza_l_bReturnVal;
				}

				//
				// Ziskam nazov nasledujuceho suboru....
				//
				if (! CALLAZA_m_GetNextFileNameDB( callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName ) )
					return callaza_l_bReturnVal;
				// callaza_a_sFileName now holds the generated name, which the catch block also
				// uses to rebuild the path. The suffix is its last callaza_a_iLength characters: a
				// length of 5 on "PAY00042" gives "00042". A length larger than the name throws
				// and lands in the catch block.
				callaza_l_sTMP = callaza_a_sFileName.Substring( callaza_a_sFileName.Length - callaza_a_iLength ); 

				//
				//
				//
				callaza_l_clsFile = new System.IO.StreamWriter( callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.ASCII );
				// The path is a plain concatenation, so callaza_a_sPathOut must already end with a
				// separator. The writer above overwrites any existing file and uses ASCII
				// encoding, which writes every non-ASCII character, such as a letter with a
				// diacritic, as '?'.
				callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

				//
				// Ziskam informacie o mojej banke (od ktorej idu prostriedky)
				//
				callaza_l_htMyBankInfo = CALLAZA_m_GetMyBankInfo( callaza_a_sPayMethCod, false );

				//
				// Zapisovanie zaznamov.....
				//
				foreach( DataRow callaza_l_drPaym in callaza_l_dtResults2.Rows )
				{

					callaza_l_iCounter++;

					// Informacie o Obchodnom partnerovi
					callaza_l_htBPInfo = CALLAZA_m_GetBPInfo( callaza_l_drPaym["CardCode"].ToString() );
					callaza_l_htBPBankInfo = CALLAZA_m_GetBPBankInfo( callaza_l_drPaym );

					//
					callaza_l_sTMP = "";

					callaza_l_sTMP = "";
					// Meno priezvisko...
					callaza_l_sTMP = callaza_l_drPaym["CardName"].ToString().PadRight( 20, ' ' ).Substring( 0, 20 ).Trim();
					// PadRight followed by Substring(0, 20) cannot throw on short names and cuts
					// long ones to 20 characters. Trim then removes the padding, so "ABC" stays
					// "ABC" and a 26-character name keeps its first 20. The same idiom with 35,
					// 34, 11 or 3 limits every later field.
					callaza_l_sMyName = callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Meno a adresa prijemcu ====
					//  Ak je zakaznik povoleny pouzit meno na ucte - pouzijem meno z BP accountu, ak nie
					//    pouzijem meno Busines partnera......
					//
					//  ==== ulica ====
					//
					//  ==== mesto ====
					//
					//  ==== krajina ====
					//  
					if ( callaza_l_htBPInfo["BNBU"].ToString().ToUpper() == "Y" )
					{
						// When the partner's BNBU flag is "Y" in any letter case, the bank account
						// name is used. Otherwise the partner's "name" entry is used.
						callaza_l_sTMP = callaza_l_htBPBankInfo["acctname"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					}
					else
					{
						callaza_l_sTMP = callaza_l_htBPInfo["name"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					}
					//
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPInfo["street"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPInfo["city"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					// The country is the last sub-line and gets no ESC after it, so the field
					// holds four sub-lines joined by three ESC characters.
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPInfo["countrycode"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim();
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Cislo uctu prijemcu - IBAN ====
					//  Bez medzier.
					//
					callaza_l_sTMP = callaza_l_drPaym["IBAN"].ToString().Replace(" ", "").PadRight( 34, ' ' ).Substring( 0, 34 ).Trim();
					// Spaces are removed before the 34-character cut, so "AB12 3456" becomes
					// "AB123456".
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== BANKA Prijemcu ====
					//
					// Nazov banky prijemcu
					callaza_l_sTMP = callaza_l_htBPBankInfo["name"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					// Adresa banky prijemcu
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPBankInfo["street"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					// Adresa banky prijemcu
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPBankInfo["city"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine;
					// Krajina
					callaza_l_sTMP = callaza_l_sTMP + callaza_l_htBPBankInfo["countrycode"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim();
					//
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== SWIFT banky prijemcu ====
					callaza_l_sTMP = callaza_l_htBPBankInfo["swift"].ToString().PadRight( 11, ' ' ).Substring( 0, 11 ).Trim();
					//
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== kod meny ====
					//
					callaza_l_sTMP = callaza_l_drPaym["DocCur"].ToString().PadRight( 3, ' ' ).Substring( 0, 3 );
					// The currency is cut or padded to exactly 3 characters and not trimmed, so a
					// two-letter value such as "EU" is written as "EU ".
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Suma platby ====
					//
					callaza_l_sTMP = CALLAZA_m_TransformNumberToString( CALLAZA_m_ParseDecimal( callaza_l_drPaym["Amount"].ToString() ), 2 ).Replace( ".", ",");
					// The amount is formatted with 2 decimals and every point is replaced by a
					// comma. If the formatter returns "1234.50", the field reads "1234,50", which
					// stays one field only because it is quoted.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					// ====  Konstantny symbol =====
					//
					if (callaza_l_drPaym["ConsSym"].ToString() != "")
					{
						// PadLeft to 4 and then Substring(1, 3) keep three characters. "308"
						// becomes "0308" and then "308", "8" becomes "008", and a five-character
						// "12345" gives "234".
						callaza_l_sTMP = callaza_l_drPaym["ConsSym"].ToString().PadLeft( 4, '0' ).Substring( 1, 3 );
					}
					else
					{
						// An empty constant symbol falls back to the literal "120".
						callaza_l_sTMP = "120";
					}
					// This field and the next three are written without quote marks.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sTMP + callaza_l_sDelim;

					//
					// ====  Pokyny k prevodu ====
					//  Kod krajiny banky prijemcu
					// 
					callaza_l_sTMP = callaza_l_htBPBankInfo["countrycode"].ToString().PadRight( 35, ' ' ).Substring( 0, 35 ).Trim();
					// The partner bank's country code is written a second time, here as a bare
					// field.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sTMP + callaza_l_sDelim;

					//
					// Poplatky
					//  3 - Platia oba (SHA), 1 - Platím ja za mna (OUR), 2 - BEN = Prijemca za seba
					//
					switch( callaza_l_drPaym["Charges"].ToString() )
					{
						// OUR maps to 1 and BEN to 2.
						case "OUR":
							callaza_l_sTMP = "1";
							break;

						case "BEN":
							callaza_l_sTMP = "2";
							break;

						// Any other code, including an empty one, falls through to 3.
						case "SHA":
						default:
							callaza_l_sTMP = "3";
							break;
					}
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sTMP + callaza_l_sDelim;

					// Vsetky poplatky nad urovnou SHA...
					callaza_l_sTMP = "1";
					// This constant is written for every record, whatever the Charges value.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sTMP + callaza_l_sDelim;

					//
					//  ==== Cislo uctu platiteľa ====
					//

                    
                    callaza_l_sTMP = callaza_l_htMyBankInfo["account"].ToString();
					// The payer account comes from the "account" entry of the paying bank data and
					// is written without trimming or a length cut.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;
                  
					//
					//  ==== Avizo platiteľa (3 riadky) ====
					//  Riadky sa oddeluju \x1B.
					//
					//  Info o odberatelovi
					callaza_l_sTMP = ("ID: " + callaza_l_htBPInfo["id"].ToString()).PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine; 
					//  VS
					if (callaza_l_drPaym["Avizo"].ToString() != "")
					{
						// The VS line uses Avizo when it is non-empty and VarSym otherwise. The
						// 35-character cut includes the "VS: " prefix, so at most 31 characters of
						// the value survive.
						callaza_l_sTMP = callaza_l_sTMP + ("VS: " + callaza_l_drPaym["Avizo"].ToString() ).PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine; 
					}
					else
					{
						callaza_l_sTMP = callaza_l_sTMP + ("VS: " + callaza_l_drPaym["VarSym"].ToString()).PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine; 
					}
					//  SS
					callaza_l_sTMP = callaza_l_sTMP + ("SS: " + callaza_l_drPaym["SpecSym"].ToString()).PadRight( 35, ' ' ).Substring( 0, 35 ).Trim() + callaza_l_sEndLine; 
					callaza_l_sTMP = callaza_l_sTMP + ""; // nic
					// Each of the three advice lines carries its own trailing ESC, so this field
					// ends with an ESC before the closing quote mark.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Datum splatnosti ====
					//
	                callaza_l_sTMP = CALLAZA_m_Date1To2( callaza_l_drPaym["DueDate"].ToString(), ".", false );
					// The due date is reformatted by CALLAZA_m_Date1To2 with "." as separator and
					// written without quote marks.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sTMP + callaza_l_sDelim;

					//
					//  ==== Nazov banky platiteľa ====
					//
					callaza_l_sTMP = "";
					// The payer bank name, payer SWIFT, payer country code and the following blank
					// field are always written as empty quoted strings.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== SWIFT platiteľa ====
					//
					callaza_l_sTMP = "";
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Kod krajiny platiteľa ====
					//
					callaza_l_sTMP = "";
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Prazdne pole ====
					//
					callaza_l_sTMP = "";
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Účel Platby ====
					//
					callaza_l_sTMP = callaza_l_drPaym["Pozn"].ToString();
					// Pozn is written as stored, with no length cut or character handling.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark + callaza_l_sDelim;

					//
					//  ==== Treťa banka ====
					//
					callaza_l_sTMP = "";
					// The last field has no trailing delimiter. WriteLine supplies the line end.
					callaza_l_sMyName = callaza_l_sMyName + callaza_l_sQuoteMark + callaza_l_sTMP + callaza_l_sQuoteMark ; 



					//-----
					//
					// Zapisanie do suboru!!
					//
					callaza_l_clsFile.WriteLine( callaza_l_sMyName );
					//
				}
				//
				callaza_l_clsFile.Flush();
				// The writer must be closed before SetAttributes. A read-only file cannot be
				// reopened for writing under the same path.
				callaza_l_clsFile.Close();
				//
				System.IO.File.SetAttributes( callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive );
				//
				callaza_l_bReturnVal = true;
			}
			catch( System.Exception Ex )
			{
				// The writer is non-null only if the exception came after the file was opened.
				// Earlier failures leave no file to remove.
				if (callaza_l_clsFile != null)
				{
					try
					{
						// The file is closed before it is deleted, because the open writer still
						// holds it. Failures in this cleanup are swallowed so that the message
						// below is still shown.
						callaza_l_clsFile.Close();
						callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
						System.IO.File.Delete( callaza_a_sOutputFile );
					}
					catch{}
				}
				// Delete tem files in BABO1
				try
				{
					// With an empty series the cleanup query is skipped.
					if (callaza_a_sSeries != "")
					{
						// This query uses the bare placeholder "callaza_parameter", not the
						// "(Series)" form used by the selects.
						callaza_l_sSQL_Statement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand( callaza_l_sSQL_Statement );
					}
				}
				catch{}
				// The exception text is shown as is, and the method then returns false.
				CALLAZA_p_SboApplication.MessageBox(Ex.Message , 1, "",  "", ""); 
			}
			//
			return callaza_l_bReturnVal;
		}
		//--------------------------------------+
		public bool			//
			CALLAZA_m_CreateFile_SEPA01(
				string			callaza_a_sStrOut,
				string			callaza_a_sPathOut,
				string			callaza_a_sFileName,
				string			callaza_a_sExt,
				int				callaza_a_iLength,
				string			callaza_a_sPayMethCod,
				bool			callaza_a_bGroupPayments,
				string			callaza_a_sSeries,
				out string		callaza_a_sOutputFile
			)
		{
			// Writes a pain.001.001.03 document with one group header and one PmtInf block for
			// each row of the second query. Each block holds one CdtTrfTxInf for every payment row
			// whose DueDate matches that row's DueDate. The whole document is assembled as
			// strings, parsed into an XmlDocument and written as indented UTF-8. The finally block
			// releases both tables on every path, including the early returns.
			bool
				callaza_l_bReturnVal				= false;
		
			callaza_a_sOutputFile					= "";
			//
			System.Xml.XmlTextWriter callaza_l_clsFile= null;
			string callaza_l_sSQL_Statement; 
			DataTable callaza_l_dtResults = null, callaza_l_dtResults2 = null;

			int callaza_l_iCounter;
			string callaza_l_sMyName, callaza_l_sTMP; 
			string callaza_l_sQuoteMark;
			string callaza_l_sErrCode;
			decimal callaza_l_dSum;
			//

			//--------
			Hashtable	callaza_l_htMyBankInfo,				// Info o mojej banke
						callaza_l_htBPBankInfo,				// Info o Banka obchodneho partnera
						callaza_l_htBPInfo;					// Info o Obchodnom partnerovi
			//

			//
			try 
			{
				//
				callaza_l_iCounter = 0;
				// C# requires a ref argument to be assigned before the call, and callaza_l_sTMP is
				// passed by ref to CALLAZA_m_GetAdminInfo below.
				callaza_l_sTMP = "";
				//
				callaza_l_sQuoteMark = "\"";
				//---------------------------+
				// Vypisy......
				callaza_l_sSQL_Statement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				// The grouping flag is inserted as "1" or "0".
				callaza_l_sSQL_Statement = callaza_l_sSQL_Statement.Replace("callaza_parameter(Grouped)", (callaza_a_bGroupPayments ? "1" : "0"));
				//
				callaza_l_dtResults2 = CALLAZA_m_GetDataTable( callaza_l_sSQL_Statement );
				//---------------------------+
				//
				callaza_l_sSQL_Statement = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				// Each row of this table becomes one PmtInf block. Its DueDate and InstP columns
				// are read in the group loop.
				callaza_l_dtResults = CALLAZA_m_GetDataTable( callaza_l_sSQL_Statement );
				//---------------------------+
				callaza_l_sSQL_Statement = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", callaza_a_sSeries);
				// The control sum is the first value of the first record of the sum query, parsed
				// as a decimal.
				callaza_l_dSum = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord( callaza_l_sSQL_Statement ));
				//---------------------------+
				//
				// Check errors....
				//
				if (callaza_l_dtResults2 != null && 
					callaza_l_dtResults2.Rows.Count == 1 && 
					callaza_l_dtResults2.Columns.Count == 1 && 
					callaza_l_dtResults2.Columns[0].ColumnName == "ERR")
				{
					// This is the same ERR convention as the text format. All three queries have
					// already run at this point.
					callaza_l_sErrCode = callaza_l_dtResults2.Rows[0][0].ToString();
					callaza_i_sErrMsg = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness( callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode );
					callaza_i_sErrMsg = callaza_i_sErrMsg.Replace( "%par1%", "\r\n");
					this.CALLAZA_p_SboApplication.MessageBox( callaza_i_sErrMsg, 1, "OK", "", "" );
					// Returning here still runs the finally block, so both tables are released.
					return callaza_l_bReturnVal;
				}
				//
				//
				// Ziskam nazov nasledujuceho suboru....
				if (! CALLAZA_m_GetNextFileNameDB( callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName ) )
					return callaza_l_bReturnVal;
				// This suffix, for example "00042", becomes the last part of the generated
				// identifiers.
				callaza_l_sMyName = callaza_a_sFileName.Substring( callaza_a_sFileName.Length - callaza_a_iLength ); 
				//
				callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
				//
				// Ziskam informacie o mojej banke (od ktorej idu prostriedky)
				callaza_l_htMyBankInfo = CALLAZA_m_GetMyBankInfo( callaza_a_sPayMethCod, false );
				//---------------------------+

				//========================================================================================================================+
				int callaza_ADM1_sim = 35;
				// Name fields are cut to 70 characters and address and town fields to 35.
				int callaza_ADM1_Name = 70;
				//
				string 
					callaza_l_sCompanyName, 
					callaza_l_sCompanyAddress1, 
					callaza_l_sCompanyAddress2,
					callaza_l_sCompanyAddress3,
					callaza_l_sCompanyAddress4;

				Hashtable
					callaza_l_htCompanyAddress4;
				string callaza_l_sCountryCode;
				//								
				callaza_ADM1_sim = 35;
				callaza_ADM1_Name = 70;
				
				//
				// Get Company info....
				CALLAZA_m_GetAdminInfo( "CompanyName", ref callaza_l_sTMP );
				// The company name is passed through CALLAZA_m_OcistiRetazecPreXML and
				// CALLAZA_m_PrekodujRetazec and is cut to 70 characters only afterwards.
				callaza_l_sCompanyName = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML( callaza_l_sTMP ), "", false );
				callaza_l_sCompanyName = callaza_l_sCompanyName.PadRight( callaza_ADM1_Name, ' ' ).Substring( 0, callaza_ADM1_Name ).Trim();
				//
				//-------
				CALLAZA_m_GetCompanyAddresses( out callaza_l_sCompanyAddress1, 
					out callaza_l_sCompanyAddress2, out callaza_l_sCompanyAddress3, true );
				//
				callaza_l_sCompanyAddress1 = CALLAZA_m_OcistiRetazecPreXML( callaza_l_sCompanyAddress1 );
				// Address lines take the opposite order: they are cut to 35 characters first and
				// passed through CALLAZA_m_PrekodujRetazec after the cut.
				callaza_l_sCompanyAddress1 = callaza_l_sCompanyAddress1.PadRight( callaza_ADM1_sim, ' ' ).Substring( 0, callaza_ADM1_sim).Trim();
				callaza_l_sCompanyAddress1 = CALLAZA_m_PrekodujRetazec( callaza_l_sCompanyAddress1, "", false );
				//
				callaza_l_sCompanyAddress2 = CALLAZA_m_OcistiRetazecPreXML( callaza_l_sCompanyAddress2 );
				callaza_l_sCompanyAddress2 = callaza_l_sCompanyAddress2.PadRight( callaza_ADM1_sim, ' ' ).Substring( 0, callaza_ADM1_sim).Trim();
				callaza_l_sCompanyAddress2 = CALLAZA_m_PrekodujRetazec( callaza_l_sCompanyAddress2, "", false );
					//
				CALLAZA_m_GetAdminInfo( "Country", ref callaza_l_sTMP );
				// The country code is used as returned, with no cleaning or cut.
				callaza_l_sCountryCode = callaza_l_sTMP;

				//
				callaza_l_htCompanyAddress4 = CALLAZA_m_CompanyAddresseADM1();
				// The town comes from the "city" entry of CALLAZA_m_CompanyAddresseADM1. It is
				// written only when the paying bank's spec1 flag is "Y".
				callaza_l_sCompanyAddress4 = CALLAZA_m_OcistiRetazecPreXML( callaza_l_htCompanyAddress4["city"].ToString() );
				callaza_l_sCompanyAddress4 = callaza_l_sCompanyAddress4.PadRight( callaza_ADM1_sim, ' ' ).Substring( 0, callaza_ADM1_sim ).Trim();
				callaza_l_sCompanyAddress4 = CALLAZA_m_PrekodujRetazec( callaza_l_sCompanyAddress4, "", false   );

				//========================================================================================================================+
				string callaza_l_sStrNow;
				// 'T' is not a .NET format specifier, so it is copied literally. The result is
				// local time with no zone offset.
				System.DateTime callaza_l_dtNow = System.DateTime.Now;
				// string "2014-10-26T18:13:12"
				callaza_l_sStrNow = callaza_l_dtNow.ToString("yyyy-MM-ddTHH:mm:ss");
				// This second clock reading can differ from the one used for CreDtTm by the time
				// that has passed between them.
				callaza_l_dtNow = System.DateTime.Now;
				string callaza_l_sGenFileName;
				// The pattern yyyyMMdd-HHmmss plus "-" and the suffix forms the common base of
				// MsgId, PmtInfId and InstrId.
				callaza_l_sGenFileName = callaza_l_dtNow.ToString("yyyyMMdd-HHmmss") + "-" + callaza_l_sMyName;
				//---------------------------+
				//========================================================================================================================+
				XmlDocument callaza_l_xmlDocument = new XmlDocument();
				// The pattern fixes the root Document element in the pain.001.001.03 namespace.
				// All content is later placed inside it.
				string callaza_xmlPattern =
					"<?xml version='1.0' encoding='UTF-8'?>" +
					"<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>" +
					"</Document>";
				callaza_l_xmlDocument.LoadXml(callaza_xmlPattern);
				XmlElement callaza_l_xmlRoot= callaza_l_xmlDocument.DocumentElement;
				// The first fragment receives the finished CstmrCdtTrfInitn element, the second
				// the group header and the third all PmtInf blocks.
				XmlDocumentFragment callaza_l_XmlFTMP1;
				XmlDocumentFragment callaza_l_XmlFGlobal;
				XmlDocumentFragment callaza_l_XmlFGrp;
				callaza_l_XmlFTMP1 = callaza_l_xmlDocument.CreateDocumentFragment();
				//----
				callaza_l_XmlFGlobal = callaza_l_xmlDocument.CreateDocumentFragment();
				callaza_l_XmlFGrp = callaza_l_xmlDocument.CreateDocumentFragment();
				// StrTMP builds the header and then each PmtInf, StrTMP2 collects all PmtInf
				// blocks, StrTMP3 builds one transaction and StrTMP4 collects the transactions of
				// the current group.
				string callaza_l_StrTMP, callaza_l_StrTMP2, callaza_l_StrTMP3, callaza_l_StrTMP4;
				
				//===
				//
				callaza_l_StrTMP = "<GrpHdr>";
				// Musi byt, jedinecne ID spravy priradené Príkazcom, napr. ID súboru, api...
				callaza_l_sTMP = "MS-" + callaza_l_sGenFileName ;
				// MsgId is "MS-", the generated base, "-", _sAddonVersionNum and a final "N".
				callaza_l_StrTMP = callaza_l_StrTMP + "<MsgId>" + callaza_l_sTMP + "-" + _sAddonVersionNum + "N" + "</MsgId>";
				//
				callaza_l_StrTMP = callaza_l_StrTMP + "<CreDtTm>" + callaza_l_sStrNow + "</CreDtTm>";
				//
				int callaza_l_iCounter2 = callaza_l_dtResults2.Rows.Count;
				// NbOfTxs counts every payment row, while CtrlSum comes from the separate sum
				// query. Both must describe the same payments that appear as transactions below.
				callaza_l_StrTMP = callaza_l_StrTMP + "<NbOfTxs>" + callaza_l_iCounter2.ToString() + "</NbOfTxs>";
				//
				callaza_l_sTMP = CALLAZA_m_TransformNumberToString(callaza_l_dSum, 2);
				// The amount is formatted with 2 decimals and, unlike the text format, no comma is
				// substituted.
				callaza_l_StrTMP = callaza_l_StrTMP + "<CtrlSum>" + callaza_l_sTMP + "</CtrlSum>";

				//--------
				callaza_l_StrTMP = callaza_l_StrTMP + "<InitgPty>";
					callaza_l_StrTMP = callaza_l_StrTMP + "<Nm>" + callaza_l_sCompanyName + "</Nm>";
					// When spec1 is "Y", the address is only town and country.
					if ( callaza_l_htMyBankInfo["spec1"].ToString() == "Y" )
					{
						callaza_l_StrTMP = callaza_l_StrTMP + "<PstlAdr>";
							callaza_l_StrTMP = callaza_l_StrTMP + "<TwnNm>" + callaza_l_sCompanyAddress4 + "</TwnNm>";
							callaza_l_StrTMP = callaza_l_StrTMP + "<Ctry>" + callaza_l_sCountryCode + "</Ctry>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</PstlAdr>";
					}
					else if ( callaza_l_sCompanyAddress1 + callaza_l_sCompanyAddress2 + callaza_l_sCompanyAddress3 != "" )
					{
						callaza_l_StrTMP = callaza_l_StrTMP + "<PstlAdr>";
							callaza_l_StrTMP = callaza_l_StrTMP + "<Ctry>" + callaza_l_sCountryCode + "</Ctry>";
							if ( callaza_l_sCompanyAddress1 != "" )
								callaza_l_StrTMP = callaza_l_StrTMP + "<AdrLine>" + callaza_l_sCompanyAddress1 + "</AdrLine>";
							if ( callaza_l_sCompanyAddress2 != "" )
								callaza_l_StrTMP = callaza_l_StrTMP + "<AdrLine>" + callaza_l_sCompanyAddress2 + "</AdrLine>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</PstlAdr>";
					}
					callaza_l_StrTMP = callaza_l_StrTMP + "<Id>";
						callaza_l_StrTMP = callaza_l_StrTMP + "<OrgId>";
							callaza_l_StrTMP = callaza_l_StrTMP + "<Othr>";
							//
							CALLAZA_m_GetAdminInfo( "AdditionalIdNumber", ref callaza_l_sStrNow );
							// The time string is no longer needed, so the variable is reused.
							// Spaces are removed, the value is left-padded with zeros, and the
							// first 10 characters are kept: "12345" becomes "0000012345" and
							// "123456789012" becomes "1234567890".
							callaza_l_sStrNow = callaza_l_sStrNow.Replace(" ", "").PadLeft( 10, '0' ).Substring( 0, 10);
							callaza_l_StrTMP = callaza_l_StrTMP + "<Id>" + callaza_l_sStrNow  + "</Id>";
							//
							callaza_l_StrTMP = callaza_l_StrTMP + "</Othr>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</OrgId>";
					callaza_l_StrTMP = callaza_l_StrTMP + "</Id>";
				callaza_l_StrTMP = callaza_l_StrTMP + "</InitgPty>";
				//
				callaza_l_StrTMP = callaza_l_StrTMP + "</GrpHdr>";
				//
				callaza_l_XmlFGlobal.InnerXml = callaza_l_StrTMP;
				//----
				// END global statements....
				//==================================================================+
				//
				callaza_l_StrTMP2 = "";
				//
				int callaza_l_iPosition;
				// The due date string serves both as the row filter and as the source of
				// ReqdExctnDt.
				string callaza_l_sDueDate;
				//
				//
				foreach( DataRow callaza_l_drPayDetails in callaza_l_dtResults.Rows )
				{
					//
					callaza_l_iCounter++;
					//
					callaza_l_StrTMP4 = "";
					//
					callaza_l_sDueDate = callaza_l_drPayDetails["DueDate"].ToString();
					//
					callaza_l_iPosition = 0;
					//
					foreach( DataRow callaza_l_drPayment in callaza_l_dtResults2.Select("DueDate='" + callaza_l_sDueDate + "'") )
					{
						// callaza_l_iCounter numbers the groups and callaza_l_iPosition restarts
						// at 1 within each group. If Select finds no row for a due date, this body
						// never runs and the group is still written without transactions.
						callaza_l_iPosition++;
						// Informacie o Obchodnom partnerovi
						callaza_l_htBPInfo = CALLAZA_m_GetBPInfo( callaza_l_drPayment["CardCode"].ToString() );
						callaza_l_htBPBankInfo = CALLAZA_m_GetBPBankInfo( callaza_l_drPayment );

						//--------------
						callaza_l_StrTMP3 = "<CdtTrfTxInf>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<PmtId>";
						//
						callaza_l_sStrNow = "IN-" + callaza_l_sGenFileName + "-" + callaza_l_iCounter.ToString() + "-" + callaza_l_iPosition.ToString();
						// For the second payment of the third group the result is "IN-", the base,
						// "-3-2".
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<InstrId>" + callaza_l_sStrNow + "</InstrId>";
						// The variable is cleared so that the reference segments below start from
						// nothing.
						callaza_l_sStrNow = "";

						if (callaza_l_drPayment["Avizo"].ToString() != "")
						{
							// Values are left-padded to 10 with zeros and their first 10
							// characters kept. Avizo wins over VarSym when it is non-empty.
							callaza_l_sStrNow = callaza_l_sStrNow + "/VS" + callaza_l_drPayment["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							callaza_l_sStrNow = callaza_l_sStrNow + "/VS" + callaza_l_drPayment["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						if (callaza_l_drPayment["SpecSym"].ToString().Trim() != "")
						{
							// SS and KS are filled only when the value is non-blank after
							// trimming. Otherwise only the bare tag is written.
							callaza_l_sStrNow = callaza_l_sStrNow + "/SS" + callaza_l_drPayment["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
						}
						else
						{
							callaza_l_sStrNow = callaza_l_sStrNow + "/SS";
						}
						//
						if (callaza_l_drPayment["ConsSym"].ToString().Trim() != "")
						{
							// The constant symbol keeps 4 characters here, so "308" becomes
							// "0308". This differs from the 3 characters kept in the text format.
							callaza_l_sStrNow = callaza_l_sStrNow + "/KS" + callaza_l_drPayment["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
						}
						else
						{
							callaza_l_sStrNow = callaza_l_sStrNow + "/KS";
						}
						
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<EndToEndId>" + callaza_l_sStrNow + "</EndToEndId>";
						// VarSym "12345" with an empty Avizo, a blank SpecSym and ConsSym "308"
						// yields "/VS0000012345/SS/KS0308".
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</PmtId>";
						
						//
						// Data Section 1.....
						// Mena, sumy, etc.
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Amt>";
						//
						callaza_l_sStrNow = callaza_l_drPayment["DocCur"].ToString();
						// The currency code goes into the Ccy attribute, wrapped in double quote
						// marks, exactly as stored.
						callaza_l_StrTMP3 = callaza_l_StrTMP3  + "<InstdAmt Ccy=" + callaza_l_sQuoteMark + callaza_l_sStrNow + callaza_l_sQuoteMark + ">";
						//
						callaza_l_sStrNow = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_drPayment["Amount"].ToString()), 2);
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + callaza_l_sStrNow + "</InstdAmt>";
						// The amount keeps the formatter's decimal point.
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</Amt>";
						//
						// The short charges codes are translated to their ISO 20022 equivalents.
						// Any other code goes into ChrgBr as stored.
						callaza_l_sStrNow = CALLAZA_m_KodPoplatkovIso( callaza_l_drPayment["Charges"].ToString() );
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<ChrgBr>" + callaza_l_sStrNow + "</ChrgBr>";
						//
						// Data Section 2.....
						// Cast Creditor swift
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<CdtrAgt>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<FinInstnId>";
						//
						callaza_l_sStrNow = callaza_l_htBPBankInfo["swift"].ToString();
						// The BIC is written as stored, with no cut. An empty value gives an empty
						// BIC element.
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<BIC>" + callaza_l_sStrNow + "</BIC>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</FinInstnId>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</CdtrAgt>";
						//
						// Data Section 3.....
						// Creditor name and country
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Cdtr>";
						//

						//
						//  ==== Meno a adresa prijemcu ====
						//  Ak je zakaznik povoleny pouzit meno na ucte - pouzijem meno z BP accountu, ak nie
						//    pouzijem meno Busines partnera......
						//
						if ( callaza_l_htBPInfo["BNBU"].ToString().ToUpper() == "Y" )
						{
							// The BNBU flag again chooses between the account name and the
							// partner's name. Here the partner's name is CardName from the payment
							// row.
							callaza_l_sStrNow = callaza_l_htBPBankInfo["acctname"].ToString();
						}
						else
						{
							callaza_l_sStrNow = callaza_l_drPayment["CardName"].ToString();
						}
						// This uses the CALLAZA_m_OcistiRetazecPreXML2 variant, then the
						// 70-character cut, then CALLAZA_m_PrekodujRetazec.
						callaza_l_sStrNow = CALLAZA_m_OcistiRetazecPreXML2( callaza_l_sStrNow ).PadRight( callaza_ADM1_Name, ' ' ).Substring( 0, callaza_ADM1_Name ).Trim();
						callaza_l_sStrNow = CALLAZA_m_PrekodujRetazec( callaza_l_sStrNow, "", false );
						//
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Nm>" + callaza_l_sStrNow + "</Nm>";
						//
						if ( callaza_l_htMyBankInfo["spec1"].ToString() == "Y" )
						{
							// The creditor address depends on the paying bank's spec1 flag, not on
							// any flag of the partner.
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<PstlAdr>";
							//
							// ===  City  ===
							callaza_l_sStrNow = CALLAZA_m_OcistiRetazecPreXML2( callaza_l_htBPInfo["city"].ToString() ).PadRight( callaza_ADM1_sim, ' ' ).Substring( 0, callaza_ADM1_sim ).Trim();
							callaza_l_sStrNow = CALLAZA_m_PrekodujRetazec( callaza_l_sStrNow, "", false );
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<TwnNm>" + callaza_l_sStrNow + "</TwnNm>";
							//
							// ===  Kraj  ===
							callaza_l_sStrNow = callaza_l_htBPInfo["countrycode"].ToString();
							// The partner country code is used without a cut.
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Ctry>" + callaza_l_sStrNow + "</Ctry>";
							//
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</PstlAdr>";
						}
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</Cdtr>";
						//

						//
						// Data Section 4.....
						// Cislo uctu Creditor
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<CdtrAcct>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Id>";
						//
						callaza_l_sStrNow = callaza_l_drPayment["IBAN"].ToString().Replace(" ", "");
						// Only spaces are removed. There is no 34-character cut as in the text
						// format.
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<IBAN>" + callaza_l_sStrNow + "</IBAN>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</Id>";
						//
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</CdtrAcct>";
						//
						// Data Section .....
						// Ucel platby.....
						//
						callaza_l_sStrNow = CALLAZA_m_PrekodujRetazec( CALLAZA_m_OcistiRetazecPreXML( callaza_l_drPayment["Pozn"].ToString() ), "", false );
						// RmtInf is left out entirely when Pozn is empty after both string
						// functions.
						if( callaza_l_sStrNow != "" )
						{
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<RmtInf>";
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "<Ustrd>" + callaza_l_sStrNow + "</Ustrd>";
							callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</RmtInf>";
						}
						//
						// End on transaction....
						callaza_l_StrTMP3 = callaza_l_StrTMP3 + "</CdtTrfTxInf>";
						//
						callaza_l_StrTMP4 = callaza_l_StrTMP4 + callaza_l_StrTMP3;
						//-----------
					}


					//
					// Zoskupovanie po splatnosti
					callaza_l_StrTMP = "<PmtInf>";
					//
					callaza_l_sStrNow = "PM-" + callaza_l_sGenFileName + "-" + callaza_l_iCounter.ToString() ;

					// The group header is built after its transactions, but StrTMP4 is appended at
					// the end, so the header precedes them. For the third group the PmtInfId is
					// "PM-", the base and "-3".
					callaza_l_StrTMP = callaza_l_StrTMP + "<PmtInfId>" + callaza_l_sStrNow + "</PmtInfId>";
					callaza_l_StrTMP = callaza_l_StrTMP + "<PmtMtd>TRF</PmtMtd>";
					callaza_l_StrTMP = callaza_l_StrTMP + "<BtchBookg>false</BtchBookg>";
					//
					// Section about service level codes.....
					//
					callaza_l_StrTMP = callaza_l_StrTMP + "<PmtTpInf>";
						callaza_l_StrTMP = callaza_l_StrTMP + "<InstrPrty>NORM</InstrPrty>";
						//
						callaza_l_StrTMP = callaza_l_StrTMP + "<SvcLvl>";
							callaza_l_StrTMP = callaza_l_StrTMP + "<Cd>SEPA</Cd>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</SvcLvl>";
						//
						if ( callaza_l_drPayDetails["InstP"].ToString() == "1" )
						{
							// Only an InstP value of exactly "1" adds the INST local instrument.
							// Any other value leaves LclInstrm out.
							callaza_l_StrTMP = callaza_l_StrTMP + "<LclInstrm>";
								callaza_l_StrTMP = callaza_l_StrTMP + "<Cd>INST</Cd>";
							callaza_l_StrTMP = callaza_l_StrTMP + "</LclInstrm>";
						}
					callaza_l_StrTMP = callaza_l_StrTMP + "</PmtTpInf>";
					//
					// Section about requested execution date (transfer date)
					// Posielame datum splatnosti.....
					callaza_l_sStrNow = CALLAZA_m_DateToSep( callaza_l_sDueDate , "-" );
					// The execution date is the group's due date passed through
					// CALLAZA_m_DateToSep with "-".
					callaza_l_StrTMP = callaza_l_StrTMP + "<ReqdExctnDt>" + callaza_l_sStrNow + "</ReqdExctnDt>";
					//
					// Section about Debtor....
					//
					callaza_l_StrTMP = callaza_l_StrTMP + "<Dbtr>";

						// The debtor repeats the initiating party's name and address rules.
						callaza_l_StrTMP = callaza_l_StrTMP + "<Nm>" + callaza_l_sCompanyName + "</Nm>";
						//
						//
						if ( callaza_l_htMyBankInfo["spec1"].ToString() == "Y" )
						{
							callaza_l_StrTMP = callaza_l_StrTMP + "<PstlAdr>";
								callaza_l_StrTMP = callaza_l_StrTMP + "<TwnNm>"+ callaza_l_sCompanyAddress4 + "</TwnNm>";
								callaza_l_StrTMP = callaza_l_StrTMP + "<Ctry>" + callaza_l_sCountryCode + "</Ctry>";
							callaza_l_StrTMP = callaza_l_StrTMP + "</PstlAdr>";
						}
						else if ( callaza_l_sCompanyAddress1 + callaza_l_sCompanyAddress2 + callaza_l_sCompanyAddress3 != "" )
						{
							callaza_l_StrTMP = callaza_l_StrTMP + "<PstlAdr>";
								callaza_l_StrTMP = callaza_l_StrTMP + "<Ctry>" + callaza_l_sCountryCode + "</Ctry>";
								if ( callaza_l_sCompanyAddress1 != "" )
									callaza_l_StrTMP = callaza_l_StrTMP + "<AdrLine>" + callaza_l_sCompanyAddress1 + "</AdrLine>";
								if ( callaza_l_sCompanyAddress2 != "" )
									callaza_l_StrTMP = callaza_l_StrTMP + "<AdrLine>" + callaza_l_sCompanyAddress2 + "</AdrLine>";
							callaza_l_StrTMP = callaza_l_StrTMP + "</PstlAdr>";
						}
						//
					callaza_l_StrTMP = callaza_l_StrTMP + "</Dbtr>";
					//
					// Section with debtor bank account....
					callaza_l_sStrNow = callaza_l_htMyBankInfo["iban"].ToString().Replace(" ", "");
					//
					callaza_l_StrTMP = callaza_l_StrTMP + "<DbtrAcct>";
						callaza_l_StrTMP = callaza_l_StrTMP + "<Id>";
							// The debtor IBAN comes from the "iban" entry of the paying bank data
							// with spaces removed. The text format uses the "account" entry
							// instead.
							callaza_l_StrTMP = callaza_l_StrTMP + "<IBAN>" + callaza_l_sStrNow + "</IBAN>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</Id>";
					callaza_l_StrTMP = callaza_l_StrTMP + "</DbtrAcct>";
					//
					// Section about debtor's bank....
					//
					callaza_l_StrTMP = callaza_l_StrTMP + "<DbtrAgt>";
						callaza_l_StrTMP = callaza_l_StrTMP + "<FinInstnId>";
							callaza_l_sStrNow = callaza_l_htMyBankInfo["swift"].ToString();
							callaza_l_StrTMP = callaza_l_StrTMP + "<BIC>" + callaza_l_sStrNow + "</BIC>";
							//
							callaza_l_sStrNow = CALLAZA_m_OcistiRetazecPreXML( callaza_l_htMyBankInfo["bankname"].ToString() ).PadRight( callaza_ADM1_Name, ' ' ).Substring( 0, callaza_ADM1_Name ).Trim();
							callaza_l_sStrNow = CALLAZA_m_PrekodujRetazec( callaza_l_sStrNow, "", false );
							// The paying bank's name is cut to 70 characters before
							// CALLAZA_m_PrekodujRetazec runs.
							callaza_l_StrTMP = callaza_l_StrTMP + "<Nm>" + callaza_l_sStrNow + "</Nm>";
						callaza_l_StrTMP = callaza_l_StrTMP + "</FinInstnId>";
					callaza_l_StrTMP = callaza_l_StrTMP + "</DbtrAgt>";
					//
					// Add all transactions....
					callaza_l_StrTMP = callaza_l_StrTMP + callaza_l_StrTMP4;

					//
					// End of this sequence....
					callaza_l_StrTMP = callaza_l_StrTMP + "</PmtInf>";
					//
					callaza_l_StrTMP2 = callaza_l_StrTMP2 + callaza_l_StrTMP;
				}
				// Setting InnerXml parses the text, just as for the header above. Values are
				// pasted in raw, so any markup character left in them makes parsing throw and
				// sends control to the catch block before any file exists.
				callaza_l_XmlFGrp.InnerXml = callaza_l_StrTMP2;
				//
				callaza_l_StrTMP = "<CstmrCdtTrfInitn>";
				callaza_l_StrTMP = callaza_l_StrTMP + callaza_l_XmlFGlobal.InnerXml;
				callaza_l_StrTMP = callaza_l_StrTMP + callaza_l_XmlFGrp.InnerXml;
				callaza_l_StrTMP = callaza_l_StrTMP + "</CstmrCdtTrfInitn>";
				// Group header and payment blocks are wrapped together in one CstmrCdtTrfInitn
				// element.
				callaza_l_XmlFTMP1.InnerXml = callaza_l_StrTMP;
				//
				// Pripajam element ku korennovemu elementu XML dokumentu
				//
				callaza_l_xmlRoot.InnerXml = callaza_l_XmlFTMP1.InnerXml;
				//
				callaza_l_clsFile = new System.Xml.XmlTextWriter( callaza_a_sOutputFile, System.Text.Encoding.UTF8 );
				// The file is created only here, after the whole document has been built, so
				// earlier exceptions leave nothing on disk.
				callaza_l_clsFile.Formatting = System.Xml.Formatting.Indented;
				//
				callaza_l_xmlDocument.WriteContentTo( callaza_l_clsFile );
				//
				callaza_l_clsFile.Flush();
				// The writer is closed before the read-only attribute is set.
				callaza_l_clsFile.Close();
				//
				System.IO.File.SetAttributes( callaza_a_sOutputFile, System.IO.FileAttributes.ReadOnly | System.IO.FileAttributes.Archive );
				//
				callaza_l_bReturnVal = true;
			}
			catch( System.Exception Ex )
			{
				// This is the same cleanup as in the text format: close and delete the file if the
				// writer exists, then run the series delete query. Any failure in the cleanup is
				// ignored.
				if (callaza_l_clsFile != null)
				{
					try
					{
						callaza_l_clsFile.Close();
						callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
						System.IO.File.Delete( callaza_a_sOutputFile );
					}
					catch{}
				}
				// Delete tem files in BABO1
				try
				{
					if (callaza_a_sSeries != "")
					{
						// This uses the same bare "callaza_parameter" placeholder as the text
						// format.
						callaza_l_sSQL_Statement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
						CALLAZA_m_ExecSQLCommand( callaza_l_sSQL_Statement );
					}
				}
				catch{}
				// The exception text is shown, and the method returns false after the finally
				// block.
				CALLAZA_p_SboApplication.MessageBox(Ex.Message , 1, "",  "", ""); 
			}
			finally
			{

				// Either table can still be null here if the exception came from its own query.
				CALLAZA_m_ReleaseDataTable( callaza_l_dtResults2 );
				CALLAZA_m_ReleaseDataTable( callaza_l_dtResults );
			}
			//
			return callaza_l_bReturnVal;
		}
	}
}
