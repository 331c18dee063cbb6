// Stand-in of the report engine's assemblies (CrystalDecisions.*): only the namespaces the bank
// segment (004_CALLAZABANKA, CALLAZA_Bussiness.4.cs and .6.cs) imports; it uses no type from them.
namespace CrystalDecisions.CrystalReports.Engine { internal static class MennyPriestor { } }
namespace CrystalDecisions.Shared { internal static class MennyPriestor { } }
namespace CrystalDecisions.Windows.Forms { internal static class MennyPriestor { } }
