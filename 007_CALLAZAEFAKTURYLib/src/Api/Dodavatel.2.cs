using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    public class DodavatelZoSpravy
    {
        public string p_Nazov { get; set; }
        public string p_IcDph { get; set; }
        public string p_Dic { get; set; }
        public string p_Ico { get; set; }

        public string p_CisloDokladu { get; set; }

        public string p_CardCode { get; set; }
        public string p_CardName { get; set; }
        public string p_CardTyp { get; set; }
        /// <summary>
        /// Number of rows from the search; the first row fills the CardCode fields.
        /// </summary>
        public int p_PocetKandidatov { get; set; }

        public IList<string[]> p_Kandidati { get; set; }
        public string p_Popis { get; set; }

        /// <summary>
        /// Samofakturacia (typ 389/261): partnerom je odberatel zo spravy, nie dodavatel.
        /// </summary>
        public bool p_Samo { get; set; }
        /// <summary>
        /// Typ karty OP (OCRD.CardType), ktory sa k sprave hlada a zaklada: C pri samofakturacii,
        /// inak S.
        /// </summary>
        public string p_ZiadanyTyp { get { return p_Samo ? "C" : "S"; } }

        // Elektronicka adresa a ine identifikatory partnera (cbc:EndpointID, cac:PartyIdentification).
        public string p_Endpoint { get; set; }
        public string p_EndpointSchema { get; set; }
        public string p_Gln { get; set; }
        public string p_PartyId { get; set; }
        public string p_PartyIdSchema { get; set; }

        // Adresa (cac:PostalAddress).
        public string p_Ulica { get; set; }
        public string p_Mesto { get; set; }
        public string p_Psc { get; set; }
        public string p_Krajina { get; set; }

        // Kontakt a banka (cac:Contact, cac:PaymentMeans).
        public string p_Kontakt { get; set; }
        public string p_Telefon { get; set; }
        public string p_Email { get; set; }
        public string p_Iban { get; set; }
    }

