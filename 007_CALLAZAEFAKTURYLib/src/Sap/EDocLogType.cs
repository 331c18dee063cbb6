/*
 * Log kinds with explicit values 1 to 6; zero has no member.
 */
namespace CALLAZA.EFAKTURY.Lib.Sap
{
  public enum EDocLogType
  {
    Send = 1,
    Receive = 2,
    Import = 3,
    Note = 4,
    Warning = 5,
    Error = 6
  }
}
