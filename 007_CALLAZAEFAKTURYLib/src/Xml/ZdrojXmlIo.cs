namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Ktore XML riadku @CALLAZA_FXMLIO sa ukaze v nahlade (<see cref="NahladHtml.m_ZXmlIo(XmlIoRepository, string, string, ZdrojXmlIo)"/>).
    /// </summary>
    public enum ZdrojXmlIo
    {
        /// <summary>Vystupne, potom vstupne z tabulky, potom subor.</summary>
        Automaticky,
        /// <summary>Vystupne XML z tabulky.</summary>
        Vystupne,
        /// <summary>Vstupne XML z tabulky.</summary>
        Vstupne,
        /// <summary>Vystupne XML zo suboru.</summary>
        VystupneZoSuboru,
        /// <summary>Vstupne XML zo suboru.</summary>
        VstupneZoSuboru
    }
}
