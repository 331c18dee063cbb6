/*
 * Installs or upgrades one Windows service instance whose binary is dFeFakturaSvc.exe, driven by a
 * Parametre object and reporting every step through LogInstalacie. m_Vykonaj is the single entry
 * point. A full install first checks the source, the service account, the directories and the
 * database logins. It then stops the old service, copies the files with a PREV backup, uninstalls
 * the old registration, writes the .config, registers the service, sets recovery and directory
 * rights, and starts it. With p_Upgrade only the files are swapped and the existing .config is
 * kept. m_OverKonto must run before m_OverSql, because the reason it leaves in _sKontoPreco
 * decides whether the Windows-login test can impersonate the account. Service recovery is switched
 * off for the duration of the file swap and set again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.Uni.GlobalCrypting;
using Microsoft.Win32;

namespace CALLAZA.EFAKTURY.InstalSluzby
{
  /// <summary>
  /// Spolupráca s inštaláciou: kopírovanie súborov, zápis .config,
  /// registrácia služby a nastavenie práv adresára.
  /// </summary>
  public class Instalator
  {
    /// <summary>
    /// Shared by every method: _par supplies paths, names and switches, and _log receives every
    /// message. Neither is replaced after construction.
    /// </summary>
    private readonly Parametre _par;
    private readonly LogInstalacie _log;
    /// <summary>Prečo m_OverKonto() skúšku prihlásenia preskočilo alebo prečo zlyhala; null keď sa prihlásilo.</summary>
    private string _sKontoPreco;

    /// <summary>Podadresár, kam sa pred výmenou odkladajú doterajšie súbory.</summary>
    private const string c_sPrev = "PREV";
    /// <summary>Koľko pokusov o prepísanie súboru dávame a koľko čakať medzi nimi (ms).</summary>
    private const int c_iPokusov = 30;
    /// <summary>
    /// Also used as the per-round wait in m_PockajNaKoniecProcesu. With c_iPokusov = 30, a locked
    /// file gets up to 29 one-second waits before the last exception escapes.
    /// </summary>
    private const int c_iCakanieMs = 1000;
    /// <summary>Každý koľký neúspešný pokus sa hlási do logu.</summary>
    private const int c_iHlasKazdy = 5;
    /// <summary>Koľko sekúnd čakáme, kým skončí proces zastavenej služby a uvoľní si .exe a .dll.</summary>
    private const int c_iProcesSekund = 60;

    /// <summary>Koľko súborov sa pri kopírovaní nemenilo.</summary>
    private int _iNezmenene;
    /// <summary>Veľkosť bloku pri porovnávaní súborov.</summary>
    private const int c_iBlok = 65536;
    /// <summary>Koľko portov od vzorového sa skúša pri hľadaní voľného.</summary>
    private const int c_iPortovDoKola = 100;
    /// <summary>
    /// Argument for sc failure actions=: three restarts, each after 60000 ms. m_Obnova and
    /// m_ObnovuZapni pair it with reset= 86400, so the failure count resets after one day,
    /// expressed in seconds.
    /// </summary>
    private const string c_sObnovaAkcie = "restart/60000/restart/60000/restart/60000";

    public Instalator(Parametre a_par, LogInstalacie a_log)
    {
      // Rejects null up front so that every later member can use _par and _log unguarded.
      if (a_par == null) throw new ArgumentNullException("a_par");
      if (a_log == null) throw new ArgumentNullException("a_log");
      _par = a_par; _log = a_log;
    }

    /// <summary>True, keď sa nič neinštalovalo, lebo predpoklady nesedeli (konto, adresáre alebo SQL).</summary>
    public bool p_ZastaveneNaPredpokladoch { get; private set; }

    /// <returns>true = inštalácia prebehla a služba beží (alebo je /nespustat)</returns>
    public bool m_Vykonaj()
    {
      // Records whether this run switched recovery off, so the catch block knows whether to switch
      // it back on. It is cleared once m_Obnova has written the final setting.
      bool bObnova = false;
      try
      {
        // An upgrade takes a separate path and never reaches the prerequisite, SQL or
        // configuration steps below.
        if (_par.p_Upgrade)
          return m_VykonajUpgrade();

        // Only a missing source directory, exe or template .config stops here. An already existing
        // service is merely logged.
        if (!m_Predpoklady())
          return false;

        // The three checks all run even if one fails, so the log lists every problem. m_OverKonto
        // has to come before m_OverSql because it sets _sKontoPreco.
        bool bKontoOk = m_OverKonto();

        bool bAdresareOk = m_Adresare();

        bool bSqlOk = m_OverSql();

        // In check-only mode nothing is changed. Example: account ok, directories ok, SQL failed
        // gives p_ZastaveneNaPredpokladoch true and a false result.
        if (_par.p_LenOver)
        {
          _log.m_Riadok("");
          _log.m_Riadok("=== LEN OVERENIE - nič sa nezmenilo ===");
          // Overenie s nesplnenym predpokladom konci ako zastavena instalacia (kod 4).
          p_ZastaveneNaPredpokladoch = !bAdresareOk || !bSqlOk || !bKontoOk;
          return !p_ZastaveneNaPredpokladoch;
        }

        // Without p_Vynut, a failed check aborts before anything is touched. With it, the install
        // continues and only a warning line is logged.
        if (!bAdresareOk || !bSqlOk || !bKontoOk)
        {
          if (!_par.p_Vynut)
          {
            p_ZastaveneNaPredpokladoch = true;
            _log.m_Riadok("");
            _log.m_Riadok("=== ZASTAVENÉ - NIČ SA NEINŠTALOVALO ===");
            if (!bKontoOk)
              _log.m_Riadok("  Konto služby " + _par.p_Konto + " sa neprihlásilo.");
            if (!bSqlOk)
              _log.m_Riadok("  SQL prihlásenie nefunguje.");
            if (!bAdresareOk)
              _log.m_Riadok("  Niektorý adresár nie je dostupný.");
            _log.m_Riadok("  Oprav to, alebo spusti s /vynut, ak vieš, že to je v poriadku.");
            return false;
          }
          _log.m_Riadok("");
          _log.m_Riadok("! /vynut - predpoklady nesedia, inštaluje sa aj tak.");
        }

        // Počas výmeny NESMIE obnova služby naštartovať službu späť - súbory by ostali zamknuté.
        bObnova = m_ObnovuVypni();

        // Je tu už služba alebo jej súbory? Podľa toho sa odinštaluje.
        bool bBolaStara = m_JeSluzba() || File.Exists(Path.Combine(_par.m_Cielovy(), "dFeFakturaSvc.exe"));

        // Order matters here. The service is stopped before copying so its files are not locked.
        // Uninstalling runs after the copy, so InstallHelper loads the exe just placed in the
        // target. bBolaStara was captured before the copy, because afterwards the exe always
        // exists there.
        m_Zastav();
        m_Skopiruj(_par.m_Cielovy());
        m_Odinstaluj(bBolaStara);

        // Resolved after copying, because the DLL is looked up in the target directory. The result
        // feeds KurierApiDllPath in the configuration.
        string sKurier = m_KurierApi();

        // The config is written and the service registered before recovery, rights and start. Each
        // of those steps needs either the registered service or the populated target directory.
        m_Konfiguracia(sKurier);
        m_Zaregistruj();

        // Obnova sa tu nastaví nanovo, takže pri chybe od tohto bodu sa už nevracia.
        m_Obnova();
        // From here on, m_Obnova has set recovery itself, so a later failure must not run
        // m_ObnovuZapni again.
        bObnova = false;

        // Rights are granted before starting, so the service account can already write under the
        // target, including DATA and LOG, on its first run.
        m_Konto();
        // A registered but stopped service counts as failure: the method returns false instead of
        // logging HOTOVO.
        if (!m_Spusti())
        {
          // Služba je zaregistrovaná a konfigurácia na mieste, ale nebeží - nesmie sa to vydať za úspech.
          _log.m_Riadok("");
          _log.m_Riadok("=== NEDOKONČENÉ: " + _par.m_MenoSluzby() + " je nainštalovaná, ALE NEBEŽÍ ===");
          _log.m_Riadok("  Skontroluj v tomto poradí:");
          _log.m_Riadok("    1. konto služby a jeho heslo (Services -> vlastnosti -> Log On)");
          _log.m_Riadok("    2. má konto právo 'Log on as a service'?");
          _log.m_Riadok("    3. log služby v " + Path.Combine(_par.m_Cielovy(), "LOG"));
          _log.m_Riadok("    4. Prehliadač udalostí -> Aplikácia");
          _log.m_Riadok("  Súbory aj konfigurácia sú na mieste - po oprave stačí službu spustiť.");
          return false;
        }
        _log.m_Riadok("");
        _log.m_Riadok("=== HOTOVO: " + _par.m_MenoSluzby() + " ===");
        return true;
      }
      catch (Exception e)
      {
        // Nothing done before the exception is undone here except, possibly, the recovery setting.
        // Copied files and a partial registration stay as they are.
        _log.m_Chyba("Inštalácia sa nedokončila", e);
        // Obnova sa vracia, len keď ju inštalácia vypla a služba ešte existuje.
        if (bObnova)
        {
          // Recovery is re-enabled only when this run disabled it and the service is still
          // registered. For example, a failure after m_Odinstaluj removed the service leaves
          // nothing to configure.
          ServiceController sc = m_Sluzba();
          if (sc == null)
            _log.m_Riadok("  obnova sa nevracia - služba už zaregistrovaná nie je.");
          else
          {
            sc.Dispose();
            m_ObnovuZapni();
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Výmena súborov bez ohľadu na to, či sa vyplnili nastavenia firmy a či je konto
    /// s heslom. CompanyDb aj ostatné ostávajú v .config ako sú, nič nenahrádza.
    /// </summary>
    private bool m_VykonajUpgrade()
    {
      _log.m_Riadok("");
      _log.m_Riadok("--- UPGRADE " + _par.m_MenoSluzby() + " ---");

      // An upgrade needs an existing registration. Without it, nothing is stopped or copied and
      // the caller gets false.
      ServiceController sc = m_Sluzba();
      if (sc == null)
      {
        _log.m_Chyba("Služba " + _par.m_MenoSluzby() + " na tomto stroji nie je - nie je čo upgradovať.");
        _log.m_Riadok("       Keď ju chceš nainštalovať, spusti to BEZ /upgrade.");
        _log.m_Riadok("       Keď čakáš, že tam je, skontroluj /firma a /rola - meno služby sa skladá z nich.");
        return false;
      }
      sc.Dispose();

      // Cieľ sa berie z registra, nie z /zaklad - služba môže byť nainštalovaná inde,
      // než čo si na teraz poskladal parameter, a upgrade by inak skopíroval nové
      // súbory niekam vedľa a starú inštanciu by nechal bežať.
      string sCiel = m_AdresarZRegistra();
      // An empty registry answer falls back to the directory built from parameters. A different
      // registry directory wins, and the difference is only logged.
      if (sCiel.Length == 0)
      {
        sCiel = _par.m_Cielovy();
        _log.m_Riadok("! ImagePath služby sa nepodarilo prečítať - berie sa adresár podľa /zaklad.");
      }
      else if (!string.Equals(sCiel, _par.m_Cielovy(), StringComparison.OrdinalIgnoreCase))
        _log.m_Riadok("  cieľ je z registra, nie z /zaklad - podľa /zaklad by to bolo " + _par.m_Cielovy());

      // The registry target must exist as a directory; otherwise the service is left untouched.
      if (!Directory.Exists(sCiel))
      {
        _log.m_Chyba("Adresár inštancie neexistuje: " + sCiel);
        return false;
      }

      _log.m_Riadok("  zdroj  " + _par.p_Zdroj);
      _log.m_Riadok("  cieľ   " + sCiel);

      string sExe = Path.Combine(_par.p_Zdroj, "dFeFakturaSvc.exe");
      // The source is validated before the service is touched, so a bad source leaves the running
      // instance alone.
      if (!Directory.Exists(_par.p_Zdroj))
      {
        _log.m_Chyba("Zdrojový adresár neexistuje: " + _par.p_Zdroj);
        _log.m_Riadok("       Služba sa ani nezastavovala.");
        return false;
      }
      if (!File.Exists(sExe))
      {
        _log.m_Chyba("V zdroji nie je dFeFakturaSvc.exe: " + sExe);
        _log.m_Riadok("       Služba sa ani nezastavovala - nie je čím ju vymeniť.");
        return false;
      }

      // A check-only upgrade returns true once the target and source exist, without comparing any
      // files.
      if (_par.p_LenOver)
      {
        _log.m_Riadok("");
        _log.m_Riadok("=== LEN OVERENIE - nič sa nezmenilo ===");
        return true;
      }

      // Keď sa nič nelíši, služba sa zbytočne nezastavuje.
      if (m_JeUzRovnake(sCiel))
      {
        _log.m_Riadok("");
        _log.m_Riadok("=== HOTOVO: " + _par.m_MenoSluzby() + " už je na tejto dodávke ===");
        _log.m_Riadok("  Žiadny súbor sa nelíši - služba sa nezastavovala a nič sa neprepisovalo.");
        return true;
      }

      // Počas výmeny NESMIE obnova služby naštartovať službu späť - súbory by ostali zamknuté.
      bool bObnova = m_ObnovuVypni();
      // The try/finally switches recovery back on whether the swap succeeds, returns false or
      // throws, but only when this run switched it off.
      try { return m_VymenSubory(sCiel); }
      finally { if (bObnova) m_ObnovuZapni(); }
    }

    /// <summary>Zastaví službu, vymení súbory a spustí ju, ak predtým bežala.</summary>
    private bool m_VymenSubory(string a_sCiel)
    {
      // bBezala is true for any state other than Stopped, even if stopping then failed. It decides
      // whether the service is started again afterwards.
      bool bBezala = m_Zastav();
      try
      {
        // m_Skopiruj restores from PREV before rethrowing, so a restart in the catch runs on the
        // previous files wherever that restore succeeded.
        m_Skopiruj(a_sCiel);
      }
      catch (Exception e)
      {
        _log.m_Chyba("Súbory sa vymeniť nepodarili", e);
        if (bBezala)
        {
          _log.m_Riadok("  služba bežala - spúšťam ju späť na pôvodných súboroch");
          m_Spusti();
        }
        return false;
      }

      // A service that was stopped before the upgrade stays stopped. This still counts as success.
      if (!bBezala)
      {
        _log.m_Riadok("");
        _log.m_Riadok("=== HOTOVO: súbory vymenené. Služba " + _par.m_MenoSluzby() + " NEBEŽALA, takže sa nespúšťa. ===");
        return true;
      }

      if (!m_Spusti())
      {
        _log.m_Riadok("");
        _log.m_Riadok("=== NEDOKONČENÉ: súbory sú vymenené, ale služba sa nespustila ===");
        _log.m_Riadok("  Pôvodné súbory sú v " + Path.Combine(a_sCiel, c_sPrev) + ".");
        _log.m_Riadok("  Pozri log služby v " + Path.Combine(a_sCiel, "LOG") + ".");
        return false;
      }
      _log.m_Riadok("");
      _log.m_Riadok("=== HOTOVO: " + _par.m_MenoSluzby() + " upgradnutá a beží ===");
      return true;
    }

    /// <summary>Je v zdroji všetko, čo inštalácia potrebuje?</summary>
    private bool m_Predpoklady()
    {
      // Collects every missing-file error before returning, so the log shows all of them. Only a
      // missing source directory returns at once, since no file check makes sense then.
      bool bOk = true;
      string sExe = Path.Combine(_par.p_Zdroj, "dFeFakturaSvc.exe");
      string sConfig = sExe + ".config";

      if (!Directory.Exists(_par.p_Zdroj))
      {
        _log.m_Chyba("Zdrojový adresár neexistuje: " + _par.p_Zdroj);
        return false;
      }
      if (!File.Exists(sExe))
      {
        _log.m_Chyba("V zdroji chýba dFeFakturaSvc.exe: " + sExe);
        bOk = false;
      }
      if (!File.Exists(sConfig))
      {
        _log.m_Chyba("V zdroji chýba vzor konfigurácie: " + sConfig);
        bOk = false;
      }
      // Only logged here. The copy step lists this DLL among the required files.
      if (!File.Exists(Path.Combine(_par.p_Zdroj, "dFeFaktura.dll")))
        _log.m_Riadok("! v zdroji nie je dFeFaktura.dll - heslo sa nebude dať zašifrovať");

      // An existing service does not block installation. Its status is logged and the controller
      // released.
      ServiceController sc = m_Sluzba();
      if (sc != null)
      {
        _log.m_Riadok("  služba " + _par.m_MenoSluzby() + " už existuje, stav " + sc.Status + " - preinštaluje sa");
        sc.Dispose();
      }
      return bOk;
    }

    /// <summary>Skúsi sa prihlásiť pod kontom služby.</summary>
    private bool m_OverKonto()
    {
      _log.m_Riadok("");
      _log.m_Riadok("--- konto služby ---");
      // Reset on every call. Null afterwards means the logon test succeeded; any text is the
      // reason m_OverSql will not impersonate the account.
      _sKontoPreco = null;

      // An empty account means LocalSystem. Both this case and a missing password return true, so
      // they never stop the install, but they leave a reason in _sKontoPreco.
      if (_par.p_Konto.Length == 0)
      {
        _sKontoPreco = "LocalSystem sa prihlásiť nedá";
        _log.m_Riadok("  LocalSystem - prihlásenie sa neskúša.");
        return true;
      }
      if (_par.p_KontoHeslo.Length == 0)
      {
        _sKontoPreco = "nezadal si heslo";
        _log.m_Riadok("! " + _par.p_Konto + " - heslo nebolo zadané, prihlásenie sa skúsiť nedá.");
        return true;
      }

      bool bVosiel = false;
      try
      {
        // Only p_Vosiel is read, and the using block releases the logon at once; m_OverSql opens
        // its own. An exception from the attempt is logged and treated like a failed logon.
        using (PravaAdresarov.Vstup vstup = PravaAdresarov.Vstup.m_Otvor(_par.p_Konto, _par.p_KontoHeslo))
          bVosiel = vstup.p_Vosiel;
      }
      catch (Exception e) { _log.m_Riadok("! skúška prihlásenia zlyhala: " + e.Message); }

      if (bVosiel)
      {
        _log.m_Riadok("  " + _par.p_Konto + "   PRIHLÁSENÉ");
        return true;
      }

      _sKontoPreco = "prihlásiť sa pod ním nepodarilo - konto neexistuje alebo nesedí heslo";
      _log.m_Riadok("! " + _par.p_Konto + "   NEPRIHLÁSILO SA");
      _log.m_Riadok("  Konto buď neexistuje, alebo nesedí heslo. Pod takýmto kontom služba nenabehne.");
      _log.m_Riadok("  Skontroluj meno aj s doménou, heslo, a či konto nemá 'Deny log on' alebo vypršané heslo.");
      return false;
    }

    /// <summary>Skúsi pripojenie k firemnej aj spoločnej databáze tak, ako sa bude pripájať služba.</summary>
    private bool m_OverSql()
    {
      _log.m_Riadok("");
      _log.m_Riadok("--- SQL prihlásenie ---");

      // In the p_Hana branch, a missing server or user skips the test and reports success.
      // Otherwise both databases are tried with the SQL credentials.
      if (_par.p_Hana)
      {
        if (_par.p_Server.Length == 0 || _par.p_SqlUser.Length == 0)
        {
          _log.m_Riadok("! HANA - chýba server alebo používateľ, skúšať sa nedá.");
          return true;
        }
        _log.m_Riadok("  režim: HANA, konto " + _par.p_SqlUser + (_par.p_SqlHeslo.Length == 0 ? "  (bez hesla)" : ""));
        bool bFirmaH = m_SkusDb(_par.p_CompanyDb, "firemná", false);
        bool bSpolH = m_SkusDb(_par.p_CommonDb, "spoločná", false);
        // Uses & rather than &&, so the common database is tried and logged even when the company
        // one fails; the same holds in the other branches.
        return bFirmaH & bSpolH;
      }

      // For MsSql, an empty server skips the test and reports success, so it does not stop the
      // install.
      if (_par.p_Server.Length == 0)
      {
        _log.m_Riadok("! server nie je zadaný - skúšať sa nedá.");
        return true;
      }

      // A non-empty SQL user means SQL authentication under that login, independent of the service
      // account.
      if (_par.p_SqlUser.Length != 0)
      {
        _log.m_Riadok("  režim: SQL konto " + _par.p_SqlUser + (_par.p_SqlHeslo.Length == 0 ? "  (bez hesla)" : ""));
        bool bFirmaS = m_SkusDb(_par.p_CompanyDb, "firemná", false);
        bool bSpolS = m_SkusDb(_par.p_CommonDb, "spoločná", false);
        return bFirmaS & bSpolS;
      }

      // Prihlásenie Windows - skúša sa pod kontom služby, keď sa pod ním dá vojsť.
      string sPreco = _sKontoPreco;
      // With Windows authentication, the test runs impersonated as the service account when
      // m_OverKonto logged on. Otherwise it runs as the current user, and the log says why.
      PravaAdresarov.Vstup vstup = null;
      WindowsImpersonationContext ctx = null;
      try
      {
        // A new logon is opened because the one from m_OverKonto was already disposed. If it fails
        // now, the reason gets the same text m_OverKonto uses.
        if (sPreco == null)
        {
          vstup = PravaAdresarov.Vstup.m_Otvor(_par.p_Konto, _par.p_KontoHeslo);
          if (vstup.p_Vosiel)
            ctx = vstup.m_Vojdi();
          else
            sPreco = "prihlásiť sa pod ním nepodarilo - konto neexistuje alebo nesedí heslo";
        }

        // Example: with an empty account, the line names the current domain and user, followed by
        // the note that it is not under LocalSystem and the reason taken from _sKontoPreco.
        _log.m_Riadok("  režim: prihlásenie Windows, skúša sa pod "
          + (sPreco == null
              ? _par.p_Konto
              : Environment.UserDomainName + "\\" + Environment.UserName + "  (NIE pod kontom služby "
                + (_par.p_Konto.Length == 0 ? "LocalSystem" : _par.p_Konto) + " - " + sPreco + ")"));
        bool bFirma = m_SkusDb(_par.p_CompanyDb, "firemná", true);
        bool bSpol = m_SkusDb(_par.p_CommonDb, "spoločná", true);
        return bFirma & bSpol;
      }
      catch (Exception e)
      {
        _log.m_Riadok("! skúška SQL prihlásenia zlyhala: " + e.Message);
        return false;
      }
      finally
      {
        // Impersonation is undone before the logon handle is disposed, in reverse order of
        // acquisition, even when a test throws.
        if (ctx != null) ctx.Undo();
        if (vstup != null) vstup.Dispose();
      }
    }

    private bool m_SkusDb(string a_sDb, string a_sPopis, bool a_bWin)
    {
      // A missing database name fails the test without attempting a connection.
      if (string.IsNullOrEmpty(a_sDb))
      {
        _log.m_Riadok("! " + a_sPopis + " databáza nie je zadaná.");
        return false;
      }

      bool bHana = _par.p_Hana;
      // Windows authentication applies only to MsSql; Hana always uses the SQL user and password.
      // For MsSql with a_bWin, an empty user is passed to m_RetazecMsSql.
      bool bWin = a_bWin && !bHana;
      string sRetazec = bHana
        ? DbTovaren.m_RetazecHana(_par.p_Server, a_sDb, _par.p_SqlUser, _par.p_SqlHeslo)
        : DbTovaren.m_RetazecMsSql(_par.p_Server, a_sDb, bWin ? "" : _par.p_SqlUser, _par.p_SqlHeslo);
      try
      {
        using (IDbConnection con = DbTovaren.m_Spojenie(bHana ? DbPlatform.Hana : DbPlatform.MsSql, sRetazec))
        {
          con.Open();
          string sKto = "";
          using (IDbCommand cmd = con.CreateCommand())
          {
            // Asks the server which login the connection actually uses, so the log shows the
            // identity that authenticated. The 10 s timeout applies to this query, not to
            // con.Open.
            cmd.CommandText = bHana ? "SELECT CURRENT_USER FROM DUMMY" : "SELECT SUSER_SNAME()";
            cmd.CommandTimeout = 10;
            object o = cmd.ExecuteScalar();
            if (o != null && o != DBNull.Value)
              sKto = Convert.ToString(o);
          }
          _log.m_Riadok("  " + a_sPopis + " " + a_sDb + "   PRIPOJENÉ ako " + sKto);
          return true;
        }
      }
      catch (Exception e)
      {
        // Every failure, whether opening or querying, is logged with the exception message and
        // returns false. The caller continues with the next database.
        _log.m_Riadok("! " + a_sPopis + " " + a_sDb + "   NEPRIPOJILO SA: " + e.Message);
        return false;
      }
    }

    /// <summary>Overí a prípadne doplní kontu služby práva na adresáre služby a adresáre s XML a logmi.</summary>
    private bool m_Adresare()
    {
      // The instance's DATA and LOG directories are always checked, followed by every directory in
      // p_Adresare.
      List<string> adresare = new List<string>();
      adresare.Add(Path.Combine(_par.m_Cielovy(), "DATA"));
      adresare.Add(Path.Combine(_par.m_Cielovy(), "LOG"));
      foreach (string sAdr in _par.p_Adresare)
        adresare.Add(sAdr);

      _log.m_Riadok("");
      _log.m_Riadok("--- adresáre ---");
      if (_par.p_Adresare.Count == 0)
        _log.m_Riadok("  žiadne adresáre s XML a logmi neprišli - overujú sa LEN DATA a LOG služby. Po vyplnení nastavení firmy spusti Over znova.");

      bool bZle = false;
      List<string> zle = new List<string>();
      // The fourth argument is !p_LenOver, so check-only mode passes false here.
      foreach (NalezAdresara n in PravaAdresarov.m_Over(adresare, _par.p_Konto, _par.p_KontoHeslo, !_par.p_LenOver))
      {
        _log.m_Riadok(n.ToString());
        if (!n.p_Dobre)
        {
          bZle = true;
          zle.Add(n.p_Cesta);
        }
      }

      // Outside check-only mode, only the failing directories get rights through m_DoplnZapis and
      // are then checked again. bZle is recomputed from that second pass alone, and the method
      // returns true only when nothing failed in the last pass.
      if (bZle && !_par.p_LenOver)
      {
        _log.m_Riadok("");
        _log.m_Riadok("--- dopĺňam práva kontu " + _par.p_Konto + " ---");
        foreach (string sAdr in zle)
          _log.m_Riadok(PravaAdresarov.m_DoplnZapis(sAdr, _par.p_Konto).ToString());

        _log.m_Riadok("");
        _log.m_Riadok("--- adresáre znova ---");
        bZle = false;
        foreach (NalezAdresara n in PravaAdresarov.m_Over(zle, _par.p_Konto, _par.p_KontoHeslo, true))
        {
          _log.m_Riadok(n.ToString());
          if (!n.p_Dobre) bZle = true;
        }
      }

      if (bZle)
      {
        _log.m_Riadok("! niektorý adresár nie je dostupný");
        _log.m_Riadok("  Konto služby potrebuje na uvedených adresároch ČÍTANIE AJ ZÁPIS.");
        _log.m_Riadok("  Oprávnenie ZDIEĽANIA sa odtiaľto nemení. Keď je cesta UNC a NTFS už sedí, chyba je v ňom.");
        _log.m_Riadok("  Keď sú tie adresáre na NAS alebo na inom servery, musí ich dať jeho správca - odtiaľto na ne práva nemáme.");
        _log.m_Riadok("  Cestu cez admin share (c$) ani cestu na plochu používateľa neopraví žiadne oprávnenie - tie patria do nastavení.");
      }
      _log.m_Riadok("  Overené LEN pod kontom služby. Keď XML generuje EDS, do tých istých adresárov píše pod SVOJÍM kontom a práva preň musí správca dať zvlášť - odtiaľto sa to zistiť nedá.");
      return !bZle;
    }

    /// <summary>Otvorí službu; null, keď sa otvoriť nedá.</summary>
    private ServiceController m_Sluzba()
    {
      try
      {
        // The constructor does not query the service; reading Status does, and it throws when the
        // service does not exist, which the catch turns into null. GC.KeepAlive just consumes that
        // value. Callers dispose the controller they get.
        var sc = new ServiceController(_par.m_MenoSluzby());
        GC.KeepAlive(sc.Status);
        return sc;
      }
      catch { return null; }
    }

    /// <summary>Je služba už nainštalovaná? Rozhoduje, či ide odinštalovanie.</summary>
    private bool m_JeSluzba()
    {
      // Used only for a yes/no answer, so the controller is disposed immediately.
      ServiceController sc = m_Sluzba();
      if (sc == null) return false;
      sc.Dispose();
      return true;
    }

    /// <returns>bola služba spustená - podľa toho neskôr vieme, či ju treba štartovať</returns>
    private bool m_Zastav()
    {
      // Returns false both when the service does not exist and when it is already Stopped.
      ServiceController sc = m_Sluzba();
      if (sc == null) return false;

      using (sc)
      {
        if (sc.Status == ServiceControllerStatus.Stopped)
        {
          _log.m_Riadok("  " + _par.m_MenoSluzby() + " nebeží");
          return false;
        }
        _log.m_Riadok("  zastavujem " + _par.m_MenoSluzby());
        try
        {
          // Waits at most one minute. A timeout or refusal is logged, and the method carries on to
          // the kill step and the process wait.
          sc.Stop();
          sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
        }
        catch (Exception e) { _log.m_Chyba("Zastavenie sa nepodarilo", e); }

        m_ZhodProces(sc);  // keď sa nezastavila, zhodíme ju, aby nedržala .exe a .dll
        // Aj keď sa služba ukáže ako Stopped, proces jej inštancie ešte nemusí
        // skončiť; kopírovanie potom narazí na zamknuté súbory.
        m_PockajNaKoniecProcesu();
        return true;
      }
    }

    /// <summary>
    /// Zastavenie služby ešte nie je koniec jej procesu. Čaká sa, kým proces tejto
    /// inštancie skončí a uvoľní .exe a .dll.
    /// </summary>
    private void m_PockajNaKoniecProcesu()
    {
      try
      {
        string sCiel = m_AdresarZRegistra();
        if (sCiel.Length == 0) return;   // nevie sa, ktorá inštancia - nečaká sa na celý počítač

        // Cesta z registra je presná, takže zhoda podľa nej netrafí iný adresár tej istej firmy.
        string sExe = Path.Combine(sCiel, "dFeFakturaSvc.exe");
        // Runs up to c_iProcesSekund rounds of a one-second WaitForExit, about 60 s in total. The
        // process is looked up anew each round, and the method returns as soon as none matches.
        for (int i = 1; i <= c_iProcesSekund; i++)
        {
          Process p = m_ProcesInstancie(sExe);
          if (p == null) return;         // skončil - súbory sú uvoľnené
          using (p)
          {
            if (i == 1)
              _log.m_Riadok("  proces " + p.Id + " ešte žije - čakám, kým skončí (max " + c_iProcesSekund + " s)");
            p.WaitForExit(c_iCakanieMs);
          }
        }
        // Reached only when the process still runs after every round. The method only logs and
        // does not throw, so the later copy meets the locked files and retries there.
        _log.m_Riadok("! proces služby žije aj po " + c_iProcesSekund + " s - súbory ostanú zamknuté a výmena spadne.");
      }
      catch (Exception e) { _log.m_Riadok("! na koniec procesu sa čakať nedalo: " + e.Message); }
    }

    /// <summary>Proces inštancie podľa cesty jej .exe; null keď taký nie je.</summary>
    private static Process m_ProcesInstancie(string a_sExe)
    {
      Process pVysledok = null;
      // Enumerates by the name without extension, dFeFakturaSvc, and keeps the first process whose
      // main module path equals a_sExe. Every other Process object is disposed; the caller
      // disposes the one returned.
      foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("dFeFakturaSvc.exe")))
      {
        if (pVysledok == null && m_JeToTento(p, a_sExe)) pVysledok = p;
        else p.Dispose();
      }
      return pVysledok;
    }

    /// <summary>
    /// Keď sa služba po rozumnom čakaní nezastavila, ostane jej proces a drží
    /// dFeFaktura.dll a kopírovanie by zlyhalo.
    /// Zhadzuje sa len proces presne tejto inštancie, podľa cesty jej .exe.
    /// </summary>
    private void m_ZhodProces(ServiceController a_sc)
    {
      try
      {
        // Refresh is needed because the controller caches Status, and the service may have reached
        // Stopped since the one-minute wait in m_Zastav.
        a_sc.Refresh();
        if (a_sc.Status == ServiceControllerStatus.Stopped) return;

        _log.m_Riadok("! " + _par.m_MenoSluzby() + " sa nezastavila (" + a_sc.Status + ") - zhadzujem ju");

        string sExe = Path.Combine(m_AdresarZRegistra(), "dFeFakturaSvc.exe");
        if (!File.Exists(sExe))
        { _log.m_Riadok("  nedá sa zistiť, ktorý proces to je - nezhadzuje sa nič."); return; }

        int iZhodeni = 0;
        foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("dFeFakturaSvc.exe")))
        {
          using (p)
          {
            // Kills only processes whose exe path matches the registry path, so other instances
            // using the same file name keep running.
            if (!m_JeToTento(p, sExe)) continue;
            p.Kill();
            // Waits up to 30 s for each killed process before counting it.
            p.WaitForExit(30000);
            iZhodeni++;
            _log.m_Riadok("  proces " + p.Id + " zhodený");
          }
        }
        if (iZhodeni == 0)
          _log.m_Riadok("  proces tejto inštancie sa nenašiel - možno už skončil.");
      }
      catch (Exception e) { _log.m_Riadok("! zhodiť sa ju nepodarilo: " + e.Message); }
    }

    private static bool m_JeToTento(Process a_p, string a_sExe)
    {
      // MainModule can throw for processes that cannot be inspected. Any such error counts as no
      // match, so those processes are never killed or picked.
      try { return string.Equals(a_p.MainModule.FileName, a_sExe, StringComparison.OrdinalIgnoreCase); }
      catch { return false; }
    }

    private void m_Odinstaluj(bool a_bBolaStara)
    {
      // Runs the exe's installers in uninstall mode (/u), from the exe in the target. /cesta,
      // /companydb and /rola are passed in the same way m_Zaregistruj passes them. Errors are only
      // logged, so a failed uninstall does not stop the install.
      string sExe = Path.Combine(_par.m_Cielovy(), "dFeFakturaSvc.exe");
      if (a_bBolaStara)
      {
        _log.m_Riadok("  odinštalovávam starú inštanciu");
        List<string> a = new List<string>();
        a.Add("/cesta=" + sExe);
        a.Add("/companydb=" + _par.p_CompanyDb);
        a.Add("/rola=" + InstalaciaSluzby.m_Rola(_par.p_Rola));
        a.Add("/u");
        a.Add(sExe);

        try { ManagedInstallerClass.InstallHelper(a.ToArray()); }
        catch (Exception e) { _log.m_Chyba("Odinštalovanie", e); }
      }
    }

    /// <summary>Povinné súbory. Keď niektorý v zdroji chýba, kopírovanie zlyhá.</summary>
    private static readonly string[] i_asPovinne = new string[]
    {
      "dFeFakturaSvc.exe",
      "dFeFaktura.dll",
      "Newtonsoft.Json.dll",
      "Efm\\EfmDataSource.xml"
    };

    /// <summary>Voliteľné knižnice - chýbajúca sa preskočí.</summary>
    private static readonly string[] i_asVolitelne = new string[]
    {
      "QRCoder.dll",
      "SharpCompress.dll",
      "KurierApiDllvDotNet4.dll",
      "KurierApiDllvDotNet4H.dll"
    };

    /// <summary>Priečinky, ktoré sa prenášajú celé. Chýbajúci nezastaví inštaláciu.</summary>
    private static readonly string[] i_asPriecinky = new string[]
    {
      "Templates"
    };

    /// <summary>Všetky známe súbory - povinné aj voliteľné.</summary>
    private static IEnumerable<string> m_Subory()
    {
      // Yields required then optional files, as paths relative to both source and target.
      // Templates is not included, so the PREV backup, the restore and the file pass of
      // m_JeUzRovnake cover only these names. The .config is in neither list, so copying never
      // overwrites an existing target config.
      foreach (string s in i_asPovinne) yield return s;
      foreach (string s in i_asVolitelne) yield return s;
    }

    /// <summary>Doterajšie súbory dostanú kópiu do PREV, až potom sa nové prepíšu.</summary>
    private void m_Skopiruj(string a_sCiel)
    {
      _log.m_Riadok("  kopírujem do " + a_sCiel);
      // On a fresh install this creates the target; an existing directory is left as it is.
      Directory.CreateDirectory(a_sCiel);

      // Koľko súborov sa nemenilo - logovať každý jeden by log zahlušilo.
      _iNezmenene = 0;

      // Doterajšie súbory sa ODLOŽIA do PREV, až potom sa kopíruje nové.
      bool bOdlozeneDoPrev = m_OdlozDoPrev(a_sCiel);

      // A missing required file does not stop the loop. All files are attempted and collected,
      // optional files and folders still copy, and then one exception names every missing file.
      // Example: without dFeFaktura.dll and Newtonsoft.Json.dll, the message lists both.
      List<string> chybajuce = new List<string>();
      try
      {
        foreach (string sRel in i_asPovinne)
        {
          if (!m_KopirujJeden(sRel, a_sCiel)) chybajuce.Add(sRel);
        }

        foreach (string sRel in i_asVolitelne) m_KopirujJeden(sRel, a_sCiel);
        foreach (string sAdr in i_asPriecinky) m_KopirujPriecinok(sAdr, a_sCiel);
        if (_iNezmenene > 0)
          _log.m_Riadok("  bez zmeny, neprepisovalo sa: " + _iNezmenene + " súborov");

        if (chybajuce.Count > 0)
          throw new Exception("V zdrojovom adresári chýba: " + string.Join(", ", chybajuce.ToArray())
            + Environment.NewLine + "Zdroj: " + _par.p_Zdroj);
      }
      catch
      {
        // Kópia nebola dokončená - vrátiť z PREV, aby v cieli nezostala zmes verzií.
        if (bOdlozeneDoPrev) m_VratZPrev(a_sCiel);
        // Copy errors that outlast the retries end up here as well. Both kinds are rethrown
        // unchanged after the restore, so callers see the original error.
        throw;
      }

      // KurierApi je voliteľná, ale bez nej spadne prvé odoslanie - aspoň sa to nahlási.
      if (!File.Exists(Path.Combine(a_sCiel, "KurierApiDllvDotNet4.dll"))
          && !File.Exists(Path.Combine(a_sCiel, "KurierApiDllvDotNet4H.dll")))
        _log.m_Riadok("! KurierApi nie je ani v zdroji, ani v cieli - prvé odoslanie spadne. Doplň ju ručne.");

      // Prázdne adresáre, ktoré služba očakáva.
      foreach (string sAdr in new string[] { "DATA", "LOG" })
        Directory.CreateDirectory(Path.Combine(a_sCiel, sAdr));
    }

    /// <returns>true keď je súbor v cieli po kopírovaní k dispozícii</returns>
    private bool m_KopirujJeden(string a_sRelat, string a_sCiel)
    {
      // Returns false only when the source file is absent. An identical target counts as done and
      // is only tallied in _iNezmenene; a failed copy throws instead of returning.
      string sZdroj = Path.Combine(_par.p_Zdroj, a_sRelat);
      if (!File.Exists(sZdroj)) return false;

      string sCielSubor = Path.Combine(a_sCiel, a_sRelat);

      // Nezmenený súbor sa neprepisuje.
      if (m_RovnakyObsah(sZdroj, sCielSubor)) { _iNezmenene++; return true; }

      // Creates subdirectories for relative names such as Efm\EfmDataSource.xml.
      Directory.CreateDirectory(Path.GetDirectoryName(sCielSubor));
      m_KopirujSPokusmi(sZdroj, sCielSubor);
      return true;
    }

    /// <summary>
    /// Windows môže DLL po skončení procesu ešte chvíľu držať zamknutú,
    /// preto sa opakujú pokusy.
    /// </summary>
    private void m_KopirujSPokusmi(string a_sZ, string a_sDo)
    {
      // Trace with c_iPokusov 30 and c_iHlasKazdy 5: failures on tries 1, 5, 10, 15, 20 and 25 are
      // logged, and each failure before the 30th is followed by a one-second sleep. The 30th
      // failure rethrows the exception. File.Copy's third argument allows overwriting.
      int iTry = 1;
      while (true)
      {
        try { File.Copy(a_sZ, a_sDo, true); return; }
        catch (Exception e)
        {
          if (iTry >= c_iPokusov) throw;
          if (iTry == 1 || iTry % c_iHlasKazdy == 0)
            _log.m_Riadok("  " + Path.GetFileName(a_sDo) + " sa nedá prepísať (" + e.Message
              + ") - pokus " + iTry + " z " + c_iPokusov + ", čakám " + (c_iCakanieMs / 1000) + " s");
          System.Threading.Thread.Sleep(c_iCakanieMs);
        }
        iTry++;
      }
    }

    /// <summary>Sú všetky súbory zo zdroja v cieli už s rovnakým obsahom?</summary>
    private bool m_JeUzRovnake(string a_sCiel)
    {
      try
      {
        // Files absent from the source are skipped, so a missing optional DLL never forces a swap.
        // Any present file that is missing or different in the target returns false at the first
        // one found.
        foreach (string sRel in m_Subory())
        {
          string sZdroj = Path.Combine(_par.p_Zdroj, sRel);
          if (File.Exists(sZdroj) && !m_RovnakyObsah(sZdroj, Path.Combine(a_sCiel, sRel)))
          {
            m_PovedzPreco(sRel);
            return false;
          }
        }

        // Templates is compared only through its top-level source files. Extra files in the target
        // are not looked at.
        foreach (string sAdr in i_asPriecinky)
        {
          string sZdrojAdr = Path.Combine(_par.p_Zdroj, sAdr);
          if (!Directory.Exists(sZdrojAdr)) continue;
          string sCielAdr = Path.Combine(a_sCiel, sAdr);
          foreach (string sSubor in Directory.GetFiles(sZdrojAdr))
          {
            if (!m_RovnakyObsah(sSubor, Path.Combine(sCielAdr, Path.GetFileName(sSubor))))
            {
              m_PovedzPreco(sAdr + "\\" + Path.GetFileName(sSubor));
              return false;
            }
          }
        }
        return true;
      }
      catch (Exception e)
      {
        // Any I/O error makes the answer "not equal", which leads to the normal swap rather than
        // skipping it.
        _log.m_Riadok("! porovnať súbory sa nedalo (" + e.Message + ") - vymieňa sa ako doteraz.");
        return false;
      }
    }

    private void m_PovedzPreco(string a_sSubor)
    {
      _log.m_Riadok("  líši sa: " + a_sSubor + "  - vymieňa sa");
    }

    /// <summary>Majú oba súbory rovnaký obsah? Chýbajúci sa nerovná ničomu.</summary>
    private static bool m_RovnakyObsah(string a_sA, string a_sB)
    {
      // Cheap checks come first: existence, then length. Only files of equal length are read.
      if (!File.Exists(a_sA) || !File.Exists(a_sB)) return false;
      if (new FileInfo(a_sA).Length != new FileInfo(a_sB).Length) return false;

      byte[] abA = new byte[c_iBlok];
      byte[] abB = new byte[c_iBlok];
      // FileShare.ReadWrite lets the comparison open files that another process already holds open
      // for reading or writing.
      using (FileStream fsA = new FileStream(a_sA, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      using (FileStream fsB = new FileStream(a_sB, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        // Example: two 100000-byte files are compared as a 65536-byte block, then 34464 bytes. A
        // final zero-length read on both returns true.
        while (true)
        {
          int iA = m_NacitajBlok(fsA, abA);
          int iB = m_NacitajBlok(fsB, abB);
          if (iA != iB) return false;
          if (iA == 0) return true;
          for (int i = 0; i < iA; i++)
            if (abA[i] != abB[i]) return false;
        }
      }
    }

    /// <summary>Načíta plný blok, ak sa dá; vráti počet načítaných bajtov.</summary>
    private static int m_NacitajBlok(FileStream a_fs, byte[] a_ab)
    {
      // FileStream.Read may return fewer bytes than asked. Looping until the buffer is full or the
      // stream ends keeps both blocks aligned, so the caller compares bytes at the same offsets.
      int iSpolu = 0;
      while (iSpolu < a_ab.Length)
      {
        int iPrecitane = a_fs.Read(a_ab, iSpolu, a_ab.Length - iSpolu);
        if (iPrecitane == 0) break;
        iSpolu += iPrecitane;
      }
      return iSpolu;
    }

    /// <returns>true keď sa do PREV odložil aspoň jeden súbor</returns>
    private bool m_OdlozDoPrev(string a_sCiel)
    {
      // PREV is emptied first, so it holds only the files replaced by this run.
      string sPrev = Path.Combine(a_sCiel, c_sPrev);
      bool bOdlozene = false;
      try
      {
        if (Directory.Exists(sPrev))
          Directory.Delete(sPrev, true);

        // Only known names that exist in the target are saved, with their relative subfolders. On
        // a fresh install the method therefore returns false, and no restore is attempted.
        foreach (string sRel in m_Subory())
        {
          string sSubor = Path.Combine(a_sCiel, sRel);
          if (!File.Exists(sSubor)) continue;
          string sKopia = Path.Combine(sPrev, sRel);
          Directory.CreateDirectory(Path.GetDirectoryName(sKopia));
          File.Copy(sSubor, sKopia, true);
          bOdlozene = true;
        }
      }
      catch (Exception e)
      {
        // Any error, even after some files were saved, returns false. m_Skopiruj will then not
        // restore from PREV.
        _log.m_Riadok("! doterajšie súbory sa nepodarilo odložiť do PREV (" + e.Message + ")");
        _log.m_Riadok("  Pri zlyhaní kopírovania nebude z čoho vrátiť.");
        return false;
      }

      if (bOdlozene)
        _log.m_Riadok("  doterajšie súbory odložené do " + sPrev);
      return bOdlozene;
    }

    private void m_VratZPrev(string a_sCiel)
    {
      string sPrev = Path.Combine(a_sCiel, c_sPrev);
      if (!Directory.Exists(sPrev)) return;

      _log.m_Riadok("");
      _log.m_Riadok("  VRACIAM pôvodné súbory z PREV");
      // Each file is restored on its own with retries; a failure is logged and the loop continues,
      // so as many files as possible come back. Newly copied files that had no copy in PREV stay
      // in place.
      foreach (string sRel in m_Subory())
      {
        string sKopia = Path.Combine(sPrev, sRel);
        if (!File.Exists(sKopia)) continue;
        try
        {
          string sSubor = Path.Combine(a_sCiel, sRel);
          Directory.CreateDirectory(Path.GetDirectoryName(sSubor));
          m_KopirujSPokusmi(sKopia, sSubor);
        }
        catch (Exception e)
        {
          _log.m_Chyba(sRel + " sa vrátiť NEPODARILO - v " + a_sCiel + " je zmes verzií. Skopíruj ho ručne z " + sPrev, e);
        }
      }
    }

    private void m_KopirujPriecinok(string a_sMeno, string a_sCiel)
    {
      // A missing source folder is only logged. Only its top-level files are copied, without
      // retries, and identical ones are counted into _iNezmenene.
      string sZdroj = Path.Combine(_par.p_Zdroj, a_sMeno);
      if (!Directory.Exists(sZdroj))
      {
        _log.m_Riadok("! priečinok " + a_sMeno + " v zdroji nie je - preskočený.");
        return;
      }

      string sCielAdr = Path.Combine(a_sCiel, a_sMeno);
      Directory.CreateDirectory(sCielAdr);
      int iSkopirovane = 0;
      foreach (string sSubor in Directory.GetFiles(sZdroj))
      {
        string sCielSubor = Path.Combine(sCielAdr, Path.GetFileName(sSubor));
        if (m_RovnakyObsah(sSubor, sCielSubor))
          _iNezmenene++;
        else
        {
          File.Copy(sSubor, sCielSubor, true);
          iSkopirovane++;
        }
      }
      if (iSkopirovane > 0)
        _log.m_Riadok("  " + a_sMeno + " - skopírovaných súborov: " + iSkopirovane);
    }

    /// <summary>Prvý voľný rest port v rozsahu od a_iOd; 0 keď všetky sú obsadené.</summary>
    private static int m_VolnyRestPort(int a_iOd, HashSet<int> a_hsObsadene)
    {
      // A non-positive start falls back to 8731. Example: start 8731 with 8731 and 8732 occupied
      // returns 8733; if all of 8731–8830 are occupied it returns 0. The loop also stops above
      // 65535.
      if (a_iOd <= 0) a_iOd = 8731;
      for (int iPort = a_iOd; iPort < a_iOd + c_iPortovDoKola; iPort++)
      {
        if (iPort > 65535) break;
        if (!a_hsObsadene.Contains(iPort)) return iPort;
      }
      return 0;
    }

    /// <summary>RestPort z configu na danej ceste; 0 keď ho nemá.</summary>
    private static int m_PortZSuboru(string a_sCesta)
    {
      // A missing, unreadable or malformed file, a missing key or a non-numeric value all give 0.
      try
      {
        if (!File.Exists(a_sCesta)) return 0;
        XmlDocument doc = new XmlDocument();
        doc.Load(a_sCesta);
        return m_NaCislo(m_HodnotaZConfigu(doc, "RestPort"));
      }
      catch { return 0; }
    }

    private static string m_HodnotaZConfigu(XmlDocument a_d, string a_sKluc)
    {
      try
      {
        // The key is placed into the XPath as given; callers pass fixed names. A missing element
        // gives an empty string, and a present value is trimmed.
        XmlElement el = a_d.SelectSingleNode("/configuration/appSettings/add[@key='" + a_sKluc + "']") as XmlElement;
        return el == null ? "" : (el.GetAttribute("value") ?? "").Trim();
      }
      catch { return ""; }
    }

    private static int m_PortZConfigu(XmlDocument a_d)
    {
      // Returns the template's port, or 8731 when the template has none or it is not positive. The
      // free-port search starts here.
      int iPort = m_NaCislo(m_HodnotaZConfigu(a_d, "RestPort"));
      return iPort > 0 ? iPort : 8731;
    }

    private static int m_NaCislo(string a_s)
    {
      int iCislo;
      // Example: " 8740 " gives 8740; "abc" or null give 0.
      return int.TryParse((a_s ?? "").Trim(), out iCislo) ? iCislo : 0;
    }

    /// <summary>Zapíše .config služby podľa vzoru zo zdroja a parametrov inštalácie.</summary>
    private void m_Konfiguracia(string a_sKurier)
    {
      // The source .config is always the template. The existing target .config is read only for
      // its RestPort, and the result overwrites it at the end.
      string sSablona = Path.Combine(_par.p_Zdroj, "dFeFakturaSvc.exe.config");
      string sCiel = Path.Combine(_par.m_Cielovy(), "dFeFakturaSvc.exe.config");

      _log.m_Riadok("  zapisujem konfiguráciu");
      XmlDocument doc = new XmlDocument();
      // Loaded fresh on each run, so any key not set below keeps the template value.
      doc.Load(sSablona);

      m_Nastav(doc, "CompanyDb", _par.p_CompanyDb);
      m_Nastav(doc, "Rola", InstalaciaSluzby.m_Rola(_par.p_Rola));
      m_Nastav(doc, "CommonDb", _par.p_CommonDb);
      m_Nastav(doc, "DbPlatform", _par.p_Platforma);
      // LogDirectory ends with a separator, for example target\LOG\.
      m_Nastav(doc, "LogDirectory", Path.Combine(_par.m_Cielovy(), "LOG") + Path.DirectorySeparatorChar);
      // Adresár AddOnov sa zapisuje VŽDY, aj prázdny, aby neostala hodnota zo vzoru.
      string sAddOn = _par.m_AddOnPath();
      m_Nastav(doc, "AddOnPath", sAddOn);
      if (sAddOn.Length > 0)
        _log.m_Riadok("  knižnice sa budú pri štarte preberať z " + sAddOn);
      else
        _log.m_Riadok("! AddOnPath je prázdna - služba si knižnice pri štarte preberať NEBUDE a pri upgrade AddOnu treba na ňu myslieť ručne.");

      // DataSource is set only when a server was given; otherwise the template value remains.
      if (_par.p_Server.Length > 0) m_Nastav(doc, "DataSource", _par.p_Server);
      // RestPort sa pridelí vždy, aby dve inštancie na jednom stroji nedostali ten istý port.
      if (_par.p_RestPort.Length > 0)
      {
        m_Nastav(doc, "RestPort", _par.p_RestPort);
        _log.m_Riadok("  RestPort " + _par.p_RestPort + " - zadaný cez /restport.");
      }
      else
      {
        // An explicit /restport wins. Otherwise the port is chosen in this order. First comes this
        // instance's previous port, read from the target config before it is overwritten; it is
        // kept unless something listens on it or another instance's config uses it. Failing that,
        // the first free port from the template value is taken. Example: template 8731 and old
        // config 8735 held by nothing else gives 8735.
        int iOd = m_PortZConfigu(doc);

        // Obsadené porty: tie, čo počítač drží teraz, a tie, čo majú v configu ostatné inštancie.
        HashSet<int> hsObsadene = m_ObsadenePorty();

        // Port tejto inštancie z predošlej inštalácie sa ponechá, ak ho nedrží niečo iné.
        int iVlastny = m_PortZSuboru(sCiel);
        if (iVlastny > 0 && hsObsadene.Contains(iVlastny)) iVlastny = 0;

        if (iVlastny > 0)
        {
          m_Nastav(doc, "RestPort", iVlastny.ToString());
          _log.m_Riadok("  RestPort " + iVlastny + " - ponechaný z predošlej inštalácie.");
        }
        else
        {
          int iPort = m_VolnyRestPort(iOd, hsObsadene);
          // When nothing is free, the template RestPort stays unchanged and only a warning is
          // logged.
          if (iPort > 0)
          {
            m_Nastav(doc, "RestPort", iPort.ToString());
            _log.m_Riadok("  RestPort " + iPort
              + (iPort == iOd ? " - voľný, zo vzoru."
                              : " - vzorový " + iOd + " je obsadený, pridelil som ďalší voľný."));
          }
          else
            _log.m_Riadok("! voľný port pre REST sa nenašiel v rozsahu " + iOd + "-" + (iOd + c_iPortovDoKola - 1)
              + ". RestPort zostáva zo vzoru a REST sa pravdepodobne nezapne; na chod služby to vplyv nemá."
              + " Zadaj /restport ručne.");
        }
      }

      // Bez zadanej hodnoty ostáva vzor - to sa len nahlási.
      if (_par.p_LicencnyServer.Length > 0) m_Nastav(doc, "AppServer", _par.p_LicencnyServer);
      else _log.m_Riadok("! /licencny nebol zadaný - AppServer zostáva zo vzoru. Keď je prázdny, služba sa do SAP neprihlási.");

      if (_par.p_Sld.Length > 0) m_Nastav(doc, "SldServer", _par.p_Sld);
      else _log.m_Riadok("! /sld nebol zadaný - SldServer zostáva zo vzoru. Keď je prázdny, prihlásenie do SAP skončí na -4009 Failed to connect SLD.");

      if (_par.p_SapDbTyp.Length > 0) m_Nastav(doc, "SapDbServerType", _par.p_SapDbTyp);
      else _log.m_Riadok("! /sapdbtyp nebol zadaný - SapDbServerType zostáva zo vzoru. Pri HANA to treba opraviť.");

      if (a_sKurier.Length > 0) m_Nastav(doc, "KurierApiDllPath", a_sKurier);

      // A SQL user switches to SQL authentication and stores the password encrypted when possible.
      // An empty password cannot be encrypted, so it is written as an empty plain value with
      // PasswordEncrypted N.
      if (_par.p_SqlUser.Length > 0)
      {
        m_Nastav(doc, "IntegratedSecurity", "N");
        m_Nastav(doc, "UserID", _par.p_SqlUser);

        string sZas = m_Zasifruj(_par.p_SqlHeslo);
        if (sZas != null)
        {
          m_Nastav(doc, "Password", sZas);
          m_Nastav(doc, "PasswordEncrypted", "Y");
          _log.m_Riadok("  heslo zapísané zašifrované");
        }
        else
        {
          m_Nastav(doc, "Password", _par.p_SqlHeslo);
          m_Nastav(doc, "PasswordEncrypted", "N");
          _log.m_Riadok("! heslo sa nepodarilo zašifrovať - je v " + sCiel + " ČITATEĽNÉ. Obmedz práva na súbor.");
        }
      }
      else
      {
        // Windows authentication clears any credentials the template carries.
        m_Nastav(doc, "IntegratedSecurity", "Y");
        m_Nastav(doc, "UserID", "");
        m_Nastav(doc, "Password", "");
        m_Nastav(doc, "PasswordEncrypted", "N");
      }

      // Saving overwrites the target config completely. A failure in any step above throws before
      // this point and leaves the previous file untouched.
      doc.Save(sCiel);
    }

    /// <summary>Porty, ktoré už na stroji niečo počúva, a rest porty ostatných inštancií v /zaklad.</summary>
    private HashSet<int> m_ObsadenePorty()
    {
      // Ports come from two sources, each guarded separately so a failure in one keeps the other.
      // The first is every port with an active TCP listener on this machine. The second is the
      // RestPort from dFeFakturaSvc.exe.config in every subdirectory of p_Zaklad, which counts
      // even for instances that are not running.
      HashSet<int> hs = new HashSet<int>();
      try
      {
        foreach (IPEndPoint ep in System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
          hs.Add(ep.Port);
      }
      catch { }

      // Porty ostatných nainštalovaných inštancií - aj keď práve nebežia.
      string sVlastny = _par.m_Cielovy();
      try
      {
        if (Directory.Exists(_par.p_Zaklad))
        {
          foreach (string sAdresar in Directory.GetDirectories(_par.p_Zaklad))
          {
            // The instance's own directory is skipped, compared case-insensitively without
            // trailing backslashes. Its old port is therefore judged only by whether something
            // listens on it.
            if (string.Equals(sAdresar.TrimEnd('\\'), sVlastny.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
              continue;
            int iPort = m_PortZSuboru(Path.Combine(sAdresar, "dFeFakturaSvc.exe.config"));
            if (iPort > 0) hs.Add(iPort);
          }
        }
      }
      catch { }

      return hs;
    }

    /// <summary>
    /// Cesta ku KurierApi: zadaná cez /kurierapi (skopíruje sa k službe), inak podľa
    /// m_MenoKurierApi() v cieli; prázdna, keď sa nenašla.
    /// </summary>
    private string m_KurierApi()
    {
      // With p_KurierApi set, a missing file returns empty; otherwise the file is copied into the
      // target and the target path is returned. Without it, the name from m_MenoKurierApi is
      // looked up only in the target, after m_Skopiruj has copied the optional DLLs there.
      string sCiel = _par.m_Cielovy();

      if (_par.p_KurierApi.Length > 0)
      {
        if (!File.Exists(_par.p_KurierApi))
        {
          _log.m_Riadok("! zadaná KurierApi neexistuje: " + _par.p_KurierApi);
          return "";
        }
        string sMusi = Path.Combine(sCiel, Path.GetFileName(_par.p_KurierApi));
        // Copying a file onto itself is avoided by this case-insensitive path comparison.
        if (!string.Equals(_par.p_KurierApi, sMusi, StringComparison.OrdinalIgnoreCase))
          File.Copy(_par.p_KurierApi, sMusi, true);
        _log.m_Riadok("  KurierApi: " + sMusi);
        return sMusi;
      }

      string sDll = Path.Combine(sCiel, _par.m_MenoKurierApi());
      if (File.Exists(sDll))
      {
        _log.m_Riadok("  KurierApi: " + sDll);
        return sDll;
      }

      _log.m_Riadok("! " + _par.m_MenoKurierApi() + " sa v zdroji nenašla. KurierApiDllPath zostane podľa vzoru - pri prvom behu to spadne.");
      return "";
    }

    /// <summary>
    /// Nastaví kľúč v appSettings. Keď chýba, doplní sa.
    /// </summary>
    private static void m_Nastav(XmlDocument a_d, string a_sKluc, string a_sHodnota)
    {
      // Throws when the template lacks appSettings, which stops the install before the config is
      // saved. A missing key is appended as a new add element, and a null value is stored as
      // empty.
      XmlNode appSettings = a_d.SelectSingleNode("/configuration/appSettings");
      if (appSettings == null)
        throw new Exception("Vo vzore konfigurácie chýba appSettings.");

      XmlElement el = appSettings.SelectSingleNode("add[@key='" + a_sKluc + "']") as XmlElement;
      if (el == null)
      {
        el = a_d.CreateElement("add");
        el.SetAttribute("key", a_sKluc);
        appSettings.AppendChild(el);
      }
      el.SetAttribute("value", a_sHodnota ?? "");
    }

    /// <summary>
    /// Zašifruje heslo knižnicou dFeFaktura. Keď sa nepodarí, vráti null a heslo
    /// ostane v .config čitateľné.
    /// </summary>
    private static string m_Zasifruj(string a_sHeslo)
    {
      // Returns null for empty input, for an empty result and for any exception. The caller then
      // writes the password as plain text.
      if (string.IsNullOrEmpty(a_sHeslo)) return null;
      try
      {
        string sZas = new CALLAZA_GlobalCrypting("", "").CALLAZA_m_EncryptDataG("G", a_sHeslo);
        return string.IsNullOrEmpty(sZas) ? null : sZas;
      }
      catch { return null; }
    }

    private void m_Zaregistruj()
    {
      // Runs the exe's installers in install mode. /user and /password are passed only for a named
      // account, so an empty p_Konto leaves the installer's default.
      string sExe = Path.Combine(_par.m_Cielovy(), "dFeFakturaSvc.exe");
      _log.m_Riadok("  registrujem službu " + _par.m_MenoSluzby());

      List<string> a = new List<string>();
      if (_par.p_Konto.Length > 0)
      {
        a.Add("/user=" + _par.p_Konto);
        a.Add("/password=" + _par.p_KontoHeslo);
      }
      a.Add("/companydb=" + _par.p_CompanyDb);
      a.Add("/rola=" + InstalaciaSluzby.m_Rola(_par.p_Rola));
      a.Add("/cesta=" + sExe);
      a.Add(sExe);
      ManagedInstallerClass.InstallHelper(a.ToArray());

      // After installation, the service must open by name and its ImagePath must point at this
      // exe. Otherwise an exception aborts m_Vykonaj.
      if (m_Sluzba() == null)
        throw new Exception("Služba " + _par.m_MenoSluzby() + " sa po inštalácii nenašla. Skontroluj CompanyDb v .config.");

      m_OverCestu(sExe);
    }

    /// <summary>Adresár .exe služby podľa ImagePath v registri; prázdny, keď sa nedá zistiť.</summary>
    private string m_AdresarZRegistra()
    {
      // Reads the service's ImagePath, trims spaces and surrounding quotes, and returns the
      // directory. Example: a quoted D:\Inst\dFeFakturaSvc.exe gives D:\Inst. A missing key, an
      // empty value or any error returns an empty string, which callers treat as unknown.
      try
      {
        string sReg = "SYSTEM\\CurrentControlSet\\Services\\" + _par.m_MenoSluzby();
        using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(sReg))
        {
          if (reg == null) return "";
          string sObraz = ((reg.GetValue("ImagePath") as string) ?? "").Trim().Trim('"');
          if (sObraz.Length == 0) return "";
          return Path.GetDirectoryName(sObraz) ?? "";
        }
      }
      catch { return ""; }
    }

    /// <summary>Overí, že služba je v registri zaregistrovaná na práve skopírovaný .exe.</summary>
    private void m_OverCestu(string a_sExe)
    {
      // A missing key returns without error. Otherwise ImagePath and the expected exe are compared
      // case-insensitively after trimming spaces and quotes, and any difference throws.
      string sReg = "SYSTEM\\CurrentControlSet\\Services\\" + _par.m_MenoSluzby();
      string sObraz;
      using (var reg = Registry.LocalMachine.OpenSubKey(sReg))
      {
        if (reg == null) return;
        sObraz = (reg.GetValue("ImagePath") as string) ?? "";
      }
      string sChceme = a_sExe.Trim().Trim('"');
      if (sObraz.Trim().Trim('"').Equals(sChceme, StringComparison.OrdinalIgnoreCase)) return;

      // Služba sa podľa registra spúšťa inde, než kam sa práve skopírovala.
      throw new Exception(
        "Služba " + _par.m_MenoSluzby() + " sa zaregistrovala na cudziu binárku:" + Environment.NewLine +
        "    je: " + sObraz + Environment.NewLine +
        "    má: " + sChceme + Environment.NewLine +
        "Takto by čítala cudziu konfiguráciu a písala do cudzieho logu. Inštalácia sa zastavuje.");
    }

    private void m_Obnova()
    {
      // Sets three restarts, each after 60 s, with a one-day reset. A failure only logs a manual
      // hint and does not stop the install.
      if (m_ScFailure("86400", c_sObnovaAkcie))
      {
        _log.m_Riadok("  obnova: 3x reštart po minúte");
        return;
      }

      _log.m_Riadok("! obnovu sa nepodarilo nastaviť. Doplň ju ručne: Services -> vlastnosti -> Recovery.");
    }

    /// <summary>
    /// Na čas výmeny vypne obnovu služby; true, keď bola nastavená a vypla sa.
    /// </summary>
    private bool m_ObnovuVypni()
    {
      // Recovery counts as set when the service key holds a binary FailureActions value. Without
      // one there is nothing to switch off, and returning false keeps callers from switching it on
      // later.
      if (!m_JeObnova())
      {
        _log.m_Riadok("  obnova služby nastavená nie je - nevypína sa a ani sa nebude zapínať.");
        return false;
      }

      // reset= 0 with an empty actions list clears the actions. A failure here also returns false,
      // so nothing is switched on later.
      if (!m_ScFailure("0", "\"\""))
      {
        _log.m_Riadok("! obnovu sa nepodarilo vypnúť - keby službu Windows " +
          "uprostred výmeny naštartoval späť, súbory sa zamknú.");
        return false;
      }

      _log.m_Riadok("  obnova služby na čas výmeny vypnutá");
      return true;
    }

    private bool m_JeObnova()
    {
      try
      {
        string sReg = "SYSTEM\\CurrentControlSet\\Services\\" + _par.m_MenoSluzby();
        using (RegistryKey kluc = Registry.LocalMachine.OpenSubKey(sReg))
        {
          if (kluc == null) return false;
          object val = kluc.GetValue("FailureActions");
          return val is byte[];
        }
      }
      catch { return false; }
    }

    private void m_ObnovuZapni()
    {
      // Writes the same fixed actions as m_Obnova, not a copy of whatever the registry held before
      // switching off.
      if (m_ScFailure("86400", c_sObnovaAkcie))
      {
        _log.m_Riadok("  obnova služby vrátená do pôvodného stavu (pri páde: 3x reštart po minúte)");
        return;
      }

      _log.m_Chyba(
        "OBNOVU SLUŽBY SA NEPODARILO VRÁTIŤ. Služba je bez automatického reštartu. " +
        "Nastav ju ručne: Services -> " + _par.m_MenoSluzby() + " -> vlastnosti -> Recovery -> 3x Restart the Service.");
    }

    private bool m_ScFailure(string a_sReset, string a_sAkcie)
    {
      try
      {
        var psi = new ProcessStartInfo();
        psi.FileName = "sc.exe";
        // Quotes are removed from the service name so it stays a single quoted argument. Example:
        // failure "name" reset= 86400 actions= restart/60000/restart/60000/restart/60000.
        psi.Arguments = "failure \"" + _par.m_MenoSluzby().Replace("\"", "") + "\" reset= " + a_sReset + " actions= " + a_sAkcie;
        psi.UseShellExecute = false;
        psi.CreateNoWindow = true;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;

        using (var p = Process.Start(psi))
        {
          // Čítať pred čakaním na koniec - inak by sc zaplnil bufer a zostal visieť.
          string sVystup = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
          // Success requires sc.exe to exit within 15 s with code 0. Otherwise the collected
          // output is logged and false is returned; a failure to start sc.exe is logged the same
          // way.
          p.WaitForExit(15000);
          if (p.HasExited && p.ExitCode == 0) return true;
          _log.m_Riadok("  sc failure: " + sVystup.Trim());
          return false;
        }
      }
      catch (Exception e) { _log.m_Riadok("  sc failure: " + e.Message); return false; }
    }

    /// <summary>
    /// Dá kontu služby právo Modify na adresár inštancie.
    /// </summary>
    private void m_Konto()
    {
      // Pri LocalSystem sa práva nemenia.
      if (_par.p_Konto.Length == 0) return;

      try
      {
        // Adds an Allow Modify rule for the account on the target, inherited by subfolders and
        // files; existing rules stay. Errors are logged and the install continues.
        string sAdr = _par.m_Cielovy();
        DirectorySecurity ds = Directory.GetAccessControl(sAdr);
        InheritanceFlags inh = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
        ds.AddAccessRule(new FileSystemAccessRule(_par.p_Konto, FileSystemRights.Modify,
                          inh, PropagationFlags.None, AccessControlType.Allow));
        Directory.SetAccessControl(sAdr, ds);
        _log.m_Riadok("  konto " + _par.p_Konto + " má práva na " + sAdr);
      }
      catch (Exception e) { _log.m_Chyba("Práva na adresár sa nepodarilo nastaviť", e); }
    }

    private bool m_Spusti()
    {
      // With p_Nespustat set, nothing is started and true is returned, so m_Vykonaj and
      // m_VymenSubory report success.
      if (_par.p_Nespustat)
      {
        _log.m_Riadok("  nainštalované, nespustené (/nespustat)");
        return true;
      }

      ServiceController sc = m_Sluzba();
      if (sc == null)
      {
        _log.m_Chyba("Služba " + _par.m_MenoSluzby() + " sa nenašla - nie je čo spustiť.");
        return false;
      }

      using (sc)
      {
        _log.m_Riadok("  spúšťam");
        try
        {
          sc.Start();
          // Waits up to two minutes for Running. A timeout or start error is logged with the LOG
          // path and returns false.
          sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
          _log.m_Riadok("  stav: " + sc.Status);
          return true;
        }
        catch (Exception e)
        {
          _log.m_Chyba("Služba sa nespustila - pozri jej log v " + Path.Combine(_par.m_Cielovy(), "LOG"), e);
          return false;
        }
      }
    }
  }
}
