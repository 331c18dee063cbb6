using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
	/// <summary>
  /// Vsetky logy k jednemu dokladu: log spracovania cez API, log KurierApiDll postara, log sluzby a chybnik.
  /// </summary>
	public static class LogyKSprave
	{
		/// <summary>
    /// Jeden najdeny subor logu.
    /// </summary>
		public class SuborLogu
    {
		  /// <summary>Cesta k suboru.</summary>
		  public string p_Cesta { get; set; }

		  /// <summary>Druh logu (z mena suboru alebo KurierApi).</summary>
		  public string p_Druh { get; set; }

		  /// <summary>Cas zapisu (z mena suboru, inak z filesystemu).</summary>
		  public DateTime p_Kedy { get; set; }

		  /// <summary>Velkost v bajtoch.</summary>
		  public long p_Bajtov { get; set; }

		  /// <summary>
		  /// Riadok do zoznamu; fixne sirky, aby stlpce pod sebou sedeli.
		  /// </summary>
		  public string m_Popis()
		  {
		    return (p_Druh ?? "").PadRight(11)
		      + p_Kedy.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "   "
		      + p_Bajtov.ToString("N0", CultureInfo.InvariantCulture) + " B   "
		      + Path.GetFileName(p_Cesta ?? "");
      }
    }

    /// <summary>
    /// Upper bound in characters, not bytes, on what one file contributes to the output. m_Precitaj
    /// cuts exactly at this length, m_Riadky stops after the first line that pushes past it.
    /// </summary>
    private const int c_iMaxZoSuboru = 400000;

		/// <summary>
    /// Kolko dni dozadu sa prehladavaju logy sluzby.
    /// </summary>
		private const int c_iDniDozadu = 14;

		/// <summary>
    /// Zozbiera vsetky logy k jednemu dokladu do jedneho textu.
    /// </summary>
		/// <param name="a_con">Pripojenie k databaze.</param>
		/// <param name="a_sql">Zdroj hotovych SQL prikazov.</param>
		/// <param name="a_platform">Platforma.</param>
		/// <param name="a_sCompanyDb">Firemna databaza.</param>
		/// <param name="a_sCommonDb">Celkova databaza.</param>
		/// <param name="a_sObjType">Druh dokladu.</param>
		/// <param name="a_iDocEntry">Vnutorne cislo dokladu.</param>
		/// <param name="a_sDocNum">Zobrazovacie cislo dokladu.</param>
		/// <param name="a_sKurier">Kurier z behu dokladu.</param>
		/// <returns>Retazec</returns>
		public static string m_Zober(IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform, string a_sCompanyDb, string a_sCommonDb,
      string a_sObjType, int a_iDocEntry, string a_sDocNum, string a_sKurier)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("LOGY K SPRÁVE   ").Append(a_sObjType)
        .Append('/').Append(a_iDocEntry.ToString(CultureInfo.InvariantCulture));
      if (!string.IsNullOrEmpty(a_sDocNum)) sb.Append("   doklad ").Append(a_sDocNum);
      if (!string.IsNullOrEmpty(a_sKurier)) sb.Append("   poštár ").Append(a_sKurier);
      sb.AppendLine();
      sb.AppendLine();

      Nastavenia nas = null;
      // A settings failure is swallowed so the other sections still run. With nas null only the
      // %TEMP% directories and database paths are searched.
      try { nas = Nastavenia.m_Nacitaj(a_con, a_sql, a_platform, a_sCompanyDb); } catch { /* bez nastaveni sa hlada len v predvolenych adresaroch */ }

      // The four sections always run in this order and each catches its own failures, so one
      // unreadable source never hides the rest.
      m_Spracovanie(sb, a_con, a_sql, a_platform, a_sCompanyDb, a_sCommonDb, nas, a_sObjType, a_iDocEntry, a_sDocNum, a_sKurier);

      m_KurierApi(sb, a_con, nas, a_sCommonDb, a_sObjType, a_iDocEntry, a_sDocNum, a_sKurier);

      m_Sluzba(sb, nas, a_sObjType, a_iDocEntry, a_sDocNum);

      m_Chybnik(sb, a_con, a_sql, a_platform, a_sCompanyDb, a_sObjType, a_iDocEntry);

      return sb.ToString();
    }

    /// <summary>
    /// Log spracovania cez API: subory <c>{Obj}_{Entry}*.txt</c> v adresaroch spracovania.
    /// </summary>
		private static void m_Spracovanie(StringBuilder a_sb, IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform,
      string a_sCompanyDb, string a_sCommonDb, Nastavenia a_nas, string a_sObjType, int a_iDocEntry, string a_sDocNum, string a_sKurier)
    {
      a_sb.AppendLine("=== Spracovanie ===");

      IList<SuborLogu> zoz;
      try
      {
        zoz = m_Subory(a_con, a_sql, a_platform, a_sCompanyDb, a_sCommonDb,
          a_sObjType, a_iDocEntry, a_sDocNum, a_sKurier);
      }
      catch (Exception ex)
      {
        a_sb.Append("Zoznam logov sa nepodarilo zistiť: ").AppendLine(ex.Message).AppendLine();
        return;
      }

      int iPocet = 0;
      // The list comes back newest first, so walking it from the end prints the oldest log first
      // and the newest last.
      for (int i = zoz.Count - 1; i >= 0; i--)
      {
        SuborLogu subor = zoz[i];
        // Logy KurierApiDll vypisuje m_KurierApi.
        if (string.Equals(subor.p_Druh, "KurierApi", StringComparison.Ordinal)) continue;
        ++iPocet;
        a_sb.Append("--- ").Append(subor.p_Cesta).AppendLine(" ---");
        a_sb.AppendLine(m_Precitaj(subor.p_Cesta));
        a_sb.AppendLine();
      }

      if (iPocet == 0)
      {
        a_sb.AppendLine("Log o spracovaní sa nenašiel. Hľadalo sa podľa masky "
          + (a_sObjType ?? "").Trim() + "_" + a_iDocEntry.ToString() + "*.txt v:");
        foreach (string sAdr in m_AdresareSpracovania(a_nas, a_sCompanyDb))
          a_sb.Append("   ").AppendLine(sAdr);
        a_sb.AppendLine();
      }
    }

    /// <summary>
    /// Chyby behov dokladu zapisane v @CALLAZA_FXMLIO.
    /// </summary>
		private static void m_Chybnik(StringBuilder a_sb, IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform,
      string a_sCompanyDb, string a_sObjType, int a_iDocEntry)
    {
      a_sb.AppendLine("=== Chybník @CALLAZA_FXMLIO ===");
      try
      {
        Dictionary<string, string> slov = new Dictionary<string, string>();
        // HANA quotes the database with double quotes, SQL Server with brackets. The closing quote
        // character is doubled so a name containing it cannot end the identifier early.
        slov["FirmaDB"] = a_platform == DbPlatform.Hana
          ? "\"" + (a_sCompanyDb ?? "").Replace("\"", "\"\"") + "\"." : "[" + (a_sCompanyDb ?? "").Replace("]", "]]") + "].dbo.";
        // Quotes are doubled because this value is substituted as text into the SQL, not bound as
        // a parameter.
        slov["ObjType"]  = (a_sObjType ?? "").Trim().Replace("'", "''");
        slov["DocEntry"] = a_iDocEntry.ToString(CultureInfo.InvariantCulture);

        int iPocet = 0;
        using (IDbCommand cmd = a_con.CreateCommand())
        {
          cmd.CommandText = a_sql.m_GetSelect("SelectChybyDokladu", slov);
          cmd.CommandTimeout = 15;
          using (IDataReader rd = cmd.ExecuteReader())
          {
            while (rd.Read())
            {
              ++iPocet;
              // Fixed widths keep run, time, status and message columns aligned. Values longer
              // than the width push the rest of the line right rather than being cut.
              a_sb.Append("beh ").Append(m_Pole(rd, 0).PadRight(8))
              .Append(  m_Pole(rd, 1).PadRight(22))
              .Append("stav ").Append(m_Pole(rd, 2).PadRight(4))
              .AppendLine(m_Pole(rd, 3));
            }
          }
        }
        if (iPocet == 0) a_sb.AppendLine("Žiadny beh tohto dokladu nemá zapísanú chybu.");
      }
      catch (Exception ex)
      {
        a_sb.Append("Chybník sa nepodarilo prečítať: ").AppendLine(ex.Message);
      }
      a_sb.AppendLine();
    }

    /// <summary>
    /// Hodnota stlpca ako text; NULL aj chyba dava prazdny retazec.
    /// </summary>
		private static string m_Pole(IDataReader a_rd, int a_i)
    {
      try
      {
        // Convert.ToString can return null for some values, hence the fallback before Trim.
        return a_rd.IsDBNull(a_i) ? "" : (Convert.ToString(a_rd.GetValue(a_i)) ?? "").Trim();
      }
      catch { return ""; }
    }

    /// <summary>
    /// Zoznam suborov logov k dokladu, najnovsi prvy.
    /// </summary>
    public static IList<SuborLogu> m_Subory(IDbConnection a_con, SqlSourceProvider a_sql, DbPlatform a_platform,
      string a_sCompanyDb, string a_sCommonDb, string a_sObjType, int a_iDocEntry, string a_sDocNum, string a_sKurier)
    {

      var lst = new List<SuborLogu>();
      string sObjPre = (a_sObjType ?? "").Trim();
      string sEntry  = a_iDocEntry.ToString(CultureInfo.InvariantCulture);
      // With an empty object type the prefix is just the entry number, e.g. "" and 123 give "123",
      // while "13" and 123 give "13_123".
      string sZaklad = (sObjPre.Length > 0 ? sObjPre + "_" : "") + sEntry;

      Nastavenia nas = null;
      // Settings are loaded again here because this method is public and may be called without
      // m_Zober.
      try { nas = Nastavenia.m_Nacitaj(a_con, a_sql, a_platform, a_sCompanyDb); }
      catch { /* bez nastaveni sa hlada len v %TEMP% */ }

      foreach (string sAdr in m_AdresareSpracovania(nas, a_sCompanyDb))
        m_NazbierajZAdresara(lst, sAdr, sZaklad + "*.txt");

      // Logy KurierApiDll podla kuriera.
      string sKurier = (a_sKurier ?? "").Trim();
      if (sKurier.Length > 0)
      {
        var lstAdr = new List<string>();
        if (nas != null) m_Pridaj(lstAdr, nas.p_CestaDllLog);
        try
        {
          foreach (string s in m_CestyLogov(a_con, a_sCommonDb, sKurier)) lstAdr.Add(s);
        }
        catch { }
        // The %TEMP% directory is always added here, unlike m_KurierApi, which only falls back to
        // it when no other directory is known.
        lstAdr.Add(Path.Combine(Path.GetTempPath(), "CALLAZA_KurierApi"));

        string sDoc    = (a_sDocNum ?? "").Trim();
        var lstMena = new List<string>();
        // The name with document number comes first, e.g. "13_123_INV45.Courier.txt", then the
        // short form "123.Courier.txt".
        if (sDoc.Length > 0) lstMena.Add(sZaklad + "_" + sDoc + "." + sKurier + ".txt");
        lstMena.Add(sEntry + "." + sKurier + ".txt");
        foreach (string sAdr in lstAdr)
          foreach (string sMen in lstMena)
            m_PridajSubor(lst, m_Spoj(sAdr, sMen), "KurierApi");
      }

      // Descending by p_Kedy puts the newest first. Files whose time could not be read carry
      // DateTime.MinValue and end up last.
      lst.Sort(delegate(SuborLogu a, SuborLogu b)
      {
        return b.p_Kedy.CompareTo(a.p_Kedy);
      });
      return lst;
    }

    /// <summary>
    /// Adresare s logmi spracovania: cesta API logu z nastaveni a <c>%TEMP%\CALLAZA_EFAKTURA\{firma}</c>.
    /// </summary>
		private static IList<string> m_AdresareSpracovania(Nastavenia a_nas, string a_sCompanyDb)
    {
      var lst = new List<string>();
      if (a_nas != null) m_Pridaj(lst, a_nas.p_CestaApiLog);
      try
      {
        // The company name is a path segment. An empty name gives the shared CALLAZA_EFAKTURA
        // directory itself, and characters invalid in a path throw and are skipped here.
        string sDir = Path.Combine(Path.Combine(Path.GetTempPath(), "CALLAZA_EFAKTURA"), (a_sCompanyDb ?? "").Trim());
        m_Pridaj(lst, sDir);
      }
      catch { /* %TEMP% nie je dostupny */ }
      return lst;
    }

    private static void m_NazbierajZAdresara(IList<SuborLogu> a_lst, string a_sDir, string a_sVzor)
    {
      string[] mena;
      try
      {
        if (!Directory.Exists(a_sDir)) return;
        // The pattern goes straight to GetFiles, so "*" matches any run of characters after the
        // base. "13_12*.txt" also returns logs of entry 120 and 1234; those are skipped below.
        mena = Directory.GetFiles(a_sDir, a_sVzor);
      }
      catch { return; }

      int iZaklad = a_sVzor.IndexOf('*');
      foreach (string sSub in mena)
      {
        string sMeno = Path.GetFileName(sSub);
        if (iZaklad >= 0 && sMeno.Length > iZaklad && char.IsDigit(sMeno[iZaklad])) continue;
        m_PridajSubor(a_lst, sSub, null);
      }
    }

    /// <summary>
    /// Prida subor do zoznamu, len ak existuje a este v nom nie je. Cas sa berie z mena
    /// (<c>..._{yyyyMMdd}_{HHmmss}.txt</c>), ak ho obsahuje, inak z filesystemu.
    /// </summary>
    private static void m_PridajSubor(IList<SuborLogu> a_lst, string a_sCesta, string a_sDruh)
    {
      if (string.IsNullOrEmpty(a_sCesta) || !m_Existuje(a_sCesta)) return;
      // The duplicate check ignores case because Windows paths do. It is a linear scan, which is
      // fine for the few files per document.
      foreach (var uz in a_lst)
        if (string.Equals(uz.p_Cesta, a_sCesta, StringComparison.OrdinalIgnoreCase)) return;

      var obj = new SuborLogu();
      obj.p_Cesta = a_sCesta;
      try
      {
        FileInfo fi = new FileInfo(a_sCesta);
        obj.p_Bajtov = fi.Length;
        obj.p_Kedy   = fi.LastWriteTime;
      } catch { obj.p_Kedy = DateTime.MinValue; }

      string sMeno = Path.GetFileNameWithoutExtension(a_sCesta);
      DateTime dt;
      // A timestamp in the name overrides the filesystem time. That keeps order stable when files
      // are copied and their write time changes.
      if (m_KedyZMena(sMeno, out dt)) obj.p_Kedy = dt;
      obj.p_Druh = a_sDruh ?? m_DruhZMena(sMeno);
      a_lst.Add(obj);
    }

    /// <summary>
    /// Cas zapisu z mena: <c>yyyyMMdd_HHmmss</c> priamo pred koncovkou.
    /// </summary>
		private static bool m_KedyZMena(string a_sMeno, out DateTime a_dt)
    {
      a_dt = DateTime.MinValue;
      string[] cast = (a_sMeno ?? "").Split('_');
      // Needs at least two parts, e.g. "13_123_20240105_093000" gives date "20240105" and time
      // "093000". The length checks reject non-stamp parts before parsing.
      if (cast.Length < 2) return false;
      string sDatum = cast[cast.Length - 2];
      string sCas   = cast[cast.Length - 1];
      if (sDatum.Length != 8 || sCas.Length != 6) return false;
      return DateTime.TryParseExact(sDatum + sCas, "yyyyMMddHHmmss",
        CultureInfo.InvariantCulture, DateTimeStyles.None, out a_dt);
    }

    /// <summary>
    /// Druh logu z mena: cast pred casovou peciatkou, inak posledna cast mena.
    /// </summary>
		private static string m_DruhZMena(string a_sMeno)
    {
      string[] cast = (a_sMeno ?? "").Split('_');
      DateTime _dt;
      // "13_123_Send_20240105_093000" yields "Send". Without a stamp, the last underscore part is
      // used instead.
      if (m_KedyZMena(a_sMeno, out _dt) && cast.Length >= 3) return cast[cast.Length - 3];
      // Split never returns an empty array, so the "log" branch is not reached. An empty name
      // gives an empty kind.
      return cast.Length == 0 ? "log" : cast[cast.Length - 1];
    }

    /// <summary>
    /// Obsah jedneho logu s hlavickou, orezany na <see cref="c_iMaxZoSuboru"/> znakov.
    /// </summary>
		public static string m_Obsah(string a_sCesta)
    {
      if (string.IsNullOrEmpty(a_sCesta)) return "";
      StringBuilder sb = new StringBuilder();
      sb.Append("--- ").Append(a_sCesta).AppendLine(" ---").AppendLine();
      sb.Append(m_Precitaj(a_sCesta));
      return sb.ToString();
    }

    /// <summary>
    /// Log KurierApiDll k dokladu podla postara.
    /// </summary>
		private static void m_KurierApi(StringBuilder a_sb, IDbConnection a_con, Nastavenia a_nas, string a_sCommonDb,
      string a_sObjType, int a_iDocEntry, string a_sDocNum, string a_sKurier)
    {
      a_sb.AppendLine("=== KurierApiDll ===");

      string sKurier = (a_sKurier ?? "").Trim();
      if (sKurier.Length == 0)
      {
        a_sb.AppendLine("Poštár nie je známy, log sa hľadať nedá.").AppendLine();
        return;
      }

      var lstAdr = new List<string>();
      if (a_nas != null) m_Pridaj(lstAdr, a_nas.p_CestaDllLog);
      try
      {
        foreach (string s in m_CestyLogov(a_con, a_sCommonDb, sKurier)) lstAdr.Add(s);
      }
      catch (Exception ex)
      {
        a_sb.Append("Cestu k logu sa nepodarilo zistiť: ").AppendLine(ex.Message);
      }
      // The %TEMP% fallback is used only when neither settings nor database supplied a directory.
      if (lstAdr.Count == 0) lstAdr.Add(Path.Combine(Path.GetTempPath(), "CALLAZA_KurierApi"));

      var lstMena = new List<string>();
      string sEntry = a_iDocEntry.ToString(CultureInfo.InvariantCulture);
      string sDoc   = (a_sDocNum ?? "").Trim();
      string sObj   = (a_sObjType ?? "").Trim();
      if (sDoc.Length > 0) lstMena.Add((sObj.Length > 0 ? sObj + "_" : "") + sEntry + "_" + sDoc + "." + sKurier + ".txt");
      lstMena.Add(sEntry + "." + sKurier + ".txt");

      bool bNasiel = false;
      foreach (string sAdr in lstAdr)
        foreach (string sMen in lstMena)
        {
          string sCesta;
          try { sCesta = Path.Combine(sAdr, sMen); }
          catch { continue; }
          // Every existing name in every directory is printed, so the same log found in two
          // directories appears twice.
          if (!m_Existuje(sCesta)) continue;
          bNasiel = true;
          a_sb.Append("--- ").Append(sCesta).AppendLine(" ---");
          a_sb.AppendLine(m_Precitaj(sCesta));
          a_sb.AppendLine();
        }

      if (!bNasiel)
      {
        a_sb.AppendLine("Log sa nenašiel. Hľadalo sa:");
        foreach (string sAdr in lstAdr)
          foreach (string sMen in lstMena)
            a_sb.Append("   ").AppendLine(m_Spoj(sAdr, sMen));
        a_sb.AppendLine();
        a_sb.AppendLine("Cestu určuje @CALLAZA_FSERV.U_CALLAZA_LOGP2 — log ide do adresára DLL_APILOG vedľa neho. "
          + "Keď je LOGP2 prázdne alebo je nasadená staršia KurierApi, platí KurierAPIScenar.CestaLog v spoločnej databáze; "
          + "prázdna znamená %TEMP%\\CALLAZA_KurierApi.");
        a_sb.AppendLine();
      }
    }

    /// <summary>
    /// Cesty k logom kuriera z <c>KurierAPIScenar.CestaLog</c> v spolocnej databaze.
    /// </summary>
		private static IList<string> m_CestyLogov(IDbConnection a_con, string a_sCommonDb, string a_sKurier)
    {
      var lst = new List<string>();
      // Without a common database name no query is possible. An empty list lets the caller fall
      // back.
      if (string.IsNullOrEmpty(a_sCommonDb)) return lst;
      bool bHana = DbTovaren.m_Platforma(a_con) == DbPlatform.Hana;

      string sDb = bHana
        ? "\"" + a_sCommonDb.Replace("\"", "\"\"") + "\"."
        : "[" + a_sCommonDb.Replace("]", "]]") + "].dbo.";
      // The courier is quoted into an N'' literal by doubling single quotes, as it is inlined
      // text.
      string sKu = a_sKurier.Replace("'", "''");

      using (var cmd = a_con.CreateCommand())
      {
        // NOLOCK is SQL Server syntax only. HANA would reject the hint.
        string sHint = bHana ? "" : " WITH (NOLOCK)";
        cmd.CommandText =
          "SELECT DISTINCT LTRIM(RTRIM(COALESCE(SC.\"CestaLog\", ''))) " +
          "FROM " + sDb + "\"KurierAPIScenar\" SC" + sHint +
          " INNER JOIN " + sDb + "\"KurierAPI\" KA" + sHint + " ON KA.\"ID\" = SC.\"ID_KurierAPI\"" +
          " WHERE KA.\"Kurier\" = N'" + sKu + "'";
        cmd.CommandTimeout = 15;
        using (IDataReader rd = cmd.ExecuteReader())
          while (rd.Read())
            if (!rd.IsDBNull(0))
            {
              string s = (rd.GetString(0) ?? "").Trim();
              // DISTINCT in SQL does not see trimming differences, so duplicates are removed again
              // after Trim.
              if (s.Length > 0 && !lst.Contains(s)) lst.Add(s);
            }
      }
      return lst;
    }

    /// <summary>
    /// Log sluzby: riadky s <c>{ObjType}/{DocEntry}</c> alebo cislom dokladu v suboroch <c>*.log</c>
    /// zapisanych za poslednych <see cref="c_iDniDozadu"/> dni.
    /// </summary>
		private static void m_Sluzba(StringBuilder a_sb, Nastavenia a_nas,
      string a_sObjType, int a_iDocEntry, string a_sDocNum)
    {
      a_sb.AppendLine("=== Log služby ===");

      List<string> lstAdr = new List<string>();
      if (a_nas != null)
      {
        m_Pridaj(lstAdr, a_nas.p_CestaLog);
        m_Pridaj(lstAdr, a_nas.p_CestaApiLog);
      }

      if (lstAdr.Count == 0)
      {
        a_sb.AppendLine("@CALLAZA_FSERV.U_CALLAZA_LOGP1 ani U_CALLAZA_LOGP2 nie sú vyplnené "
          + "— služba nemá kam písať a nie je čo čítať.").AppendLine();
        return;
      }

      string sKluc = (a_sObjType ?? "").Trim() + "/" + a_iDocEntry.ToString(CultureInfo.InvariantCulture);
      string sNum  = (a_sDocNum ?? "").Trim();

      int iPocet = 0;
      // The cutoff is midnight 14 days back in local time, so files from the whole boundary day
      // are included.
      DateTime dOd = DateTime.Now.Date.AddDays(-c_iDniDozadu);
      foreach (string sAdr in lstAdr)
      {
        string[] mena;
        try
        {
          if (!Directory.Exists(sAdr)) { a_sb.Append("Adresár neexistuje: ").AppendLine(sAdr); continue; }
          mena = Directory.GetFiles(sAdr, "*.log");
          // Sorting by name gives a predictable output order. For date-stamped log names that is
          // also chronological.
          Array.Sort(mena, StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex)
        {
          a_sb.Append("Adresár ").Append(sAdr).Append(" sa nedá čítať: ").AppendLine(ex.Message);
          continue;
        }

        foreach (string sSub in mena)
        {
          // If the write time cannot be read, the file is scanned anyway rather than skipped.
          try { if (File.GetLastWriteTime(sSub) < dOd) continue; } catch { }
          string sRiad = m_Riadky(sSub, sKluc, sNum);
          if (sRiad.Length == 0) continue;
          ++iPocet;
          a_sb.Append("--- ").Append(sSub).AppendLine(" ---");
          a_sb.AppendLine(sRiad);
          a_sb.AppendLine();
        }
      }

      if (iPocet == 0)
      {
        a_sb.Append("V logoch služby za posledných ").Append(c_iDniDozadu
          .ToString(CultureInfo.InvariantCulture)).AppendLine(" dní nie je o tomto doklade ani riadok.");
        a_sb.AppendLine("Hľadalo sa podľa \"" + sKluc + "\"" + (sNum.Length > 0 ? " a \"" + sNum + "\"" : "") + " v:");
        foreach (string s in lstAdr) a_sb.Append("   ").AppendLine(s);
        a_sb.AppendLine();
      }
    }

    /// <summary>
    /// Riadky suboru, ktore obsahuju kluc alebo cislo dokladu; orezane na <see cref="c_iMaxZoSuboru"/> znakov.
    /// </summary>
		private static string m_Riadky(string a_sSubor, string a_sKluc, string a_sNum)
    {
      StringBuilder sb = new StringBuilder();
      try
      {
        // FileShare.ReadWrite lets the file be read while the service still has it open for
        // writing.
        using (FileStream fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
        {
          string sR;
          while ((sR = sr.ReadLine()) != null)
          {
            bool bTrafil = sR.IndexOf(a_sKluc, StringComparison.OrdinalIgnoreCase) >= 0;
            // The document number is a plain substring match, so short numbers can also hit
            // unrelated lines.
            if (!bTrafil && a_sNum.Length > 0)
              bTrafil = sR.IndexOf(a_sNum, StringComparison.OrdinalIgnoreCase) >= 0;
            if (bTrafil) sb.AppendLine(sR);
            if (sb.Length > c_iMaxZoSuboru) { sb.AppendLine("... orezané ..."); break; }
          }
        }
      }
      catch (Exception ex)
      {
        return "Súbor sa nedá prečítať: " + ex.Message;
      }
      return sb.ToString().TrimEnd();
    }

		/// <summary>Prida orezanu neprazdnu hodnotu, ak v zozname este nie je.</summary>
		/// <param name="a_lst">Zoznam.</param>
		/// <param name="a_s">Hodnota.</param>
		private static void m_Pridaj(IList<string> a_lst, string a_s)
		{
      string s = (a_s ?? "").Trim();
      if (s.Length > 0 && !a_lst.Contains(s)) a_lst.Add(s);
    }

		/// <summary>
    /// Path.Combine; pri neplatnej ceste sa spoji rucne.
    /// </summary>
		private static string m_Spoj(string a_sCesta, string a_sMeno)
    {
      try { return Path.Combine(a_sCesta, a_sMeno); }
      catch { return a_sCesta + "\\" + a_sMeno; }
    }

		/// <summary>Existuje.</summary>
		/// <param name="a_sSubor">Cesta k suboru.</param>
		/// <returns>True/False</returns>
		private static bool m_Existuje(string a_sSubor)
    {
      try { return File.Exists(a_sSubor); } catch { return false; }
    }

		/// <summary>Precitaj.</summary>
		/// <param name="a_sSubor">Cesta k suboru.</param>
		/// <returns>Retazec</returns>
		private static string m_Precitaj(string a_sSubor)
    {
      try
      {
        using (FileStream fs = new FileStream(a_sSubor, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
        {
          string s = sr.ReadToEnd();
          // The cut can fall mid-line. The marker line tells the reader text was dropped.
          return s.Length > c_iMaxZoSuboru ? s.Substring(0, c_iMaxZoSuboru) + Environment.NewLine + "... orezané ..." : s;
        }
      }
      catch (Exception ex)
      {
        return "Súbor sa nedá prečítať: " + ex.Message;
      }
    }
  }
}
