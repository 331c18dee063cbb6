/*
 * Explicit values 1 to 3, so default zero matches no member.
 */
namespace CALLAZA.EFAKTURY.Lib.Sap
{
  public enum EDocGenerationType
  {
    NotRelevant = 1,
    GenerateLater = 2,
    Generate = 3
  }
}
