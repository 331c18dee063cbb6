/*
 * Where a field's value comes from; members have no explicit numbers, so they take values from
 * their order, starting at zero.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    public enum PovodPola
    {
        Neznamy,
        StandardZDb,
        StandardKonstanta,
        StandardPodmienene,
        NasePravidlo,
        NaseNeulozene,
        NaseMazanie,
        Volne,
        VXmlMimoKatalog,
    }
}
