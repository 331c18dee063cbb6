// Replacement of the maker's add-on framework (CALLAZA.Base): the segments' messages in the
// current language, the kinds of menu entries, and the framework namespaces the callers import.
//
// Messages: every segment has its own messages folder (given to its CALLAZA_AddOn); the file for
// a language is <folder>CALLAZA_Messages_<lng>.xml:
//   <messages>
//     <message type="Form|Menu|Business" form="CALLAZA_FDEFNAS" key="CALLAZA_m_LoadForm_01">text %par1%</message>
//   </messages>
// A message that is not there comes back as its key, so the caller still shows which one is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CALLAZA.Base
{
    public static class CALLAZA_Lang
    {
        private static readonly object _zamok = new object();
        private static readonly Dictionary<string, string> _adresare = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<string, string>> _spravy = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private static string _sJazyk = "SK";

        /// <summary>The language of the messages (and of the menu and module rows), e.g. "SK".</summary>
        public static string CALLAZA_p_MessagesLng
        {
            get { return _sJazyk; }
            internal set
            {
                lock (_zamok)
                {
                    _sJazyk = string.IsNullOrEmpty(value) ? "SK" : value;
                    _spravy.Clear();
                }
            }
        }

        public static string CALLAZA_m_GetErrMsgForm(string callaza_a_sAddOnCode, string callaza_a_sFormName, string callaza_a_sKey)
        {
            return m_Sprava(callaza_a_sAddOnCode, "Form", callaza_a_sFormName, callaza_a_sKey);
        }

        public static string CALLAZA_m_GetErrMsgMenu(string callaza_a_sAddOnCode, string callaza_a_sFormName, string callaza_a_sKey)
        {
            return m_Sprava(callaza_a_sAddOnCode, "Menu", callaza_a_sFormName, callaza_a_sKey);
        }

        public static string CALLAZA_m_GetErrMsgBusiness(string callaza_a_sAddOnCode, string callaza_a_sFormName, string callaza_a_sKey)
        {
            return m_Sprava(callaza_a_sAddOnCode, "Business", callaza_a_sFormName, callaza_a_sKey);
        }

        /// <summary>A segment tells where its messages are.</summary>
        internal static void m_Registruj(string a_sAddOnCode, string a_sAdresar)
        {
            lock (_zamok)
            {
                _adresare[a_sAddOnCode ?? ""] = a_sAdresar ?? "";
                _spravy.Remove(a_sAddOnCode ?? "");
            }
        }

        /// <summary>Forgets the segment's loaded messages; the next question reads them again.</summary>
        internal static void m_Zabudni(string a_sAddOnCode)
        {
            lock (_zamok) _spravy.Remove(a_sAddOnCode ?? "");
        }

        private static string m_Sprava(string a_sAddOnCode, string a_sDruh, string a_sFormular, string a_sKluc)
        {
            Dictionary<string, string> dic;
            lock (_zamok)
            {
                if (!_spravy.TryGetValue(a_sAddOnCode ?? "", out dic))
                {
                    dic = m_Nacitaj(a_sAddOnCode ?? "");
                    _spravy[a_sAddOnCode ?? ""] = dic;
                }
            }
            string s;
            return dic.TryGetValue(a_sDruh + "|" + a_sFormular + "|" + a_sKluc, out s) ? s : a_sKluc;
        }

        private static Dictionary<string, string> m_Nacitaj(string a_sAddOnCode)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.Ordinal);
            string sAdresar;
            if (!_adresare.TryGetValue(a_sAddOnCode, out sAdresar)) return dic;
            string sSubor = sAdresar + "CALLAZA_Messages_" + _sJazyk + ".xml";
            if (!File.Exists(sSubor)) return dic;
            foreach (XElement x in XDocument.Load(sSubor).Root.Elements("message"))
            {
                string sKluc = (string)x.Attribute("type") + "|" + (string)x.Attribute("form") + "|" + (string)x.Attribute("key");
                dic[sKluc] = x.Value;
            }
            return dic;
        }
    }

    /// <summary>
    /// The kind of a menu entry in a segment's menu file; the file gives it as one letter (the
    /// menu code casts the letter's code to this type): N normal, L licensed, E extended,
    /// X licensed extended, U upgrade.
    /// </summary>
    public enum CALLAZA_e_MenuInfo
    {
        Normal = 'N',
        Licence = 'L',
        Extended = 'E',
        LicenceExtended = 'X',
        Upgrade = 'U'
    }
}

// Framework namespaces the callers import without using a type from them.
namespace CALLAZA.Base.Generic { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.Documents { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.Grid { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.Report { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.DataAccess { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.DataStructures { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.Utils { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.Company { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.Base.MsgBox { internal static class CALLAZA_MennyPriestor { } }
namespace CALLAZA.SAP { internal static class CALLAZA_MennyPriestor { } }
