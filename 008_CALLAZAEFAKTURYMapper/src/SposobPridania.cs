/*
 * Choices for how a value is added; members are numbered by their order from zero.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    public enum SposobPridania
    {
        Nic,
        Prepisat,
        NovyTag,
        ZaLf,
    }
}
