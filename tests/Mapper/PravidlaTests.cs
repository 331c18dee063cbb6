/*
 * Exercises the mapper's data layer against a shared MapperDb fixture. Each test creates its own
 * rule set through m_NovaSada, then saves, edits or deletes rules or the set through p_Data and
 * reads them back. The version counter returned by m_Verzia is the common thread: every write
 * through p_Data is expected to raise it by exactly one. One test also drives MainForm through the
 * Dialogy helpers, which set private fields and invoke methods by name, to show a saved SQL rule
 * applied to a preview XML.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Mapper;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>
    /// Ulozenie, zmena a zmazanie pravidiel a sad cez Data editora: kazdy zapis zvysi verziu sady,
    /// pravidla sa po znovuotvoreni nacitaju tak, ako boli ulozene.
    /// </summary>
    public class PravidlaTests : IClassFixture<MapperDb>
    {
        private readonly MapperDb _db;

        public PravidlaTests(MapperDb a_db)
        {
            _db = a_db;
        }

        /// <summary>
        /// Saves a new active set with priority 5, keyed to MapperDb.c_sPartner, and passes the
        /// result of m_UlozSadu to the fixture's m_Zaloz; callers rely on s.p_Id being filled after
        /// the save.
        /// </summary>
        private Sada m_NovaSada(string a_sKod)
        {
            Sada s = new Sada { p_Kod = a_sKod, p_Nazov = "Sada " + a_sKod, p_TypKluca = "C", p_Kluc = MapperDb.c_sPartner, p_Priorita = 5, p_Aktivna = true };
            _db.m_Zaloz(_db.p_Data.m_UlozSadu(s));
            return s;
        }

        [Fact]
        public void m_Uloz_NovePravidloZmenaZmazanie_VerziaSadyRastie()
        {
            Sada s = m_NovaSada("TMAP1");
            // Creating the set already counts as one write, so a fresh set starts at version 1.
            Assert.Equal(1, _db.m_Verzia(s.p_Id));
            Sada nacitana = _db.p_Data.m_Sady().Single(x => x.p_Id == s.p_Id);
            Assert.Equal("TMAP1", nacitana.p_Kod);
            Assert.Equal("C", nacitana.p_TypKluca);
            Assert.True(nacitana.p_Aktivna);

            Pravidlo p = new Pravidlo { p_Sada = s.p_Id, p_Poradie = 1, p_Akcia = "SET", p_Ciel = "Invoice/cbc:Note", p_Vyskyt = "1",
                p_Zdroj = "C", p_Hodnota = "pevna 'hodnota'", p_Prepis = true, p_Aktivne = true };
            // The second rule reads its value from table DOC1, field Dscription, for every invoice
            // line ("*"), and leaves p_Prepis unset.
            Pravidlo p2 = new Pravidlo { p_Sada = s.p_Id, p_Poradie = 2, p_Akcia = "SET", p_Ciel = "Invoice/cac:InvoiceLine/cbc:Note", p_Vyskyt = "*",
                p_Zdroj = "F", p_Tabulka = "DOC1", p_Pole = "Dscription", p_Aktivne = true };
            // Each insert returns a new, distinct code; with one write for creation and one per
            // rule, the version becomes 1 + 2 = 3.
            string sCode = _db.p_Data.m_Uloz(p);
            string sCode2 = _db.p_Data.m_Uloz(p2);
            Assert.False(string.IsNullOrEmpty(sCode));
            Assert.NotEqual(sCode, sCode2);
            Assert.Equal(3, _db.m_Verzia(s.p_Id));

            // znovu otvorena sada: pravidla tak, ako sa ulozili
            List<Pravidlo> lst = _db.p_Data.m_Pravidla(s.p_Id);
            Pravidlo r = lst.Single(x => x.p_Code == sCode);
            // All stored fields are compared as one array, so a single mismatch shows the whole
            // row; the quotes inside the value must survive the round trip.
            Assert.Equal(new object[] { s.p_Id, 1, "SET", "Invoice/cbc:Note", "1", "C", "pevna 'hodnota'", true, true },
                new object[] { r.p_Sada, r.p_Poradie, r.p_Akcia, r.p_Ciel, r.p_Vyskyt, r.p_Zdroj, r.p_Hodnota, r.p_Prepis, r.p_Aktivne });
            Pravidlo r2 = lst.Single(x => x.p_Code == sCode2);
            Assert.Equal("DOC1.Dscription", r2.p_Tabulka + "." + r2.p_Pole);
            // p2 never set p_Prepis, so the value read back is the default false.
            Assert.False(r2.p_Prepis);

            // zmena ulozeneho pravidla ostava pod tym istym kodom
            p.p_Hodnota = "ina";
            // The update also counts as a write, so the version goes from 3 to 4.
            Assert.Equal(sCode, _db.p_Data.m_Uloz(p));
            Assert.Equal("ina", _db.p_Data.m_Pravidla(s.p_Id).Single(x => x.p_Code == sCode).p_Hodnota);
            Assert.Equal(4, _db.m_Verzia(s.p_Id));

            // After the delete only the second rule remains and the version reaches 5.
            _db.p_Data.m_Zmaz(p);
            Assert.Equal(new[] { sCode2 }, _db.p_Data.m_Pravidla(s.p_Id).Select(x => x.p_Code).ToArray());
            Assert.Equal(5, _db.m_Verzia(s.p_Id));
        }

        [Fact]
        public void SqlNaElementeHlavicky_PoUlozeniVNahladeXml()
        {
            Sada s = m_NovaSada("TMAP3");
            // Sets the mapping lock password, which the Dialogy answers below supply when the
            // editor asks for it.
            _db.m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_HESMAP\" = 'tajne'");
            // Zamok keeps its unlock state in static members, so the test locks before and after
            // to keep an unlock from leaking into other tests.
            Zamok.m_Zamkni();
            // The Dialogy scope answers the prompts this test triggers, with an SQL query and the
            // lock password.
            using (MainForm f = new MainForm(_db.p_Data))
            using (new Dialogy("SELECT 'AC-1' FROM DUMMY", "tajne"))
            {
                ((ComboBox)Dialogy.m_Pole(f, "_cmbTyp")).SelectedIndex = 0;
                // The form works on the set created above, assigned straight into its private
                // field.
                Dialogy.m_Pole(f, "_sada", s);
                Strom strom = (Strom)Dialogy.m_Pole(f, "_stromXml");
                // Selecting the AccountingCost header element makes the value and save actions
                // below apply to that element.
                strom.m_Vyber(strom.m_NajdiPodlaKluca("Invoice/cbc:AccountingCost"), true);
                Dialogy.m_Akcia(f, "m_Hodnota", true);
                Dialogy.m_Akcia(f, "m_Uloz");

                // XML z EDS pre vlozenu fakturu: nahlad uplatni ulozenu sadu ako sluzba
                Dialogy.m_Pole(f, "_iDocEntry", _db.p_DocEntry);
                // A minimal invoice with only an ID, so AccountingCost can only come from the
                // saved rule.
                Dialogy.m_Pole(f, "_sXmlEds", "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\""
                    + " xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\"><cbc:ID>1</cbc:ID></Invoice>");
                // The query returns a constant, so the preview must contain exactly that value
                // inside the newly created header element.
                Assert.Contains("<cbc:AccountingCost>AC-1</cbc:AccountingCost>", (string)Dialogy.m_Akcia(f, "m_XmlPoPravidlach"));
            }
            Zamok.m_Zamkni();
        }

        [Fact]
        public void m_UpravSadu_PremenovanieAVypnutie()
        {
            Sada s = m_NovaSada("TMAP2");
            s.p_Nazov = "Premenovana";
            s.p_Aktivna = false;
            // Renaming and deactivating is one more write: version 2 after creation.
            _db.p_Data.m_UpravSadu(s);

            Sada nacitana = _db.p_Data.m_Sady().Single(x => x.p_Id == s.p_Id);
            Assert.Equal("Premenovana", nacitana.p_Nazov);
            Assert.False(nacitana.p_Aktivna);
            Assert.Equal(2, _db.m_Verzia(s.p_Id));
        }
    }
}
