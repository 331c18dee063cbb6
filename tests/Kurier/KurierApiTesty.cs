/*
 * Exercises the courier client library end to end against a local access point process and the
 * company database. KurierProstredie is shared by all tests of KurierApiTesty: it finds the
 * solution root, opens one connection and installs the first dFeFaktura_ePostari_*.callaza package
 * through the program's own installer. It then starts the access point on a fixed port and loads
 * the courier DLL, and its Dispose stops the process and deletes the temp tree. Each test writes
 * an invoice or an inbox file, runs named scenarios through m_Run and checks the parsed result.
 * Document entries come from a shared counter, so repeated runs and parallel tests do not collide.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.EFAKTURY.Lib.Kurier;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Kurier
{
    /// <summary>
    /// Spolocne prostredie: databaza zo stubs/sql/setup.sh (schema firmy a DF_Common), dodavka
    /// postarov z bin/Install nainstalovana vlastnym instalatorom programu, stand-in pristupoveho
    /// bodu na 127.0.0.1:8734 a kurierska DLL pre HANA nacitana cez KurierApiClient.
    /// </summary>
    public sealed class KurierProstredie : IDisposable
    {
        /// <summary>
        /// Common database name, used both when installing the package and by the client.
        /// </summary>
        public const string c_sCommon = "DF_Common";
        /// <summary>
        /// Fixed port: m_Spusti refuses to start if something already listens there, so two
        /// fixtures cannot run at the same time.
        /// </summary>
        public const int c_iPort = 8734;

        public readonly string p_Koren;
        public readonly string p_Data;
        public readonly string p_Vystup;
        public readonly string p_Firma;
        public readonly IDbConnection p_Con;
        public readonly KurierApiClient p_Klient;
        private readonly string _sTemp;
        private Process _proc;

        public KurierProstredie()
        {
            // Walks up through parent folders from the test output until it finds the folder
            // holding CALLAZAEFAKTURY.slnx; bin is taken relative to that folder.
            p_Koren = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(p_Koren, "CALLAZAEFAKTURY.slnx"))) p_Koren = Path.GetDirectoryName(p_Koren.TrimEnd('/', '\\'));
            string sBin = Path.Combine(p_Koren, "bin");

            p_Firma = m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK");
            // The provider path is set before the first connection is created.
            DbTovaren.m_NastavCestuProvidera(Path.Combine(sBin, "Sap.Data.Hana.v4.5.dll"));
            // Each CALLAZA_PG_* variable falls back to a local default when it is unset or empty.
            // This connection stays open for the fixture's whole lifetime and is shared by the
            // installer, the client and m_Skalar.
            p_Con = DbTovaren.m_Spojenie(DbPlatform.Hana, DbTovaren.m_RetazecHana(m_Env("CALLAZA_PG_HOST", "127.0.0.1"), p_Firma,
                m_Env("CALLAZA_PG_USER", "callaza"), m_Env("CALLAZA_PG_PASSWORD", "callaza")));
            p_Con.Open();

            // dodavka cez instalator programu: struktura, potom zaznamy (opakovane sa len prepisu)
            Balik balik = DodavkaXml.m_Nacitaj(File.ReadAllText(Directory.GetFiles(Path.Combine(sBin, "Install"), "dFeFaktura_ePostari_*.callaza")[0]));
            // Any parse error fails the fixture before anything is written to the database.
            Assert.Empty(balik.p_Chyby);
            new InstalaciaCommon(p_Con).m_Vykonaj(c_sCommon, balik.p_Struktura);
            DodavkaInstalator ins = new DodavkaInstalator(p_Con, c_sCommon, DbPlatform.Hana);
            // The result of m_Analyzuj is passed together with the package to m_Vykonaj.
            ins.m_Vykonaj(ins.m_Analyzuj(balik), balik);

            _sTemp = Path.Combine(Path.GetTempPath(), "kurier_test_" + Guid.NewGuid().ToString("N"));
            // Passed to the access point with --data but not created here; tests later write into
            // its edi, sft and flw inbox subfolders.
            p_Data = Path.Combine(_sTemp, "ap");
            p_Vystup = Path.Combine(_sTemp, "out");
            Directory.CreateDirectory(p_Vystup);
            // The access point must be listening before the client is built and any scenario runs.
            m_Spusti();

            p_Klient = new KurierApiClient(Path.Combine(sBin, "KurierApiDllvDotNet4H.dll"), c_sCommon, p_Con);
            // The DLL's log goes inside the temp tree, so Dispose removes it too.
            p_Klient.p_CestaDllLog = Path.Combine(_sTemp, "log");
        }

        private static string m_Env(string a_sMeno, string a_sInak)
        {
            string s = Environment.GetEnvironmentVariable(a_sMeno);
            // Empty values count as unset here, unlike the plain ?? default in InstalTesty.
            return string.IsNullOrEmpty(s) ? a_sInak : s;
        }

        /// <summary>Spusti stand-in pristupoveho bodu a pocka, kym prijima spojenia.</summary>
        public void m_Spusti()
        {
            if (m_Pocuva()) throw new InvalidOperationException("Port " + c_iPort + " uz obsadil iny proces - stand-in pristupoveho bodu sa neda spustit.");
            string sExe = Path.Combine(p_Koren, "bin", "AccessPoint.exe");
            // Under Mono the exe is started through the mono command with its quoted path as the
            // first argument; elsewhere it runs directly.
            bool bMono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(bMono ? "mono" : sExe,
                (bMono ? "\"" + sExe + "\" " : "") + "--port " + c_iPort + " --data \"" + p_Data + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            _proc = Process.Start(psi);
            // An empty handler together with BeginOutputReadLine keeps draining the redirected
            // output, so the process never blocks on a full pipe.
            _proc.OutputDataReceived += delegate { };
            _proc.BeginOutputReadLine();

            // Up to 100 checks 100 ms apart, about ten seconds in all.
            for (int i = 0; i < 100 && !m_Pocuva(); i++) Thread.Sleep(100);
            // A process that has already exited fails the start even if the port happens to
            // answer.
            if (_proc.HasExited || !m_Pocuva()) throw new InvalidOperationException("Stand-in pristupoveho bodu sa nespustil na porte " + c_iPort);
        }

        private static bool m_Pocuva()
        {
            // A successful TCP connect counts as listening, and the connection is closed at once.
            try { using (TcpClient tc = new TcpClient("127.0.0.1", c_iPort)) return true; }
            catch (SocketException) { return false; }
        }

        public void m_Zastav()
        {
            if (_proc == null) return;
            // Kill throws InvalidOperationException when the process has already exited; that is
            // ignored, and the field is cleared in either case.
            try { _proc.Kill(); _proc.WaitForExit(5000); } catch (InvalidOperationException) { }
            _proc = null;
        }

        /// <summary>Scenar so vsetkymi argumentmi, ktore posiela kniznica.</summary>
        public KurierApiResult m_Run(string a_sScenar, int a_iDocEntry, string a_sAdresar, string a_sSubor)
        {
            // Fills the remaining arguments with fixed values: the fixture's company, two zeros,
            // two false flags, and the same "13" that c_sUlozId stores as the object type.
            return p_Klient.m_Run(a_sScenar, p_Firma, a_iDocEntry, a_sAdresar, a_sSubor, 0, 0, false, false, "13", "");
        }

        public object m_Skalar(string a_sSql, string a_sIdDokladu, int a_iDocEntry)
        {
            using (IDbCommand cmd = p_Con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                // Binds the parameters named id and entry in the form the platform expects, so the
                // SQL must use exactly these names, as c_sUlozId does with :id and :entry.
                DbTovaren.m_Parameter(cmd, DbTovaren.m_NazovParametra(DbPlatform.Hana, "id"), a_sIdDokladu);
                DbTovaren.m_Parameter(cmd, DbTovaren.m_NazovParametra(DbPlatform.Hana, "entry"), a_iDocEntry);
                // Also used for statements that return no result set, such as the insert in
                // c_sUlozId; the return value is then ignored.
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            m_Zastav();
            // Stops the process first, then closes the connection, then deletes the files; a
            // locked file only leaves the temp tree behind.
            p_Con.Dispose();
            try { Directory.Delete(_sTemp, true); } catch (IOException) { }
        }
    }

    public class KurierApiTesty : IClassFixture<KurierProstredie>
    {
        /// <summary>
        /// The start value keeps the low 20 bits of the tick count and multiplies them by 100, so
        /// each run starts in a different range; Interlocked.Increment then gives each test a
        /// unique value. Low bits of 5 give 500, so the first test uses 501.
        /// </summary>
        private static int _iDocEntry = (Environment.TickCount & 0xFFFFF) * 100;

        /// <summary>
        /// Invoice template where {0} is the invoice number and {1} the single line amount. The
        /// total is fixed at 100.00, and the invalid-document test passes 99.00 so the line
        /// disagrees with it.
        /// </summary>
        private const string c_sFaktura =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
            "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            "<cbc:CustomizationID>urn:cen.eu:en16931:2017</cbc:CustomizationID><cbc:ID>{0}</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate>" +
            "<cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            "<cac:AccountingSupplierParty><cac:Party><cbc:EndpointID schemeID=\"0245\">2020202020</cbc:EndpointID><cac:PartyName><cbc:Name>Dodavatel s.r.o.</cbc:Name></cac:PartyName></cac:Party></cac:AccountingSupplierParty>" +
            "<cac:AccountingCustomerParty><cac:Party><cbc:EndpointID schemeID=\"0245\">1010101010</cbc:EndpointID></cac:Party></cac:AccountingCustomerParty>" +
            "<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=\"EUR\">100.00</cbc:LineExtensionAmount><cbc:PayableAmount currencyID=\"EUR\">120.00</cbc:PayableAmount></cac:LegalMonetaryTotal>" +
            "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:LineExtensionAmount currencyID=\"EUR\">{1}</cbc:LineExtensionAmount></cac:InvoiceLine></Invoice>";

        // ID odoslaneho dokladu do databazy firmy, ako ho po odoslani uklada kniznica (@CALLAZA_FXMLIO); STATUS_* ho berie odtial
        private const string c_sUlozId = "INSERT INTO \"@CALLAZA_FXMLIO\" (\"Code\", \"U_CALLAZA_SMER\", \"U_CALLAZA_OBJTYP\", \"U_CALLAZA_DOCENT\", \"U_CALLAZA_EPOST\","
            + " \"U_CALLAZA_ID\", \"U_CALLAZA_ODODAT\") SELECT COALESCE(MAX(CAST(\"Code\" AS INTEGER)), 0) + 1, 'O', '13', :entry, 'SFT', :id, CURRENT_TIMESTAMP FROM \"@CALLAZA_FXMLIO\"";

        private readonly KurierProstredie _p;

        public KurierApiTesty(KurierProstredie a_p)
        {
            _p = a_p;
        }

        private string m_Subor(string a_sCislo, string a_sRiadky)
        {
            string sMeno = a_sCislo + ".xml";
            // Writes the invoice into the output folder and returns only the file name, because
            // scenarios take the folder and the name separately.
            File.WriteAllText(Path.Combine(_p.p_Vystup, sMeno), string.Format(c_sFaktura, a_sCislo, a_sRiadky));
            return sMeno;
        }

        [Fact]
        public void OdoslanieAStavSft()
        {
            // A unique entry, so the ID row saved below belongs to this test alone.
            int iEntry = Interlocked.Increment(ref _iDocEntry);
            string sSubor = m_Subor("FA" + iEntry, "100.00");

            KurierApiResult val = _p.m_Run("VALIDATE_SFT_TEST", iEntry, _p.p_Vystup, sSubor);
            // The validation result reports IsValid as the text true or false.
            Assert.Equal("true", val.m_GetString("IsValid"));

            KurierApiResult odo = _p.m_Run("SEND_SFT_TEST", iEntry, _p.p_Vystup, sSubor);
            // The raw response becomes the failure message.
            Assert.True(odo.p_Success, odo.p_Raw);
            // pristupovy bod drzi presne odoslane UBL XML; ID dokladu a stav su v odpovedi kuriera
            Assert.Equal(File.ReadAllText(Path.Combine(_p.p_Vystup, sSubor)),
                File.ReadAllText(Path.Combine(_p.p_Data, "sft", "out", odo.p_IDdoklad + ".xml")));
            Assert.Equal("ACCEPTED", odo.p_StatusDoklad);
            // Saves the returned document ID for this entry so the status scenario can find it;
            // Code is the current maximum plus one, or 1 in an empty table.
            _p.m_Skalar(c_sUlozId, odo.p_IDdoklad, iEntry);

            KurierApiResult stav = _p.m_Run("STATUS_SFT_TEST", iEntry, "", "");
            // An empty error code means success.
            Assert.Equal("", stav.p_ErrorCode);
            Assert.Equal(odo.p_IDdoklad, stav.p_IDdoklad);
            Assert.Equal("DELIVERED", stav.p_StatusDoklad);
            // The message history lists every status in order.
            Assert.Equal(new[] { "ACCEPTED", "DELIVERED" }, stav.m_GetList("MsgStatus"));
        }

        [Fact]
        public void PrijemEdiNesieObsahVOdpovedi()
        {
            string sXml = string.Format(c_sFaktura, "PE1", "100.00");
            // A file placed in the access point's edi inbox becomes available for receiving.
            File.WriteAllText(Path.Combine(_p.p_Data, "edi", "inbox", "pe1.xml"), sXml);

            // Receiving needs no document entry, so 0 is passed.
            KurierApiResult kur = _p.m_Run("RECEIVE_EDI_TEST", 0, _p.p_Vystup, Guid.NewGuid().ToString("N"));
            Assert.Equal("", kur.p_ErrorCode);
            // The lists are parallel: the index of the file name picks the matching payload and
            // sender name. Inbox files written by other tests may be listed as well.
            int i = kur.m_GetList("MsgFile").IndexOf("pe1.xml");
            Assert.True(i >= 0, kur.p_Raw);
            Assert.Equal(sXml, kur.m_GetList("MsgPayload")[i]);
            Assert.Equal("Dodavatel s.r.o.", kur.m_GetList("MsgSenderName")[i]);
        }

        [Fact]
        public void PrijemSftPotvrdenaSpravaUzNepride()
        {
            File.WriteAllText(Path.Combine(_p.p_Data, "sft", "inbox", "ps1.xml"), string.Format(c_sFaktura, "PS1", "100.00"));

            KurierApiResult zoznam = _p.m_Run("RECEIVE_SFT_TEST", 0, "", "");
            int i = zoznam.m_GetList("MsgFile").IndexOf("ps1.xml");
            Assert.True(i >= 0, zoznam.p_Raw);
            // The index of ps1.xml picks its message ID from the parallel MsgId list.
            string sId = zoznam.m_GetList("MsgId")[i];

            // ACK je POST bez tela
            KurierApiResult ack = _p.m_Run("ACK_SFT_TEST", 0, sId, "");
            Assert.Equal("", ack.p_ErrorCode);
            Assert.Equal("ACKNOWLEDGED", ack.p_StatusDoklad);
            // A second receive shows that the acknowledged message is gone from the pending list.
            Assert.DoesNotContain(sId, _p.m_Run("RECEIVE_SFT_TEST", 0, "", "").m_GetList("MsgId"));
        }

        [Fact]
        public void PrijemFlwOdkazNaXmlZDetailu()
        {
            string sXml = string.Format(c_sFaktura, "PF1", "100.00");
            File.WriteAllText(Path.Combine(_p.p_Data, "flw", "inbox", "pf1.xml"), sXml);

            KurierApiResult zoznam = _p.m_Run("RECEIVE_FLW_TEST", 0, "", "");
            // If pf1.xml is not listed, IndexOf gives -1 and the lookup fails the test.
            string sId = zoznam.m_GetList("MsgId")[zoznam.m_GetList("MsgFile").IndexOf("pf1.xml")];

            // The detail scenario returns a URL to the stored XML, not the content itself.
            string sUrl = _p.m_Run("DETAIL_FLW_TEST", 0, sId, "").m_GetString("MsgXmlUrl");
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                // UTF-8 decoding makes the downloaded text compare equal to the written file.
                wc.Encoding = System.Text.Encoding.UTF8;
                Assert.Equal(sXml, wc.DownloadString(sUrl));
            }
        }

        [Fact]
        public void NeplatnyDokladNeprejdeValidaciouANeodide()
        {
            int iEntry = Interlocked.Increment(ref _iDocEntry);
            // The line amount of 99.00 disagrees with the fixed 100.00 total.
            string sSubor = m_Subor("FN" + iEntry, "99.00");

            KurierApiResult val = _p.m_Run("VALIDATE_FLW_TEST", iEntry, _p.p_Vystup, sSubor);
            Assert.Equal("false", val.m_GetString("IsValid"));
            // At least one issue must have the severity error.
            Assert.Contains("error", val.m_GetList("IssueSeverity"));

            KurierApiResult odo = _p.m_Run("SEND_FLW_TEST", iEntry, _p.p_Vystup, sSubor);
            Assert.False(odo.p_Success);
            // Sending stops with INVALID_DOCUMENT, so no ID is saved for this entry.
            Assert.Equal("INVALID_DOCUMENT", odo.p_ErrorCode);
            // bez ID od poskytovatela niet co zistovat - stav konci chybou
            KurierApiResult stav = _p.m_Run("STATUS_FLW_TEST", iEntry, "", "");
            Assert.Equal("", stav.p_IDdoklad);
            Assert.NotEqual("", stav.p_ErrorCode);
        }

        [Fact]
        public void ChybajuciSuborANeznamyScenarSuChybyVJson()
        {
            // A missing file yields CHYBA and an unknown scenario name yields SCENAR; both come
            // back as error codes in the result, not as exceptions.
            Assert.Equal("CHYBA", _p.m_Run("SEND_SFT_TEST", 1, _p.p_Vystup, "nie-je.xml").p_ErrorCode);
            Assert.Equal("SCENAR", _p.m_Run("SEND_XYZ_TEST", 1, "", "").p_ErrorCode);
        }
    }
}
