/*
 * Reads the supplier party out of a UBL Invoice or CreditNote message, or the customer party when
 * the document is self-billed, and looks up matching partner cards in the database. m_Zisti sets
 * up a DodavatelZoSpravy with empty values. m_ZXml and m_ZXmlKarta then fill in identifiers,
 * address, contact and IBAN, and m_Najdi runs the "SelectDodavatelPodlaId" query built from those
 * values. m_Najdi ranks the returned cards, picks the partner and writes a readable result into
 * p_Popis. XML problems are swallowed so the lookup works with whatever was read, and database
 * errors end up as text in p_Popis instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;


namespace CALLAZA.EFAKTURY.Lib.Api
{
    public static class Dodavatel
    {
        private const string c_sCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private const string c_sCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        /// <summary>
        /// The schemeID value by which m_JeGln recognises an identifier as a GLN; it is compared
        /// case-insensitively.
        /// </summary>
        private const string c_sGln = "0088";

        /// <summary>
        /// Never returns null. The outcome is always described in p_Popis, and candidate cards are
        /// in p_Kandidati.
        /// </summary>
        public static DodavatelZoSpravy m_Zisti(IDbConnection a_con, SqlSourceProvider a_sql, string a_sFirmaDb,
            Nastavenia a_nas, string a_sXml)
        {
            // Every string starts as "" because the later steps read .Length and concatenate these
            // values directly. A null here would throw, and inside m_ZXml that exception would be
            // silently swallowed.
            DodavatelZoSpravy o = new DodavatelZoSpravy();
            o.p_Nazov = "";
            o.p_IcDph = "";
            o.p_Dic = "";
            o.p_Ico = "";
            o.p_CisloDokladu = "";
            o.p_CardCode = "";
            o.p_CardName = "";
            o.p_CardTyp = "";
            o.p_Popis = "";
            o.p_Samo = false;
            o.p_Endpoint = "";
            o.p_EndpointSchema = "";
            o.p_Gln = "";
            o.p_PartyId = "";
            o.p_PartyIdSchema = "";
            o.p_Ulica = "";
            o.p_Mesto = "";
            o.p_Psc = "";
            o.p_Krajina = "";
            o.p_Kontakt = "";
            o.p_Telefon = "";
            o.p_Email = "";
            o.p_Iban = "";
            o.p_Kandidati = new List<string[]>();

            m_ZXml(a_sXml, o);

            // The database is queried only if at least one of these four values was read. A
            // message carrying only a name is still searched for by name.
            if (o.p_Nazov.Length == 0 && o.p_IcDph.Length == 0 && o.p_Dic.Length == 0 && o.p_Ico.Length == 0)
            {
                o.p_Popis = "V sprave sa nenasiel dodavatel ani jeho identifikatory.";
                return o;
            }

            m_Najdi(a_con, a_sql, a_sFirmaDb, a_nas, o);
            return o;
        }


        // ==============================================================
        // Hodnoty dodavatela priamo zo spravy.
        // ==============================================================
        private static void m_ZXml(string a_sXml, DodavatelZoSpravy a_d)
        {
            // Null or empty input leaves every value empty, so m_Zisti returns the "nothing found
            // in the message" text.
            if (String.IsNullOrEmpty(a_sXml))
                return;

            // Any failure, such as malformed XML, is caught here. Values assigned before the
            // failure are kept.
            try
            {
                XmlDocument x = new XmlDocument();
                x.PreserveWhitespace = false;
                x.LoadXml(a_sXml);

                XmlNamespaceManager nsm = new XmlNamespaceManager(x.NameTable);
                nsm.AddNamespace("cac", c_sCac);
                nsm.AddNamespace("cbc", c_sCbc);

                // The Invoice or CreditNote may be the root or nested inside an envelope; m_Doklad
                // finds it either way.
                XmlNode dok = m_Doklad(x);
                if (dok == null)
                    return;

                a_d.p_CisloDokladu = m_Txt(dok.SelectSingleNode("cbc:ID", nsm));
                // The union path reads whichever type code the document has. A self-billing code
                // switches the party read below from the supplier to the customer.
                a_d.p_Samo = m_JeSamo(m_Txt(dok.SelectSingleNode("cbc:InvoiceTypeCode | cbc:CreditNoteTypeCode", nsm)));

                XmlNode party = dok.SelectSingleNode(
                    a_d.p_Samo ? "cac:AccountingCustomerParty/cac:Party" : "cac:AccountingSupplierParty/cac:Party", nsm);
                if (party == null)
                    return;

                // The registered legal name is preferred; the trade name is used only when the
                // legal name is missing or empty.
                a_d.p_Nazov = m_Prve(m_Txt(party.SelectSingleNode("cac:PartyLegalEntity/cbc:RegistrationName", nsm)),
                                     m_Txt(party.SelectSingleNode("cac:PartyName/cbc:Name", nsm)));

                // m_Cislo removes spaces, so "SK 2020 123 456" becomes "SK2020123456".
                a_d.p_IcDph = m_Cislo(m_Txt(party.SelectSingleNode("cac:PartyTaxScheme/cbc:CompanyID", nsm)));
                a_d.p_Ico = m_Cislo(m_Txt(party.SelectSingleNode("cac:PartyLegalEntity/cbc:CompanyID", nsm)));

                // DIC je v IC DPH za dvojpismenovou krajinou. Ak sa neda odvodit,
                // zostava prazdne.
                if (a_d.p_IcDph.Length > 2 && Char.IsLetter(a_d.p_IcDph[0]) && Char.IsLetter(a_d.p_IcDph[1]))
                {
                    // For "SK2020123456" this gives "2020123456". If anything after the two
                    // letters is not a digit, as in "SK2020-12", the DIC stays empty.
                    string sCislo = a_d.p_IcDph.Substring(2);
                    if (m_LenCislice(sCislo))
                        a_d.p_Dic = sCislo;
                }

                // Runs only when a party element exists. Its own catch means a failure there loses
                // only the extra details, not the identifiers already set.
                m_ZXmlKarta(dok, party, nsm, a_d);
            }
            catch
            {
                // Nezname XML. Partner sa potom hlada len podla toho, co sa podari.
            }
        }

        // ----------------------------------------------------------
        // Dalsie udaje o dodavatelovi zo spravy.
        // ----------------------------------------------------------
        private static void m_ZXmlKarta(XmlNode a_dok, XmlNode a_party, XmlNamespaceManager a_nsm, DodavatelZoSpravy a_d)
        {
            try
            {
                XmlNode endp = a_party.SelectSingleNode("cbc:EndpointID", a_nsm);
                a_d.p_Endpoint = m_Txt(endp);
                a_d.p_EndpointSchema = m_Atr(endp, "schemeID");

                // The first ID fills PartyId and its scheme. The GLN is overwritten by each ID
                // that qualifies, so the last qualifying ID wins.
                XmlNodeList ids = a_party.SelectNodes("cac:PartyIdentification/cbc:ID", a_nsm);
                if (ids != null)
                    foreach (XmlNode id in ids)
                    {
                        if (a_d.p_PartyId.Length == 0)
                        {
                            a_d.p_PartyId = m_Txt(id);
                            a_d.p_PartyIdSchema = m_Atr(id, "schemeID");
                        }
                        if (m_JeGln(id))
                            a_d.p_Gln = m_Txt(id);
                    }

                // GLN sa niekedy posiela iba ako endpoint, bez PartyIdentification.
                if (a_d.p_Gln.Length == 0 && m_JeGln(endp))
                    a_d.p_Gln = a_d.p_Endpoint;

                XmlNode addr = a_party.SelectSingleNode("cac:PostalAddress", a_nsm);
                if (addr != null)
                {
                    string sUlica = m_Txt(addr.SelectSingleNode("cbc:StreetName", a_nsm));
                    string sCislo = m_Txt(addr.SelectSingleNode("cbc:BuildingNumber", a_nsm));
                    // Joining and trimming means a missing street or number leaves no stray space,
                    // for example "Hlavna" and "12" give "Hlavna 12". AdditionalStreetName is used
                    // only when both parts are empty.
                    a_d.p_Ulica = (sUlica + " " + sCislo).Trim();
                    if (a_d.p_Ulica.Length == 0)
                        a_d.p_Ulica = m_Txt(addr.SelectSingleNode("cbc:AdditionalStreetName", a_nsm));
                    a_d.p_Mesto = m_Txt(addr.SelectSingleNode("cbc:CityName", a_nsm));
                    a_d.p_Psc = m_Txt(addr.SelectSingleNode("cbc:PostalZone", a_nsm));
                    a_d.p_Krajina = m_Txt(addr.SelectSingleNode("cac:Country/cbc:IdentificationCode", a_nsm));
                }

                XmlNode con = a_party.SelectSingleNode("cac:Contact", a_nsm);
                if (con != null)
                {
                    a_d.p_Kontakt = m_Txt(con.SelectSingleNode("cbc:Name", a_nsm));
                    a_d.p_Telefon = m_Txt(con.SelectSingleNode("cbc:Telephone", a_nsm));
                    a_d.p_Email = m_Txt(con.SelectSingleNode("cbc:ElectronicMail", a_nsm));
                }

                // The IBAN is taken from the document's first PaymentMeans, not from the party
                // element.
                a_d.p_Iban = m_Txt(a_dok.SelectSingleNode("cac:PaymentMeans/cac:PayeeFinancialAccount/cbc:ID", a_nsm));
            }
            catch
            {
                // necham prazdne
            }
        }

        /// <summary>
        /// The root is checked first. After that, all elements are searched in document order by
        /// local name, so the namespace prefix does not matter. Returns the first match, or null.
        /// </summary>
        private static XmlNode m_Doklad(XmlDocument a_x)
        {
            XmlNode root = a_x.DocumentElement;
            if (root != null && m_JeDoklad(root.LocalName))
                return root;

            foreach (XmlNode node in a_x.GetElementsByTagName("*"))
                if (m_JeDoklad(node.LocalName))
                    return node;

            return null;
        }

        private static bool m_JeDoklad(string a_s)
        {
            return a_s == "Invoice" || a_s == "CreditNote";
        }

        /// <summary>
        /// A null or blank code counts as not self-billed, so the supplier party is read.
        /// </summary>
        private static bool m_JeSamo(string a_sKod)
        {
            string s = (a_sKod ?? "").Trim();
            // 389 = samofakturácia, 261 = dobropis v samofakturácii.
            return s == "389" || s == "261";
        }


        // ==============================================================
        // Hladanie partnera v databaze. Najdu sa aj karty opacneho typu;
        // partner sa vsak nastavi len z karty ziadaneho typu.
        // ==============================================================
        private static void m_Najdi(IDbConnection a_con, SqlSourceProvider a_sql, string a_sFirmaDb,
            Nastavenia a_nas, DodavatelZoSpravy a_d)
        {
            // If an error happens while rows are being read, p_PocetKandidatov may already be
            // above zero while p_Kandidati stays empty. This is because the candidate list is
            // filled only after the reader finishes.
            try
            {
                // Values for the SQL template. Text values are quote-escaped by m_Lit, column
                // names are limited to identifiers by m_Stlpec, and the database prefix is built
                // by m_Prefix.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["FirmaDB"] = m_Prefix(a_sql, a_sFirmaDb);
                dic["Ico"] = m_Lit(a_d.p_Ico);
                dic["Dic"] = m_Lit(a_d.p_Dic);
                dic["IcDph"] = m_Lit(a_d.p_IcDph);
                dic["Nazov"] = m_Lit(a_d.p_Nazov);
                // Gives the same result as m_StlpecIco and m_StlpecDic, so callers and this query
                // agree on the column names.
                dic["StlpecIco"] = m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerIco, "AddID");
                dic["StlpecDic"] = m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerDic, "VatIdUnCmp");


                // Kandidati spravneho typu idu prvi, za nimi karty opacneho typu.
                List<string[]> spravne = new List<string[]>();
                List<string[]> ostatne = new List<string[]>();

                using (IDbCommand cmd = a_con.CreateCommand())
                {
                    cmd.CommandText = a_sql.m_GetSelect("SelectDodavatelPodlaId", dic);
                    cmd.CommandTimeout = 30;

                    using (IDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Counts every row, whichever card type it has.
                            a_d.p_PocetKandidatov++;
                            string sKod = m_S(rd, "CardCode");
                            string sNazov = m_S(rd, "CardName");
                            string sTyp = m_S(rd, "CardType");
                            // The flag is compared as text after m_S. Any value other than "1",
                            // including a missing column, marks the card as not valid.
                            bool bPlatny = m_S(rd, "Platny") == "1";

                            // Only type "S" is shown as supplier; every other type is shown as
                            // customer.
                            string sPopis = sKod + "   " + sNazov + "   (" + (sTyp == "S" ? "dodávateľ" : "odberateľ")
                                + (bPlatny ? "" : ", NEPLATNÝ") + ")";

                            // The type comparison ignores case. Within each list, rows keep the
                            // order in which the query returned them.
                            if (String.Equals(sTyp, a_d.p_ZiadanyTyp, StringComparison.OrdinalIgnoreCase))
                                spravne.Add(new string[] { sKod, sPopis, sTyp, sNazov });
                            else
                                ostatne.Add(new string[] { sKod, sPopis, sTyp, sNazov });
                        }
                    }
                }

                // Only the code and the description reach p_Kandidati; the type and name are used
                // only to choose the partner below.
                foreach (string[] k in spravne)
                    a_d.p_Kandidati.Add(new string[] { k[0], k[1] });
                foreach (string[] k in ostatne)
                    a_d.p_Kandidati.Add(new string[] { k[0], k[1] });

                // The partner is the first row of the requested type. Cards of the opposite type
                // never become the partner, even when they are the only match.
                if (spravne.Count > 0)
                {
                    a_d.p_CardCode = spravne[0][0];
                    a_d.p_CardName = spravne[0][3];
                    a_d.p_CardTyp = spravne[0][2];
                }

                string sRola = a_d.p_Samo ? "odberatel" : "dodavatel";

                // There are three outcomes: no rows, only opposite-type rows, or a match. For
                // example, 3 rows with one of the requested type give "Partner <code> <name>
                // (dodavatel), kandidatov 3".
                if (a_d.p_PocetKandidatov == 0)
                    a_d.p_Popis = "Partner sa nenasiel. Hladalo sa podla ICO '" + a_d.p_Ico + "', DIC '" + a_d.p_Dic + "', " +
                        "IC DPH '" + a_d.p_IcDph + "', nazvu '" + a_d.p_Nazov + "'.";
                else if (spravne.Count == 0)
                    a_d.p_Popis = "Karta " + sRola + "a sa nenasla, hoci kandidatov je " + a_d.p_PocetKandidatov +
                        " - su to karty opacneho typu. Partner zostal prazdny; vyber ho z kandidatov alebo zaloz kartu.";
                else
                    a_d.p_Popis = "Partner " + a_d.p_CardCode + " " + a_d.p_CardName + " (" + sRola + ")" +
                        (a_d.p_PocetKandidatov > 1 ? ", kandidatov " + a_d.p_PocetKandidatov : "");
            }
            catch (Exception ex)
            {
                a_d.p_Popis = "Hladanie partnera zlyhalo: " + ex.Message;
            }
        }


        // ----------------------------------------------------------
        // Nazov stlpca v tabulke partnerov OCRD.
        // V nastaveniach moze byt aj s predponou "OCRD.", pouzije sa len stlpec.
        // Nesmie to byt akykolvek text: ide priamo do zostavovaneho SELECT-u.
        // ----------------------------------------------------------
        private static string m_Stlpec(string a_sNastavenie, string a_sPredvolba)
        {
            // For example, "OCRD.U_Ico" becomes "U_Ico", and the prefix check ignores case.
            // Anything empty, starting with a digit, or containing a space, dot, quote or
            // semicolon falls back to the default column.
            string s = (a_sNastavenie ?? "").Trim();
            if (s.StartsWith("OCRD.", StringComparison.OrdinalIgnoreCase))
                s = s.Substring(5);

            if (s.Length == 0)
                return a_sPredvolba;

            if (!Char.IsLetter(s[0]) && s[0] != '_')
                return a_sPredvolba;

            foreach (char c in s)
                if (!Char.IsLetterOrDigit(c) && c != '_')
                    return a_sPredvolba;

            return s;
        }

        /// <summary>
        /// Public so other code can use the same checked column name as the lookup query.
        /// </summary>
        public static string m_StlpecIco(Nastavenia a_nas)
        {
            return m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerIco, "AddID");
        }

        public static string m_StlpecDic(Nastavenia a_nas)
        {
            return m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerDic, "VatIdUnCmp");
        }


        // ==============================================================
        // Pomocne.
        // ==============================================================
        private static string m_Cislo(string a_s)
        {
            // Removes ordinary and non-breaking spaces only; tabs and other separators stay. Null
            // becomes "".
            return (a_s ?? "").Trim().Replace(" ", "").Replace("\u00A0", "");
        }

        private static bool m_LenCislice(string a_s)
        {
            // An empty string is not treated as all digits, so no empty DIC is produced.
            // Char.IsDigit also accepts non-Latin decimal digits.
            if (String.IsNullOrEmpty(a_s))
                return false;

            foreach (char c in a_s)
                if (!Char.IsDigit(c))
                    return false;

            return true;
        }

        private static string m_Txt(XmlNode a_n)
        {
            // InnerText joins the text of all descendants, so an element with children yields
            // their combined text.
            return a_n == null ? "" : (a_n.InnerText ?? "").Trim();
        }

        private static string m_Atr(XmlNode a_n, string a_sMeno)
        {
            if (a_n == null || a_n.Attributes == null)
                return "";

            XmlAttribute a = a_n.Attributes[a_sMeno];
            return a == null ? "" : (a.Value ?? "").Trim();
        }

        /// <summary>
        /// Both conditions are needed: schemeID must equal c_sGln, and the element must have
        /// non-empty text.
        /// </summary>
        private static bool m_JeGln(XmlNode a_n)
        {
            return a_n != null
                && String.Equals(m_Atr(a_n, "schemeID"), c_sGln, StringComparison.OrdinalIgnoreCase)
                && m_Txt(a_n).Length > 0;
        }

        private static string m_Prve(string a_s1, string a_s2)
        {
            return String.IsNullOrEmpty(a_s1) ? (a_s2 ?? "") : a_s1;
        }

        private static string m_Lit(string a_s)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL string literal; for
            // example O'Neil becomes O''Neil. No other characters are changed.
            return (a_s ?? "").Replace("'", "''");
        }

        private static string m_S(IDataReader a_rd, string a_sMeno)
        {
            // A missing column (GetOrdinal throws) or a failed conversion gives "" rather than an
            // exception.
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch
            {
                return "";
            }
        }

        private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
        {
            // With no database name the prefix is "", so table names in the query stay
            // unqualified.
            if (String.IsNullOrEmpty(a_sDb))
                return "";
            // HANA gets a quoted schema such as "DB". with inner quotes doubled. Other platforms
            // get a bracketed database name such as [DB].dbo., so "my]db" becomes "[my]]db].dbo.".
            return a_sql.p_Platform == DbPlatform.Hana
                ? "\"" + a_sDb.Replace("\"", "\"\"") + "\"."
                : "[" + a_sDb.Replace("]", "]]") + "].dbo.";
        }
    }
}
