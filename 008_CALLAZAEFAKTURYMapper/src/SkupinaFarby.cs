/*
 * Colour groups for classifying fields; members have no explicit numbers, so they are numbered by
 * their order from zero.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    public enum SkupinaFarby
    {
        ZDatabazy,
        Podmienka,
        VzdyRovnake,
        NeviemeOdkial,
        NasePravidlo,
        Mazeme,
        Neulozene,
        Volne,
        Povinne,
        VDoklade,
    }
}
