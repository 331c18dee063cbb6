/*
 * Wraps the string returned by runKurierAPI. m_Parse tries to read it as a JSON object and keeps
 * the raw text either way. The accessors then read top-level fields as text, integers or lists,
 * treating absent fields, JSON null and non-JSON input as empty. The static helpers decide by
 * field name whether a value should be logged only as a masked length.
 */
using System;
using Newtonsoft.Json.Linq;

namespace CALLAZA.EFAKTURY.Lib.Kurier
{
    /// <summary>
    /// JSON návratový objekt <c>KurierApi.runKurierAPI</c>, s poľami:
    /// <list type="bullet">
    ///   <item><description><c>ErrorCode</c> – kód chyby (prázdny string = bez chyby).</description></item>
    ///   <item><description><c>ErrorMsg</c> – textová správa o chybe.</description></item>
    ///   <item><description><c>IDdoklad</c> – ID vygenerovaného e-dokladu.</description></item>
    ///   <item><description><c>StatusDoklad</c> – výsledný status dokladu.</description></item>
    /// </list>
    /// Povodny navratovy string sa drzi v <c>p_Raw</c>.
    /// </summary>
    public class KurierApiResult
    {
        public const string i_sErrorCode     = "ErrorCode";
        public const string i_sErrorMsg      = "ErrorMsg";
        public const string i_sIDdoklad      = "IDdoklad";
        public const string i_sStatusDoklad  = "StatusDoklad";

        /// <summary>
        /// Both are fixed at construction; _joResult is null whenever the text was empty or not a
        /// JSON object.
        /// </summary>
        private readonly string       _sRaw;
        private readonly JObject      _joResult;

        private KurierApiResult(string a_sRaw, JObject a_joResult) {
            _sRaw = a_sRaw ?? "";
            _joResult = a_joResult;
        }

        /// <summary>
        /// Spracuj návratový JSON string.
        /// Ak nie je platný JSON, <c>p_IsJson</c> bude false a pôvodný raw string sa zachová.
        /// </summary>
        /// <param name="a_sOut">Návratový string z runKurierAPI (môže byť <c>null</c> / prázdny).</param>
        public static KurierApiResult m_Parse(string a_sOut) {
            JObject joResult = null;
            if (!string.IsNullOrEmpty(a_sOut)) {
                // JObject.Parse throws for malformed text and also for valid JSON that is not an
                // object, e.g. "[1]" or "42", so those cases also end with p_IsJson false; the
                // catch swallows every exception.
                try { joResult = JObject.Parse(a_sOut); }
                catch { /* neplatny JSON – p_IsJson == false */ }
            }
            // The raw text is kept even when parsing fails, so callers can still log it.
            return new KurierApiResult(a_sOut, joResult);
        }

        /// <summary>Povodny návratový string z kniznice (<c>null</c> sa nahradi prazdnym).</summary>
        public string p_Raw { get { return _sRaw; } }

        /// <summary>True, ak sa návratový string podarilo spracovat ako JSON objekt.</summary>
        public bool p_IsJson { get { return _joResult != null; } }

        /// <summary>Kod chyby (<c>ErrorCode</c>); prazdny string = bez chyby.</summary>
        public string p_ErrorCode { get { return m_GetString(i_sErrorCode); } }

        /// <summary>Textova sprava o chybe (<c>ErrorMsg</c>).</summary>
        public string p_ErrorMsg { get { return m_GetString(i_sErrorMsg); } }

        /// <summary>ID vygenerovaného e-dokladu (<c>IDdoklad</c>).</summary>
        public string p_IDdoklad { get { return m_GetString(i_sIDdoklad); } }

        /// <summary>Výsledný status dokladu (<c>StatusDoklad</c>).</summary>
        public string p_StatusDoklad { get { return m_GetString(i_sStatusDoklad); } }

        /// <summary>True, ak je <c>ErrorCode</c> prázdny a <c>IDdoklad</c> neprázdny.</summary>
        public bool p_Success {
            // Non-JSON output always gives false, because both fields then read as empty.
            get { return string.IsNullOrEmpty(p_ErrorCode) && !string.IsNullOrEmpty(p_IDdoklad); }
        }

        /// <summary>True, ak výsledok z kniznice obsahuje pole <c>a_sName</c>.</summary>
        public bool m_MaPole(string a_sName) { return m_GetToken(a_sName) != null; }

