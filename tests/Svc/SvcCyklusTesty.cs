using System;
using System.Net;
using CALLAZA.EFAKTURY.Tests.Kurier;
using CALLAZA.EFAKTURY.Tests.Lib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Svc
{
    /// <summary>
    /// Beh sluzby (casovac -> m_Process) na firme z EfakturaDbProstredie s dodavkou postarov a stand-in
    /// pristupoveho bodu (KurierProstredie): jeden beh odosle vlozenu fakturu, zisti jej stav, prijme
    /// spravu zo schranky, zapise tep a log; rola SEND robi len odosielanie.
    /// </summary>
    public class SvcCyklusTesty : IClassFixture<KurierProstredie>, IClassFixture<EfakturaDbProstredie>
    {
        // doklady testu maju svoj den a @CALLAZA_FNAS.U_CALLAZA_DT ho berie ako prvy - faktury ostatnych testov beh nevidi
        private static readonly DateTime c_dtDen = new DateTime(2031, 3, 3);

        private readonly KurierProstredie _ap;
        private readonly EfakturaDbProstredie _p;

        public SvcCyklusTesty(KurierProstredie a_ap, EfakturaDbProstredie a_p)
        {
            _ap = a_ap;
            _p = a_p;
            SvcData.m_NastavSluzbu(_p, "A");
            _p.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_DT\" = :p0", c_dtDen);
        }

        private int m_Faktura()
        {
            int iEntry = _p.m_Faktura(2);
            _p.m_Vykonaj("UPDATE \"OINV\" SET \"DocDate\" = :p0 WHERE \"DocEntry\" = :p1", c_dtDen, iEntry);
            return iEntry;
        }

        private string m_Ecm2(int a_iEntry)
        {
            return (string)_p.m_Skalar("SELECT \"ActStatus\" FROM \"ECM2\" WHERE \"SrcObjType\" = '13' AND \"SrcObjAbs\" = :p0", a_iEntry);
        }

        /// <summary>Stav tepu tejto instancie po skoncenom behu (C s casom konca behu), inak null.</summary>
        private string m_Tep(SvcProces a_svc, string a_sRola)
        {
            return (string)_p.m_Skalar("SELECT \"U_CALLAZA_STAV\" FROM \"@CALLAZA_FSBEH\" WHERE COALESCE(\"U_CALLAZA_ROLA\", '') = :p0"
                + " AND \"U_CALLAZA_PID\" = :p1 AND \"U_CALLAZA_BEHDO\" IS NOT NULL", a_sRola, a_svc.p_Pid);
        }

        [Fact]
        public void Beh_OdosleZistiStavPrijmeZapiseTepALog()
        {
            int iEntry = m_Faktura();
            string sCislo = SvcData.m_DoSchranky(_ap, "CY");

            using (SvcProces svc = new SvcProces("", "RestZapnute", "false"))
            {
                Assert.True(svc.m_Cakaj(() => m_Tep(svc, "") == "C", 120), svc.m_Log());
                string sLog = svc.m_Log();

                Assert.Contains("Odoslanie 13/" + iEntry + " -> OK", sLog);
                Assert.Contains("Stav 13/" + iEntry + " -> ", sLog);
                // doručená (DELIVERED) = ECM2 Ok
                Assert.Equal("O", m_Ecm2(iEntry));
                Assert.Contains("Prijem posty: ", sLog);
                Assert.NotNull(SvcData.m_Prijata(_p, sCislo));

                Assert.Equal(0, svc.m_Zastav());
                Assert.Equal("Z", m_Tep(svc, ""));
            }
        }

        [Fact]
        public void RolaSend_RobiLenOdosielanie()
        {
            int iEntry = m_Faktura();
            string sCislo = SvcData.m_DoSchranky(_ap, "RS");

            using (SvcProces svc = new SvcProces("SEND", "RestZapnute", "false"))
            {
                Assert.True(svc.m_Cakaj(() => m_Tep(svc, "SEND") == "C", 120), svc.m_Log());
                string sLog = svc.m_Log();

                Assert.Contains("Odoslanie 13/" + iEntry + " -> OK", sLog);
                Assert.Equal("S", m_Ecm2(iEntry));
                Assert.DoesNotContain("Stav 13/", sLog);
                Assert.DoesNotContain("Prijem posty", sLog);
                Assert.Null(SvcData.m_Prijata(_p, sCislo));
            }
        }

        [Fact]
        public void RolaStat_ZistiStavCezPostaraOdoslania()
        {
            int iEntry = m_Faktura();
            _p.m_Vykonaj("INSERT INTO \"@CALLAZA_FPOSTAR\" (\"Code\", \"Name\", \"U_CALLAZA_KODP\", \"U_CALLAZA_TOK\") SELECT 'FLW', 'FLW', 'FLW', 'A'"
                + " WHERE NOT EXISTS (SELECT 1 FROM \"@CALLAZA_FPOSTAR\" WHERE \"Code\" = 'FLW')");
            // doklad odide cez REST postarom FLW; v rucnom rezime beh sluzby nerobi nic
            SvcData.m_NastavSluzbu(_p, "N");
            using (SvcProces svc = new SvcProces(""))
            {
                JObject o = null;
                Assert.True(svc.m_Cakaj(() => { try { return svc.m_Rest("POST", "doklad/13/" + iEntry + "/odosli?postar=FLW", null, out o) == 200; }
                    catch (WebException) { return false; } }, 60), svc.m_Log());
                Assert.True((bool)o["p_Odoslane"], o.ToString());
            }

            // beh sa na stav pyta postara FLW, ktorym doklad odisiel, nie predvoleneho SFT
            SvcData.m_NastavSluzbu(_p, "A");
            using (SvcProces svc = new SvcProces("STAT", "RestZapnute", "false"))
            {
                Assert.True(svc.m_Cakaj(() => m_Tep(svc, "STAT") == "C", 120), svc.m_Log());
                Assert.Equal("O", m_Ecm2(iEntry));
            }
        }
    }
}
