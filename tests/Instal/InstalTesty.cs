/*
 * Runs the service installer as a child Mono process and checks its exit codes, console text,
 * installed files, registry entries and the service it starts. Each test gets a fresh temp folder,
 * and service registrations are written to its registry subfolder through MONO_REGISTRY_PATH;
 * Dispose deletes that folder, so every test starts with no registration and no install base.
 * m_Psi sets the shared environment for every launch. m_Instaluj drives runs without a console,
 * while Konzola_PytaSaNaChybajuceUdaje types answers through a pseudo-terminal. The install test
 * uses m_Cakaj to poll the lock file and the run table, which shows that the installed service
 * really ran, and afterwards it stops only its own service.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Tests.Lib;
using CALLAZA.EFAKTURY.Tests.Svc;
using CALLAZA.Uni.GlobalCrypting;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Instal
{
    /// <summary>
    /// dFeInstalSluzby.exe ako proces, tak ako ho README spusta na tomto pocitaci: kniznice a stand-iny
    /// hostitela z bin (MONO_PATH, sc.exe cez PATH), registracia sluzieb v registri Mono testu
    /// (MONO_REGISTRY_PATH), databaza zo stubs/sql/setup.sh s nastaveniami firmy z EfakturaDbProstredie
    /// (spolocna databaza v @CALLAZA_FNAS, ktoru instalator ponuka).
    /// </summary>
    public class InstalTesty : IClassFixture<EfakturaDbProstredie>, IDisposable
    {
        /// <summary>
        /// Service name the installer registers: m_Registracia lowercases it to find the registry
        /// key, and m_PidSluzby uses it to name the lock file in the system temp folder.
        /// </summary>
        private const string c_sSluzba = "dFeFaktura_SBODEMO_SK_SEND";
        private readonly string _sBin;
        private readonly string _sTemp;
        private readonly string _sZaklad;
        private readonly string _sFirma;

        public InstalTesty(EfakturaDbProstredie a_p)
        {
            _sBin = Path.Combine(SvcProces.m_Koren(), "bin");
            // The GUID suffix keeps parallel or leftover runs from sharing a registry or install
            // folder.
            _sTemp = Path.Combine(Path.GetTempPath(), "instal_test_" + Guid.NewGuid().ToString("N"));
            // Not created here: the tests assert that it stays absent after check-only and failed
            // runs, so only a real install creates it.
            _sZaklad = Path.Combine(_sTemp, "zaklad");
            Directory.CreateDirectory(_sTemp);
            // Falls back to SBODEMO_SK only when the variable is unset; an empty value is kept as
            // it is.
            _sFirma = Environment.GetEnvironmentVariable("CALLAZA_FIRMA_DB") ?? "SBODEMO_SK";
        }

        private string m_Parametre(string a_sHeslo)
        {
            // Builds the full argument line for a run without a console. Passing null leaves out
            // /sqlheslo so the password can come from a parameter file, as in Instalacia_AUpgrade;
            // m_Parametre("callaza") ends with " /sqlheslo=callaza".
            return "/firma=" + _sFirma + " /rola=SEND /zdroj=" + _sBin + " /zaklad=" + _sZaklad + " /platforma=Hana /server=127.0.0.1"
                + " /common=DF_Common /sqluser=callaza /sapdbtyp=dst_HANADB /licencny=127.0.0.1:30000 /sld=127.0.0.1:40000 /addonpath=-"
                + (a_sHeslo == null ? "" : " /sqlheslo=" + a_sHeslo);
        }

        private ProcessStartInfo m_Psi(string a_sProgram, string a_sArgumenty)
        {
            ProcessStartInfo psi = new ProcessStartInfo(a_sProgram, a_sArgumenty);
            // Redirecting the standard streams requires UseShellExecute to be false, and the
            // environment overrides below apply only to the child process.
            psi.UseShellExecute = false;
            // Stdin is redirected so m_Instaluj can close it, which gives the installer
            // end-of-input instead of a reader that waits forever.
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_PATH"] = _sBin;
            // bin comes first in PATH, so the sc.exe found there is the one the installer runs.
            psi.EnvironmentVariables["PATH"] = _sBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            psi.EnvironmentVariables["CALLAZA_HANA_PROVIDER"] = Path.Combine(_sBin, "Sap.Data.Hana.v4.5.dll");
            // Registry writes land under this test's temp folder, where m_Registracia reads them
            // back.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_sTemp, "registry");
            return psi;
        }

        /// <summary>Spusti instalator bez konzoly; vrati kod konca, vystup v a_sVystup.</summary>
        private int m_Instaluj(string a_sArgumenty, out string a_sVystup)
        {
            // Stdin is closed and all output is read before waiting, so a full output pipe cannot
            // block the child. If the three-minute wait fails, the assertion reports the output
            // collected so far.
            using (Process p = Process.Start(m_Psi("mono", Path.Combine(_sBin, "dFeInstalSluzby.exe") + " " + a_sArgumenty)))
            {
                p.StandardInput.Close();
                a_sVystup = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(180000), a_sVystup);
                return p.ExitCode;
            }
        }

        private string m_Registracia()
        {
            // Follows the Mono registry layout, with one folder per key and the values in
            // values.xml; null means the service was never registered.
            string s = Path.Combine(_sTemp, "registry", "LocalMachine", "system", "currentcontrolset", "services", c_sSluzba.ToLowerInvariant(), "values.xml");
            return File.Exists(s) ? File.ReadAllText(s) : null;
        }

        private static string m_Hodnota(string a_sConfig, string a_sKluc)
        {
            XmlDocument d = new XmlDocument();
            d.Load(a_sConfig);
            // Returns the value attribute of the appSettings entry with that key. A missing key
            // makes the cast yield null, and the GetAttribute call then throws, which fails the
            // test.
            return ((XmlElement)d.SelectSingleNode("/configuration/appSettings/add[@key='" + a_sKluc + "']")).GetAttribute("value");
        }

        /// <summary>Proces sluzby podla zamku mono-service (stand-in spravcu sluzieb); 0 ked nebezi.</summary>
        private static int m_PidSluzby()
        {
            try
            {
                // Any failure, such as no lock file, unparsable text or a process that is gone,
                // ends in the catch returning 0, so callers read 0 as not running.
                int i = int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), c_sSluzba + ".lock")).Trim());
                using (Process p = Process.GetProcessById(i)) return p.HasExited ? 0 : i;
            }
            catch (Exception) { return 0; }
        }

        /// <summary>Skonceny beh sluzby s tymto procesom v @CALLAZA_FSBEH.</summary>
        private bool m_Tep(int a_iPid)
        {
            // Opens its own connection with the callaza account to the company database, and
            // reports true only when exactly one matching row exists.
            using (IDbConnection con = DbTovaren.m_Spojenie(DbPlatform.Hana, DbTovaren.m_RetazecHana("127.0.0.1", _sFirma, "callaza", "callaza")))
            using (IDbCommand cmd = con.CreateCommand())
            {
                con.Open();
                // A row counts only when its end time is set and its state is 'C'. A run still in
                // progress returns false, so m_Cakaj keeps polling.
                cmd.CommandText = "SELECT COUNT(*) FROM \"@CALLAZA_FSBEH\" WHERE \"U_CALLAZA_ROLA\" = 'SEND' AND \"U_CALLAZA_PID\" = " + a_iPid
                    + " AND \"U_CALLAZA_BEHDO\" IS NOT NULL AND \"U_CALLAZA_STAV\" = 'C'";
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        private static bool m_Cakaj(Func<bool> a_fn, int a_iSekund)
        {
            // Polls every 200 ms, five times per second, and stops early on success; it then
            // checks once more, so the result reflects the latest state. With a_iSekund of 30 it
            // sleeps at most 150 times, about 30 seconds.
            for (int i = 0; i < a_iSekund * 5 && !a_fn(); i++) Thread.Sleep(200);
            return a_fn();
        }

        [Fact]
        public void Over_PredpokladyBezZmeny()
        {
            string sVystup;
            // A check-only run with a valid password must succeed and leave no install base and no
            // registry entry.
            Assert.Equal(0, m_Instaluj("/over " + m_Parametre("callaza"), out sVystup));
            Assert.Contains("LEN OVERENIE - nič sa nezmenilo", sVystup);
            Assert.False(Directory.Exists(_sZaklad));
            Assert.Null(m_Registracia());

            // zle heslo SQL = nesplneny predpoklad
            Assert.Equal(4, m_Instaluj("/over " + m_Parametre("zle-heslo"), out sVystup));
            Assert.False(Directory.Exists(_sZaklad));
        }

        [Fact]
        public void BezKonzoly_ChybajuceParametreAZlaRola_Kod1ANavod()
        {
            string sVystup;
            // With no arguments at all, the installer returns exit code 1 and prints usage text
            // that mentions /firma=.
            Assert.Equal(1, m_Instaluj("", out sVystup));
            Assert.Contains("/firma=", sVystup);
            // A role with no other required parameters still returns 1 and prints the help section
            // that lists the exit codes.
            Assert.Equal(1, m_Instaluj("/rola=SEND /over", out sVystup));
            Assert.Contains("Návratové kódy", sVystup);
            // A misspelled role is rejected by name, even in check-only mode.
            Assert.Equal(1, m_Instaluj("/over " + m_Parametre("callaza").Replace("/rola=SEND", "/rola=SNED"), out sVystup));
            Assert.Contains("nie 'SNED'", sVystup);
        }

        [Fact]
        public void Konzola_PytaSaNaChybajuceUdaje()
        {
            // konzola = terminal (script) s rozmerom okna; odpovede sa pisu az po otazke
            ProcessStartInfo psi = m_Psi("script", "-qec \"stty cols 120 rows 40; mono " + Path.Combine(_sBin, "dFeInstalSluzby.exe") + "\" /dev/null");
            // Output is collected one character at a time on a background thread, because prompts
            // do not end with a newline and line-based reading would never deliver them. Every
            // access to sb is locked.
            StringBuilder sb = new StringBuilder();
            // The using statement wraps the try, so the finally block can kill the process before
            // the Process object is disposed.
            using (Process p = Process.Start(psi))
            try
            {
                // A background thread cannot keep the test host alive if its read never returns.
                new Thread(delegate ()
                {
                    int c;
                    while ((c = p.StandardOutput.Read()) >= 0) lock (sb) sb.Append((char)c);
                }) { IsBackground = true }.Start();

                // otazka, odpoved ("" = Enter, predvolba v zatvorke)
                string[] asOdpovede =
                {
                    "Firemná databáza", _sFirma, "Odkiaľ kopírovať", "", "Kam inštalovať", _sZaklad, "SQL server", "127.0.0.1",
                    "Platforma", "Hana", "SQL konto", "callaza", "Heslo pre SQL konto", "callaza", "Spoločná databáza [DF_Common]", "",
                    "Licenčný server", "", "SLD", "", "Typ DB servera", "", "Konto služby", "", "Adresáre na overenie", "", "Role (", "SNED"
                };
                // Steps through the pairs two at a time: the prompt text to wait for, then the
                // reply to type; an empty reply accepts the default shown in brackets. The last
                // pair answers the role prompt with SNED, so the run ends with a parameter error
                // before anything is installed.
                for (int i = 0; i < asOdpovede.Length; i += 2)
                {
                    // spolocna databaza je ponuknuta z nastaveni firmy, ktore zadane SQL konto precitalo
                    Assert.True(m_Cakaj(delegate { lock (sb) return sb.ToString().Contains(asOdpovede[i]); }, 30), sb.ToString());
                    // Mono's terminal driver asks the terminal for the cursor position (ESC[6n) before it reads a
                    // line; no terminal answers here, so the answer is typed only after the driver stops waiting
                    // for it (about a second), or the driver would take its first character
                    if (m_Cakaj(delegate { lock (sb) { string sVystup = sb.ToString(); return sVystup.IndexOf("\u001b[6n", sVystup.LastIndexOf(asOdpovede[i], StringComparison.Ordinal), StringComparison.Ordinal) >= 0; } }, 2))
                        Thread.Sleep(1500);
                    // Each answer ends with a newline and is flushed, so the installer's line read
                    // completes.
                    p.StandardInput.Write(asOdpovede[i + 1] + "\n");
                    p.StandardInput.Flush();
                }
                Assert.True(p.WaitForExit(60000), sb.ToString());
                // The short pause lets the reader thread drain output still in the pipe before the
                // final snapshot.
                Thread.Sleep(200);
                string s;
                lock (sb) s = sb.ToString();
                // preklep v role je chyba parametrov, nie sluzba, ktora robi vsetko
                Assert.Contains("nie 'SNED'", s);
                Assert.Equal(1, p.ExitCode);
            }
            finally
            {
                if (!p.HasExited) p.Kill();
            }
            // Checked after the process is disposed: a rejected role must not create the install
            // base.
            Assert.False(Directory.Exists(_sZaklad));
        }

        [Fact]
        public void Instalacia_AUpgrade()
        {
            // The asserts expect the installed service in a folder named after the company with a
            // _SEND suffix.
            string sCiel = Path.Combine(_sZaklad, _sFirma + "_SEND");
            string sConfig = Path.Combine(sCiel, "dFeFakturaSvc.exe.config");
            int iPort = 0;
            try
            {
                // heslo v subore parametrov, ako ho posiela formular AddOnu
                string sSubor = Path.Combine(_sTemp, "parametre.txt");
                // The password comes only from this file, because m_Parametre(null) leaves out
                // /sqlheslo.
                File.WriteAllText(sSubor, "sqlheslo=callaza\n");
                string sVystup;
                Assert.Equal(0, m_Instaluj(m_Parametre(null) + " /parametre=" + sSubor, out sVystup));

                Assert.True(File.Exists(Path.Combine(sCiel, "dFeFakturaSvc.exe")), sVystup);
                Assert.True(File.Exists(Path.Combine(sCiel, "Efm", "EfmDataSource.xml")));
                Assert.Equal("SEND", m_Hodnota(sConfig, "Rola"));
                Assert.Equal("Y", m_Hodnota(sConfig, "PasswordEncrypted"));
                // The stored password must be encrypted; decrypting it with CALLAZA_GlobalCrypting
                // must give back the plain value.
                Assert.Equal("callaza", new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G", m_Hodnota(sConfig, "Password")));
                // RestPort must parse as an integer; a missing or non-numeric value fails here.
                iPort = int.Parse(m_Hodnota(sConfig, "RestPort"));
                // The registry key must hold an image path that points at the installed exe, and
                // failure actions.
                Assert.Contains("ImagePath", m_Registracia());
                Assert.Contains(Path.Combine(sCiel, "dFeFakturaSvc.exe"), m_Registracia());
                Assert.Contains("FailureActions", m_Registracia());

                // A pid in the lock file shows the installer started the service; m_Tep then gets
                // up to a minute to see a finished run recorded.
                int iPid = m_PidSluzby();
                Assert.NotEqual(0, iPid);
                Assert.True(m_Cakaj(() => m_Tep(iPid), 60), "sluzba nedobehla beh");

                // upgrade: zdroj s inym katalogom; .config ostava, stare subory v PREV, sluzba bezi znova
                string sZdroj = Path.Combine(_sTemp, "novy");
                // A minimal source folder: only these five files are copied, plus a catalog with
                // an appended comment so the upgrade's file replacement can be observed.
                foreach (string s in new[] { "dFeFakturaSvc.exe", "dFeFakturaSvc.exe.config", "dFeFaktura.dll", "Newtonsoft.Json.dll", "KurierApiDllvDotNet4H.dll" })
                {
                    // Creating an existing folder again does nothing, so calling it inside the
                    // loop does no harm.
                    Directory.CreateDirectory(sZdroj);
                    File.Copy(Path.Combine(_sBin, s), Path.Combine(sZdroj, s));
                }
                Directory.CreateDirectory(Path.Combine(sZdroj, "Efm"));
                string sKatalog = File.ReadAllText(Path.Combine(_sBin, "Efm", "EfmDataSource.xml"));
                File.WriteAllText(Path.Combine(sZdroj, "Efm", "EfmDataSource.xml"), sKatalog + "<!-- nova dodavka -->\n");
                // Snapshot of the config, to prove the upgrade leaves it unchanged even though the
                // new source carries its own config.
                string sConfigPred = File.ReadAllText(sConfig);

                // The upgrade gets only the company, role and source; the other settings come from
                // the existing install.
                Assert.Equal(0, m_Instaluj("/upgrade /firma=" + _sFirma + " /rola=SEND /zdroj=" + sZdroj, out sVystup));
                Assert.Contains("nova dodavka", File.ReadAllText(Path.Combine(sCiel, "Efm", "EfmDataSource.xml")));
                // The old catalog is kept under PREV with its relative path.
                Assert.Equal(sKatalog, File.ReadAllText(Path.Combine(sCiel, "PREV", "Efm", "EfmDataSource.xml")));
                Assert.Equal(sConfigPred, File.ReadAllText(sConfig));
                int iPid2 = m_PidSluzby();
                // A new nonzero pid shows the service was restarted and not left as the old
                // process.
                Assert.True(iPid2 != 0 && iPid2 != iPid, sVystup);
            }
            finally
            {
                // zastavi sa len sluzba, ktoru spustil tento test (jej program je v sCiel)
                int iPid = m_PidSluzby();
                // Reading /proc ties this cleanup to Linux, and the path check leaves any
                // same-named service from another folder running.
                if (iPid != 0 && File.ReadAllText("/proc/" + iPid + "/cmdline").Contains(sCiel))
                    using (Process p = Process.GetProcessById(iPid))
                    {
                        // SIGTERM goes first so the service can stop on its own; it is killed only
                        // if it is still running after a minute.
                        Process.Start("kill", "-TERM " + iPid).WaitForExit();
                        if (!p.WaitForExit(60000)) p.Kill();
                    }
            }
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a leftover folder does not fail the test.
            try { Directory.Delete(_sTemp, true); } catch (IOException) { }
        }
    }
}
