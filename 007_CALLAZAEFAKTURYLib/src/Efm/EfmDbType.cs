/*
 * Database kind for Efm, with the same two members as DbPlatform.
 */
namespace CALLAZA.EFAKTURY.Lib.Efm
{
  public enum EfmDbType
  {
    MsSql,
    Hana
  }
}
