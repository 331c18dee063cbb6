using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace CALLAZA.EFAKTURY.InstalSluzby
{
	/// <summary>
	/// Jeden prechod cez celý proces inštalácie služby. Každý krok loguje, čo robí.
	/// </summary>
	public class Instalator
	{
		readonly Parametre _par;
		readonly LogInstalacie _log;

		static readonly string[] i_asPovinne = {
			"dFeFakturaSvc.exe",
			"dFeFaktura.dll",
			"Newtonsoft.Json.dll",
			@"Efm\EfmDataSource.xml",
		};

		static readonly string[] i_asVolitelne = {
			"QRCoder.dll",
			"SharpCompress.dll",
			"KurierApiDllvDotNet4.dll",
			"KurierApiDllvDotNet4H.dll",
		};

		static readonly string[] i_asPriecinky = {
			"Templates",
		};

		/// <summary>Dôvod, prečo sa skúška SQL nerobí pod kontom služby (nastavuje m_OverKonto). null, ak sa pod ním prihlásiť dá.</summary>
		string _sKontoPreco;

		/// <summary>Adresár zálohy súborov pri inštalácii/upgrade - pri neúspechu sa z neho vráti.</summary>
		const string c_sPrev = "PREV";

		/// <summary>Koľkokrát sa skúsi prepísať súbor, čo niekto drží - služba pri vypínaní občas ešte beží.</summary>
		const int c_iPokusov = 5;

		/// <summary>Čakanie medzi pokusmi o prepísanie súboru [ms].</summary>
		const int c_iCakanieMs = 1000;


		public Instalator( Parametre a_par, LogInstalacie a_log )
		{
			if( a_par == null ) throw new ArgumentNullException( "a_par" );
			if( a_log == null ) throw new ArgumentNullException( "a_log" );

			_par = a_par;
			_log = a_log;
		}


		/// <summary>true, ak sa inštalácia ZASTAVILA na predpokladoch a nič sa nenainštalovalo.</summary>
		public bool p_ZastaveneNaPredpokladoch { get; private set; }


		/// <summary>
		/// Celý proces. true = hotovo.
		/// </summary>
		public bool m_Vykonaj()
		{
			try
			{
				if( _par.p_Upgrade )
					return m_VykonajUpgrade();

				// predpoklady zbierame celé - nech užívateľ vidí všetko, nechodí do pokusov po jednom
				if( !m_Predpoklady() )
					return false;

				bool bKonto = m_OverKonto();
				bool bAdresare = m_Adresare();
				bool bSql = m_OverSql();

				// Verification-only mode returns after all checks, including the folder check,
				// which m_Adresare runs with its write flag off in this mode.
				if( _par.p_LenOver )
				{
					_log.m_Riadok( "" );
					_log.m_Riadok( "=== LEN OVERENIE - nič sa nezmenilo ===" );
					return true;
				}

				// predpoklady nesedia a nie je /vynut -> nič sa neinštaluje
				if( ( !bAdresare || !bSql || !bKonto ) && !_par.p_Vynut )
				{
					p_ZastaveneNaPredpokladoch = true;
					_log.m_Riadok( "" );
					_log.m_Riadok( "=== ZASTAVENÉ - NIČ SA NEINŠTALOVALO ===" );

					if( !bKonto )
						_log.m_Riadok( "  Konto služby " + _par.p_Konto + " sa neprihlásilo." );

					if( !bSql )
						_log.m_Riadok( "  SQL prihlásenie nefunguje." );

					if( !bAdresare )
						_log.m_Riadok( "  Niektorý adresár nie je dostupný." );

					_log.m_Riadok( "  Oprav to, alebo spusti s /vynut, ak vieš, že to je v poriadku." );
					return false;
				}

				if( !bAdresare || !bSql || !bKonto )
				{
					_log.m_Riadok( "" );
					_log.m_Riadok( "! /vynut - predpoklady nesedia, inštaluje sa aj tak." );
				}


				// 2) zastavenie
				m_Zastav();

				// 3) kopírovanie
				m_Skopiruj( _par.m_Cielovy() );

				// 4) odinštalovanie starej inštancie
				m_Odinstaluj();

				// 5) KurierApi
				string sKurier = m_KurierApi();

				// 6) konfigurácia
				m_Konfiguracia( sKurier );

				// 7) registrácia
				m_Zaregistruj();

				// 8) obnova po páde, 9) právo konta
				m_Obnova();
				// Recovery and folder rights need the registered service and the final target
				// folder; their failures are only logged and do not stop the install.
				m_Konto();

				// 10) spustenie
				if( !m_Spusti() )
				{
					_log.m_Riadok( "" );
					_log.m_Riadok( "=== NEDOKONČENÉ: " + _par.m_MenoSluzby() + " je nainštalovaná, ALE NEBEŽÍ ===" );
					_log.m_Riadok( "  Skontroluj v tomto poradí:" );
					_log.m_Riadok( "    1. konto služby a jeho heslo (Services -> vlastnosti -> Log On)" );
					_log.m_Riadok( "    2. má konto právo 'Log on as a service'?" );
					_log.m_Riadok( "    3. log služby v " + Path.Combine( _par.m_Cielovy(), "LOG" ) );
					_log.m_Riadok( "    4. Prehliadač udalostí -> Aplikácia" );
					_log.m_Riadok( "  Súbory aj konfigurácia sú na mieste - po oprave stačí službu spustiť." );
					return false;
				}

				_log.m_Riadok( "" );
				_log.m_Riadok( "=== HOTOVO: " + _par.m_MenoSluzby() + " ===" );
				return true;
			}
			catch( Exception ex )
			{
				_log.m_Chyba( "Inštalácia sa nedokončila", ex );
				return false;
			}
		}


		/// <summary>
		/// Nahradenie súborov existujúcej inštancie. Služba sa zastaví a, ak bežala, znova spustí. Bez registrácie.
		/// </summary>
		bool m_VykonajUpgrade()
		{
			_log.m_Riadok( "" );
			_log.m_Riadok( "--- UPGRADE " + _par.m_MenoSluzby() + " ---" );

			// Upgrade requires an existing service; it never registers one, so a wrong /firma or
			// /rola shows up here as a missing service.
			ServiceController sluzba = m_Sluzba();
			if( sluzba == null )
			{
				_log.m_Chyba( "Služba " + _par.m_MenoSluzby() + " na tomto stroji nie je - nie je čo upgradovať." );
				_log.m_Riadok( "       Keď ju chceš nainštalovať, spusti to BEZ /upgrade." );
				_log.m_Riadok( "       Keď čakáš, že tam je, skontroluj /firma a /rola - meno služby sa skladá z nich." );
				return false;
			}
			sluzba.Dispose();

			// KDE je tá služba naozaj nainštalovaná - adresár podľa /zaklad sa od toho môže líšiť.
			string sImagePath = m_AdresarZRegistra();
			string sCiel;
			// An empty result means the registry could not be read; falling back to /zaklad may
			// copy into a folder the service does not actually run from.
			if( sImagePath.Length == 0 )
			{
				// ImagePath sa nepodarilo prečítať - berie sa adresár podľa /zaklad
				sCiel = _par.m_Cielovy();
				_log.m_Riadok( "! ImagePath služby sa nepodarilo prečítať - berie sa adresár podľa /zaklad." );
			}
			else
			{
				sCiel = sImagePath;
				if( !string.Equals( sCiel, _par.m_Cielovy(), StringComparison.OrdinalIgnoreCase ) )
				{
					_log.m_Riadok( "  POZOR: inštancia nie je tam, kde hovorí /zaklad - kopíruje sa tam, kde naozaj je." );
					_log.m_Riadok( "         podľa /zaklad:  " + _par.m_Cielovy() );
				}
			}

			if( !Directory.Exists( sCiel ) )
			{
				_log.m_Chyba( "Adresár inštancie neexistuje: " + sCiel );
				return false;
			}

			_log.m_Riadok( "  zdroj  " + _par.p_Zdroj );
			_log.m_Riadok( "  cieľ   " + sCiel );

			// Pred zastavením sa overí, že je z čoho kopírovať - inak by služba zostala zastavená bez novej binárky.
			string sExeZdroj = Path.Combine( _par.p_Zdroj, "dFeFakturaSvc.exe" );
			if( !Directory.Exists( _par.p_Zdroj ) )
			{
				_log.m_Chyba( "Zdrojový adresár neexistuje: " + _par.p_Zdroj );
				_log.m_Riadok( "       Služba sa ani nezastavovala." );
				return false;
			}
			if( !File.Exists( sExeZdroj ) )
			{
				_log.m_Chyba( "V zdroji nie je dFeFakturaSvc.exe: " + sExeZdroj );
				_log.m_Riadok( "       Služba sa ani nezastavovala - nie je čím ju vymeniť." );
				return false;
			}

			if( _par.p_LenOver )
			{
				_log.m_Riadok( "" );
				_log.m_Riadok( "=== LEN OVERENIE - nič sa nezmenilo ===" );
				return true;
			}

			// Whether the service was running is remembered so only a previously running service
			// is restarted, both on success and after rollback.
			bool bBezi = m_Zastav();

			try
			{
				m_Skopiruj( sCiel );
			}
			catch( Exception ex )
			{
				_log.m_Chyba( "Súbory sa vymeniť nepodarili", ex );

				// Bežala a je zastavená -> spustí sa späť; m_Skopiruj pri zlyhaní vráti pôvodné súbory z PREV.
				if( bBezi )
				{
					_log.m_Riadok( "  služba bežala - spúšťam ju späť na pôvodných súboroch" );
					m_Spusti();
				}
				return false;
			}

			if( !bBezi )
			{
				_log.m_Riadok( "" );
				_log.m_Riadok( "=== HOTOVO: súbory vymenené. Služba " + _par.m_MenoSluzby() + " NEBEŽALA, takže sa nespúšťa. ===" );
				return true;
			}

			if( !m_Spusti() )
			{
				_log.m_Riadok( "" );
				_log.m_Riadok( "=== NEDOKONČENÉ: súbory sú vymenené, ale služba sa nespustila ===" );
				_log.m_Riadok( "  Pôvodné súbory sú v " + Path.Combine( sCiel, c_sPrev ) + "." );
				_log.m_Riadok( "  Pozri log služby v " + Path.Combine( sCiel, "LOG" ) + "." );
				return false;
			}

			_log.m_Riadok( "" );
			_log.m_Riadok( "=== HOTOVO: " + _par.m_MenoSluzby() + " upgradnutá a beží ===" );
			return true;
		}


		/// <summary>
		/// Predpoklady. Zbiera všetko, čo nesedí - nech užívateľ vidí celý obraz naraz.
		/// false = chýba niečo, bez čoho sa inštalovať nedá.
		/// </summary>
		bool m_Predpoklady()
		{
			bool bOk = true;

			string sExe = Path.Combine( _par.p_Zdroj, "dFeFakturaSvc.exe" );
			string sConfig = sExe + ".config";

			if( !Directory.Exists( _par.p_Zdroj ) )
			{
				_log.m_Chyba( "Zdrojový adresár neexistuje: " + _par.p_Zdroj );
				// Without the source folder the remaining checks are meaningless, so this is the
				// only early return.
				return false; // bez toho niet čo registrovať
			}

			if( !File.Exists( sExe ) )
			{
				_log.m_Chyba( "V zdroji chýba dFeFakturaSvc.exe: " + sExe );
				bOk = false;
			}

			if( !File.Exists( sConfig ) )
			{
				_log.m_Chyba( "V zdroji chýba vzor konfigurácie: " + sConfig );
				bOk = false;
			}

			// Bez dFeFaktura.dll sa heslo nedá zašifrovať - skončí v konfigurácii čitateľné.
			// Nie je to však dôvod inštaláciu odmietnuť.
			if( !File.Exists( Path.Combine( _par.p_Zdroj, "dFeFaktura.dll" ) ) )
				_log.m_Riadok( "! v zdroji nie je dFeFaktura.dll - heslo sa nebude dať zašifrovať" );

			// existujúca služba sa preinštaluje
			ServiceController existujuca = m_Sluzba();
			if( existujuca != null )
			{
				_log.m_Riadok( "  služba " + _par.m_MenoSluzby() + " už existuje, stav " + existujuca.Status + " - preinštaluje sa" );
				existujuca.Dispose();
			}

			return bOk;
		}


		/// <summary>
		/// Skúška prihlásenia konta služby. false = prihlásenie sa nepodarilo.
		/// Bez konta (LocalSystem) alebo bez hesla sa neskúša a vracia sa true.
		/// </summary>
		bool m_OverKonto()
		{
			_log.m_Riadok( "" );
			_log.m_Riadok( "--- konto služby ---" );

			_sKontoPreco = null;

			// An empty account means LocalSystem, which cannot be logged on interactively; this
			// counts as a pass, and _sKontoPreco tells m_OverSql to test under the current user
			// instead.
			if( _par.p_Konto.Length == 0 )
			{
				_sKontoPreco = "LocalSystem sa prihlásiť nedá";
				_log.m_Riadok( "  LocalSystem - prihlásenie sa neskúša." );
				return true;
			}

			if( _par.p_KontoHeslo.Length == 0 )
			{
				_sKontoPreco = "nezadal si heslo";
				_log.m_Riadok( "! " + _par.p_Konto + " - heslo nebolo zadané, prihlásenie sa skúsiť nedá." );
				return true;
			}

			// konto + heslo sa skúsi prihlásiť
			bool bVosiel = false;
			try
			{
				using( PravaAdresarov.Vstup vstup = PravaAdresarov.Vstup.m_Otvor( _par.p_Konto, _par.p_KontoHeslo ) )
				{
					bVosiel = vstup.p_Vosiel;
				}
			}
			catch( Exception ex )
			{
				_log.m_Riadok( "! skúška prihlásenia zlyhala: " + ex.Message );
			}

			if( bVosiel )
			{
				_log.m_Riadok( "  " + _par.p_Konto + "   PRIHLÁSENÉ" );
				return true;
			}

			_sKontoPreco = "prihlásiť sa pod ním nepodarilo - konto neexistuje alebo nesedí heslo";
			_log.m_Riadok( "! " + _par.p_Konto + "   NEPRIHLÁSILO SA" );
			_log.m_Riadok( "  Konto buď neexistuje, alebo nesedí heslo. Pod takýmto kontom služba nenabehne." );
			_log.m_Riadok( "  Skontroluj meno aj s doménou, heslo, a či konto nemá 'Deny log on' alebo vypršané heslo." );
			return false;
		}


		/// <summary>
		/// Skúška prihlásenia do SQL tak, ako sa bude prihlasovať služba - firemná aj spoločná databáza.
		/// false = niektorá databáza sa nepripojila.
		/// </summary>
		bool m_OverSql()
		{
			_log.m_Riadok( "" );
			_log.m_Riadok( "--- SQL prihlásenie ---" );

			// HANA: vždy cez SQL používateľa, firemná aj spoločná databáza
			if( _par.p_Hana )
			{
				if( _par.p_Server.Length == 0 || _par.p_SqlUser.Length == 0 )
				{
					_log.m_Riadok( "! HANA - chýba server alebo používateľ, skúšať sa nedá." );
					return true;
				}

				_log.m_Riadok( "  režim: HANA, konto " + _par.p_SqlUser + ( _par.p_SqlHeslo.Length == 0 ? "  (bez hesla)" : "" ) );
				bool bFirma = m_SkusDb( _par.p_CompanyDb, "firemná", false );
				bool bSpol = m_SkusDb( _par.p_CommonDb, "spoločná", false );
				return bFirma && bSpol;
			}

			if( _par.p_Server.Length == 0 )
			{
				_log.m_Riadok( "! server nie je zadaný - skúšať sa nedá." );
				return true;
			}

			// SQL konto -> konto služby nerozhoduje, pripojenie ide pod SQL používateľom
			if( _par.p_SqlUser.Length != 0 )
			{
				_log.m_Riadok( "  režim: SQL konto " + _par.p_SqlUser + ( _par.p_SqlHeslo.Length == 0 ? "  (bez hesla)" : "" ) );
				bool bFirma = m_SkusDb( _par.p_CompanyDb, "firemná", false );
				bool bSpol = m_SkusDb( _par.p_CommonDb, "spoločná", false );
				return bFirma && bSpol;
			}

			// Windows prihlásenie - skúša sa pod kontom služby, ak sa pod ním dá prihlásiť,
			// inak pod aktuálnym používateľom.
			string sKontoPreco = _sKontoPreco;
			PravaAdresarov.Vstup vstup = null;
			WindowsImpersonationContext map = null;
			try
			{
				// Only when m_OverKonto found no reason to skip is the SQL test impersonated under
				// the service account; logon is retried here because the earlier handle was
				// already disposed.
				if( sKontoPreco == null )
				{
					vstup = PravaAdresarov.Vstup.m_Otvor( _par.p_Konto, _par.p_KontoHeslo );
					if( vstup.p_Vosiel )
						map = vstup.m_Vojdi();
					else
						sKontoPreco = "prihlásiť sa pod ním nepodarilo - konto neexistuje alebo nesedí heslo";
				}

				_log.m_Riadok( "  režim: prihlásenie Windows, skúša sa pod "
					+ ( sKontoPreco == null
						? _par.p_Konto
						: Environment.UserDomainName + @"\" + Environment.UserName + "  (NIE pod kontom služby " + ( _par.p_Konto.Length == 0 ? "LocalSystem" : _par.p_Konto ) + " - " + sKontoPreco + ")" ) );

				// firemná aj spoločná
				bool bFirma = m_SkusDb( _par.p_CompanyDb, "firemná", true );
				bool bSpol = m_SkusDb( _par.p_CommonDb, "spoločná", true );
				return bFirma && bSpol;
			}
			catch( Exception ex )
			{
				_log.m_Riadok( "! skúška SQL prihlásenia zlyhala: " + ex.Message );
				return false;
			}
			finally
			{
				// Impersonation is undone before the logon handle is disposed, on every path
				// including exceptions.
				if( map != null )
					map.Undo();
				if( vstup != null )
					vstup.Dispose();
			}
		}


		/// <summary>
		/// Skutočné spojenie s databázou a zistenie, pod kým sa prihlásilo.
		/// </summary>
		bool m_SkusDb( string a_sDb, string a_sPopis, bool a_bWin )
		{
			if( String.IsNullOrEmpty( a_sDb ) )
			{
				_log.m_Riadok( "! " + a_sPopis + " databáza nie je zadaná." );
				return false;
			}

			bool bHana = _par.p_Hana;
			// HANA sa prihlasuje vždy SQL používateľom; pri Windows prihlásení MSSQL ide prázdne UID.
			bool bWin = a_bWin && !bHana;

			string sRetazec = bHana
				? DbTovaren.m_RetazecHana( _par.p_Server, a_sDb, _par.p_SqlUser, _par.p_SqlHeslo )
				: DbTovaren.m_RetazecMsSql( _par.p_Server, a_sDb, bWin ? "" : _par.p_SqlUser, _par.p_SqlHeslo );

			try
			{
				using( var pripojit = DbTovaren.m_Spojenie( bHana ? DbPlatform.Hana : DbPlatform.MsSql, sRetazec ) )
				{
					pripojit.Open();

					// pod kým sa prihlásilo
					string sUcet;
					using( IDbCommand prikaz = pripojit.CreateCommand() )
					{
						prikaz.CommandText = bHana ? "SELECT CURRENT_USER FROM DUMMY" : "SELECT SUSER_SNAME()";
						// A 10 s timeout keeps the identity query from hanging on a slow server
						// after the connection opened.
						prikaz.CommandTimeout = 10;
						object oUcet = prikaz.ExecuteScalar();
						sUcet = ( oUcet == null || oUcet == DBNull.Value ) ? "" : Convert.ToString( oUcet );
					}

					_log.m_Riadok( "  " + a_sPopis + " " + a_sDb + "   PRIPOJENÉ ako " + sUcet );
					return true;
				}
			}
			catch( Exception ex )
			{
				_log.m_Riadok( "! " + a_sPopis + " " + a_sDb + "   NEPRIPOJILO SA: " + ex.Message );
				return false;
			}
		}


		/// <summary>DATA/LOG/XML/log sú práca služby, jej konto musí do nich vedieť zapisovať.</summary>
		bool m_Adresare()
		{
			List<string> asAdres = new List<string>();
			asAdres.Add( Path.Combine( _par.m_Cielovy(), "DATA" ) );
			asAdres.Add( Path.Combine( _par.m_Cielovy(), "LOG" ) );

			// adresáre s XML a logmi z nastavení firmy
			foreach( string sAdres in _par.p_Adresare )
				asAdres.Add( sAdres );

			bool bChyba = false;

			_log.m_Riadok( "" );
			_log.m_Riadok( "--- adresáre ---" );

			if( _par.p_Adresare.Count == 0 )
				_log.m_Riadok( "  žiadne adresáre s XML a logmi neprišli - overujú sa LEN DATA a LOG služby. Po vyplnení nastavení firmy spusti Over znova." );

			// The last argument lets PravaAdresarov change folder rights; it is off in
			// verification-only mode so nothing on disk is modified.
			foreach( NalezAdresara nalez in PravaAdresarov.m_Over( asAdres, _par.p_Konto, _par.p_KontoHeslo, !_par.p_LenOver ) )
			{
				_log.m_Riadok( nalez.ToString() );
				if( !nalez.p_Dobre )
					bChyba = true;
			}


			if( bChyba )
				_log.m_Riadok( "! niektorý adresár nie je dostupný" );

			return !bChyba;
		}


		ServiceController m_Sluzba()
		{
			try
			{
				// neexistujúca služba -> null
				ServiceController s = new ServiceController( _par.m_MenoSluzby() );
				// Reading Status is what throws for a service that does not exist; KeepAlive only
				// keeps the read from being dropped. Any failure, including access denied, is
				// treated as "no such service" and returns null.
				GC.KeepAlive( s.Status ); // Status vyhodí výnimku, ak služba neexistuje
				return s;
			}
			catch
			{
				return null;
			}
		}


		bool m_JeSluzba()
		{
			ServiceController s = m_Sluzba();
			if( s == null )
				return false;

			s.Dispose();
			return true;
		}


		/// <summary>Zastavenie služby pred kopírovaním.
		/// true = bežala a zastavovala sa; false = neexistuje alebo nebežala.</summary>
		bool m_Zastav()
		{
			ServiceController s = m_Sluzba();
			if( s == null )
				return false;

			using( s )
			{
				if( s.Status == ServiceControllerStatus.Stopped )
				{
					_log.m_Riadok( "  " + _par.m_MenoSluzby() + " nebeží" );
					return false;
				}

				_log.m_Riadok( "  zastavujem " + _par.m_MenoSluzby() );
				try
				{
					// A stop failure or timeout is only logged; true is still returned because the
					// service was running, and the retrying copy copes with files still held.
					s.Stop();
					s.WaitForStatus( ServiceControllerStatus.Stopped, TimeSpan.FromMinutes( 1 ) );
				}
				catch( Exception ex )
				{
					_log.m_Chyba( "Zastavenie sa nepodarilo", ex );
				}

				return true;
			}
		}


		/// <summary>
		/// Odinštalovanie starej inštancie cez InstallUtil /u. Chyba sa zaloguje, ale inštalácia pokračuje.
		/// </summary>
		void m_Odinstaluj()
		{
			string sStary = Path.Combine( _par.m_Cielovy(), "dFeFakturaSvc.exe" );

			if( !m_JeSluzba() && !File.Exists( sStary ) )
				return;

			_log.m_Riadok( "  odinštalovávam starú inštanciu" );

			List<string> asArgs = new List<string>();
			asArgs.Add( "/cesta=" + sStary );
			asArgs.Add( "/companydb=" + _par.p_CompanyDb );
			asArgs.Add( "/rola=" + InstalaciaSluzby.m_Rola( _par.p_Rola ) );
			asArgs.Add( "/u" );
			asArgs.Add( sStary );

			try
			{
				ManagedInstallerClass.InstallHelper( asArgs.ToArray() );
			}
			catch( Exception ex )
			{
				_log.m_Chyba( "Odinštalovanie", ex );
			}
		}


		/// <summary>
		/// Všetky relatívne cesty kopírovaných súborov - povinné aj voliteľné. Používa ich zálohovanie do PREV aj návrat z neho.
		/// </summary>
		static IEnumerable<string> m_Subory()
		{
			foreach( string sRelat in i_asPovinne )
				yield return sRelat;

			foreach( string sRelat in i_asVolitelne )
				yield return sRelat;
		}


		/// <summary>
		/// Kopírovanie súborov zo zdroja do cieľa. Pri zlyhaní sa vrátia pôvodné súbory z PREV.
		/// </summary>
		void m_Skopiruj( string a_sCiel )
		{
			string sCiel = a_sCiel;

			_log.m_Riadok( "  kopírujem do " + sCiel );
			Directory.CreateDirectory( sCiel );

			// Doterajšie súbory sa odložia do PREV a vrátia sa z nich, keď kopírovanie zlyhá uprostred.
			bool bZalozene = m_OdlozDoPrev( sCiel );
			List<string> asNechybaju = new List<string>();

			try
			{
				foreach( string sRelat in i_asPovinne )
				{
					if( !m_KopirujJeden( sRelat, sCiel ) )
						asNechybaju.Add( sRelat );
				}

				// voliteľné - ak v zdroji nie sú, ostane to, čo je
				foreach( string sRelat in i_asVolitelne )
					m_KopirujJeden( sRelat, sCiel );

				foreach( string sPriecinok in i_asPriecinky )
					m_KopirujPriecinok( sPriecinok, sCiel );


				// Missing mandatory files are reported only after optional files and Templates
				// were copied, so the rollback below must also undo those; Templates is not in
				// m_Subory and is never rolled back.
				if( asNechybaju.Count > 0 )
					throw new Exception( "V zdrojovom adresári chýba: " + String.Join( ", ", asNechybaju.ToArray() )
						+ Environment.NewLine + "Zdroj: " + _par.p_Zdroj );
			}
			catch
			{
				// Rollback runs only when PREV actually holds something; the original exception is
				// rethrown so the caller still sees the failure.
				if( bZalozene )
					m_VratZPrev( sCiel );

				throw;
			}

			if( !File.Exists( Path.Combine( sCiel, "KurierApiDllvDotNet4.dll" ) ) && !File.Exists( Path.Combine( sCiel, "KurierApiDllvDotNet4H.dll" ) ) )
			{
				_log.m_Riadok( "! KurierApi nie je ani v zdroji, ani v cieli - prvé odoslanie spadne. Doplň ju ručne." );
			}

			foreach( string sPod in new string[] { "DATA", "LOG" } )
				Directory.CreateDirectory( Path.Combine( sCiel, sPod ) );
		}


		/// <summary>
		/// Odloží doterajšie súbory cieľa do PREV. true = niečo sa odložilo.
		/// </summary>
		bool m_OdlozDoPrev( string a_sCiel )
		{
			string sPrev = Path.Combine( a_sCiel, c_sPrev );
			bool bZalozene = false;

			try
			{
				// An old PREV is removed first so it only ever holds the files of the immediately
				// preceding version. If that delete or a copy fails, PREV is reported as unusable
				// (false), even if part of it was written.
				if( Directory.Exists( sPrev ) )
					Directory.Delete( sPrev, true );

				// Only files listed in m_Subory are saved; other files in the target are not
				// backed up.
				foreach( string sRelat in m_Subory() )
				{
					string sOd = Path.Combine( a_sCiel, sRelat );
					if( !File.Exists( sOd ) )
						continue;

					string sDo = Path.Combine( sPrev, sRelat );
					Directory.CreateDirectory( Path.GetDirectoryName( sDo ) );
					File.Copy( sOd, sDo, true );
					bZalozene = true;
				}
			}
			catch( Exception ex )
			{
				_log.m_Riadok( "! doterajšie súbory sa nepodarilo odložiť do PREV (" + ex.Message + ")" );
				_log.m_Riadok( "  Pri zlyhaní kopírovania nebude z čoho vrátiť." );
				return false;
			}

			if( bZalozene )
				_log.m_Riadok( "  doterajšie súbory odložené do " + sPrev );

			return bZalozene;
		}


		/// <summary>
		/// Vráti pôvodné súbory z PREV. Záchranná sieť - ak inštalácia zlyhá, cieľ nezostane
		/// v zmesi verzií.
		/// </summary>
		void m_VratZPrev( string a_sCiel )
		{
			string sPrev = Path.Combine( a_sCiel, c_sPrev );

			if( !Directory.Exists( sPrev ) )
				return;

			_log.m_Riadok( "" );
			_log.m_Riadok( "  VRACIAM pôvodné súbory z PREV" );

			foreach( string sRelat in m_Subory() )
			{
				string sOd = Path.Combine( sPrev, sRelat );
				if( !File.Exists( sOd ) )
					continue;

				try
				{
					string sDo = Path.Combine( a_sCiel, sRelat );
					Directory.CreateDirectory( Path.GetDirectoryName( sDo ) );
					// Restore uses retries too, since the just-stopped service may still hold a
					// file. A failure on one file is logged and the loop continues with the rest.
					m_KopirujSPokusmi( sOd, sDo );
				}
				catch( Exception ex )
				{
					_log.m_Chyba( sRelat + " sa vrátiť NEPODARILO - v " + a_sCiel + " je zmes verzií. Skopíruj ho ručne z " + sPrev, ex );
				}
			}
		}


		/// <summary>
		/// Prepísanie jedného súboru s opakovaním - služba môže pri vypínaní súbor ešte chvíľu držať.
		/// </summary>
		void m_KopirujSPokusmi( string a_sZ, string a_sDo )
		{
			for( int i = 1; ; ++i )
			{
				try
				{
					File.Copy( a_sZ, a_sDo, true );
					return;
				}
				catch( Exception ex )
				{
					// c_iPokusov = 5 means up to 5 attempts and 4 waits of c_iCakanieMs, roughly 4
					// s in total; the last failure is rethrown unchanged.
					if( i >= c_iPokusov )
						throw;

					_log.m_Riadok( "  " + Path.GetFileName( a_sDo ) + " sa nedá prepísať (" + ex.Message + ") - pokus " + i + " z " + c_iPokusov + ", čakám " + ( c_iCakanieMs / 1000 ) + " s" );
					Thread.Sleep( c_iCakanieMs );
				}
			}
		}


		/// <summary>true ak skopíroval, false ak v zdroji nie je (volitelné).</summary>
		bool m_KopirujJeden( string a_sRelat, string a_sCiel )
		{
			string sZdroj = Path.Combine( _par.p_Zdroj, a_sRelat );
			if( !File.Exists( sZdroj ) )
				return false;

			string sCiel = Path.Combine( a_sCiel, a_sRelat );
			Directory.CreateDirectory( Path.GetDirectoryName( sCiel ) );
			m_KopirujSPokusmi( sZdroj, sCiel );

			return true;
		}


		void m_KopirujPriecinok( string a_sMeno, string a_sCiel )
		{
			string sZdroj = Path.Combine( _par.p_Zdroj, a_sMeno );
			if( !Directory.Exists( sZdroj ) )
			{
				_log.m_Riadok( "! priečinok " + a_sMeno + " v zdroji nie je - preskočený." );
				return;
			}

			// súbory zo zdroja sa prepíšu; tie, ktoré v zdroji nie sú, v cieli ostanú
			string sCiel = Path.Combine( a_sCiel, a_sMeno );
			Directory.CreateDirectory( sCiel );

			// Only top-level files of the folder are copied; subfolders are ignored, and there are
			// no retries here, so a locked template aborts the copy and triggers rollback.
			foreach( string sSubor in Directory.GetFiles( sZdroj ) )
				File.Copy( sSubor, Path.Combine( sCiel, Path.GetFileName( sSubor ) ), true );
		}


		/// <summary>
		/// KurierApi - buď zadaná cesta, ktorá sa skopíruje do cieľa, alebo DLL s konvenčným menom v cieli.
		/// Prázdne = nenašla sa.
		/// </summary>
		string m_KurierApi()
		{
			string sAdresar = _par.m_Cielovy();

			if( _par.p_KurierApi.Length > 0 )
			{
				if( !File.Exists( _par.p_KurierApi ) )
				{
					_log.m_Riadok( "! zadaná KurierApi neexistuje: " + _par.p_KurierApi );
					return "";
				}

				string sCiel = Path.Combine( sAdresar, Path.GetFileName( _par.p_KurierApi ) );
				// When the given KurierApi path already is the file in the target, copying it onto
				// itself is skipped.
				if( !String.Equals( _par.p_KurierApi, sCiel, StringComparison.OrdinalIgnoreCase ) )
					File.Copy( _par.p_KurierApi, sCiel, true );

				_log.m_Riadok( "  KurierApi: " + sCiel );
				return sCiel;
			}

			// This looks only in the target directory, which at this point already holds whatever
			// m_Skopiruj copied from the source.
			string sKonvencny = Path.Combine( sAdresar, _par.m_MenoKurierApi() );
			if( File.Exists( sKonvencny ) )
			{
				_log.m_Riadok( "  KurierApi: " + sKonvencny );
				return sKonvencny;
			}

			_log.m_Riadok( "! " + _par.m_MenoKurierApi() + " sa v zdroji nenašla. KurierApiDllPath zostane podľa vzoru - pri prvom behu to spadne." );
			return "";
		}


		/// <summary>
		/// Konfigurácia. Vzor v zdroji sa nikdy nemení - každá inštancia dostáva vlastnú kópiu.
		/// </summary>
		void m_Konfiguracia( string a_sKurier )
		{
			string sZdroj = Path.Combine( _par.p_Zdroj, "dFeFakturaSvc.exe.config" );
			string sCiel = Path.Combine( _par.m_Cielovy(), "dFeFakturaSvc.exe.config" );

			_log.m_Riadok( "  zapisujem konfiguráciu" );

			XmlDocument xml = new XmlDocument();
			xml.Load( sZdroj );

			m_Nastav( xml, "CompanyDb", _par.p_CompanyDb );
			m_Nastav( xml, "Rola", InstalaciaSluzby.m_Rola( _par.p_Rola ) );
			m_Nastav( xml, "CommonDb", _par.p_CommonDb );
			m_Nastav( xml, "DbPlatform", _par.p_Platforma );
			m_Nastav( xml, "LogDirectory", Path.Combine( _par.m_Cielovy(), "LOG" ) + Path.DirectorySeparatorChar );
			string sAddOn = _par.m_AddOnPath();
			m_Nastav( xml, "AddOnPath", sAddOn );

			if( sAddOn.Length > 0 )
				_log.m_Riadok( "  knižnice sa budú pri štarte preberať z " + sAddOn );
			else
				_log.m_Riadok( "! AddOnPath je prázdna - služba si knižnice pri štarte preberať NEBUDE a pri upgrade AddOnu treba na ňu myslieť ručne." );

			if( _par.p_Server.Length > 0 )
				m_Nastav( xml, "DataSource", _par.p_Server );

			if( _par.p_RestPort.Length > 0 )
				m_Nastav( xml, "RestPort", _par.p_RestPort );
			else
				_log.m_Riadok( "! /restport nebol zadaný - RestPort zostáva zo vzoru. Pri druhej inštancii na tom istom stroji sa REST nezapne, port už bude obsadený." );

			if( _par.p_LicencnyServer.Length > 0 )
				m_Nastav( xml, "AppServer", _par.p_LicencnyServer );
			else
				_log.m_Riadok( "! /licencny nebol zadaný - AppServer zostáva zo vzoru. Keď je prázdny, služba sa do SAP neprihlási." );

			if( _par.p_Sld.Length > 0 )
				m_Nastav( xml, "SldServer", _par.p_Sld );
			else
				_log.m_Riadok( "! /sld nebol zadaný - SldServer zostáva zo vzoru. Keď je prázdny, prihlásenie do SAP skončí na -4009 Failed to connect SLD." );

			if( _par.p_SapDbTyp.Length > 0 )
				m_Nastav( xml, "SapDbServerType", _par.p_SapDbTyp );
			else
				_log.m_Riadok( "! /sapdbtyp nebol zadaný - SapDbServerType zostáva zo vzoru. Pri HANA to treba opraviť." );

			if( a_sKurier.Length > 0 )
				m_Nastav( xml, "KurierApiDllPath", a_sKurier );

			// A non-empty SQL user switches the config to SQL authentication; otherwise the
			// Windows branch clears UserID and Password so values from the template do not remain.
			if( _par.p_SqlUser.Length > 0 )
			{
				m_Nastav( xml, "IntegratedSecurity", "N" );
				m_Nastav( xml, "UserID", _par.p_SqlUser );

				// heslo sa zapisuje zašifrované, ak sa dá
				string sSifra = m_Zasifruj( _par.p_SqlHeslo );
				// m_Zasifruj also returns null for an empty password, so an empty password is
				// written as unencrypted "N" and produces the readable-password warning.
				if( sSifra != null )
				{
					m_Nastav( xml, "Password", sSifra );
					m_Nastav( xml, "PasswordEncrypted", "Y" );
					_log.m_Riadok( "  heslo zapísané zašifrované" );
				}
				else
				{
					// šifrovanie sa nepodarilo - heslo ide čitateľné, hlási sa to v logu
					m_Nastav( xml, "Password", _par.p_SqlHeslo );
					m_Nastav( xml, "PasswordEncrypted", "N" );
					_log.m_Riadok( "! heslo sa nepodarilo zašifrovať - je v " + sCiel + " ČITATEĽNÉ. Obmedz práva na súbor." );
				}
			}
			else
			{
				// Windows prihlásenie - bez používateľa a hesla
				m_Nastav( xml, "IntegratedSecurity", "Y" );
				m_Nastav( xml, "UserID", "" );
				m_Nastav( xml, "Password", "" );
				m_Nastav( xml, "PasswordEncrypted", "N" );
			}

			xml.Save( sCiel );
		}


		static void m_Nastav( XmlDocument a_d, string a_sKluc, string a_sHodnota )
		{
			XmlNode app = a_d.SelectSingleNode( "/configuration/appSettings" );
			if( app == null )
				throw new Exception( "Vo vzore konfigurácie chýba appSettings." );

			// The key is inserted into the XPath unescaped; keys passed here are fixed literals
			// without apostrophes. A missing key is appended rather than failing, so the template
			// need not contain every setting.
			XmlElement el = app.SelectSingleNode( "add[@key='" + a_sKluc + "']" ) as XmlElement;
			if( el == null )
			{
				el = a_d.CreateElement( "add" );
				el.SetAttribute( "key", a_sKluc );
				app.AppendChild( el );
			}

			// A null value is written as an empty string rather than removing the attribute.
			el.SetAttribute( "value", a_sHodnota ?? "" );
		}


		/// <summary>
		/// Zašifruje heslo cez CALLAZA_GlobalCrypting. null = prázdne heslo alebo šifrovanie zlyhalo.
		/// </summary>
		static string m_Zasifruj( string a_sHeslo )
		{
			if( String.IsNullOrEmpty( a_sHeslo ) )
				return null;

			try
			{
				// Any exception or empty result maps to null so the caller falls back to writing
				// the password unencrypted instead of aborting.
				string sSifra = new global::CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting( "", "" ).CALLAZA_m_EncryptDataG( "G", a_sHeslo );
				return String.IsNullOrEmpty( sSifra ) ? null : sSifra;
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Registrácia služby cez InstallUtil.
		/// </summary>
		void m_Zaregistruj()
		{
			string sExe = Path.Combine( _par.m_Cielovy(), "dFeFakturaSvc.exe" );

			_log.m_Riadok( "  registrujem službu " + _par.m_MenoSluzby() );

			List<string> asArgs = new List<string>();
			if( _par.p_Konto.Length > 0 )
			{
				asArgs.Add( "/user=" + _par.p_Konto );
				asArgs.Add( "/password=" + _par.p_KontoHeslo );
			}
			asArgs.Add( "/companydb=" + _par.p_CompanyDb );
			asArgs.Add( "/rola=" + InstalaciaSluzby.m_Rola( _par.p_Rola ) );
			asArgs.Add( "/cesta=" + sExe );
			asArgs.Add( sExe );

			// Account and password go to InstallUtil as arguments; for LocalSystem they are
			// omitted.
			ManagedInstallerClass.InstallHelper( asArgs.ToArray() );

			// InstallHelper can succeed but register under a different name than m_MenoSluzby
			// expects; the lookup by name catches that before recovery, rights and start are
			// applied to a service that is not there.
			if( m_Sluzba() == null )
				throw new Exception( "Služba " + _par.m_MenoSluzby() + " sa po inštalácii nenašla. Skontroluj CompanyDb v .config." );

			m_OverCestu( sExe );
		}


		/// <summary>
		/// Adresár služby podľa ImagePath v registri. Prázdne, ak sa nedá zistiť.
		/// </summary>
		string m_AdresarZRegistra()
		{
			try
			{
				string sKluc = @"SYSTEM\CurrentControlSet\Services\" + _par.m_MenoSluzby();
				using( Microsoft.Win32.RegistryKey s = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( sKluc ) )
				{
					if( s == null )
						return "";

					// ImagePath may be quoted; the quotes are stripped before GetDirectoryName. If
					// ImagePath carries arguments after the exe, the directory is taken from the
					// whole string, so the result can be wrong in that case.
					string sImagePath = ( s.GetValue( "ImagePath" ) as string ?? "" ).Trim().Trim( '"' );
					if( sImagePath.Length == 0 )
						return "";

					return Path.GetDirectoryName( sImagePath ) ?? "";
				}
			}
			catch
			{
				return "";
			}
		}


		/// <summary>
		/// Overí, že sa služba zaregistrovala na očakávanú binárku. Inak by čítala cudziu konfiguráciu a písala do cudzieho logu.
		/// </summary>
		void m_OverCestu( string a_sExe )
		{
			string sKluc = @"SYSTEM\CurrentControlSet\Services\" + _par.m_MenoSluzby();
			string sSkutocny;

			using( Microsoft.Win32.RegistryKey s = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( sKluc ) )
			{
				if( s == null )
					return;

				sSkutocny = s.GetValue( "ImagePath" ) as string ?? "";
			}

			string sZamer = a_sExe.Trim().Trim( '"' );
			// Registration must point at exactly the exe just copied; the comparison ignores case
			// and surrounding quotes only, so a path differing by a relative segment or trailing
			// argument still counts as foreign and aborts the install.
			if( !sSkutocny.Trim().Trim( '"' ).Equals( sZamer, StringComparison.OrdinalIgnoreCase ) )
				throw new Exception( "Služba " + _par.m_MenoSluzby() + " sa zaregistrovala na cudziu binárku:"
					+ Environment.NewLine + "    je: " + sSkutocny
					+ Environment.NewLine + "    má: " + sZamer
					+ Environment.NewLine + "Takto by čítala cudziu konfiguráciu a písala do cudzieho logu. Inštalácia sa zastavuje." );
		}


		/// <summary>
		/// Obnova po páde cez sc.exe failure: 3x reštart po minúte, počítadlo sa nuluje po dni.
		/// </summary>
		void m_Obnova()
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = "sc.exe";
				// reset= 86400 is one day in seconds; each restart/60000 waits 60000 ms, i.e. one
				// minute, and three actions mean a fourth crash within the day is not restarted.
				psi.Arguments = "failure \"" + _par.m_MenoSluzby()
					+ "\" reset= 86400 actions= restart/60000/restart/60000/restart/60000";
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				psi.RedirectStandardOutput = true;
				psi.RedirectStandardError = true;

				using( Process p = Process.Start( psi ) )
				{
					// výstup sa číta pre hlásenie chyby
					string sVystup = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
					// Both streams are read to the end before waiting, so a full pipe cannot block
					// sc.exe; reading stdout fully before stderr can still stall if sc.exe fills
					// stderr first. After 15 s without exit, HasExited is false and the step is
					// reported as failed.
					p.WaitForExit( 15 * 1000 );

					if( p.HasExited && p.ExitCode == 0 )
						_log.m_Riadok( "  obnova: 3x reštart po minúte" );
					else
						_log.m_Riadok( "! obnovu sa nepodarilo nastaviť (" + sVystup.Trim() + "). Doplň ju ručne: Services -> vlastnosti -> Recovery." );
				}
			}
			catch( Exception ex )
			{
				_log.m_Chyba( "Obnovu služby sa nepodarilo nastaviť", ex );
			}
		}


		/// <summary>Právo Modify pre konto služby na adresár inštancie.</summary>
		void m_Konto()
		{
			if( _par.p_Konto.Length == 0 )
				return; // LocalSystem

			try
			{
				string sAdresar = _par.m_Cielovy();

				DirectorySecurity prava = Directory.GetAccessControl( sAdresar );
				// Modify is inherited by subfolders and files, so DATA and LOG created earlier are
				// covered; the rule is added to the existing ACL, not replacing it.
				prava.AddAccessRule( new FileSystemAccessRule( _par.p_Konto,
					FileSystemRights.Modify, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					PropagationFlags.None, AccessControlType.Allow ) );
				Directory.SetAccessControl( sAdresar, prava );

				_log.m_Riadok( "  konto " + _par.p_Konto + " má práva na " + sAdresar );
			}
			catch( Exception ex )
			{
				_log.m_Chyba( "Práva na adresár sa nepodarilo nastaviť", ex );
			}
		}


		/// <summary>
		/// Spustenie služby a čakanie, kým beží (najviac 2 minúty).
		/// </summary>
		bool m_Spusti()
		{
			if( _par.p_Nespustat )
			{
				_log.m_Riadok( "  nainštalované, nespustené (/nespustat)" );
				// With /nespustat this counts as success, so callers report the install as done
				// without a running service.
				return true;
			}

			ServiceController s = m_Sluzba();
			if( s == null )
			{
				_log.m_Chyba( "Služba " + _par.m_MenoSluzby() + " sa nenašla - nie je čo spustiť." );
				return false;
			}

			using( s )
			{
				_log.m_Riadok( "  spúšťam" );
				try
				{
					s.Start();
					// A timeout here throws and is reported as a failed start even if the service
					// comes up later.
					s.WaitForStatus( ServiceControllerStatus.Running, TimeSpan.FromMinutes( 2 ) );
					_log.m_Riadok( "  stav: " + s.Status );
					return true;
				}
				catch( Exception ex )
				{
					_log.m_Chyba( "Služba sa nespustila - pozri jej log v " + Path.Combine( _par.m_Cielovy(), "LOG" ), ex );
					return false;
				}
			}
		}
	}
}
