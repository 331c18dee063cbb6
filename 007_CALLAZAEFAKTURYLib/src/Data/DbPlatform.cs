/*
 * SQL dialect switch; HANA changes prefixes, literals, dates and lock hints.
 */
namespace CALLAZA.EFAKTURY.Lib.Data
{
  public enum DbPlatform
  {
    MsSql,
    Hana
  }
}
