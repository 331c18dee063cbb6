/*
 * Answers licence questions for the eFAKTURA modules: whether the segment licence is valid,
 * whether a module or a mail carrier may be used, and why a check was refused. The connection,
 * platform and company database come either from a context object or from values passed to the
 * second constructor, and the context wins when present. Segment state is worked out on the first
 * read of any segment property and then cached in private fields. Module registrations are read
 * once from an enabled-modules table into a dictionary keyed by code, or by code and subcode
 * joined with a semicolon. As shown, m_Modul and m_SmiePostar return true for every input, so the
 * m_Smie* wrappers can refuse only on an invalid segment. A helper class wraps an external
 * encryption component and an MD5-based keyed hash.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    //=================================================================================================================
    // Licenčná služba moduly eFAKTURA.
    //=================================================================================================================
    public class Licencie
    {
        /// <summary>
        /// A compile-time constant, so callers that read it get false built into their own assembly
        /// rather than reading it at run time.
        /// </summary>
        public const bool c_bZapnute = false;

        /// <summary>
        /// Module codes passed to m_Modul and m_SmieModul; as dictionary keys they are compared
        /// case-insensitively.
        /// </summary>
        public const string c_sEpost   = "EPOST";
        public const string c_sEmap    = "EMAP";
        public const string c_sEgxml   = "EGXML";
        public const string c_sEsapd   = "ESAPD";
        /// <summary>
        /// Appended as the last part of the plaintext that m_OverModul encrypts before comparing it
        /// with the stored registration.
        /// </summary>
        private const string c_sFree   = "N";

        /// <summary>
        /// Set only by the first constructor; when non-null it overrides the three connection
        /// fields below in m_Con, m_Platform and m_Db.
        /// </summary>
        private readonly EfakturaKontext            _kontext;
        private readonly IDbConnection              _con;       
        private readonly DbPlatform                 _platform;
        private readonly string                     _sCompanyDb;
        
        /// <summary>
        /// Null until m_OverSegment runs; each segment property checks it, so the first read of any
        /// of them triggers the evaluation once.
        /// </summary>
        private          bool?                      _bSegment;
        private readonly Dictionary<string, bool>   _dicModuly = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by m_OverModul on its first call and never reloaded, so later changes to the
        /// table are not seen by this instance.
        /// </summary>
        private          Dictionary<string, string> _dicReg;
        private          string                     _sDovodSegment = "";
        private          string                     _sOd = "";
        private          string                     _sDo = "";
        /// <summary>
        /// Inserted between the add-on code and c_sFree in the plaintext built by m_OverModul.
        /// </summary>
        private          string                     _sIco = "";

        //=============================================================================================================
        // licencie vieme kotrolovat z kontextu
        //=============================================================================================================
        public Licencie(EfakturaKontext a_kontext)
        {
            _kontext = a_kontext;
        }
        
        /// <summary>
        /// Null becomes an empty name after trimming, which m_MameSpojenie and every query method
        /// treat as having no database.
        /// </summary>
        public Licencie(IDbConnection a_con, DbPlatform a_platform, string a_sCompanyDb)
        {
            _con         = a_con;
            _platform    = a_platform;
            _sCompanyDb  = (a_sCompanyDb ?? "").Trim();
        }

        /// <summary>
        /// Like m_Platform and m_Db, this prefers the context's value whenever a context was
        /// supplied and otherwise returns the constructor argument.
        /// </summary>
        private IDbConnection m_Con()
        {
            if (_kontext == null)
            {
                return _con;
                
            }
            return _kontext.p_Connection;
        }
        
        private DbPlatform m_Platform()
        {
            if (_kontext == null)
            {
                return _platform;
                
            }
            return _kontext.p_Platform;
        }

        private string m_Db()
        {
            if (_kontext == null)
            {
                return _sCompanyDb;
                
            }
            return _kontext.p_CompanyDb;
        }
        
        /// <summary>
        /// True only when a connection exists and the name is non-empty; the query methods check
        /// only the name and rely on their catch blocks to turn a null connection into an empty
        /// result.
        /// </summary>
        private bool m_MameSpojenie()
        {
            return (m_Con() != null) && (!string.IsNullOrEmpty(m_Db()));
        }

        /// <summary>
        /// _bSegment.Value is safe after the call because m_OverSegment always assigns a non-null
        /// value.
        /// </summary>
        public bool p_Segment
        {
            get
            {
                if (_bSegment == null)
                {
                    m_OverSegment();
                }
                return _bSegment.Value;
            }
        }

        public string p_DovodSegment
        {
            get
            {
                if (_bSegment == null)
                {
                    m_OverSegment();
                }
                return _sDovodSegment;
            }
        }

        public string p_Od
        {
            get
            {
                if (_bSegment == null)
                {
                    m_OverSegment();
                }
                return _sOd;
            }
        }

        public string p_Do
        {
            get
            {
                if (_bSegment == null)
                {
                    m_OverSegment();
                }
                return _sDo;
            }
        }

        /// <summary>
        /// Returns a fixed message passed through Texty.m_T and does not depend on any licence
        /// state.
        /// </summary>
        public string p_Popis { get { return Texty.m_T("Licencie: nekontrolujú sa"); } }

        /// <summary>
        /// Writes the failure state first and then overwrites it with the success state, so after
        /// it runs _bSegment is true and the reason is empty, while the Texty.m_T call for the
        /// failure text still executes.
        /// </summary>
        private void m_OverSegment()
        {
            _bSegment       = false;
            _sDovodSegment  = Texty.m_T("licencia nie je zadaná");

            _bSegment       = true;
            _sDovodSegment  = "";
        }

        /// <summary>
        /// Returns true for every code, including null or unknown ones; the database-backed
        /// comparison lives in m_OverModul.
        /// </summary>
        public bool m_Modul(string a_sKod)
        {
            return true;
        }

        /// <summary>
        /// Looks up the stored registration for a code, rebuilds the plaintext as the code, the
        /// add-on code, _sIco and c_sFree, encrypts it and compares the result with the stored
        /// value. For EMAP the plaintext is EMAP, then EF, then the _sIco value, then N. A missing
        /// key, an empty registration or any exception gives false.
        /// </summary>
        private bool m_OverModul(string a_sKod)
        {
            try
            {
                if (_dicReg == null)
                {
                    _dicReg = m_CitajModuly();
                }
                // Keys from m_CitajModuly carry a subcode after a semicolon when one was stored,
                // so a bare code matches only rows whose subcode was empty.
                if (!_dicReg.TryGetValue(a_sKod, out string sReg))
                {
                    return false;
                }

                if (sReg.Length == 0)
                {
                    return false;
                }
                string sDecode = a_sKod + "EF" + _sIco + c_sFree;

                // m_Zasifruj returns empty on failure, but sReg is non-empty here, so a failed
                // encryption can never count as a match.
                return sReg == LicencieKrypt.m_Zasifruj(sDecode);
                
            }
            catch { return false; }
        }

        /// <summary>
        /// Carrier codes that m_ModulPostara maps to the EPOST module.
        /// </summary>
        public static readonly string[] c_asPostariEpost = { "EDI", "FLW", "SFT" };

        /// <summary>
        /// Returns true with an empty reason for every carrier code, null included.
        /// </summary>
        public bool m_SmiePostar(string a_sKodPostara, out string a_sDovod)
        {
            a_sDovod = "";
            return true; 
        }

        /// <summary>
        /// Compares case-insensitively against the list; a null or unlisted code matches nothing
        /// and returns an empty string.
        /// </summary>
        private static string m_ModulPostara(string a_sKod)
        {
            foreach (string sK in c_asPostariEpost)
            {
                if (string.Equals(sK, a_sKod, StringComparison.OrdinalIgnoreCase))
                {
                    return c_sEpost;
                }
            }
            return "";
        }


        /// <summary>
        /// This wrapper and the two below pass a module code and an activity label to m_SmieModul,
        /// which formats both into the refusal text.
        /// </summary>
        public bool m_SmieGenerovatMy(out string a_sDovod)
        {
            return m_SmieModul(c_sEgxml, Texty.m_T("generovanie XML cez AddOn"), out a_sDovod);
        }

        public bool m_SmieDoSap(out string a_sDovod)
        {
            return m_SmieModul(c_sEsapd, Texty.m_T("vytváranie dokladov v SAP"), out a_sDovod);
        }

        public bool m_SmieMapper(out string a_sDovod)
        {
            return m_SmieModul(c_sEmap, Texty.m_T("rozšírené mapovanie"), out a_sDovod);
        }
        
        /// <summary>
        /// Follows m_Modul's answer for EMAP.
        /// </summary>
        public bool p_Kumulacia { get { return m_Modul(c_sEmap); } }

        /// <summary>
        /// Checks the segment before the module and leaves the reason empty on success; reading
        /// p_Segment here is what triggers the segment evaluation on the first call.
        /// </summary>
        private bool m_SmieModul(string a_sKod, string a_sCinnost, out string a_sDovod)
        {
            a_sDovod = "";
            if (!p_Segment)
            {
                a_sDovod = m_DovodSegmentu();
                return false;
            }

            if (!m_Modul(a_sKod))
            {
                a_sDovod = Texty.m_T("nemáte licenciu na {0} (modul {1})", a_sCinnost, a_sKod);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends " - " and the detailed reason only when that reason is non-empty.
        /// </summary>
        private string m_DovodSegmentu()
        {
            string sDovod = p_DovodSegment;
            return Texty.m_T("neplatná licencia segmentu eFAKTURA") + (sDovod.Length > 0 ? " - " + sDovod : "");
        }

        /// <summary>
        /// Reads one column from the first row of the FNAS settings table and returns it trimmed,
        /// or empty on a missing database name, a null value, no row, or any error. On SQL Server
        /// the select runs only when COL_LENGTH finds the column; otherwise no result set is
        /// produced and ExecuteScalar returns null, which also gives empty.
        /// </summary>
        private string m_PoleZFnas(string a_sPole)
        {
            try
            {
                string sDb = m_Db();
                if (string.IsNullOrEmpty(sDb))
                {
                    return "";
                }

                using (IDbCommand cmd = m_Con().CreateCommand())
                {
                    // The column name is escaped for both the quoted literal and the bracketed
                    // identifier because it appears inside the EXEC text; the '''' there becomes
                    // an empty string literal once the outer literal is parsed.
                    string sPoleSql = a_sPole.Replace("'", "''").Replace("]", "]]");
                    // HANA uses double-quoted identifiers with embedded quotes doubled, while SQL
                    // Server uses brackets with ] doubled.
                    cmd.CommandText = m_Platform() == DbPlatform.Hana
                        ? "SELECT TOP 1 LTRIM(RTRIM(COALESCE(\"" + a_sPole.Replace("\"", "\"\"") + "\", ''))) FROM \"" + sDb.Replace("\"", "\"\"") + "\".\"@CALLAZA_FNAS\""
                        : "IF COL_LENGTH('" + sDb.Replace("'", "''") + "..@CALLAZA_FNAS', '" + sPoleSql + "') IS NOT NULL " +
                          "EXEC('SELECT TOP 1 LTRIM(RTRIM(ISNULL([" + sPoleSql + "], ''''))) FROM [" + sDb.Replace("]", "]]") + "]..[@CALLAZA_FNAS]')";
                    cmd.CommandTimeout = 15;

                    object o = cmd.ExecuteScalar();
                    return (o == null) || (o == DBNull.Value) ? "" : Convert.ToString(o).Trim();
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Reads three trimmed values from the first row of the XXNAS table and returns true only
        /// when a row exists and at least one value is non-empty. The outputs start empty, so the
        /// early false returns leave all three empty.
        /// </summary>
        private bool m_CitajXxnas(out string a_sCi, out string a_sCs, out string a_sHw)
        {
            a_sCi = "";
            a_sCs = "";
            a_sHw = "";
            try
            {
                string sDb = m_Db();
                if (string.IsNullOrEmpty(sDb))
                {
                    return false;
                }

                using (IDbCommand cmd = m_Con().CreateCommand())
                {
                    // WITH (NOLOCK) lets SQL Server read without taking shared locks; the HANA
                    // variant carries no hint.
                    cmd.CommandText = m_Platform() == DbPlatform.Hana
                        ? "SELECT TOP 1 LTRIM(RTRIM(COALESCE(\"U_CALLAZA_CI\",''))), LTRIM(RTRIM(COALESCE(\"U_CALLAZA_CS\",''))), LTRIM(RTRIM(COALESCE(\"U_CALLAZA_HW\",''))) FROM \"" + sDb.Replace("\"", "\"\"") + "\".\"@CALLAZA_XXNAS\""
                        : "SELECT TOP 1 LTRIM(RTRIM(ISNULL([U_CALLAZA_CI],''))), LTRIM(RTRIM(ISNULL([U_CALLAZA_CS],''))), LTRIM(RTRIM(ISNULL([U_CALLAZA_HW],''))) FROM [" + sDb.Replace("]", "]]") + "]..[@CALLAZA_XXNAS] WITH (NOLOCK)";
                    cmd.CommandTimeout = 15;

                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read())
                        {
                            return false;
                        }

                        a_sCi = m_Text(rd, 0);
                        a_sCs = m_Text(rd, 1);
                        a_sHw = m_Text(rd, 2);
                    }
                }

                return ((a_sCi.Length > 0) || (a_sCs.Length > 0) || (a_sHw.Length > 0));
            }
            catch { return false; }
        }

        /// <summary>
        /// Reads FreeZoneNo from the first row of OADM, trimmed; a missing database name, a null
        /// value or any error gives an empty string.
        /// </summary>
        private string m_CitajIco()
        {
            try
            {
                string sDb = m_Db();
                if (string.IsNullOrEmpty(sDb))
                {
                    return "";
                }

                using (IDbCommand cmd = m_Con().CreateCommand())
                {
                    cmd.CommandText = m_Platform() == DbPlatform.Hana
                        ? "SELECT TOP 1 LTRIM(RTRIM(COALESCE(\"FreeZoneNo\",''))) FROM \"" + sDb.Replace("\"", "\"\"") + "\".\"OADM\""
                        : "SELECT TOP 1 LTRIM(RTRIM(ISNULL([FreeZoneNo],''))) FROM [" + sDb.Replace("]", "]]") + "]..[OADM] WITH (NOLOCK)";
                    cmd.CommandTimeout = 15;

                    object o = cmd.ExecuteScalar();
                    return (o == null) || (o == DBNull.Value) ? "" : Convert.ToString(o).Trim();
                }
            }
            catch { return ""; }
        }

        /// <summary>
        /// Loads rows whose ENABL flag is 'Y' into a case-insensitive dictionary. Rows with an
        /// empty code are skipped, and a later row with the same key overwrites an earlier one.
        /// Errors are swallowed, so a failure partway through returns the rows read up to that
        /// point.
        /// </summary>
        private Dictionary<string, string> m_CitajModuly()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string sDb = m_Db();
                if (string.IsNullOrEmpty(sDb))
                {
                    return dic;
                }

                using (IDbCommand cmd = m_Con().CreateCommand())
                {
                    cmd.CommandText = m_Platform() == DbPlatform.Hana
                        ? "SELECT LTRIM(RTRIM(COALESCE(\"U_CALLAZA_CODE\",''))), LTRIM(RTRIM(COALESCE(\"U_CALLAZA_SCODE\",''))), LTRIM(RTRIM(COALESCE(\"U_CALLAZA_REG\",''))) FROM \"" + sDb.Replace("\"", "\"\"") + "\".\"@CALLAZA_FMODUL\" WHERE COALESCE(\"U_CALLAZA_ENABL\",'') = 'Y'"
                        : "SELECT LTRIM(RTRIM(ISNULL([U_CALLAZA_CODE],''))), LTRIM(RTRIM(ISNULL([U_CALLAZA_SCODE],''))), LTRIM(RTRIM(ISNULL([U_CALLAZA_REG],''))) FROM [" + sDb.Replace("]", "]]") + "]..[@CALLAZA_FMODUL] WITH (NOLOCK) WHERE ISNULL([U_CALLAZA_ENABL],'') = 'Y'";
                    cmd.CommandTimeout = 15;

                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            string sCode  = m_Text(rd, 0);
                            string sSCode = m_Text(rd, 1);              // podkod modulu
                            string sReg   = m_Text(rd, 2);
                            if (sCode.Length == 0)
                            {
                                continue;
                            }
                            // The key is the code alone when there is no subcode, otherwise
                            // code;subcode, so EPOST with subcode EDI is stored as EPOST;EDI.
                            dic[(sSCode.Length > 0) ? sCode + ";" + sSCode : sCode] = sReg; // modul;podkod
                        }
                    }
                }
            }
            catch { }
            return dic;
        }

        /// <summary>
        /// DBNull becomes empty; other values go through Convert.ToString and are trimmed again
        /// after the SQL-side trim.
        /// </summary>
        private static string m_Text(IDataReader a_rd, int a_i)
        {
            return a_rd.IsDBNull(a_i) ? "" : Convert.ToString(a_rd.GetValue(a_i)).Trim();
        }

        /// <summary>
        /// Splits length-prefixed fields, each three decimal digits giving a length followed by
        /// that many characters: with two fields, 003abc002de gives abc and de. Returns null on
        /// empty input, a bad prefix, or a field running past the end; characters after the last
        /// field are ignored.
        /// </summary>
        private static string[] m_Rozober(string a_sRetazec, int a_iPoli)
        {
            if (string.IsNullOrEmpty(a_sRetazec))
            {
                return null;
            }

            string[] asValues = new string[a_iPoli];
            int      iPos     = 0;
            for (int i = 0; i < a_iPoli; i++)
            {
                if ((iPos + 3) > a_sRetazec.Length)
                {
                    return null;
                }
                // NumberStyles.None rejects signs and spaces, so only three plain digits pass and
                // a field length is 0 to 999.
                if (!int.TryParse(a_sRetazec.Substring(iPos, 3), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int iLen))
                {
                    return null;
                }
                iPos += 3;
                if ((iPos + iLen) > a_sRetazec.Length)
                {
                    return null;
                }
                asValues[i] = a_sRetazec.Substring(iPos, iLen);
                iPos       += iLen;
            }
            return asValues;
        }

        /// <summary>
        /// Accepts only unsigned digits after trimming; null, empty, malformed or overflowing input
        /// gives 0.
        /// </summary>
        private static int m_Cislo(string a_s)
        {
            return int.TryParse((a_s ?? "").Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int iVal) ? iVal : 0;
        }

        /// <summary>
        /// Adds days to a yyyyMMdd value through DateTime, so month and year ends roll over
        /// correctly; input that does not parse, null included, comes back unchanged.
        /// </summary>
        private static string m_PridajDni(string a_sYyyyMmDd, int a_iDni)
        {
            return DateTime.TryParseExact((a_sYyyyMmDd ?? "").Trim(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt)
                ? dt.AddDays(a_iDni).ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture)
                : a_sYyyyMmDd;
        }

        /// <summary>
        /// Reformats yyyyMMdd as dd.MM.yyyy; input that does not parse comes back unchanged.
        /// </summary>
        private static string m_Datum(string a_sYyyyMmDd)
        {
            return DateTime.TryParseExact((a_sYyyyMmDd ?? "").Trim(), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt)
                ? dt.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture)
                : a_sYyyyMmDd;
        }
    }

    /// <summary>
    /// Holds one encryption component per process, built from the add-on name and code; encryption
    /// and decryption map empty input or any exception to an empty string.
    /// </summary>
    internal static class LicencieKrypt
    {
        internal const string c_sAddOnName = "EFAKTURY";
        internal const string c_sAddOnCode = "EF";

        private static readonly CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting 
                                  i_clsKrypt = new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting(c_sAddOnName, c_sAddOnCode);

        internal static string m_Zasifruj(string a_sRetazec)
        {
            if (string.IsNullOrEmpty(a_sRetazec))
            {
                return "";
            }
            try
            {
                return i_clsKrypt.CALLAZA_m_EncryptDataG("A", a_sRetazec);
            }
            catch { return ""; }
        }

        internal static string m_Desifruj(string a_sZasifrovane)
        {
            if (string.IsNullOrEmpty(a_sZasifrovane))
            {
                return "";
            }
            try
            {
                return i_clsKrypt.CALLAZA_m_DecryptDataG("A", a_sZasifrovane);
            }
            catch { return ""; }
        }

        /// <summary>
        /// The key is the first character of the add-on code, then the add-on name, then the second
        /// character of the code. Null input is hashed as empty, and ASCII encoding replaces
        /// non-ASCII characters, so different inputs can produce the same hash.
        /// </summary>
        internal static string m_Hash(string a_sRetazec)
        {
            byte[] abyKey = System.Text.Encoding.ASCII.GetBytes(c_sAddOnCode.Substring(0, 1) + c_sAddOnName + c_sAddOnCode.Substring(1, 1));
            return m_ComputeHash(a_sRetazec ?? "", abyKey, System.Text.Encoding.ASCII);
        }

        /// <summary>
        /// MD5 runs over the plaintext bytes followed by the key bytes, and the result is the
        /// Base64 of the 16-byte digest followed by the key again; for an N-byte key it always
        /// encodes 16 + N bytes, whatever the input length.
        /// </summary>
        private static string m_ComputeHash(string a_sPlainText, byte[] a_byKey, System.Text.Encoding a_enCoding)
        {
            byte[] abyPlainTextBytes = a_enCoding.GetBytes(a_sPlainText);

            byte[] abyPlainTextWithKeyBytes = new byte[abyPlainTextBytes.Length + a_byKey.Length];
            for (int i = 0; i < abyPlainTextBytes.Length; i++)
            {
                abyPlainTextWithKeyBytes[i] = abyPlainTextBytes[i];
            }
            for (int i = 0; i < a_byKey.Length; i++)
            {
                abyPlainTextWithKeyBytes[abyPlainTextBytes.Length + i] = a_byKey[i];
            }

            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] abyComputedHash = md5.ComputeHash(abyPlainTextWithKeyBytes);

            byte[] abyHashWithSaltBytes = new byte[abyComputedHash.Length + a_byKey.Length];
            for (int i = 0; i < abyComputedHash.Length; i++)
            {
                abyHashWithSaltBytes[i] = abyComputedHash[i];
            }
            for (int i = 0; i < a_byKey.Length; i++)
            {
                abyHashWithSaltBytes[abyComputedHash.Length + i] = a_byKey[i];
            }
            return System.Convert.ToBase64String(abyHashWithSaltBytes);
        }
    }
}