#if DODAVATEL_STARY // older copy of Dodavatel (Api/Dodavatel.cs)
    public static class Dodavatel
    {
        private const string c_sCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private const string c_sCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        /// <summary>
        /// Never throws for XML or database errors; outcome and failure are reported in p_Popis,
        /// with empty strings where nothing was found.
        /// </summary>
        public static DodavatelZoSpravy m_Zisti(IDbConnection a_con, SqlSourceProvider a_sql, string a_sFirmaDb,
            Nastavenia a_nas, string a_sXml)
        {
            DodavatelZoSpravy oRes = new DodavatelZoSpravy();
            oRes.p_Nazov = "";
            oRes.p_IcDph = "";
            oRes.p_Dic = "";
            oRes.p_Ico = "";
            oRes.p_CisloDokladu = "";
            oRes.p_CardCode = "";
            oRes.p_CardName = "";
            oRes.p_CardTyp = "";
            oRes.p_Popis = "";
            oRes.p_Kandidati = new List<string[]>();

            m_ZXml(a_sXml, oRes);

            // The database is queried only when the message gave at least one identifier or a
            // name.
            if (oRes.p_Nazov.Length == 0 && oRes.p_IcDph.Length == 0 && oRes.p_Dic.Length == 0 && oRes.p_Ico.Length == 0)
            {
                oRes.p_Popis = "V sprave sa nenasiel dodavatel ani jeho identifikatory.";
                return oRes;
            }

            m_Najdi(a_con, a_sql, a_sFirmaDb, a_nas, oRes);
            return oRes;
        }

        #region "Sprava"

        private static void m_ZXml(string a_sXml, DodavatelZoSpravy a_d)
        {
            if (String.IsNullOrEmpty(a_sXml))
            {
                return;
            }
            // A malformed message leaves the fields read so far, or empty ones, without an error
            // text.
            try
            {
                XmlDocument oDoc = new XmlDocument() { PreserveWhitespace = false };
                oDoc.LoadXml(a_sXml);

                XmlNamespaceManager oNms = new XmlNamespaceManager(oDoc.NameTable);
                oNms.AddNamespace("cac", c_sCac);
                oNms.AddNamespace("cbc", c_sCbc);

                XmlNode oDoklad = m_Doklad(oDoc);
                if (oDoklad == null)
                {
                    return;
                }
                a_d.p_CisloDokladu = m_Txt(oDoklad.SelectSingleNode("cbc:ID", oNms));

                XmlNode oParty = oDoklad.SelectSingleNode("cac:AccountingSupplierParty/cac:Party", oNms);
                if (oParty == null)
                {
                    return;
                }

                // The registered legal name is preferred; the trading name is used only when it is
                // missing or empty.
                a_d.p_Nazov = m_Prve(
                    m_Txt(oParty.SelectSingleNode("cac:PartyLegalEntity/cbc:RegistrationName", oNms)),
                    m_Txt(oParty.SelectSingleNode("cac:PartyName/cbc:Name", oNms)));

                // Spaces and non-breaking spaces are removed so "SK 2020 123 456" compares as
                // SK2020123456.
                a_d.p_IcDph = m_Cislo(m_Txt(oParty.SelectSingleNode("cac:PartyTaxScheme/cbc:CompanyID", oNms)));
                a_d.p_Ico = m_Cislo(m_Txt(oParty.SelectSingleNode("cac:PartyLegalEntity/cbc:CompanyID", oNms)));

                // IC DPH zacina kodom krajiny, DIC su cislice za nim.
                if (a_d.p_IcDph.Length > 2 && Char.IsLetter(a_d.p_IcDph[0]) && Char.IsLetter(a_d.p_IcDph[1]))
                {
                    string sZvysok = a_d.p_IcDph.Substring(2);
                    if (m_LenCislice(sZvysok))
                    {
                        a_d.p_Dic = sZvysok;
                    }
                }
            }
            catch
            {
                return;
            }
        }

        private static XmlNode m_Doklad(XmlDocument a_x)
        {
            XmlNode oRoot = a_x.DocumentElement;
            // The document may be wrapped in an envelope, so descendants are searched in document
            // order when the root is not Invoice or CreditNote. Matching is by local name,
            // ignoring namespace.
            if (oRoot != null && m_JeDoklad(oRoot.LocalName))
            {
                return oRoot;
            }
            foreach (XmlNode oNode in a_x.GetElementsByTagName("*"))
            {
                if (m_JeDoklad(oNode.LocalName))
                {
                    return oNode;
                }
            }
            return null;
        }

        private static bool m_JeDoklad(string a_s)
        {
            return a_s == "Invoice" || a_s == "CreditNote";
        }

        #endregion

        #region "OCRD"

        private static void m_Najdi(IDbConnection a_con, SqlSourceProvider a_sql, string a_sFirmaDb,
            Nastavenia a_nas, DodavatelZoSpravy a_d)
        {
            try
            {
                Dictionary<string, string> dicPar = new Dictionary<string, string>();
                // Overrides the provider's FirmaDB for this query with the database passed in,
                // quoted per the provider's platform.
                dicPar["FirmaDB"] = m_Prefix(a_sql, a_sFirmaDb);
                // Identifier values are quoted only for single-quoted SQL literals; the statement
                // must place them inside quotes.
                dicPar["Ico"] = m_Lit(a_d.p_Ico);
                dicPar["Dic"] = m_Lit(a_d.p_Dic);
                dicPar["IcDph"] = m_Lit(a_d.p_IcDph);
                dicPar["Nazov"] = m_Lit(a_d.p_Nazov);
                // Configured column names pass only the identifier check in m_Stlpec, since they
                // are inserted unquoted.
                dicPar["StlpecIco"] = m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerIco, "AddID");
                dicPar["StlpecDic"] = m_Stlpec(a_nas == null ? "" : a_nas.p_PartnerDic, "VatIdUnCmp");

                using (IDbCommand oCmd = a_con.CreateCommand())
                {
                    oCmd.CommandText = a_sql.m_GetSelect("SelectDodavatelPodlaId", dicPar);
                    oCmd.CommandTimeout = 30;
                    using (IDataReader oRd = oCmd.ExecuteReader())
                    {
                        while (oRd.Read())
                        {
                            a_d.p_PocetKandidatov++;
                            string sCode = m_S(oRd, "CardCode");
                            string sName = m_S(oRd, "CardName");
                            string sTyp = m_S(oRd, "CardType");
                            // Only the literal string "1" marks a partner as valid; any other
                            // value, including NULL, counts as not valid.
                            bool bPlatny = m_S(oRd, "Platny") == "1";
                            a_d.p_Kandidati.Add(new string[] {
                                sCode,
                                sCode + "   " + sName + "   (" + (sTyp == "S" ? "dodávateľ" : "odberateľ") + (bPlatny ? "" : ", NEPLATNÝ") + ")"
                            });
                            // Prvý je zároveň predvolba, rozhodne o ňom zoradenie kandidátov v SQL.
                            if (a_d.p_PocetKandidatov <= 1)
                            {
                                a_d.p_CardCode = sCode;
                                a_d.p_CardName = sName;
                                a_d.p_CardTyp = sTyp;
                            }
                        }
                    }
                }

                if (a_d.p_PocetKandidatov == 0)
                {
                    a_d.p_Popis = "Partner sa nenasiel. Hladalo sa podla ICO '" + a_d.p_Ico + "', DIC '" + a_d.p_Dic
                        + "', IC DPH '" + a_d.p_IcDph + "', nazvu '" + a_d.p_Nazov + "'.";
                }
                else
                {
                    a_d.p_Popis = "Partner " + a_d.p_CardCode + " " + a_d.p_CardName + " ("
                        + (a_d.p_CardTyp == "S" ? "dodavatel" : "odberatel") + ")"
                        + (a_d.p_PocetKandidatov > 1 ? ", kandidatov " + a_d.p_PocetKandidatov.ToString() : "");
                }
            }
            catch (Exception oEx)
            {
                a_d.p_Popis = "Hladanie partnera zlyhalo: " + oEx.Message;
            }
        }

        /// <summary>Povoli len holy nazov stlpca, cokolvek ineho spadne na predvolbu.</summary>
        private static string m_Stlpec(string a_sNastavenie, string a_sPredvolba)
        {
            string s = (a_sNastavenie ?? "").Trim();
            // An optional OCRD. qualifier is dropped, so OCRD.AddID and AddID mean the same.
            if (s.StartsWith("OCRD.", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(5);
            }
            if (s.Length == 0)
            {
                return a_sPredvolba;
            }
            // Allows letters, digits and underscore starting with a letter or underscore; a space,
            // dot or bracket makes the whole setting revert to the default.
            if (!Char.IsLetter(s[0]) && s[0] != '_')
            {
                return a_sPredvolba;
            }
            foreach (char cZnak in s)
            {
                if (!Char.IsLetterOrDigit(cZnak) && cZnak != '_')
                {
                    return a_sPredvolba;
                }
            }
            return s;
        }

        private static string m_Cislo(string a_s)
        {
            return (a_s ?? "").Trim().Replace(" ", "").Replace("\u00A0", "");
        }

        private static bool m_LenCislice(string a_s)
        {
            if (String.IsNullOrEmpty(a_s))
            {
                return false;
            }
            foreach (char cZnak in a_s)
            {
                if (!Char.IsDigit(cZnak))
                {
                    return false;
                }
            }
            return true;
        }

        private static string m_Txt(XmlNode a_n)
        {
            return (a_n != null) ? (a_n.InnerText ?? "").Trim() : "";
        }

        private static string m_Prve(string a_s1, string a_s2)
        {
            return String.IsNullOrEmpty(a_s1) ? (a_s2 ?? "") : a_s1;
        }

        private static string m_Lit(string a_s)
        {
            return (a_s ?? "").Replace("'", "''");
        }

        private static string m_S(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                // A missing column or conversion error yields an empty string, so statements may
                // omit columns such as Platny.
                int nStlpec = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(nStlpec) ? "" : Convert.ToString(a_rd.GetValue(nStlpec)).Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Same quoting as SqlSourceProvider.m_Prefix, chosen by the provider's platform.
        /// </summary>
        private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
        {
            if (String.IsNullOrEmpty(a_sDb))
            {
                return "";
            }
            return (a_sql.p_Platform != DbPlatform.Hana) ? "[" + a_sDb.Replace("]", "]]") + "].dbo." : "\"" + a_sDb.Replace("\"", "\"\"") + "\".";
        }

        #endregion
    }
#endif
}
