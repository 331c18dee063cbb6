/*
 * Editor mode: either full editing or preview only.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    internal enum RezimEditora
    {
        Plny,
        LenNahlad,
    }
}
