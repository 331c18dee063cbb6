namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Jedna priloha dokladu.
    /// </summary>
    public class AttachmentItem
    {
        /// <summary>
        /// A new item counts as sent with an empty reason; only code that sets p_Odoslana to false
        /// marks it as omitted, and then it also sets p_Dovod.
        /// </summary>
        public AttachmentItem()
        {
            p_Odoslana = true;
            p_Dovod = "";
        }

        /// <summary>Nazov suboru prilohy.</summary>
        public string p_FileName { get; set; }

        /// <summary>Uplna cesta k suboru.</summary>
        public string p_FullPath { get; set; }

        /// <summary>Internet Media Type - application/pdf, image/png, ...</summary>
        public string p_MimeType { get; set; }

        /// <summary>Popisok prilohy.</summary>
        public string p_Description { get; set; }

        /// <summary>Velkost suboru pred base64 kodovanim.</summary>
        public long p_Size { get; set; }

        /// <summary>True pre PDF faktury.</summary>
        public bool p_IsInvoicePdf { get; set; }

        /// <summary>
        /// False pre prilohu, ktoru do dokladu nepripajeme - je moc velka, nevhodny typ alebo sa jej nepodarilo pouzit.
        /// </summary>
        public bool p_Odoslana { get; set; }

        /// <summary>Preco do dokladu nejde. Povinne len ak p_Odoslana je false.</summary>
        public string p_Dovod { get; set; }
    }
}
