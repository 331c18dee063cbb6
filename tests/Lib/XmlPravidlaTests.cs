/*
 * Exercises the parts of the XML library that need no database against one shared sample UBL
 * invoice: merging invoice lines, building a PAY by square string, detecting attachment types from
 * file content and rendering an HTML preview. c_sUbl and m_Nsm are internal so that
 * OverrideApplierTests reuses the same sample and prefix table. The PAY by square test decodes the
 * produced string by hand, from base32hex to bytes and then through LZMA. It then checks the
 * payment text against a CRC-32 computed by the local m_Crc32.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Xml;
using SharpCompress.Compressors.LZMA;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Lib
{
    /// <summary>Rules of the library that need no database: line cumulation, PAY by square,
    /// attachment type detection, the HTML preview.</summary>
    public class XmlPravidlaTests
    {
        /// <summary>
        /// Sample invoice whose two lines carry the same item, name and tax category (quantities 2
        /// and 1, amounts 20.00 and 10.00), so cumulation has something to merge. The totals are
        /// 30.00 net plus 6.00 tax, which gives the 36.00 payable that the PAY by square text
        /// repeats.
        /// </summary>
        internal const string c_sUbl =
            "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\"" +
            " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\"" +
            " xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">" +
            "<cbc:ID>FA2026001</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate><cbc:DueDate>2026-12-15</cbc:DueDate>" +
            "<cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>" +
            "<cac:AccountingSupplierParty><cac:Party><cac:PostalAddress><cbc:StreetName>Hlavna 1</cbc:StreetName>" +
            "<cbc:CityName>Bratislava</cbc:CityName></cac:PostalAddress>" +
            "<cac:PartyLegalEntity><cbc:RegistrationName>Dodavatel s.r.o.</cbc:RegistrationName></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>" +
            "<cac:PaymentMeans><cbc:PaymentMeansCode>30</cbc:PaymentMeansCode><cbc:PaymentID>2026001</cbc:PaymentID>" +
            "<cac:PayeeFinancialAccount><cbc:ID>SK3112000000198742637541</cbc:ID></cac:PayeeFinancialAccount></cac:PaymentMeans>" +
            "<cac:TaxTotal><cbc:TaxAmount currencyID=\"EUR\">6.00</cbc:TaxAmount><cac:TaxSubtotal><cbc:TaxableAmount currencyID=\"EUR\">30.00</cbc:TaxableAmount>" +
            "<cbc:TaxAmount currencyID=\"EUR\">6.00</cbc:TaxAmount><cac:TaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>20</cbc:Percent></cac:TaxCategory></cac:TaxSubtotal></cac:TaxTotal>" +
            "<cac:LegalMonetaryTotal><cbc:LineExtensionAmount currencyID=\"EUR\">30.00</cbc:LineExtensionAmount>" +
            "<cbc:TaxExclusiveAmount currencyID=\"EUR\">30.00</cbc:TaxExclusiveAmount><cbc:TaxInclusiveAmount currencyID=\"EUR\">36.00</cbc:TaxInclusiveAmount>" +
            "<cbc:PayableAmount currencyID=\"EUR\">36.00</cbc:PayableAmount></cac:LegalMonetaryTotal>" +
            "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=\"C62\">2</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=\"EUR\">20.00</cbc:LineExtensionAmount>" +
            "<cac:Item><cbc:Name>Skrutka</cbc:Name><cac:SellersItemIdentification><cbc:ID>A1</cbc:ID></cac:SellersItemIdentification>" +
            "<cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>20</cbc:Percent></cac:ClassifiedTaxCategory></cac:Item>" +
            "<cac:Price><cbc:PriceAmount currencyID=\"EUR\">10.00</cbc:PriceAmount></cac:Price></cac:InvoiceLine>" +
            "<cac:InvoiceLine><cbc:ID>2</cbc:ID><cbc:InvoicedQuantity unitCode=\"C62\">1</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=\"EUR\">10.00</cbc:LineExtensionAmount>" +
            "<cac:Item><cbc:Name>Skrutka</cbc:Name><cac:SellersItemIdentification><cbc:ID>A1</cbc:ID></cac:SellersItemIdentification>" +
            "<cac:ClassifiedTaxCategory><cbc:ID>S</cbc:ID><cbc:Percent>20</cbc:Percent></cac:ClassifiedTaxCategory></cac:Item>" +
            "<cac:Price><cbc:PriceAmount currencyID=\"EUR\">10.00</cbc:PriceAmount></cac:Price></cac:InvoiceLine>" +
            "</Invoice>";

        /// <summary>
        /// XPath 1.0 has no default namespace, so the Invoice root namespace gets the inv prefix
        /// alongside cac and cbc, and queries must write /inv:Invoice even though the sample
        /// declares it unprefixed.
        /// </summary>
        internal static XmlNamespaceManager m_Nsm(XmlDocument a_doc)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(a_doc.NameTable);
            nsm.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            nsm.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            nsm.AddNamespace("inv", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2");
            return nsm;
        }

        [Fact]
        public void Kumulacia_ZluciRiadkySRovnakymTovarom_SumySedia()
        {
            KumulaciaVysledok res = new KumulaciaRiadkov("I", null).m_Kumuluj(c_sUbl);

            Assert.Equal(2, res.p_Pred);
            Assert.Equal(1, res.p_Po);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res.p_Xml);
            XmlNamespaceManager nsm = m_Nsm(doc);
            XmlNodeList riadky = doc.SelectNodes("/inv:Invoice/cac:InvoiceLine", nsm);
            Assert.Equal(1, riadky.Count);
            Assert.Equal(3m, decimal.Parse(riadky[0].SelectSingleNode("cbc:InvoicedQuantity", nsm).InnerText, System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(30m, decimal.Parse(riadky[0].SelectSingleNode("cbc:LineExtensionAmount", nsm).InnerText, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Kumulacia_VypnutyRezim_XmlOstava()
        {
            // With mode N cumulation stays off, and the very same string instance comes back
            // untouched.
            KumulaciaRiadkov kum = new KumulaciaRiadkov("N", null);
            Assert.False(kum.p_Zapnuta);
            Assert.Same(c_sUbl, kum.m_Kumuluj(c_sUbl).p_Xml);
        }

        [Fact]
        public void PayBySquare_RetazecSaDaRozbalitNaCrcATextPlatby()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(c_sUbl);
            string sKod = PayBySquare.m_ZoXml(doc.DocumentElement, m_Nsm(doc));

            // base32hex -> bytes: 2 header bytes, uint16 length, raw LZMA (lc3 lp0 pb2, dictionary 2^17)
            const string c_sAbeceda = "0123456789ABCDEFGHIJKLMNOPQRSTUV";
            List<byte> lst = new List<byte>();
            int iBuf = 0, iBitov = 0;
            // Each base32hex character adds 5 bits to iBuf. Whenever 8 or more bits are pending,
            // the top 8 become a byte and the mask keeps only the leftover bits, so 8 characters
            // (40 bits) yield 5 bytes and any final partial byte is dropped.
            foreach (char c in sKod)
            {
                iBuf = (iBuf << 5) | c_sAbeceda.IndexOf(c);
                iBitov += 5;
                if (iBitov >= 8) { iBitov -= 8; lst.Add((byte)(iBuf >> iBitov)); iBuf &= (1 << iBitov) - 1; }
            }
            byte[] ab = lst.ToArray();
            // The first two bytes must be zero, and the next two hold the length of the
            // uncompressed data, read by BitConverter in machine byte order.
            Assert.Equal(0, ab[0]);
            Assert.Equal(0, ab[1]);
            int iDlzka = BitConverter.ToUInt16(ab, 2);
            byte[] abProps = { 0x5D, 0, 0, 2, 0 };
            byte[] abPayload = new byte[iDlzka];
            // The stream starts after the 4 header bytes; both the compressed size and the
            // expected uncompressed size are given, so the decoder stops at iDlzka.
            using (LzmaStream lz = new LzmaStream(abProps, new MemoryStream(ab, 4, ab.Length - 4), ab.Length - 4, iDlzka))
            {
                int n = 0;
                // Read may return fewer bytes than asked, so it loops until iDlzka bytes have
                // arrived and breaks on 0 rather than spinning on a short stream.
                while (n < iDlzka) { int r = lz.Read(abPayload, n, iDlzka - n); if (r <= 0) break; n += r; }
            }
            // The payload is a 4-byte checksum followed by the tab-separated ASCII payment text.
            string sText = Encoding.ASCII.GetString(abPayload, 4, iDlzka - 4);
            Assert.StartsWith("PAYMENT FA2026001\t1\t1\t36\tEUR\t20261215\t2026001\t", sText);
            Assert.Contains("SK3112000000198742637541", sText);
            // The stored checksum is compared, in the byte order BitConverter produces, with the
            // CRC-32 of the decoded text.
            Assert.Equal(BitConverter.GetBytes(m_Crc32(Encoding.ASCII.GetBytes(sText))), new ArraySegment<byte>(abPayload, 0, 4));
        }

        /// <summary>
        /// Bitwise CRC-32 without a lookup table: it starts from all ones, shifts right one bit at
        /// a time, XORs in the reflected polynomial whenever the bit shifted out is 1, and inverts
        /// the result at the end.
        /// </summary>
        private static uint m_Crc32(byte[] a_ab)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in a_ab)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }

        [Fact]
        public void TypSuboru_PodlaObsahuNiePodlaKoncovky()
        {
            // A fresh directory for each run, removed with its contents in finally even when an
            // assert fails.
            string sDir = Path.Combine(Path.GetTempPath(), "typsuboru_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            try
            {
                // Each file's extension contradicts its content (PDF bytes in a .txt, a
                // Word-shaped archive in a .zip, a single byte in a .pdf), so only detection by
                // content gives the expected answers.
                string sPdf = Path.Combine(sDir, "faktura.txt");
                File.WriteAllBytes(sPdf, Encoding.ASCII.GetBytes("%PDF-1.4\n%...\n"));
                string sDocx = Path.Combine(sDir, "zmluva.zip");
                using (ZipArchive zip = ZipFile.Open(sDocx, ZipArchiveMode.Create))
                {
                    // The archive holds just [Content_Types].xml and word/document.xml, the
                    // entries this test treats as enough for docx detection.
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry("[Content_Types].xml").Open())) w.Write("<Types/>");
                    using (StreamWriter w = new StreamWriter(zip.CreateEntry("word/document.xml").Open())) w.Write("<w:document/>");
                }
                string sNic = Path.Combine(sDir, "prazdny.pdf");
                File.WriteAllBytes(sNic, new byte[] { 1 });

                Assert.Equal("pdf", TypSuboru.m_Zisti(sPdf));
                Assert.Equal("docx", TypSuboru.m_Zisti(sDocx));
                // A single byte matches no known signature, so the .pdf extension alone gives
                // null.
                Assert.Null(TypSuboru.m_Zisti(sNic));
                // The extension comparison ignores case and the leading dot, and treats JPEG and
                // jpg as the same.
                Assert.True(TypSuboru.m_JeToiste(".JPEG", "jpg"));
            }
            finally { Directory.Delete(sDir, true); }
        }

        [Fact]
        public void NahladHtml_UkazeDokladDodavatelaASumu()
        {
            // The asserts only look for the document number, the supplier name, the item name and
            // the QR svg in the rendered page.
            string sHtml = NahladHtml.m_Html(c_sUbl, "test");
            Assert.Contains("FA2026001", sHtml);
            Assert.Contains("Dodavatel s.r.o.", sHtml);
            Assert.Contains("Skrutka", sHtml);
            Assert.Contains("<svg", sHtml); // PAY by square QR for an invoice with an IBAN
        }
    }
}
