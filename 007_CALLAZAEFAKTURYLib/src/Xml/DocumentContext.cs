/*
 * Holds the keys and partner data of one document and maps its object type to the table names used
 * in SQL. A static ordinal dictionary gives the table prefix for each type code, and m_DocTable
 * and m_LineTable build the header and line table names from it. m_KeyValue picks the document
 * field that a rule key type is compared against.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using Newtonsoft.Json;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Kluce a udaje dokladu pre spracovanie.
    /// </summary>
    public class DocumentContext
    {
        public string p_ObjType { get; set; }
        public int p_DocEntry { get; set; }
        public int p_DocNum { get; set; }

        public string p_Postman { get; set; }
        public string p_CardCode { get; set; }
        public string p_CardName { get; set; }
        public string p_ShipToCode { get; set; }
        public string p_Dic { get; set; }
        public string p_IcDph { get; set; }
        public string p_Endpoint { get; set; }
        public string p_GroupCode { get; set; }

        /// <summary>Hlavickova tabulka dokladu (napr. OINV), alebo null pre neznamy typ.</summary>
        public string m_DocTable()
        {
            // E.g. p_ObjType "13" gives the prefix "INV" and the header table "OINV"; an unknown
            // or empty type gives null rather than a bare "O".
            string lokPre = m_Prefix(p_ObjType);
            return lokPre == null ? null : "O" + lokPre;
        }

        public string m_LineTable(int a_iNumber)
        {
            string lokPre = m_Prefix(p_ObjType);
            // The number is appended to the prefix without a separator, e.g. "INV" and 1 give
            // "INV1".
            return lokPre == null ? null : lokPre + a_iNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Built once when the type is initialised and never changed afterwards.
        /// </summary>
        private static readonly Dictionary<string, string> _dicPrefix = m_BuildPrefixes();

        private static Dictionary<string, string> m_BuildPrefixes()
        {
            // Keys are compared ordinally, so only exact digit strings match; m_Prefix trims
            // spaces before the lookup.
            return new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["13"] = "INV", ["14"] = "RIN", ["15"] = "DLN", ["16"] = "RDN",
                ["17"] = "RDR", ["18"] = "PCH", ["19"] = "RPC", ["20"] = "PDN",
                ["21"] = "RPD", ["22"] = "POR", ["23"] = "QUT", ["203"] = "DPI",
                ["163"] = "CPI", ["164"] = "CPV", ["165"] = "CSI", ["166"] = "CSV"
            };
        }

        /// <summary>Predpona tabuliek podla typu objektu, alebo null pre neznamy typ.</summary>
        public static string m_Prefix(string a_sObjType)
        {
            if (string.IsNullOrEmpty(a_sObjType)) { return null; }
            string lokP;
            // E.g. " 17 " is trimmed to "17" and finds "RDR".
            return _dicPrefix.TryGetValue(a_sObjType.Trim(), out lokP) ? lokP : null;
        }

        /// <summary>Hodnota dokladu pre dany typ kluca pravidla.</summary>
        public string m_KeyValue(RuleKeyType a_type)
        {
            // Every branch returns a non-null string; List keys compare against the card code just
            // as CardCode does, and unknown key types give "".
            switch (a_type)
            {
                case RuleKeyType.CardCode: return p_CardCode ?? "";
                case RuleKeyType.VatId: return p_Dic ?? "";
                case RuleKeyType.CompanyId: return p_IcDph ?? "";
                case RuleKeyType.Endpoint: return p_Endpoint ?? "";
                case RuleKeyType.Group: return p_GroupCode ?? "";
                case RuleKeyType.List: return p_CardCode ?? "";
                default: return "";
            }
        }
    }

}
