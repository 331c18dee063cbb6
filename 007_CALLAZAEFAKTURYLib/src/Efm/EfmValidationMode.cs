/*
 * Three validation levels with default values 0 to 2, Off lowest.
 */
namespace CALLAZA.EFAKTURY.Lib.Efm
{
  public enum EfmValidationMode
  {
    Off,
    Warn,
    Error
  }
}
