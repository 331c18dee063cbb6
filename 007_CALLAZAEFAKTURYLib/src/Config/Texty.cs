using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Config
{
   /// <summary>
   /// Preklady textu z SK do CZ a EN. Klic = SK text, hodnota =
   /// prelozeny text vcetne diakritiky. Slovnik je embedded resource Texty_{jazyk}.xml.
   /// </summary>
   public static class Texty
   {
      /// <summary>
      /// Guards the dictionary cache; i_sJazyk itself is read and written without the lock.
      /// </summary>
      private static readonly object i_oZamok = new object();
      private static readonly Dictionary<string, Dictionary<string, string>> i_dicJazyky =
         new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
      private static string i_sJazyk = "SK";

      /// <summary>SK, CZ alebo EN (jina nez SK znamena preklad; neznamy jazyk => EN).</summary>
      public static string p_Jazyk
      {
         get { return i_sJazyk; }
         // Every input is mapped to SK, CZ or EN, so the cache holds at most three entries.
         set { i_sJazyk = m_Rozpoznaj(value); }
      }

      /// <summary>
      /// Preklad textu z kodu napsaneho v SK na aktualni jazyk. Pokud jazyk = SK
      /// nebo text v slovniku neni, vrati se puvodni SK text 1:1.
      /// </summary>
      public static string m_T(string a_sSk)
      {
         if (string.IsNullOrEmpty(a_sSk)) return a_sSk;
         if (string.Equals(i_sJazyk, "SK", StringComparison.OrdinalIgnoreCase)) return a_sSk;
         Dictionary<string, string> l_dic = m_Slovnik(i_sJazyk);
         if (l_dic == null) return a_sSk;
         string l_s;
         // An empty translation counts as missing and the SK text is returned.
         return l_dic.TryGetValue(a_sSk, out l_s) && !string.IsNullOrEmpty(l_s) ? l_s : a_sSk;
      }

      /// <summary>m_T s osetrenim string.Format argumentu (preklad muze mit jinak posunute {0}).</summary>
      public static string m_T(string a_sSk, params object[] a_args)
      {
         string l_s = m_T(a_sSk);
         if (a_args == null || a_args.Length == 0) return l_s;
         // A translation with bad placeholders falls back to the unformatted translated text
         // instead of throwing.
         try { return string.Format(l_s, a_args); }
         catch { return l_s; }
      }

      /// <summary>
      /// Preklad viceradkoveho textu po radcich: radek po trim je klic, okolni mezery
      /// se zachovaji 1:1. '\r' z CRLF radku se drzi mimo porovnani i nahradu.
      /// </summary>
      public static string m_TRiadky(string a_sText)
      {
         if (string.IsNullOrEmpty(a_sText)) return a_sText;
         if (string.Equals(i_sJazyk, "SK", StringComparison.OrdinalIgnoreCase)) return a_sText;
         string[] l_as = a_sText.Split('\n');
         StringBuilder l_sb = new StringBuilder(a_sText.Length + 64);
         for (int l_i = 0; l_i < l_as.Length; l_i++)
         {
            if (l_i > 0) l_sb.Append('\n');
            string l_sRadek = l_as[l_i];
            // The CR is removed before trimming and added back after, so CRLF line ends survive
            // unchanged.
            bool l_bVrat = l_sRadek.EndsWith("\r", StringComparison.Ordinal);
            if (l_bVrat) l_sRadek = l_sRadek.Substring(0, l_sRadek.Length - 1);
            string l_sJadro = l_sRadek.Trim();
            if (l_sJadro.Length > 0)
            {
               string l_sPreklad = m_T(l_sJadro);
               if (!ReferenceEquals(l_sPreklad, l_sJadro) && l_sPreklad != l_sJadro)
               {
                  // The first occurrence of the trimmed core is always its position in the line,
                  // because only whitespace precedes it.
                  int l_iPoz = l_sRadek.IndexOf(l_sJadro, StringComparison.Ordinal);
                  l_sRadek = l_sRadek.Substring(0, l_iPoz) + l_sPreklad
                     + l_sRadek.Substring(l_iPoz + l_sJadro.Length);
               }
            }
            l_sb.Append(l_sRadek);
            if (l_bVrat) l_sb.Append('\r');
         }
         return l_sb.ToString();
      }

      /// <summary>Pocet zaznamu v slovniku jazyka (diagnostika).</summary>
      public static int m_Pocet(string a_sJazyk)
      {
         Dictionary<string, string> l_dic = m_Slovnik(m_Rozpoznaj(a_sJazyk));
         return l_dic == null ? 0 : l_dic.Count;
      }

      /// <summary>Rozpozna jazyk z hodnoty konfigurace - prazdne/SK = SK, CZ (i "Cesky"), jinak EN.</summary>
      private static string m_Rozpoznaj(string a_s)
      {
         string l_s = (a_s ?? "").Trim();
         if (l_s.Length == 0) return "SK";
         // The Czech word form is tested first; then SK is tested before CZ, so a value containing both, such as "SK/CZ", yields SK.
         if (l_s.IndexOf("Cesk", StringComparison.OrdinalIgnoreCase) >= 0) return "CZ";
         if (l_s.IndexOf("SK", StringComparison.OrdinalIgnoreCase) >= 0
            || l_s.IndexOf("Slovak", StringComparison.OrdinalIgnoreCase) >= 0) return "SK";
         if (l_s.IndexOf("CZ", StringComparison.OrdinalIgnoreCase) >= 0
            || l_s.IndexOf("Czech", StringComparison.OrdinalIgnoreCase) >= 0) return "CZ";
         return "EN";
      }

      private static Dictionary<string, string> m_Slovnik(string a_sJazyk)
      {
         lock (i_oZamok)
         {
            Dictionary<string, string> l_dic;
            if (i_dicJazyky.TryGetValue(a_sJazyk, out l_dic)) return l_dic;
            // A missing or broken dictionary is cached as empty, so loading is not retried for
            // that language.
            l_dic = m_Nacitaj(a_sJazyk);
            i_dicJazyky[a_sJazyk] = l_dic;
            return l_dic;
         }
      }

      private static Dictionary<string, string> m_Nacitaj(string a_sJazyk)
      {
         Dictionary<string, string> l_dic = new Dictionary<string, string>(StringComparer.Ordinal);
         try
         {
            Assembly l_as = typeof(Texty).Assembly;
            string l_sName = "Texty_" + a_sJazyk + ".xml";
            string l_sResId = null;
            foreach (string jm in l_as.GetManifestResourceNames())
            {
               // The resource is matched by suffix because its manifest name carries a namespace
               // prefix; the first match wins.
               if (jm.EndsWith(l_sName, StringComparison.OrdinalIgnoreCase)) { l_sResId = jm; break; }
            }
            if (l_sResId == null) return l_dic;
            using (Stream l_st = l_as.GetManifestResourceStream(l_sResId))
            {
               if (l_st == null) return l_dic;
               XmlDocument l_doc = new XmlDocument();
               // No resolver, so external entities and DTDs referenced by the XML are not fetched.
               l_doc.XmlResolver = null;
               l_doc.Load(l_st);
               foreach (XmlNode l_n in l_doc.SelectNodes("//t"))
               {
                  if (l_n.Attributes == null) continue;
                  XmlAttribute l_at = l_n.Attributes["sk"];
                  if (l_at == null || string.IsNullOrEmpty(l_at.Value)) continue;
                  // A repeated sk key keeps the last entry; keys are compared case-sensitively.
                  l_dic[l_at.Value] = l_n.InnerText; // InnerText dekoduje XML entity (&#233; -> é)
               }
            }
         }
         catch
         {
            // Kdyz slovnik chybi nebo je poskozeny, m_T vezme fallback na SK radek - aplikace pobezi dal, jen nepreklada.
         }
         return l_dic;
      }
   }
}
