/*
 * Defines the shared rules of the delivery layer: how a record's composite key is built, how a
 * SHA-256 sum is taken over a record's columns, how values are turned into culture-independent
 * text and parsed back, and how a text is wrapped into the DFXD envelope of gzip, base64 and a
 * pluggable cipher. m_Zabal and m_Rozbal for DFXD2 call the delegates p_Zasifruj and p_Odsifruj,
 * so both must be set before either is used. m_Text and m_ZTextu are meant as inverses, and
 * m_Sucet hashes the text values produced that way. The remaining classes are result holders
 * filled by the caller, with small summary and count helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Pravidla distribucnej vrstvy - dodavky: kluc zaznamu, sucet zaznamu, textovy tvar hodnot a obal suboru.
    ///
    /// Tvar kluca a suctu musi ostat kompatibilny, inak by sa zaznamy medzi stranami nesparovali.
    /// </summary>
    public static class Dodavka
    {
        /// <summary>
        /// Separator between key parts. m_Kluc swaps it for "/" inside each part, so part
        /// boundaries stay unambiguous: m_Kluc(" a|b ", null, "c") gives "a/b||c".
        /// </summary>
        public const char c_cOddelovac = '|';
        public const string c_sSpolocny = "*";
        public const string c_sCiselnik = "999";
        public const string c_sRezimDoplnit = "doplnit";
        public const string c_sRezimNahradit = "nahradit";
        public const string c_sAtrRezim = "rezim";

        /// <summary>Aktualne pravidlo suctu: 1 - bez stlpcov mimo dodavky, 2 - navyse bez Verzia, Upd
        /// a CommandText_H, 3 - navyse so zjednotenymi koncami riadkov.</summary>
        public const int c_iSucetVerzia = 3;
        public const string c_sEvidencia = "KurierAPIEvidencia";
        public const string c_sPrikaz = "CommandText";
        /// <summary>
        /// Under sum rule 2 and above this column is left out of the sum, together with Verzia and
        /// Upd.
        /// </summary>
        public const string c_sPrikazH = "CommandText_H";

        /// <summary>Prefix obaleneho tvaru (gzip + sifra). DFXD1 je starsi tvar bez sifry.</summary>
        public const string c_sBalMagic = "DFXD2:";
        /// <summary>
        /// Both prefixes are six characters long, so m_Rozbal can strip c_sBalMagic.Length
        /// characters for either form.
        /// </summary>
        private const string c_sBalMagic1 = "DFXD1:";
        public const string c_sBalPripona = ".callaza";

        /// <summary>Rezim zapisu: "nahradit" len ak je tak vyslovene uvedeny, inak (aj prazdny) "doplnit".</summary>
        public static string m_Rezim(string a_sHodnota)
        {
            // Null is treated as empty, and the value is trimmed and lowercased before comparing.
            // " Nahradit " gives "nahradit"; anything else, such as "replace" or "", gives
            // "doplnit".
            return (a_sHodnota ?? "").Trim().ToLowerInvariant() == c_sRezimNahradit ? c_sRezimNahradit : c_sRezimDoplnit;
        }

        /// <summary>Text zbali do tvaru DFXD2: gzip, base64 a sifra cez p_Zasifruj.</summary>
        public static string m_Zabal(string a_sXml)
        {
            // Null or empty input returns "" without reaching the cipher, so no delegate is needed
            // in that case.
            if (string.IsNullOrEmpty(a_sXml))
            {
                return "";
            }

            // UTF-8 without a BOM, so no preamble bytes enter the compressed data; m_Rozbal
            // decodes the same way.
            byte[] arrData = new UTF8Encoding(false).GetBytes(a_sXml);
            string sGzip;
            using (MemoryStream msZip = new MemoryStream())
            {
                // The gzip stream is opened with leaveOpen true and is disposed before ToArray.
                // Disposing flushes the final block and footer while msZip stays readable; reading
                // earlier would give truncated data.
                using (GZipStream gz = new GZipStream(msZip, CompressionMode.Compress, true))
                {
                    gz.Write(arrData, 0, arrData.Length);
                }
                sGzip = Convert.ToBase64String(msZip.ToArray());
            }
            // The cipher works on the base64 text, not on raw bytes. It throws
            // InvalidOperationException if p_Zasifruj has not been set.
            return c_sBalMagic + m_Sifra(true)(sGzip);
        }

        // Sifrovanie sa nastavuje zvonka (SifraDodavky.m_Naves).
        public static Func<string, string> p_Zasifruj { get; set; }
        /// <summary>
        /// The two delegates must be inverses. m_Rozbal passes the text after the prefix through
        /// p_Odsifruj and expects base64 back.
        /// </summary>
        public static Func<string, string> p_Odsifruj { get; set; }

        private static Func<string, string> m_Sifra(bool a_bVen)
        {
            // a_bVen true selects the encrypting delegate, false the decrypting one.
            Func<string, string> fSifra = a_bVen ? p_Zasifruj : p_Odsifruj;
            if (fSifra == null)
            {
                throw new InvalidOperationException("Sifrovanie dodavky nie je navesene (Dodavka.p_Zasifruj / p_Odsifruj). Navesa ho SifraDodavky.m_Naves().");
            }
            return fSifra;
        }

        /// <summary>
        /// Reverses m_Zabal. Null, empty, or text that does not start with either prefix after
        /// leading whitespace is returned unchanged, so plain XML passes through untouched.
        /// </summary>
        public static string m_Rozbal(string a_sText)
        {
            if (string.IsNullOrEmpty(a_sText))
            {
                return a_sText;
            }

            string sT = a_sText.TrimStart();
            bool bSifra = sT.StartsWith(c_sBalMagic, StringComparison.Ordinal);
            bool bStar = sT.StartsWith(c_sBalMagic1, StringComparison.Ordinal);
            if (!bSifra && !bStar)
            {
                return a_sText;
            }

            // Spaces, tabs and line breaks are removed, so wrapped base64 still decodes. For DFXD2
            // this is done before decryption.
            string sBase64 = sT.Substring(c_sBalMagic.Length).Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\t", "");
            if (bSifra)
            {
                // Only DFXD2 is decrypted; DFXD1 text goes straight to base64 decoding.
                sBase64 = m_Sifra(false)(sBase64);
            }

            // Convert.FromBase64String throws FormatException on invalid base64, and the gzip read
            // throws on damaged compressed data. Neither is caught here.
            using (MemoryStream msVstup = new MemoryStream(Convert.FromBase64String(sBase64)))
            using (GZipStream gz = new GZipStream(msVstup, CompressionMode.Decompress))
            using (MemoryStream msVystup = new MemoryStream())
            {
                // Decompressed data is copied in 8 KB chunks until Read returns 0.
                byte[] arrBuffer = new byte[8192];
                int iC;
                while ((iC = gz.Read(arrBuffer, 0, arrBuffer.Length)) > 0)
                {
                    msVystup.Write(arrBuffer, 0, iC);
                }
                return new UTF8Encoding(false).GetString(msVystup.ToArray());
            }
        }

        /// <summary>
        /// The set excluded from the sum is the m_JeMimoDodavky set plus Verzia, Upd and
        /// CommandText_H, all matched case-insensitively after trimming. A null or empty name
        /// returns true through the first check.
        /// </summary>
        public static bool m_JeMimoSuctu(string a_sStlpec)
        {
            if (m_JeMimoDodavky(a_sStlpec))
            {
                return true;
            }
            string sSt = a_sStlpec.Trim();
            // Verzia a Upd su prevadzkove stlpce, nie data zaznamu.
            if (string.Equals(sSt, "Verzia", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(sSt, "Upd", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(sSt, c_sPrikazH, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>Stlpce, co nie su dodavkove data zaznamu: ID, ID_* a CALLAZA_*.</summary>
        public static bool m_JeMimoDodavky(string a_sStlpec)
        {
            // A null or empty column name counts as outside the delivery.
            if (string.IsNullOrEmpty(a_sStlpec))
            {
                return true;
            }
            string sSt = a_sStlpec.Trim();
            if (string.Equals(sSt, "ID", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // Prefix match: "ID_Firma" and "id_x" are excluded, but "IDX" is not.
            if (sSt.StartsWith("ID_", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (sSt.StartsWith("CALLAZA_", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>Sucet zaznamu dodavky: SHA-256 v base64 nad stlpcami zaznamu podla pravidla.</summary>
        public static string m_Sucet(IDictionary<string, string> a_dicHodnoty)
        {
            return m_Sucet(a_dicHodnoty, c_iSucetVerzia);
        }

        /// <summary>
        /// A null dictionary gives "" rather than the hash of an empty text.
        /// </summary>
        public static string m_Sucet(IDictionary<string, string> a_dicHodnoty, int a_iPravidlo)
        {
            if (a_dicHodnoty == null)
            {
                return "";
            }

            // Stlpce musia ist v pevnom poradi bez ohladu na poradie v slovniku.
            List<string> arrKluce = new List<string>(a_dicHodnoty.Keys);
            // Ordinal case-insensitive sort, and names are uppercased before hashing, so the same
            // record read with differently cased column names gives the same sum.
            arrKluce.Sort(StringComparer.OrdinalIgnoreCase);

            StringBuilder sbText = new StringBuilder();
            foreach (string sKluc in arrKluce)
            {
                // Rule 1 skips only ID, ID_* and CALLAZA_* columns; rule 2 and above also skip
                // Verzia, Upd and CommandText_H, so sums from different rules over the same record
                // differ.
                if ((a_iPravidlo <= 1 ? m_JeMimoDodavky(sKluc) : m_JeMimoSuctu(sKluc)))
                {
                    continue;
                }

                string sHodnota = a_dicHodnoty[sKluc];
                // Under rule 3, "a\r\nb" and "a\nb" give the same sum; rules 1 and 2 hash them
                // differently.
                if (a_iPravidlo >= 3)
                {
                    sHodnota = m_Riadky(sHodnota);
                }

                // Each column is written as NAME, \x01, value, \x02. A null value is written as a
                // single \x00, so null and "" hash differently. For example,
                // {"Nazov":"A","ID":"5"} under rule 3 hashes only "NAZOV\x01A\x02".
                sbText.Append(sKluc.ToUpperInvariant());
                sbText.Append('\x01');
                sbText.Append(sHodnota == null ? "\x00" : sHodnota);
                sbText.Append('\x02');
            }

            // The result is the base64 of the 32-byte digest, always 44 characters long.
            using (SHA256 sha = SHA256.Create())
            {
                byte[] arrData = new UTF8Encoding(false).GetBytes(sbText.ToString());
                return Convert.ToBase64String(sha.ComputeHash(arrData));
            }
        }

        /// <summary>CRLF a CR sa zjednotia na LF.</summary>
        public static string m_Riadky(string a_s)
        {
            // CRLF is replaced first so it becomes one LF; a lone CR is handled next. "a\r\nb\rc"
            // becomes "a\nb\nc".
            return string.IsNullOrEmpty(a_s) ? a_s : a_s.Replace("\r\n", "\n").Replace("\r", "\n");
        }
        /// <summary>
        /// A null record gives "", the same as a null dictionary.
        /// </summary>
        public static string m_Sucet(DodavkaZaznam a_z)
        {
            return a_z == null ? "" : m_Sucet(a_z.p_Hodnoty);
        }

        public static string m_Sucet(DodavkaZaznam a_z, int a_iPravidlo)
        {
            return a_z == null ? "" : m_Sucet(a_z.p_Hodnoty, a_iPravidlo);
        }

        /// <summary>Textovy tvar hodnoty v dodavke, nezavisly od kultury.</summary>
        public static string m_Text(object a_o)
        {
            // Null and DBNull both become null; m_Sucet encodes that as \x00 and m_ZTextu turns it
            // back into DBNull.
            if (a_o == null || a_o == DBNull.Value)
            {
                return null;
            }
            if (a_o is string)
            {
                return (string)a_o;
            }
            if (a_o is DateTime)
            {
                // Fixed format with millisecond precision. Ticks below a millisecond and
                // DateTimeKind are not written. It matches the first format m_ZTextu accepts.
                return ((DateTime)a_o).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (a_o is bool)
            {
                // Booleans become "1" or "0"; m_ZTextu reads "1" or "true" back as true.
                return (bool)a_o ? "1" : "0";
            }
            if (a_o is Guid)
            {
                return ((Guid)a_o).ToString("D");
            }
            if (a_o is byte[])
            {
                // Bytes become "0x" plus uppercase hex: {0x0A, 0xFF} gives "0x0AFF", and an empty
                // array gives "0x".
                byte[] arrData = (byte[])a_o;
                StringBuilder sbHex = new StringBuilder(2 + arrData.Length * 2);
                sbHex.Append("0x");
                for (int i = 0; i < arrData.Length; i++)
                {
                    sbHex.Append(arrData[i].ToString("X2", CultureInfo.InvariantCulture));
                }
                return sbHex.ToString();
            }
            if (a_o is decimal)
            {
                return ((decimal)a_o).ToString(CultureInfo.InvariantCulture);
            }
            if (a_o is double)
            {
                // The "R" format is chosen so that parsing the text back yields the same double;
                // the float branch below does the same.
                return ((double)a_o).ToString("R", CultureInfo.InvariantCulture);
            }
            if (a_o is float)
            {
                return ((float)a_o).ToString("R", CultureInfo.InvariantCulture);
            }
            // Other types, such as integers, go through Convert.ToString with the invariant
            // culture.
            return Convert.ToString(a_o, CultureInfo.InvariantCulture);
        }

        /// <summary>Hodnota z textu dodavky na typ stlpca. Prazdny text pri neretazcovom type je DBNull;
        /// neplatna hodnota je chyba s textom hodnoty a menom typu.</summary>
        public static object m_ZTextu(string a_sHodnota, Type a_typ)
        {
            // Null becomes DBNull before the type is checked, even for string columns, so null and
            // "" stay distinct for strings.
            if (a_sHodnota == null)
            {
                return DBNull.Value;
            }
            if (a_typ == null)
            {
                // With no target type known, the text is returned as it is.
                return a_sHodnota;
            }

            // Nullable<T> is unwrapped, so an int? column parses like int.
            Type tBaz = Nullable.GetUnderlyingType(a_typ) ?? a_typ;
            if (tBaz == typeof(string))
            {
                return a_sHodnota;
            }
            // Empty text for any non-string type means DBNull, not a parse error.
            if (a_sHodnota.Length == 0)
            {
                return DBNull.Value;
            }

            try
            {
                if (tBaz == typeof(Guid))
                {
                    return new Guid(a_sHodnota);
                }
                if (tBaz == typeof(DateTime))
                {
                    // Only these exact formats are accepted, with the full millisecond form
                    // written by m_Text first. With DateTimeStyles.None the result has Kind
                    // Unspecified.
                    return DateTime.ParseExact(a_sHodnota, new string[] { "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                }
                if (tBaz == typeof(bool))
                {
                    // This branch never throws: "1" or any casing of "true" gives true, and every
                    // other text, such as "0" or "yes", gives false.
                    return a_sHodnota == "1" || string.Equals(a_sHodnota, "true", StringComparison.OrdinalIgnoreCase);
                }
                if (tBaz == typeof(byte[]))
                {
                    // The "0x" prefix is optional, so both "0x0AFF" and "0AFF" give {0x0A, 0xFF}.
                    string sHex = a_sHodnota.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? a_sHodnota.Substring(2) : a_sHodnota;
                    byte[] arrData = new byte[sHex.Length / 2];
                    for (int i = 0; i < arrData.Length; i++)
                    {
                        arrData[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
                    }
                    return arrData;
                }
                // The remaining types go through ChangeType with the invariant culture, for
                // example "1.5" to decimal 1.5.
                return Convert.ChangeType(a_sHodnota, tBaz, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a FormatException carrying the value, the type name
                // and the original exception as inner.
                throw new FormatException("Hodnotu '" + a_sHodnota + "' sa nepodarilo previest na " + tBaz.Name + ": " + ex.Message, ex);
            }
        }


        /// <summary>Zlozeny kluc zaznamu. Rovnake pravidlo vsade, kde sa kluc pouziva - ine by potichu
        /// sparovalo nespravne riadky.</summary>
        public static string m_Kluc(params string[] a_arrCasti)
        {
            // A null or empty parts array gives "" and no separators.
            if (a_arrCasti == null || a_arrCasti.Length == 0)
            {
                return "";
            }
            StringBuilder sbKluc = new StringBuilder();
            for (int i = 0; i < a_arrCasti.Length; i++)
            {
                if (i > 0)
                {
                    sbKluc.Append(c_cOddelovac);
                }
                string sCast = a_arrCasti[i];
                if (sCast == null)
                {
                    sCast = "";
                }
                // Each part is trimmed, null becomes "", and the separator inside a part is
                // replaced, so two keys are equal only when all their parts are.
                sbKluc.Append(sCast.Trim().Replace(c_cOddelovac.ToString(), "/"));
            }
            return sbKluc.ToString();
        }

        /// <summary>Technicke stlpce dodavky.</summary>
        public static readonly string[] c_arrCallaza = new string[]
        {
            "CALLAZA_UID",
            "CALLAZA_Verzia",
            "CALLAZA_Zmena",
            "CALLAZA_Suma"
        };
    }

    /// <summary>Precitana dodavka jedneho postara a jej zaznamy.</summary>
    public class DodavkaPostar
    {
        public string p_Kurier { get; set; }

        public string p_PoslednaVerzia { get; set; }

        public int p_Zmenenych { get; set; }

        public int p_Novych { get; set; }

        public int p_ZmenenychPodlaUpd { get; set; }

        /// <summary>
        /// ToString shows "-&gt; IDE" when this is set and "-&gt; bez zmeny" otherwise.
        /// </summary>
        public bool p_Ide { get; set; }

        public IList<DodavkaZaznam> p_Zaznamy { get; private set; }

        /// <summary>
        /// The list is created once and its setter is private, so callers add records to this
        /// instance instead of replacing it.
        /// </summary>
        public DodavkaPostar() { p_Zaznamy = new List<DodavkaZaznam>(); }

        public override string ToString()
        {
            return p_Kurier + "  zaznamov " + p_Zaznamy.Count + ", zmenenych " + p_Zmenenych
                + ", novych " + p_Novych
                + (p_Ide ? "  -> IDE" : "  -> bez zmeny");
        }
    }

    /// <summary>Zaznam o vydanej verzii dodavky.</summary>
    public class VydanaVerzia
    {
        public int p_Id { get; set; }
        public string p_Verzia { get; set; }
        public DateTime p_Vydane { get; set; }
        public string p_Vydal { get; set; }
        public string p_Popis { get; set; }
        public string p_Kurieri { get; set; }
        public string p_Suma { get; set; }
        public bool p_MaSkript { get; set; }
        /// <summary>Rad verzie (stlpec [Mod] v KurierAPIVerzie), "" ked ho tabulka nema.</summary>
        public string p_Mod { get; set; }

        public override string ToString()
        {
            // Format "d" uses the current culture, unlike the invariant text produced by m_Text.
            return p_Verzia + "  " + p_Vydane.ToString("d") + "  " + p_Kurieri;
        }
    }

    /// <summary>Jeden zaznam v rozdiele oproti poslednemu vydanemu stavu.</summary>
    public class RozdielZaznam
    {
        public StavRozdielu p_Stav { get; set; }
        public string p_Kurier { get; set; }
        public string p_Tabulka { get; set; }
        public string p_Kluc { get; set; }
        public string p_KlucRodica { get; set; }

        public override string ToString()
        {
            return p_Stav + "  " + p_Kurier + "  " + p_Tabulka + "  " + p_Kluc;
        }
    }

    /// <summary>Rozdiel zaznamov oproti poslednemu vydanemu stavu.</summary>
    public class VysledokRozdielu
    {
        public string p_Verzia { get; set; }
        public IList<RozdielZaznam> p_Zaznamy { get; private set; }

        public VysledokRozdielu()
        {
            p_Zaznamy = new List<RozdielZaznam>();
        }

        /// <summary>
        /// Linear scan on every call; m_Prehlad calls it four times over the same list.
        /// </summary>
        public int m_Pocet(StavRozdielu a_s)
        {
            int iP = 0;
            foreach (RozdielZaznam z in p_Zaznamy)
            {
                if (z.p_Stav == a_s)
                {
                    iP++;
                }
            }
            return iP;
        }

        public string m_Prehlad()
        {
            return "oproti " + p_Verzia + ":  nových " + m_Pocet(StavRozdielu.Novy)
                + ",  zmenených " + m_Pocet(StavRozdielu.Zmeneny)
                + ",  zhodných " + m_Pocet(StavRozdielu.Zhodny)
                + ",  odstránených " + m_Pocet(StavRozdielu.Odstraneny);
        }
    }

    public class DodavkaVysledok
    {
        public IList<DodavkaPostar> p_Postari { get; private set; }
        public IList<string> p_Struktura { get; private set; }
        public IList<string> p_Vynechani { get; private set; }
        public IList<string> p_Varovania { get; private set; }
        public IList<string> p_Chyby { get; private set; }

        public bool p_PrvaDodavka { get; set; }

        /// <summary>
        /// True when at least one postar has a record, regardless of p_Ide; with no postars it is
        /// false.
        /// </summary>
        public bool p_JeCoVydat
        {
            get
            {
                foreach (DodavkaPostar dp in p_Postari)
                {
                    if (dp.p_Zaznamy.Count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// All lists are created here and have private setters, so they are never null.
        /// </summary>
        public DodavkaVysledok()
        {
            p_Postari = new List<DodavkaPostar>();
            p_Varovania = new List<string>();
            p_Vynechani = new List<string>();
            p_Struktura = new List<string>();
            p_Chyby = new List<string>();
        }

        /// <summary>Prehlad nacitania dodavky.</summary>
        public string m_Prehlad()
        {
            // Order of the output: structure lines, errors, one line per postar, intentionally
            // omitted names, then warnings. A blank line follows the structure and error sections
            // only when they are not empty.
            StringBuilder sb = new StringBuilder();
            foreach (string s in p_Struktura)
            {
                sb.AppendLine("  [struktura] " + s);
            }
            if (p_Struktura.Count > 0)
            {
                sb.AppendLine();
            }
            foreach (string s in p_Chyby)
            {
                sb.AppendLine("  [CHYBA] " + s);
            }
            if (p_Chyby.Count > 0)
            {
                sb.AppendLine();
            }
            foreach (DodavkaPostar dp in p_Postari)
            {
                sb.AppendLine("  " + dp.ToString());
                // The Upd comparison line is printed only for a delivery that is not the first and
                // only when both counts differ.
                if (!p_PrvaDodavka && dp.p_ZmenenychPodlaUpd != dp.p_Zmenenych)
                {
                    sb.AppendLine("       podla Upd by ich bolo " + dp.p_ZmenenychPodlaUpd + " - rozdiel je sprava o tom, ze Upd sa nie vzdy nastavuje");
                }
            }
            if (p_Vynechani.Count > 0)
            {
                // The names are copied to an array to fit the string.Join(string, string[])
                // overload.
                sb.AppendLine("  vynechani zamerne: " + string.Join(", ", new List<string>(p_Vynechani).ToArray()));
            }
            foreach (string s in p_Varovania)
            {
                sb.AppendLine("  [!] " + s);
            }
            return sb.ToString();
        }
    }
}