        /// <summary>
        /// Vráť hodnotu poľa ako string. Ak pole neexistuje alebo je <c>null</c>, vráť
        /// prázdny string. Pole môže byť skalár (samostatná hodnota) alebo pole
        /// (JSON pole <c>["hodnota"]</c>) – v druhom prípade vráť jeho prvú položku.
        /// </summary>
        public string m_GetString(string a_sName) {
            JToken jt = m_GetToken(a_sName);
            if (jt == null || jt.Type == JTokenType.Null) return "";

            // An array value yields only its first element, e.g. ["A1","B2"] gives "A1"; an empty
            // array gives "".
            if (jt.Type == JTokenType.Array) {
                JArray ja = (JArray)jt;
                if (ja.Count <= 0) return "";
                return m_TokenToString(ja[0]);
            }
            return m_TokenToString(jt);
        }

        /// <summary>
        /// Vráť pole ako celé číslo. Ak nie je prítomné alebo nekonvertovateľné, vráť <c>null</c>.
        /// </summary>
        public int? m_GetInt(string a_sName) {
            string sVal = m_GetString(a_sName);
            if (string.IsNullOrEmpty(sVal)) return null;
            int iVal;
            // Parsing uses the invariant culture and the Integer style, so "42" or " -7 " parse,
            // while "1.5", "1e3" or values outside int range give null.
            if (int.TryParse(sVal, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iVal)) {
                return iVal;
            }
            return null;
        }

        /// <summary>
        /// Vráť pole ako zoznam stringov. Ak je pole skalár, vráť zoznam s jedným prvkom.
        /// Ak pole neexistuje alebo je <c>null</c>, vráť prázdny zoznam.
        /// </summary>
        public System.Collections.Generic.IList<string> m_GetList(string a_sName) {
            System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();
            JToken jt = m_GetToken(a_sName);
            if (jt == null || jt.Type == JTokenType.Null) return lst;

            if (jt.Type == JTokenType.Array) {
                JArray ja = (JArray)jt;
                // pole s jedinou prazdnou polozkou sa berie ako prazdny zoznam
                if (ja.Count == 1 && string.IsNullOrEmpty(m_TokenToString(ja[0]))) return lst;

                foreach (JToken jE in ja) {
                    lst.Add(m_TokenToString(jE));
                }
            } else {
                // A scalar that reads as empty adds nothing, so "" and a missing field both give
                // an empty list.
                string s = m_TokenToString(jt);
                if (!string.IsNullOrEmpty(s)) lst.Add(s);
            }
            return lst;
        }

        /// <summary>
        /// Vráť mená všetkých polí na najvyššej úrovni.
        /// Užitočné pre diagnostiku, keď sa návratový JSON líši od očakávaného.
        /// </summary>
        public System.Collections.Generic.IList<string> m_GetNames() {
            System.Collections.Generic.List<string> lst = new System.Collections.Generic.List<string>();
            if (_joResult == null) return lst;
            // Names come back in the order the JSON object holds them.
            foreach (System.Collections.Generic.KeyValuePair<string, JToken> kvp in _joResult) {
                lst.Add(kvp.Key);
            }
            return lst;
        }

        private JToken m_GetToken(string a_sName) {
            if (_joResult == null || string.IsNullOrEmpty(a_sName)) return null;
            // The indexer matches the name exactly and returns null for a missing field, which
            // every accessor treats as absent.
            return _joResult[a_sName];
        }

        private static string m_TokenToString(JToken a_jt) {
            if (a_jt == null || a_jt.Type == JTokenType.Null) return "";
            JValue jv = a_jt as JValue;
            // Scalars are formatted with the invariant culture, e.g. 1.5 gives "1.5" in any locale
            // and true gives "True"; objects and nested arrays fall through to their JSON text.
            if (jv != null && jv.Value != null) {
                return Convert.ToString(jv.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return a_jt.ToString();
        }

        /// <summary>
        /// True, ak pole odpovede nesie tajnu hodnotu (heslo, token, kluc), ktora do protokolu
        /// nepatri celá.
        /// </summary>
        public static bool m_JeTajomstvo(string a_sName) {
            if (string.IsNullOrEmpty(a_sName)) return false;
            // A case-insensitive substring test, so "ApiKey", "accessTOKEN" and also "Monkey" all
            // count as secret.
            foreach (string s in c_asTajne) {
                if (a_sName.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private static readonly string[] c_asTajne = { "Tajny", "Token", "Key", "Pwd" };

        /// <summary>Tajna hodnota do protokolu: len jej dlzka, nie obsah.</summary>
        public static string m_Skrat(string a_sValue) {
            // Only the length is shown, e.g. "abcd" gives "*** (4 zn.)" and null gives "*** (0
            // zn.)".
            return "*** (" + (a_sValue ?? "").Length + " zn.)";
        }
    }
}
