/*
 * Four difference states, numbered 0 to 3 by declaration order.
 */
namespace CALLAZA.EFAKTURY.Lib.Install
{
  public enum StavRozdielu
  {
    Novy,
    Zmeneny,
    Zhodny,
    Odstraneny
  }
}
