using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    /// <summary>
    /// Dodava prihlasenu Company pre firemnu databazu (sluzba si ju drzi sama, UI ma jednu).
    /// Prazdne meno znamena firmu poskytovatela.
    /// </summary>
    public interface ISapCompanyProvider
    {
        Company m_GetCompany(string a_sCompanyDb);
    }
}
