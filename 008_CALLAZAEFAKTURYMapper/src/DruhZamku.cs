/*
 * Lock kinds used by Zamok; there, any value other than Mapovanie is treated as PrepisEds.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    internal enum DruhZamku
    {
        Mapovanie = 1,
        PrepisEds = 2,
    }
}
