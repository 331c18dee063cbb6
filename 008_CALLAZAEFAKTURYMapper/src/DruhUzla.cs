/*
 * Kinds of node the mapper tells apart; members are numbered by their order from zero.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    public enum DruhUzla
    {
        Skupina,
        XmlElement,
        XmlChybajuci,
        SapPole,
    }
}
