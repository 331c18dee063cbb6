/*
 * Link kinds numbered 0 to 6 in order, plus Ine fixed at 9.
 */
namespace CALLAZA.EFAKTURY.Lib.Efm
{
  public enum Vazba
  {
    Ziadna,
    Storno,
    Zaloha,
    Dodavka,
    Zakazka,
    Faktura,
    Ponuka,
    Ine = 9
  }
}
