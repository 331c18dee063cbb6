/*
 * Parses a delivery XML string into a Balik without throwing: each problem is appended to p_Chyby
 * and parsing goes on where it can, so one pass reports as many faults as possible. m_Nacitaj
 * checks the root, reads the header attributes and the optional embedded structure, then walks
 * each Postar block and hands every Zaznam element to m_Zaznam. m_Zaznam returns null for a record
 * it rejects. The checksum rule read from the root is passed down so that each record's suma can
 * be verified against it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Format dodavky.
    ///
    /// <code>
    /// &lt;KurierApiDodavka rezim="pridat" verzia="2512.21.01" vydane="..." vydal="nejaky_login" sucet="1"&gt;
    ///   &lt;Popis&gt;...&lt;/Popis&gt;
    ///   &lt;KurierApiStruktura&gt; ... &lt;/KurierApiStruktura&gt;
    ///   &lt;Postar kurier="OR"&gt;
    ///     &lt;Zaznam tabulka="KCNC" kluc="ZASIELKA_SERVIS" rodic="" odkaz="" verzia="3803.25.120" suma="..."&gt;
    ///       &lt;H s="KLUC"&gt;ZASIELKA_SERVIS&lt;/H&gt;
    ///     &lt;/Zaznam&gt;
    ///   &lt;/Postar&gt;
    /// &lt;/KurierApiDodavka&gt;
    /// </code>
    /// </summary>
    public static class DodavkaXml
    {
        /// <summary>
        /// Nacita dodavku. Ak je v nej nieco zle, nevyhadzuje vynimku, ale chyby
        /// vrati v <see cref="Balik.p_Chyby"/>.
        /// </summary>
        public static Balik m_Nacitaj(string a_sXml)
        {
            Balik vysledok = new Balik();
            // Null and empty input stop here with one error. Only these early failures, plus
            // unreadable text and a foreign root, return before any Postar is read.
            if (string.IsNullOrEmpty(a_sXml))
            {
                vysledok.p_Chyby.Add("Dodavka je prazdna.");
                return vysledok;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities or DTDs referenced in the text are not fetched
            // while loading.
            doc.XmlResolver = null;
            XmlElement korienXml;
            int pravidlo;
            XmlNode popis;
            XmlElement struktura;
            try
            {
                // The text passes through Dodavka.m_Rozbal before XML parsing, and any exception
                // it throws becomes an error instead of escaping.
                a_sXml = Dodavka.m_Rozbal(a_sXml);
            }
            catch (Exception ex)
            {
                vysledok.p_Chyby.Add("Dodavka sa neda rozbalit: " + ex.Message);
                return vysledok;
            }

            try
            {
                doc.LoadXml(a_sXml);
            }
            catch (XmlException ex)
            {
                vysledok.p_Chyby.Add("Dodavka sa neda precitat ako XML: " + ex.Message);
                return vysledok;
            }

            korienXml = doc.DocumentElement;
            if (korienXml == null || korienXml.Name != "KurierApiDodavka")
            {
                vysledok.p_Chyby.Add("Toto nie je dodavka KurierApi - korenovy element je '"
                                     + (korienXml == null ? "(ziadny)" : korienXml.Name) + "'.");
                return vysledok;
            }

            vysledok.p_Rezim = Dodavka.m_Rezim(korienXml.GetAttribute("rezim"));
            vysledok.p_Verzia = korienXml.GetAttribute("verzia");
            vysledok.p_Vydane = korienXml.GetAttribute("vydane");
            vysledok.p_Vydal = korienXml.GetAttribute("vydal");

            // This m_Cislo accepts only plain digits. A missing, signed or non-numeric sucet gives
            // 0, which falls back to rule 1. For example, sucet=" 2 " gives 2 and sucet="-2" gives
            // 1.
            pravidlo = m_Cislo(korienXml.GetAttribute("sucet"));
            if (pravidlo <= 0) pravidlo = 1;
            vysledok.p_SucetVerzia = pravidlo;

            popis = korienXml.SelectSingleNode("Popis");
            if (popis != null) vysledok.p_Popis = popis.InnerText;

            // A missing version is recorded as an error, but parsing goes on so that record errors
            // are still collected.
            if (string.IsNullOrEmpty(vysledok.p_Verzia))
            {
                vysledok.p_Chyby.Add("Dodavka nema cislo verzie.");
            }

            struktura = korienXml.SelectSingleNode("KurierApiStruktura") as XmlElement;
            // A structure that fails to load adds an error and leaves p_Struktura null, without
            // stopping the Postar loop.
            if (struktura != null)
            {
                try
                {
                    vysledok.p_Struktura = Struktura.m_ZElementu(struktura);
                }
                catch (Exception ex)
                {
                    vysledok.p_Chyby.Add("Strukturu v dodavke sa neda precitat: " + ex.Message);
                }
            }

            foreach (XmlNode uzol in korienXml.SelectNodes("Postar"))
            {
                XmlElement postarXml = uzol as XmlElement;
                if (postarXml == null) continue;

                BalikPostar postar = new BalikPostar();
                postar.p_Kurier = postarXml.GetAttribute("kurier");
                // A block without a courier code is skipped entirely, together with its records.
                if (string.IsNullOrEmpty(postar.p_Kurier))
                {
                    vysledok.p_Chyby.Add("Blok postara bez kodu kuriera.");
                    continue;
                }

                foreach (XmlNode uzv in postarXml.SelectNodes("Zaznam"))
                {
                    XmlElement zaznamXml = uzv as XmlElement;
                    if (zaznamXml == null) continue;

                    DodavkaZaznam zaznam = m_Zaznam(zaznamXml, postar.p_Kurier, vysledok.p_Chyby, pravidlo);
                    if (zaznam != null) postar.p_Zaznamy.Add(zaznam);
                }

                // The block is added even when every one of its records was rejected.
                vysledok.p_Postari.Add(postar);
            }

            // This error is added only when nothing else went wrong, so a delivery whose Postar
            // blocks all lacked a courier reports just those errors.
            if (vysledok.p_Postari.Count == 0 && vysledok.p_Chyby.Count == 0)
            {
                vysledok.p_Chyby.Add("Dodavka neobsahuje ziadneho postara.");
            }

            return vysledok;
        }

        private static DodavkaZaznam m_Zaznam(XmlElement a_e, string a_sKurier, IList<string> a_lstChyby,
                                              int a_iPravidlo)
        {
            // Builds one record. On a missing table, an unparsable uid or a checksum mismatch it
            // appends an error and returns null, and the caller then drops the record.
            DodavkaZaznam zaznam = new DodavkaZaznam();
            zaznam.p_Tabulka = a_e.GetAttribute("tabulka");
            zaznam.p_Kluc = a_e.GetAttribute("kluc");
            zaznam.p_KlucRodica = a_e.GetAttribute("rodic");
            zaznam.p_KlucOdkazu = a_e.GetAttribute("odkaz");
            zaznam.p_Kurier = a_sKurier;

            if (string.IsNullOrEmpty(zaznam.p_Tabulka))
            {
                a_lstChyby.Add("Zaznam bez tabulky (kurier " + a_sKurier + ").");
                return null;
            }

            zaznam.p_VerziaStara = a_e.GetAttribute("verzia");
            // Missing or invalid ids become 0 through m_Cislo.
            zaznam.p_IdZdroja = m_Cislo(a_e.GetAttribute("id"));
            zaznam.p_IdRodica = m_Cislo(a_e.GetAttribute("rodicId"));
            zaznam.p_IdOdkazu = m_Cislo(a_e.GetAttribute("odkazId"));

            string uid = a_e.GetAttribute("uid");
            if (!string.IsNullOrEmpty(uid))
            {
                try { zaznam.p_Uid = new Guid(uid); }
                catch (FormatException)
                {
                    a_lstChyby.Add(zaznam.p_Tabulka + " [" + zaznam.p_Kluc + "]: uid '" + uid + "' nie je platne.");
                    return null;
                }
            }

            foreach (XmlNode uzvHodnota in a_e.SelectNodes("H"))
            {
                XmlElement hodnotaXml = uzvHodnota as XmlElement;
                if (hodnotaXml == null) continue;

                string stlpec = hodnotaXml.GetAttribute("s");
                if (string.IsNullOrEmpty(stlpec)) continue;

                // null="1" stores a real null, which differs from an empty element. When a column
                // name repeats, the last value wins.
                zaznam.p_Hodnoty[stlpec] = hodnotaXml.GetAttribute("null") == "1" ? null : hodnotaXml.InnerText;
            }

            string sucet = a_e.GetAttribute("suma");
            // An absent suma skips the check. A present suma must equal the checksum under the
            // delivery's rule or under rule 3, and matching either one is enough.
            if (!string.IsNullOrEmpty(sucet) && !string.Equals(sucet, Dodavka.m_Sucet(zaznam, a_iPravidlo), StringComparison.Ordinal)
                && !string.Equals(sucet, Dodavka.m_Sucet(zaznam, 3), StringComparison.Ordinal))
            {
                a_lstChyby.Add(zaznam.p_Tabulka + " [" + zaznam.p_Kluc + "]: kontrolny sucet nesedi - dodavka je poskodena alebo ju niekto upravil.");
                return null;
            }
            // p_Suma is set only after all values are read, using the one-argument m_Sucet, which
            // is not given a_iPravidlo.
            zaznam.p_Suma = Dodavka.m_Sucet(zaznam);

            return zaznam;
        }

        private static int m_Cislo(string a_s)
        {
            int hodnota;
            // NumberStyles.None after Trim rejects signs and separators, and overflow also fails
            // TryParse, so all such input returns 0. Null is treated as empty.
            if (!int.TryParse((a_s ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out hodnota)) return 0;
            return hodnota;
        }
    }
}
