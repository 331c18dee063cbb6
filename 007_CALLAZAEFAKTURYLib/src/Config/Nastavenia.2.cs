/*
 * Holds configuration values with built-in defaults and overwrites them from the first row of two
 * single-row tables read over an open database connection. m_Nacitaj builds a company-database
 * prefix for the SQL text. It then runs one query per table through m_Jedna, which hands the
 * reader to m_NaplnNas or m_NaplnServis. Each reader helper returns the current property value
 * when a column is missing, NULL or unreadable, so constructor defaults survive partial rows.
 * Failures are collected into p_Dovod instead of being thrown, and m_DoLogu turns the loaded
 * flags, mode and reasons into one log line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Config
{
   /// <summary>
   /// Nastaveni one-row tabulek @CALLAZA_FNAS + @CALLAZA_FSERV, nactenych z firemni DB.
   /// </summary>
   public class Nastavenia
   {
      /// <summary>
      /// Table names appear only in failure reasons and in the log line; the SQL text itself comes
      /// from the SQL source by query id.
      /// </summary>
      private const string i_sTabNas = "@CALLAZA_FNAS";
      private const string i_sTabServ = "@CALLAZA_FSERV";

      /// <summary>
      /// Nazev pracovniho adresare vedle adresare ApiLog.
      /// </summary>
      public const string c_sPriecinokDllLog = "DLL_APILOG";

      /// <summary>
      /// These defaults stay in force for any column that is missing or NULL, and for letter, flag
      /// and date columns also when the cell is blank; notifications default to "E", p_OfPlatba to
      /// "N".
      /// </summary>
      public Nastavenia()
      {
         p_Nacitane = false;
         p_NacitaneServis = false;
         p_PostarOdoslanie = "";
         p_PostarPrijem = "";
         p_PrikladatPrilohy = true;
         p_Sifrovat = false;
         p_DatumOd = "";
         p_Mod = "";
         p_SapUser = "";
         p_SapHeslo = "";
         p_UkladatExport = true;
         p_UkladatImport = false;
         p_UkladatPrilohy = false;
         p_CestaLog = "";
         p_CestaApiLog = "";
         p_NotifUzivatel = "";
         p_NotifGenerovanie = "E";
         p_NotifValidacia = "E";
         p_NotifOdoslanie = "E";
         p_NotifPrijem = "E";
         p_ZobrazitLog = "";
         p_GenXml = "";
         p_SppMarketing = "";
         p_SppDobropis = "";
         p_MaskaXml = "";
         p_CestaOdoslanie = "";
         p_CestaPrijem = "";
         p_Ef100R = "";
         p_Ef0Jc = "";
         p_EfZak = "";
         p_EfSns = "";
         p_OfPlatba = "N";
         p_NaseDic = "";
         p_NaseIcDph = "";
         p_NaseIco = "";
         p_NasOrsr = "";
         p_PartnerDic = "";
         p_PartnerIco = "";
         p_ZaloznyValidator = "SFT";
      }

      /// <summary>
      /// True only when the settings-table query returned a row and its fill step finished without
      /// an exception; set by m_Nacitaj.
      /// </summary>
      public bool p_Nacitane { get; private set; }

      public bool p_NacitaneServis { get; private set; }

      /// <summary>Duvod stavu (prikladne chyba SELECT), do logu.</summary>
      public string p_Dovod { get; private set; }

      public string p_PostarOdoslanie { get; set; }

      public string p_PostarPrijem { get; set; }

      public bool p_PrikladatPrilohy { get; set; }

      public bool p_Sifrovat { get; set; }

      public string p_GenXml { get; set; }
      public string p_SppMarketing { get; set; }
      public string p_SppDobropis { get; set; }

      public string p_MaskaXml { get; set; }

      public string p_CestaOdoslanie { get; set; }

      public string p_CestaPrijem { get; set; }

      public string p_Ef100R { get; set; }

      public string p_Ef0Jc { get; set; }

      public string p_OfPlatba { get; set; }

      public string p_EfZak { get; set; }

      public string p_EfSns { get; set; }

      public string p_Mod { get; set; }

      public string p_SapUser { get; set; }
      public string p_SapHeslo { get; set; }

      public bool p_UkladatExport { get; set; }

      public bool p_UkladatImport { get; set; }

      public bool p_UkladatPrilohy { get; set; }

      /// <summary>Cesta k logum.</summary>
      public string p_CestaLog { get; set; }

      /// <summary>Cesta k api_logu.</summary>
      public string p_CestaApiLog { get; set; }

      /// <summary>
      /// Pracovni adresar odvozeny z <see cref="p_CestaApiLog"/>.
      /// </summary>
      public string p_CestaDllLog
      {
         // Recomputed on every read, so it follows later changes to p_CestaApiLog.
         get { return m_OdvodDllLog(p_CestaApiLog); }
      }

      /// <summary>
      /// Adresar DLL_APILOG vedle adresare ApiLog. Pure funkce, bez prace se souborovym systemem.
      /// </summary>
      public static string m_OdvodDllLog(string a_sCestaApiLog)
      {
         // Null becomes empty, and trailing separators are dropped so GetDirectoryName returns the
         // parent of the last folder: "C:\Logs\ApiLog\" becomes "C:\Logs\ApiLog", parent
         // "C:\Logs", result "C:\Logs\DLL_APILOG".
         string l_s = (a_sCestaApiLog ?? "").Trim();
         l_s = l_s.TrimEnd('\\', '/');
         if (l_s.Length == 0)
         {
            return "";
         }

         try
         {
            // A bare name such as "ApiLog" or a drive root has no parent, so no sibling directory
            // can be formed and empty is returned; any exception from the path calls also yields
            // empty.
            string l_sRodic = Path.GetDirectoryName(l_s);
            if (string.IsNullOrEmpty(l_sRodic))
            {
               return "";
            }
            return Path.Combine(l_sRodic, c_sPriecinokDllLog);
         }
         catch
         {
            return "";
         }
      }

      public string p_NotifUzivatel { get; set; }

      public string p_NotifGenerovanie { get; set; }

      public string p_NotifValidacia { get; set; }
      public string p_NotifOdoslanie { get; set; }
      public string p_NotifPrijem { get; set; }

      public string p_ZobrazitLog { get; set; }

      public string p_NaseDic { get; set; }

      /// <summary>Ic DPH - predajca.</summary>
      public string p_NaseIcDph { get; set; }

      public string p_NaseIco { get; set; }

      /// <summary>Vypis OR SR - predajca.</summary>
      public string p_NasOrsr { get; set; }

      public string p_PartnerDic { get; set; }

      public string p_PartnerIco { get; set; }

      /// <summary>YYYYMMDD.</summary>
      public string p_DatumOd { get; set; }

      /// <summary>A oboji, V export, P import, N nic.</summary>
      public string p_ObsahRezim
      {
         get
         {
            // Both flags give "A", export alone "V", import alone "P", neither "N"; attachment
            // storage does not affect the letter.
            if (p_UkladatExport && p_UkladatImport)
            {
               return "A";
            }
            if (p_UkladatExport)
            {
               return "V";
            }
            if (p_UkladatImport)
            {
               return "P";
            }
            return "N";
         }
      }

      public bool p_EvidenciaZapnuta
      {
         // True when export or import storage is on; p_UkladatPrilohy alone does not switch it on.
         get { return p_UkladatExport || p_UkladatImport; }
      }

      public string p_ZaloznyValidator { get; set; }

      // ------------------------------------------------------------ nacitani

      /// <summary>
      /// Precte obe tabulky.
      /// </summary>
      public static Nastavenia m_Nacitaj(IDbConnection a_con, SqlSourceProvider a_sql,
         DbPlatform a_platform, string a_sCompanyDb)
      {
         // Always returns an instance: with no connection or SQL source, or when a query fails,
         // the defaults remain and the reason goes to p_Dovod instead of an exception.
         Nastavenia l_nas = new Nastavenia();
         l_nas.p_Dovod = "";

         if (a_con == null || a_sql == null)
         {
            l_nas.p_Dovod = "nie je spojenie alebo zdroj prikazov";
            return l_nas;
         }

         Dictionary<string, string> l_dic = new Dictionary<string, string>();
         // The prefix is passed to the SQL source as FirmaDB. For Hana the name is double-quoted
         // with embedded quotes doubled and a dot appended, e.g. Firma becomes "Firma". and My"Db
         // becomes "My""Db". ; otherwise it is bracketed with ] doubled and .dbo. appended, e.g.
         // [Firma].dbo. ; an empty name gives an empty prefix.
         l_dic["FirmaDB"] = string.IsNullOrEmpty(a_sCompanyDb)
            ? ""
            : (a_platform == DbPlatform.Hana
               ? "\"" + a_sCompanyDb.Replace("\"", "\"\"") + "\"."
               : "[" + a_sCompanyDb.Replace("]", "]]") + "].dbo.");

         List<string> l_lstDovod = new List<string>();
         // The two reads are independent: a failure in the first does not skip the second, each
         // sets its own loaded flag, and both append reasons to the same list in order.
         l_nas.p_Nacitane = l_nas.m_Jedna(a_con, a_sql, l_dic, "SelectNastavenia", i_sTabNas,
            l_lstDovod, l_nas.m_NaplnNas);
         l_nas.p_NacitaneServis = l_nas.m_Jedna(a_con, a_sql, l_dic, "SelectNastaveniaServis",
            i_sTabServ, l_lstDovod, l_nas.m_NaplnServis);
         // Reasons are joined with "; ", for example "@CALLAZA_FNAS je prazdna; @CALLAZA_FSERV:
         // <message>".
         l_nas.p_Dovod = string.Join("; ", l_lstDovod.ToArray());

         return l_nas;
      }

      /// <summary>
      /// Runs the query chosen by id and fills from the first row only. An empty result or any
      /// exception, including one thrown by the fill callback, adds a reason naming the table and
      /// returns false.
      /// </summary>
      private bool m_Jedna(IDbConnection a_con, SqlSourceProvider a_sql, Dictionary<string, string> a_dic,
         string a_sUid, string a_sTab, List<string> a_lstDovod, Action<IDataReader> a_fNapln)
      {
         try
         {
            using (IDbCommand cmd = a_con.CreateCommand())
            {
               cmd.CommandText = a_sql.m_GetSelect(a_sUid, a_dic);
               // Each of the two queries gets 30 seconds.
               cmd.CommandTimeout = 30;
               using (IDataReader rd = cmd.ExecuteReader())
               {
                  if (!rd.Read())
                  {
                     a_lstDovod.Add(a_sTab + " je prazdna");
                     return false;
                  }
                  a_fNapln(rd);
                  return true;
               }
            }
         }
         catch (Exception ex)
         {
            a_lstDovod.Add(a_sTab + ": " + ex.Message);
            return false;
         }
      }

      public string m_DoLogu()
      {
         // When neither table loaded, the line reports defaults with the reason, or "necitane"
         // when p_Dovod is empty or null, as on an instance made by the constructor alone.
         if (!p_Nacitane && !p_NacitaneServis)
         {
            return "Nastavenia: PREDVOLBY   (" + (string.IsNullOrEmpty(p_Dovod) ? "necitane" : p_Dovod) + ")";
         }

         // A table that did not load is shown with "(-)", and an empty mode is printed as "CHYBA".
         string l_sRet = "Nastavenia: " + (p_Nacitane ? i_sTabNas : "@CALLAZA_FNAS(-)") + " + "
            + (p_NacitaneServis ? i_sTabServ : "@CALLAZA_FSERV(-)") + "   mod "
            + (p_Mod.Length > 0 ? p_Mod : "CHYBA") + ", obsah " + p_ObsahRezim + ", prilohy "
            + (p_PrikladatPrilohy ? "Y" : "N") + ", sifrovanie " + (p_Sifrovat ? "Y" : "N");
         if (!string.IsNullOrEmpty(p_Dovod))
         {
            l_sRet += "   [" + p_Dovod + "]";
         }
         return l_sRet;
      }

      private void m_NaplnNas(IDataReader a_rd)
      {
         // Each value falls back to its current default. Code-like fields are upper-cased, while
         // paths, masks and identification numbers are kept as read, only trimmed.
         p_PostarOdoslanie = m_Txt(a_rd, "U_CALLAZA_IPO", p_PostarOdoslanie).ToUpperInvariant();
         p_PostarPrijem = m_Txt(a_rd, "U_CALLAZA_IPP", p_PostarPrijem).ToUpperInvariant();
         p_PrikladatPrilohy = m_Ano(a_rd, "U_CALLAZA_PRIL", p_PrikladatPrilohy);
         p_Sifrovat = m_Ano(a_rd, "U_CALLAZA_CRIP", p_Sifrovat);
         p_GenXml = m_Txt(a_rd, "U_CALLAZA_GENXML", p_GenXml).ToUpperInvariant();
         p_SppMarketing = m_Txt(a_rd, "U_CALLAZA_SPPM", p_SppMarketing);
         p_SppDobropis = m_Txt(a_rd, "U_CALLAZA_SPPD", p_SppDobropis);
         p_MaskaXml = m_Txt(a_rd, "U_CALLAZA_NXML", p_MaskaXml);
         p_CestaOdoslanie = m_Txt(a_rd, "U_CALLAZA_PATHO", p_CestaOdoslanie);
         p_CestaPrijem = m_Txt(a_rd, "U_CALLAZA_PATHP", p_CestaPrijem);
         p_Ef100R = m_Txt(a_rd, "U_CALLAZA_EF100R", p_Ef100R).ToUpperInvariant();
         p_Ef0Jc = m_Txt(a_rd, "U_CALLAZA_EF0JC", p_Ef0Jc).ToUpperInvariant();
         p_EfZak = m_Txt(a_rd, "U_CALLAZA_EFZAK", p_EfZak).ToUpperInvariant();
         p_EfSns = m_Txt(a_rd, "U_CALLAZA_EFSNS", p_EfSns).ToUpperInvariant();
         p_OfPlatba = m_Txt(a_rd, "U_CALLAZA_OFPLATBA", p_OfPlatba).ToUpperInvariant();
         p_NaseDic = m_Txt(a_rd, "U_CALLAZA_DIC", p_NaseDic);
         p_NaseIcDph = m_Txt(a_rd, "U_CALLAZA_ICDPH", p_NaseIcDph);
         p_NaseIco = m_Txt(a_rd, "U_CALLAZA_ICO", p_NaseIco);
         p_NasOrsr = m_Txt(a_rd, "U_CALLAZA_ORSR", p_NasOrsr);
         p_PartnerDic = m_Txt(a_rd, "U_CALLAZA_PDICP", p_PartnerDic);
         p_PartnerIco = m_Txt(a_rd, "U_CALLAZA_PICOP", p_PartnerIco);
         // The date is normalised to yyyyMMdd by m_Datum; unreadable values keep the previous
         // string.
         p_DatumOd = m_Datum(a_rd, "U_CALLAZA_DT", p_DatumOd);
      }

      private void m_NaplnServis(IDataReader a_rd)
      {
         // Mode is upper-cased before m_DoLogu prints it.
         p_Mod = m_Txt(a_rd, "U_CALLAZA_MOD", p_Mod).ToUpperInvariant();
         p_SapUser = m_Txt(a_rd, "U_CALLAZA_USR", p_SapUser);
         p_SapHeslo = m_Txt(a_rd, "U_CALLAZA_PUSR", p_SapHeslo);
         p_UkladatExport = m_Ano(a_rd, "U_CALLAZA_SAVEO", p_UkladatExport);
         p_UkladatImport = m_Ano(a_rd, "U_CALLAZA_SAVEP", p_UkladatImport);
         p_UkladatPrilohy = m_Ano(a_rd, "U_CALLAZA_SAVEATCH", p_UkladatPrilohy);
         p_CestaLog = m_Txt(a_rd, "U_CALLAZA_LOGP1", p_CestaLog);
         p_CestaApiLog = m_Txt(a_rd, "U_CALLAZA_LOGP2", p_CestaApiLog);
         p_NotifUzivatel = m_Txt(a_rd, "U_CALLAZA_NOTIFUSR", p_NotifUzivatel);
         // Notification letters are upper-cased, and a blank cell keeps the default "E" instead of
         // becoming empty.
         p_NotifGenerovanie = m_Pismeno(a_rd, "U_CALLAZA_NOTG", p_NotifGenerovanie);
         p_NotifValidacia = m_Pismeno(a_rd, "U_CALLAZA_NOTV", p_NotifValidacia);
         p_NotifOdoslanie = m_Pismeno(a_rd, "U_CALLAZA_NOTS", p_NotifOdoslanie);
         p_NotifPrijem = m_Pismeno(a_rd, "U_CALLAZA_NOTR", p_NotifPrijem);
         p_ZobrazitLog = m_Txt(a_rd, "U_CALLAZA_LOGOP", p_ZobrazitLog);
      }

      // ------------------------------------------------------------ pomocne

      private static string m_Txt(IDataReader a_rd, string a_sMeno, string a_sPred)
      {
         try
         {
            // GetOrdinal throws for an unknown column, and the catch turns that into the fallback,
            // so a table lacking a column still loads. A non-NULL blank cell returns empty here,
            // not the fallback.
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

      private static string m_Pismeno(IDataReader a_rd, string a_sMeno, string a_sPred)
      {
         string l_s = m_Txt(a_rd, a_sMeno, a_sPred);
         // Unlike m_Txt, an empty result falls back to the previous value, so "  " trims to "" and
         // the default "E" is kept.
         return l_s.Length == 0 ? a_sPred : l_s.ToUpperInvariant();
      }

      private static string m_Datum(IDataReader a_rd, string a_sMeno, string a_sPred)
      {
         try
         {
            int l_i = a_rd.GetOrdinal(a_sMeno);
            if (a_rd.IsDBNull(l_i))
            {
               return a_sPred;
            }
            object l_o = a_rd.GetValue(l_i);
            // A native DateTime is formatted directly. Text is tried as yyyyMMdd or yyyy-MM-dd,
            // then with invariant general parsing, and any match is returned as yyyyMMdd;
            // unparsable text keeps the previous value.
            if (l_o is DateTime)
            {
               return ((DateTime)l_o).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            string l_s = Convert.ToString(l_o).Trim();
            if (l_s.Length == 0)
            {
               return a_sPred;
            }
            DateTime l_dt;
            if (DateTime.TryParseExact(l_s, new string[] { "yyyyMMdd", "yyyy-MM-dd" },
                  CultureInfo.InvariantCulture, DateTimeStyles.None, out l_dt)
               || DateTime.TryParse(l_s, CultureInfo.InvariantCulture, DateTimeStyles.None, out l_dt))
            {
               return l_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            return a_sPred;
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
            object l_o = a_rd.GetValue(l_i);
            // Convert.ToInt32 rounds fractional numeric values and throws on non-numeric text or
            // overflow; the catch returns the fallback.
            return Convert.ToInt32(l_o, CultureInfo.InvariantCulture);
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
            // Non-blank text is passed to Prepinac.m_Ano; NULL, blank, a missing column or any
            // exception keeps the previous flag.
            string l_s = Convert.ToString(a_rd.GetValue(l_i)).Trim();
            if (l_s.Length == 0)
            {
               return a_bPred;
            }
            return Prepinac.m_Ano(l_s);
         }
         catch
         {
            return a_bPred;
         }
      }
   }
}
