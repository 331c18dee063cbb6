/*
 * Holds settings for one code, loaded from the first row of a single query; the constructor sets
 * defaults that are kept for anything the row lacks. m_Nacitaj normalises the code, runs the query
 * by id with the caller's parameter dictionary and fills the values through m_Napln. A missing
 * connection, an empty result or any exception all return the defaults with p_Nacitane false.
 * p_Tok drives p_MozeOdosielat and p_MozePrijimat, and m_DoLogu renders the state as one log line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace CALLAZA.EFAKTURY.Lib.Config
{
   /// <summary>
   /// Konfigurace ePostara z firemni tabulky @CALLAZA_FPOSTAR.
   /// </summary>
   public class NastaveniaPostara
   {
      private const string i_sTable = "@CALLAZA_FPOSTAR";

      public NastaveniaPostara()
      {
         p_Nacitane = false;
         p_Kod = "";
         p_Nazov = "";
         // The default flow "A" allows both directions.
         p_Tok = "A";
         p_Validovat = true;
         p_MaxKB = 0;
         p_HesloSifrovane = false;
      }

      public bool p_Nacitane { get; private set; }

      public string p_Kod { get; set; }

      public string p_Nazov { get; set; }

      /// <summary>O odesilani, P prijem, A oboji, N nepouzivat.</summary>
      public bool p_Validovat { get; set; }

      /// <summary>Maximum v KB, 0 = nezadano.</summary>
      public int p_MaxKB { get; set; }

      public bool p_HesloSifrovane { get; set; }

      public bool p_MozeOdosielat
      {
         // "A" enables both directions, "N" or any other value enables neither.
         get { return p_Tok == "O" || p_Tok == "A"; }
      }

      public bool p_MozePrijimat
      {
         get { return p_Tok == "P" || p_Tok == "A"; }
      }

      public string p_Tok { get; set; }

      /// <summary>
      /// Nacte radek z @CALLAZA_FPOSTAR. Chyba ani prazdny vysledek neshazuji plugin,
      /// vrati se predvolby.
      /// </summary>
      public static NastaveniaPostara m_Nacitaj(IDbConnection a_con, SqlSourceProvider a_sql,
         Dictionary<string, string> a_dicParam, string a_sKod)
      {
         NastaveniaPostara l_nas = new NastaveniaPostara();
         // The code is trimmed and upper-cased even when no query runs, so the log line always
         // shows it. It is not put into a_dicParam here.
         l_nas.p_Kod = (a_sKod ?? "").Trim().ToUpperInvariant();

         if (a_con == null || a_sql == null)
         {
            return l_nas;
         }

         try
         {
            using (IDbCommand l_cmd = a_con.CreateCommand())
            {
               l_cmd.CommandText = a_sql.m_GetSelect("SelectPostarRezim", a_dicParam);
               l_cmd.CommandTimeout = 30;
               using (IDataReader l_rd = l_cmd.ExecuteReader())
               {
                  if (!l_rd.Read())
                  {
                     return l_nas;
                  }

                  l_nas.m_Napln(l_rd);
                  // Marked loaded only after the fill completes. An exception in between leaves it
                  // false, though properties already assigned keep their values.
                  l_nas.p_Nacitane = true;
               }
            }
         }
         catch
         {
         }

         return l_nas;
      }

      /// <summary>Odstavec do logu.</summary>
      public string m_DoLogu()
      {
         if (!p_Nacitane)
         {
            return "ePostar   : " + p_Kod + "   (v @CALLAZA_FPOSTAR nie je)";
         }

         // The name part is omitted when empty, and the size part when p_MaxKB is zero or
         // negative.
         return "ePostar   : " + p_Kod + (p_Nazov.Length > 0 ? "  " + p_Nazov : "")
            + "   tok " + p_Tok + ", validovat " + (p_Validovat ? "Y" : "N") + ", heslo "
            + (p_HesloSifrovane ? "sifrovane" : "holy text")
            + (p_MaxKB > 0 ? ", max " + p_MaxKB.ToString(CultureInfo.InvariantCulture) + " KB" : "");
      }

      private void m_Napln(IDataReader a_rd)
      {
         p_Nazov = m_Txt(a_rd, "U_CALLAZA_NAZP", p_Nazov);
         // Only O, P, A or N is accepted after trim and upper-case, so "p " becomes P, while "X"
         // or a blank cell keeps the previous flow.
         string l_sTok = m_Txt(a_rd, "U_CALLAZA_TOK", p_Tok).Trim().ToUpperInvariant();
         if (l_sTok == "O" || l_sTok == "P" || l_sTok == "A" || l_sTok == "N")
         {
            p_Tok = l_sTok;
         }
         p_Validovat = m_Ano(a_rd, "U_CALLAZA_VLD", p_Validovat);
         p_HesloSifrovane = m_Ano(a_rd, "U_CALLAZA_SIFR", p_HesloSifrovane);
         p_MaxKB = m_Cislo(a_rd, "U_CALLAZA_VEL", p_MaxKB);
      }

      private static string m_Txt(IDataReader a_rd, string a_sMeno, string a_sPred)
      {
         try
         {
            int l_i = a_rd.GetOrdinal(a_sMeno);
            if (a_rd.IsDBNull(l_i))
            {
               return a_sPred;
            }
            return Convert.ToString(a_rd.GetValue(l_i)).Trim();
         }
         catch
         {
            return a_sPred;
         }
      }

      private static int m_Cislo(IDataReader a_rd, string a_sMeno, int a_iPred)
      {
         try
         {
            int l_i = a_rd.GetOrdinal(a_sMeno);
            if (a_rd.IsDBNull(l_i))
            {
               return a_iPred;
            }
            // Parsed as invariant integer text, so "  512 " gives 512, while "12.5" or an
            // out-of-range value keeps the previous size instead of being rounded.
            string l_s = Convert.ToString(a_rd.GetValue(l_i)).Trim();
            if (l_s.Length == 0)
            {
               return a_iPred;
            }
            int l_iRet;
            return int.TryParse(l_s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_iRet) ? l_iRet : a_iPred;
         }
         catch
         {
            return a_iPred;
         }
      }

      private static bool m_Ano(IDataReader a_rd, string a_sMeno, bool a_bPred)
      {
         try
         {
            int l_i = a_rd.GetOrdinal(a_sMeno);
            if (a_rd.IsDBNull(l_i))
            {
               return a_bPred;
            }
            string l_s = Convert.ToString(a_rd.GetValue(l_i)).Trim();
            if (l_s.Length == 0)
            {
               return a_bPred;
            }
            return Data.Prepinac.m_Ano(l_s);
         }
         catch
         {
            return a_bPred;
         }
      }
   }
}
