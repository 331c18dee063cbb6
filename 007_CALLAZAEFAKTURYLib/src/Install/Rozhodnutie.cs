/*
 * Five install decision values, numbered 0 to 4 by declaration order.
 */
namespace CALLAZA.EFAKTURY.Lib.Install
{
  public enum Rozhodnutie
  {
    Novy,
    Prepisat,
    RovnakaOprava,
    Konflikt,
    Cudzi
  }
}
