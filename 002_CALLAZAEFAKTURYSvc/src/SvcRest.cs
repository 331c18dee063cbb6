/*
 * Serves a JSON interface over HTTP on top of the e-invoice watcher, so that documents, mail,
 * checks and supplier data can be queried or acted on from outside the service. m_Start reads the
 * configuration, binds an HttpListener to either localhost or all interfaces, and starts a
 * background thread running m_Slucka. That thread passes each request to the thread pool, where
 * m_Obsluz screens it with m_Preveruj, routes it with m_Smeruj and writes the returned object as
 * indented UTF-8 JSON with the chosen status code. Every library call goes through m_Vykonaj to
 * the watcher. m_Stop sets the shared stop flag before stopping the listener, so the blocked
 * accept call ends the loop instead of retrying.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using CALLAZA.EFAKTURY.Lib.Api;
using Newtonsoft.Json;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>
    /// Holds at most one listener and one accept thread at a time; Dispose simply calls m_Stop,
    /// which tears both down and can be called more than once because it null-checks each field.
    /// </summary>
    internal sealed class SvcRest : IDisposable
    {
        private HttpListener _listener;
        private EFakturaWatcher _watcher;
        private Thread _vlakno;
        /// <summary>
        /// Written by m_Stop on the caller's thread and read by the accept thread; volatile makes
        /// the loop see the change after GetContext throws.
        /// </summary>
        private volatile bool _bZastavit;
        /// <summary>
        /// True means the prefix uses "+" (all interfaces); m_Start forces it back to false when no
        /// token is configured.
        /// </summary>
        private bool _bVzdialene;
        /// <summary>
        /// Kept normalized by m_Zaklad; m_Smeruj strips it from the request path before splitting.
        /// </summary>
        private string _sZaklad = "/dfe/";
        /// <summary>
        /// An empty token switches the header check in m_Preveruj off entirely, including for local
        /// requests.
        /// </summary>
        private string _sToken = "";

        // =================================================================== štart / stop
        public bool m_Start( EFakturaWatcher a_watcher )
        {
            // Throws before any field or listener is touched, so a failed call leaves the instance
            // unchanged.
            if (a_watcher == null) { throw new ArgumentNullException("a_watcher"); }
            _watcher = a_watcher;

            // ak je REST vypnuté, nepočúvame vôbec - žiadny port.
            if (!EFakturaService.m_GetBool("RestZapnute", true))
            {
                AppLog.WriteInfo("REST rozhranie je vypnute (RestZapnute=false).");
                return false;
            }
            if (!HttpListener.IsSupported)
            {
                AppLog.WriteError("REST rozhranie sa nezaplo: HttpListener na tomto systeme nie je podporovany.");
                return false;
            }

            // Falls back to 8731 when the setting is absent.
            int iPort = EFakturaService.m_GetInt("RestPort", 8731);
            _sZaklad = m_Zaklad( EFakturaService.m_GetSetting("RestZaklad", "/dfe/") );
            _sToken = EFakturaService.m_GetSetting("RestToken", "").Trim();
            _bVzdialene = EFakturaService.m_GetBool("RestVzdialene", false);
            // Remote access without a token is refused: the service keeps running but binds to
            // localhost only.
            if (_bVzdialene && _sToken.Length == 0)
            {
                AppLog.WriteError("RestVzdialene je zapnute, ale RestToken je prazdny - REST sa preto pocuva LEN na localhoste. "
                    + "Doplnit RestToken do .config, inak by boli doklady a ich XML dostupne komukolvek v sieti.");
                _bVzdialene = false;
            }

            // prefix: bez "+" počúvame len na localhoste; s "+" na všetkých sieťových rozhraniach.
            string sPrefix = (_bVzdialene ? "http://+:" : "http://localhost:") + iPort.ToString(CultureInfo.InvariantCulture) + _sZaklad;
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(sPrefix);
                _listener.Start();
            }
            catch (HttpListenerException ex)
            {
                // Only this error code gets the longer log entry, which includes the exact prefix
                // for the URL reservation command.
                if (ex.ErrorCode == 5)  // ERROR_ACCESS_DENIED
                {
                    AppLog.WriteError(
                        "REST sa nezapol - adresa " + sPrefix + " nie je vyhradena kontu, pod ktorym sluzba bezi. "
                        + "Spustit raz ako spravca:   netsh http add urlacl url=" + sPrefix + " user=\"<konto sluzby>\"", ex);
                }
                else
                {
                    AppLog.WriteError("REST sa nezapol na " + sPrefix, ex);
                }
                // Clearing the field means a later m_Stop has no listener to stop or close, and
                // the false return tells the caller nothing is listening.
                _listener = null;
                return false;
            }
            catch (Exception ex)
            {
                AppLog.WriteError("REST sa nezapol na " + sPrefix, ex);
                _listener = null;
                return false;
            }

            // vlastné vlákno: GetContext() blokuje trvale.
            _bZastavit = false;
            // A background thread does not keep the process alive; the flag is reset just before
            // it starts so a restart after m_Stop actually loops.
            _vlakno = new Thread(m_Slucka) { IsBackground = true, Name = "dFeRest" };
            _vlakno.Start();

            AppLog.WriteInfo("REST rozhranie pocuva na " + sPrefix + (_bVzdialene ? "   (aj zvonku, s tokenom)" : "   (len localhost)"));
            return true;
        }

        public void m_Stop()
        {
            // Must come before Stop: when GetContext then throws, m_Slucka sees the flag and
            // breaks instead of continuing.
            _bZastavit = true;
            try { if (_listener != null && _listener.IsListening) { _listener.Stop(); } } catch { }   // zhodí GetContext() -> vlákno skončí
            // Waits up to 5 seconds; if the thread is still alive after that, the reference is
            // dropped anyway.
            try { if (_vlakno != null && _vlakno.IsAlive) { _vlakno.Join(5000); } } catch { }
            // Each teardown step has its own try so a failure in one still lets the later ones
            // run.
            try { if (_listener != null) { _listener.Close(); } } catch { }
            _listener = null;
            _vlakno = null;
        }

        public void Dispose() { m_Stop(); }

        // normalizuje bázovú cestu z App.config do tvaru "/dfe/"  (vždy s lomítkami na oboch koncoch)
        private static string m_Zaklad( string a_s )
        {
            // Examples: null or blank gives "/dfe/", "api" gives "/api/", "/x" gives "/x/".
            string s = (a_s ?? "").Trim();
            if (s.Length == 0) { s = "/dfe/"; }
            if (!s.StartsWith("/", StringComparison.Ordinal)) { s = "/" + s; }
            if (!s.EndsWith("/", StringComparison.Ordinal)) { s += "/"; }
            return s;
        }

        // =================================================================== slučka + spracovanie požiadaviek

        private void m_Slucka()
        {
            while (!_bZastavit)
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is stopped; any other failure is ignored and
                // the loop waits for the next request.
                try { ctx = _listener.GetContext(); }
                catch
                {
                    if (_bZastavit) { break; }    // úmyselné zastavenie - LEN vtedy ukončí slučku
                    continue;
                }
                // každá odpoveď zvlášť (v pool-vlákne) - nesmie zdržať ďalšiu požiadavku
                ThreadPool.QueueUserWorkItem(o => m_Obsluz((HttpListenerContext)o), ctx);
            }
        }

        /// <summary>
        /// Handler exceptions become a 500 with the exception message. Failures while writing the
        /// response are swallowed, so the client may get no body.
        /// </summary>
        private void m_Obsluz( HttpListenerContext a_ctx )
        {
            int iStav;
            object oTelo;
            try
            {
                // A non-null text means refusal: the request gets 403 and is never routed.
                string sPreruseni = m_Preveruj(a_ctx.Request);
                if (sPreruseni != null) { iStav = 403; oTelo = m_Zle(sPreruseni); }
                else { oTelo = m_Smeruj(a_ctx.Request, out iStav); }
            }
            catch (Exception ex)
            {
                AppLog.WriteError("REST " + a_ctx.Request.RawUrl, ex);
                iStav = 500;
                oTelo = m_Zle(ex.Message);
            }
            try
            {
                // ContentLength64 is taken from the UTF-8 byte count, not the character count, so
                // accented text is sized correctly.
                byte[] aBajty = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(oTelo, Formatting.Indented));
                a_ctx.Response.StatusCode = iStav;
                a_ctx.Response.ContentType = "application/json; charset=utf-8";
                a_ctx.Response.ContentLength64 = aBajty.Length;
                a_ctx.Response.OutputStream.Write(aBajty, 0, aBajty.Length);
                a_ctx.Response.OutputStream.Close();
            }
            catch { /* klient zhodil spojenie - úmyselne nehlásime */ }
        }

        private string m_Preveruj( HttpListenerRequest a_req )
        {
            // The locality check runs first. With a token set, every request, local or remote,
            // must carry a header equal to it byte for byte; a missing header compares as "" and
            // fails.
            if (!_bVzdialene && !a_req.IsLocal) { return "REST je dostupny len z tohto pocitaca."; }
            if (_sToken.Length > 0 && !string.Equals(a_req.Headers["X-DFE-Token"] ?? "", _sToken, StringComparison.Ordinal)) { return "Chyba alebo nesedi hlavicka X-DFE-Token."; }
            return null;
        }

        // smerovanie: stav, cieľové objekty, doklady, pošta, kontroly, dodávateľ.
        private object m_Smeruj( HttpListenerRequest a_req, out int a_iStav )
        {
            // Default status; handlers that take an out parameter overwrite it.
            a_iStav = 200;
            string sCesta = a_req.Url.AbsolutePath ?? "";
            // Example: base "/dfe/" and path "/DFE/doklad/13/5/stav" (case ignored) give
            // "doklad/13/5/stav". A path outside the base only loses its leading slashes.
            if (sCesta.StartsWith(_sZaklad, StringComparison.OrdinalIgnoreCase)) { sCesta = sCesta.Substring(_sZaklad.Length); }
            else { sCesta = sCesta.TrimStart('/'); }
            // Empty segments are dropped, so "doklad//13" still yields two parts.
            string[] aCasti = sCesta.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            NameValueCollection q = a_req.QueryString;
            // A missing method is treated as GET.
            string sMetoda = (a_req.HttpMethod ?? "GET").ToUpperInvariant();

            // A request for the base path alone returns the status object.
            if (aCasti.Length == 0) { return m_Stav(); }

            switch (aCasti[0].ToLowerInvariant())
            {
                case "stav": return m_Stav();
                case "cieloveobjekty": return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return new { p_OK = true, p_Objekty = m_NaZoznam(efa.m_CieloveObjekty()) }; });
                case "doklady": return m_Doklady(q);
                case "doklad": return m_Doklad(sMetoda, aCasti, q, out a_iStav);
                case "posta":
                    // Only "posta/nacitaj" is known; any other posta path leaves the switch
                    // through break and ends in 404.
                    if (aCasti.Length > 1 && aCasti[1].Equals("nacitaj", StringComparison.OrdinalIgnoreCase))
                    {
                        if (sMetoda != "POST") { a_iStav = 405; return m_Zle("Pouzi POST."); }
                        return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return m_ZVysledku(efa.m_NacitajPostu()); });
                    }
                    break;
                case "kontroly": return m_Kontroly(aCasti.Length > 1 ? aCasti[1] : "", q);
                case "dodavatel": return m_Dodavatel(sMetoda, aCasti, q, out a_iStav);
            }

            a_iStav = 404;
            return m_Zle("Neznama cesta: " + sCesta);
        }

        /// <summary>
        /// Reads settings and the watcher's last line only; it makes no library call through
        /// m_Vykonaj.
        /// </summary>
        private object m_Stav()
        {
            return new
            {
                p_OK = true,
                p_Firma = Nastavenia.p_CompanyDb,
                p_Rola = Nastavenia.p_Rola,
                p_RolaOpis = Nastavenia.m_PopisRoly(Nastavenia.p_Rola),
                p_PoslednyRiadok = _watcher == null ? "" : _watcher.p_PoslednyRiadok,
                p_Cas = DateTime.Now.ToString("s", CultureInfo.InvariantCulture)
            };
        }

        // ---------- doklady ----------

        private object m_Doklady( NameValueCollection a_q )
        {
            // The od and do parameters are applied only when they parse; otherwise PrehladSprav
            // keeps its own range. p_Od reports the start date actually used, as yyyy-MM-dd.
            return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon)
            {
                PrehladSprav ps = new PrehladSprav(kon.m_SqlSource(), kon.p_CompanyDb, kon.p_Platform);
                DateTime dt;
                if (m_Datum(a_q["od"], out dt)) { ps.p_Od = dt; }
                if (m_Datum(a_q["do"], out dt)) { ps.p_Do = dt; }
                return new { p_OK = true, p_Od = ps.p_Od.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), p_Doklady = m_Citaj(kon.p_Connection, ps.m_SqlDoklady()) };
            });
        }

        private object m_Doklad( string a_sMetoda, string[] a_aCasti, NameValueCollection a_q, out int a_iStav )
        {
            a_iStav = 200;
            // Needs four segments, doklad/type/entry/operation; any extra segments are ignored.
            if (a_aCasti.Length < 4) { a_iStav = 404; return m_Zle("Caka sa doklad/{objType}/{docEntry}/{stav|validuj|odosli}."); }
            string sTyp = a_aCasti[1];
            int iEntry;
            // A non-numeric entry gives 400 before any library call.
            if (!int.TryParse(a_aCasti[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out iEntry)) { a_iStav = 400; return m_Zle("DocEntry nie je cislo: " + a_aCasti[2]); }
            // postar is optional and is passed as "" when missing.
            string sPostar = a_q["postar"] ?? "";

            switch (a_aCasti[3].ToLowerInvariant())
            {
                case "stav":
                    // Reading the status is allowed with any method; validuj and odosli require
                    // POST.
                    return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return m_ZVysledku(efa.m_ZistiStav(sTyp, iEntry, sPostar)); });
                case "validuj":
                    if (a_sMetoda != "POST") { a_iStav = 405; return m_Zle("Pouzi POST."); }
                    return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return m_ZVysledku(efa.m_Validuj(sTyp, iEntry, sPostar)); });
                case "odosli":
                    if (a_sMetoda != "POST") { a_iStav = 405; return m_Zle("Pouzi POST."); }
                    return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return m_ZVysledku(efa.m_Odosli(sTyp, iEntry, sPostar)); });
                default:
                    a_iStav = 404; return m_Zle("Neznama operacia nad dokladom: " + a_aCasti[3].ToLowerInvariant());
            }
        }

        // ---------- kontroly ----------

        private object m_Kontroly( string a_sMeno, NameValueCollection a_q )
        {
            // An empty name runs every check; otherwise only the check whose lowercased key
            // matches.
            string sMeno = (a_sMeno ?? "").ToLowerInvariant();
            string sRozsah = (a_q["rozsah"] ?? "").Trim();
            return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon)
            {
                // Kontroly is disposed only after all selected checks have run inside the watcher
                // call.
                using (Kontroly kv = new Kontroly(kon))
                {
                    if (sRozsah.Length > 0) { kv.p_Rozsah = sRozsah; }
                    List<object> lst = new List<object>();
                    int iChyby = 0, iVar = 0;
                    foreach (KeyValuePair<string, Func<KontrolaVysledok>> kp in m_ZoznamKontrol(kv))
                    {
                        if (sMeno.Length > 0 && kp.Key.ToLowerInvariant() != sMeno) { continue; }
                        KontrolaVysledok res = kp.Value();
                        lst.Add(m_ZKontroly(kp.Key, res));
                        // Counts are summed over the checks that ran. Example: one check with 1
                        // CHYBA and another with 3 VAROVANIE give p_Stav "E", p_Chyby 1,
                        // p_Varovania 3; with warnings only it would be "W".
                        iChyby += res.m_Pocet("CHYBA");
                        iVar += res.m_Pocet("VAROVANIE");
                    }
                    // An unknown name returns p_OK false, but the HTTP status stays 200 because
                    // this method sets none.
                    if (sMeno.Length > 0 && lst.Count == 0) { return m_Zle("Neznama kontrola: " + sMeno); }
                    return new { p_OK = true, p_Stav = iChyby > 0 ? "E" : (iVar > 0 ? "W" : ""), p_Chyby = iChyby, p_Varovania = iVar, p_Kontroly = lst };
                }
            });
        }

        /// <summary>
        /// The yield order is the order of checks in the response. The methods are captured as
        /// delegates and are invoked only for the checks selected by name.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, Func<KontrolaVysledok>>> m_ZoznamKontrol( Kontroly a_k )
        {
            yield return m_Par("partneri", a_k.m_Partneri);
            yield return m_Par("naseudaje", a_k.m_NaseUdaje);
            yield return m_Par("danoveskupiny", a_k.m_DanoveSkupiny);
            yield return m_Par("objemy", a_k.m_Objemy);
            yield return m_Par("sluzby", a_k.m_Sluzby);
            yield return m_Par("pokusy", a_k.m_Pokusy);
            yield return m_Par("nagenerovanie", a_k.m_NaGenerovanie);
            yield return m_Par("naodoslanie", a_k.m_NaOdoslanie);
            yield return m_Par("nazistenistavu", a_k.m_NaZistenieStavu);
        }

        private static KeyValuePair<string, Func<KontrolaVysledok>> m_Par( string a_sMeno, Func<KontrolaVysledok> a_fn )
        {
            return new KeyValuePair<string, Func<KontrolaVysledok>>(a_sMeno, a_fn);
        }

        // ---------- dodávateľ: dohľadanie + priradenie typu dokladu ----------

        private object m_Dodavatel( string a_sMetoda, string[] a_aCasti, NameValueCollection a_q, out int a_iStav )
        {
            a_iStav = 200;
            // The segment count is checked before the method, so a short GET path gets 404 rather
            // than 405.
            if (a_aCasti.Length < 3) { a_iStav = 404; return m_Zle("Caka sa dodavatel/{code}/{dohladaj|typdokladu}."); }
            if (a_sMetoda != "POST") { a_iStav = 405; return m_Zle("Pouzi POST."); }
            string sCode = a_aCasti[1];

            switch (a_aCasti[2].ToLowerInvariant())
            {
                case "dohladaj":
                {
                    // zapisat is read through m_Ano, so only the values listed there count as yes.
                    bool bZapisat = m_Ano(a_q["zapisat"]);
                    string sCard = (a_q["cardcode"] ?? "").Trim();   // presný partner, ak je zadaný
                    return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon)
                    {
                        // When cardcode is present, the overload taking an exact partner is used.
                        return m_ZVysledku(sCard.Length > 0 ? efa.m_DohladajDodavatela(sCode, bZapisat, sCard) : efa.m_DohladajDodavatela(sCode, bZapisat));
                    });
                }
                case "typdokladu":
                {
                    string sObj = (a_q["objtype"] ?? "").Trim();
                    // A missing objtype gives 400 without calling the library.
                    if (sObj.Length == 0) { a_iStav = 400; return m_Zle("Chyba parameter objtype."); }
                    return m_Vykonaj(delegate(Efaktura efa, EfakturaKontext kon) { return m_ZVysledku(efa.m_NastavTypDokladu(sCode, sObj)); });
                }
                default:
                    a_iStav = 404; return m_Zle("Neznama operacia nad dodavatelom: " + a_aCasti[2]);
            }
        }

        // ---------- volanie knižnice cez watcher ----------

        private object m_Vykonaj( Func<Efaktura, EfakturaKontext, object> a_fn )
        {
            // All library access goes through the watcher; any exception that escapes reaches the
            // catch in m_Obsluz and becomes a 500.
            return _watcher.m_VykonajPreRest(a_fn);
        }

        private static object m_Zle( string a_sChyba )
        {
            return new { p_OK = false, p_Chyba = a_sChyba ?? "" };
        }

        private static object m_ZVysledku( EfakturaVysledok a_res )
        {
            // A null result becomes an error body rather than an empty success.
            if (a_res == null) { return m_Zle("Lib nevratila vysledok."); }
            // Null strings are replaced by "", so those fields serialize as strings, never as JSON
            // null.
            return new
            {
                p_OK = a_res.p_OK,
                p_Sprava = a_res.p_Sprava ?? "",
                p_Chyba = a_res.p_Chyba ?? "",
                p_Odoslane = a_res.p_Odoslane,
                p_IdDokladu = a_res.p_IdDokladu ?? "",
                p_StavPostara = a_res.p_StavPostara ?? "",
                p_StavECM2 = a_res.p_StavECM2 ?? "",
                p_ZmenenaECM2 = a_res.p_ZmenenaECM2,
                p_StavNeznamy = a_res.p_StavNeznamy ?? "",
                p_Platny = a_res.p_Platny,
                p_PocetChyb = a_res.p_PocetChyb,
                p_PocetVarovani = a_res.p_PocetVarovani,
                p_Nalezy = a_res.p_Nalezy,
                p_VstupValidovany = a_res.p_VstupValidovany,
                p_VstupPlatny = a_res.p_VstupPlatny,
                p_VstupPocetChyb = a_res.p_VstupPocetChyb,
                p_VstupPocetVarovani = a_res.p_VstupPocetVarovani,
                p_VstupNalezy = a_res.p_VstupNalezy,
                p_PocetSprav = a_res.p_PocetSprav,
                p_ActionId = a_res.p_ActionId,
                p_Kandidati = m_NaZoznam(a_res.p_Kandidati),
                p_LogSubor = a_res.p_LogSubor ?? ""
            };
        }

        private static object m_ZKontroly( string a_sMeno, KontrolaVysledok a_res )
        {
            // The cast to object is needed because the two branches are different anonymous types.
            return a_res == null
                ? (object)new { p_Meno = a_sMeno, p_OK = false, p_Chyby = "bez vysledku" }
                : new { p_Meno = a_sMeno, p_Vysledok = a_res };
        }

        // zoznam polí -> zoznam zoznamov; bez vstupu prázdny zoznam
        private static IList<IList<string>> m_NaZoznam( IList<string[]> a_lst )
        {
            List<IList<string>> lst = new List<IList<string>>();
            if (a_lst != null)
            {
                // A null item becomes an empty inner list, and a null input gives an empty outer
                // list.
                foreach (string[] aItem in a_lst) { lst.Add(new List<string>(aItem ?? new string[0])); }
            }
            return lst;
        }

        // ---------- čítanie riadkov ----------

        // každý riadok ako slovník stĺpec -> hodnota; dátumy ako ISO reťazec
        private static IList<Dictionary<string, object>> m_Citaj( IDbConnection a_con, string a_sSql )
        {
            List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
            // A null connection or empty SQL returns an empty list without running a query.
            if (a_con == null || string.IsNullOrEmpty(a_sSql)) { return lst; }
            using (IDbCommand cmd = a_con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                using (IDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Dictionary<string, object> md = new Dictionary<string, object>();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            // DBNull becomes null, and DateTime becomes the "s" form
                            // yyyy-MM-ddTHH:mm:ss without offset.
                            object hod = rdr.IsDBNull(i) ? null : rdr.GetValue(i);
                            if (hod is DateTime) { hod = ((DateTime)hod).ToString("s", CultureInfo.InvariantCulture); }
                            // If two columns share a name, the later one overwrites the earlier
                            // one in the row.
                            md[rdr.GetName(i)] = hod;
                        }
                        lst.Add(md);
                    }
                }
            }
            return lst;
        }

        // ---------- parsovanie vstupov ----------

        private static bool m_Datum( string a_s, out DateTime a_dt )
        {
            // Parsing uses the invariant culture; null, empty or unparseable input returns false
            // and leaves the caller's default untouched.
            return DateTime.TryParse(a_s, CultureInfo.InvariantCulture, DateTimeStyles.None, out a_dt);
        }

        // áno/nie zo vstupu: 1, Y, A, TRUE, ANO
        private static bool m_Ano( string a_s )
        {
            // Example: " true " becomes "TRUE" and gives true; "yes" or null gives false.
            string s = (a_s ?? "").Trim().ToUpperInvariant();
            return s == "1" || s == "Y" || s == "A" || s == "TRUE" || s == "ANO";
        }
    }
}
