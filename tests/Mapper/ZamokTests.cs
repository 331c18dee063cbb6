/*
 * Tests the editor locks, whose passwords are kept in @CALLAZA_FNAS, and the rejection of a wrong
 * service key. Zamok holds static unlock and master state, so the constructor clears master mode
 * and locks everything before each test, and Dispose clears master mode again. Each test writes
 * the password columns through m_Hesla, queues prompt answers in a Dialogy object, and then checks
 * which prompts were asked, which messages were shown and what ended up stored.
 */
using System;
using CALLAZA.EFAKTURY.Mapper;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>
    /// Zamky editora (heslo v @CALLAZA_FNAS) a odmietnutie zleho servisneho kluca. Otazky na heslo a spravy su okna:
    /// testy potrebuju displej (tests/run.sh ich pusti pod xvfb-run).
    /// </summary>
    public class ZamokTests : IClassFixture<MapperDb>, IDisposable
    {
        private readonly MapperDb _db;

        public ZamokTests(MapperDb a_db)
        {
            _db = a_db;
            // xUnit builds a new instance for every test, so this reset runs before each one and
            // no test inherits an unlock.
            Zamok.m_ZrusMastra();
            Zamok.m_Zamkni();
        }

        public void Dispose()
        {
            Zamok.m_ZrusMastra();
        }

        private void m_Hesla(string a_sMapovanie, string a_sPrepisEds)
        {
            // Null arguments become DBNull so a column can be cleared, which the tests use to mean
            // that no password is set.
            _db.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_HESMAP\" = :p0, \"U_CALLAZA_HESEDS\" = :p1",
                (object)a_sMapovanie ?? DBNull.Value, (object)a_sPrepisEds ?? DBNull.Value);
        }

        private bool m_Dovoluje(Dialogy a_d, DruhZamku a_druh)
        {
            // The Dialogy scope covers only this one call; the tests read its recorded prompts and
            // messages afterwards.
            using (a_d)
                return Zamok.m_Dovoluje(_db.p_Data, a_druh, null);
        }

        [Fact]
        public void m_Dovoluje_BezHesla_ZmenuOdmietneBezOtazky()
        {
            // With no password set, the lock refuses at once without asking, even though an answer
            // is queued.
            m_Hesla(null, null);
            Dialogy d = new Dialogy("cokolvek");

            Assert.False(m_Dovoluje(d, DruhZamku.Mapovanie));
            Assert.Empty(d.p_Otazky);
            Assert.Contains("Heslo zámku nie je nastavené. Doplňte ho do @CALLAZA_FNAS.U_CALLAZA_HESMAP", Assert.Single(d.p_Spravy));
        }

        [Fact]
        public void m_Dovoluje_CitatelneHeslo_NaTretiPokusOdomkneAUloziHash()
        {
            m_Hesla("tajne", null);
            // The third answer matches; the second differs only in letter case and still fails, so
            // the comparison is case sensitive.
            Dialogy d = new Dialogy("zle", "Tajne", "tajne");

            Assert.True(m_Dovoluje(d, DruhZamku.Mapovanie));
            Assert.Equal(3, d.p_Otazky.Count);
            Assert.Empty(d.p_Spravy);
            // After a successful unlock against a plain-text password, the stored value is
            // replaced by a hash of it.
            string sUlozene = _db.p_Data.m_HesloZamku(DruhZamku.Mapovanie);
            Assert.True(Zamok.m_JeHash(sUlozene));
            Assert.True(Zamok.m_Sedi(sUlozene, "tajne"));
            Assert.False(Zamok.m_Sedi(sUlozene, "Tajne"));

            // odomknute sa uz nepyta; zamok prepisu EDS je iny a bez hesla odmietne
            Dialogy d2 = new Dialogy();
            Assert.True(m_Dovoluje(d2, DruhZamku.Mapovanie));
            Assert.Empty(d2.p_Otazky);
            Dialogy d3 = new Dialogy("tajne");
            Assert.False(m_Dovoluje(d3, DruhZamku.PrepisEds));
            Assert.Contains("U_CALLAZA_HESEDS", Assert.Single(d3.p_Spravy));

            // po zamknuti sa pyta znova, uz proti hashu
            Zamok.m_Zamkni();
            Dialogy d4 = new Dialogy("tajne");
            Assert.True(m_Dovoluje(d4, DruhZamku.Mapovanie));
            Assert.Single(d4.p_Otazky);
        }

        [Fact]
        public void m_Dovoluje_TriZlePokusyAleboZrusenie_Odmietne()
        {
            string sHash = Zamok.m_Zasifruj("tajne");
            m_Hesla(null, sHash);

            // Only three tries are allowed, so the fourth, correct answer is never asked, and the
            // stored hash stays unchanged.
            Dialogy d = new Dialogy("a", "b", "c", "tajne");
            Assert.False(m_Dovoluje(d, DruhZamku.PrepisEds));
            Assert.Equal(3, d.p_Otazky.Count);
            Assert.Equal("Heslo nesedí ani na tretí pokus.", Assert.Single(d.p_Spravy));
            Assert.Equal(sHash, _db.p_Data.m_HesloZamku(DruhZamku.PrepisEds));

            // A null answer is treated as cancelling the prompt: refused after one question, with
            // no message, and the lock stays closed.
            Dialogy d2 = new Dialogy(new string[] { null });
            Assert.False(m_Dovoluje(d2, DruhZamku.PrepisEds));
            Assert.Single(d2.p_Otazky);
            Assert.Empty(d2.p_Spravy);
            Assert.False(Zamok.m_JeOdomknute(DruhZamku.PrepisEds));
        }

        [Fact]
        public void m_OdomkniMastrom_ZlyKlucOdmietne()
        {
            m_Hesla(null, null);
            // A key that does not match is refused with a message, and master mode is not entered.
            Dialogy d = new Dialogy("2010-01-01 00:00");
            using (d)
                Assert.False(Zamok.m_OdomkniMastrom(null));
            Assert.Equal("Kľúč nesedí.", Assert.Single(d.p_Spravy));
            Assert.False(Zamok.m_JeMaster);
        }
    }
}
