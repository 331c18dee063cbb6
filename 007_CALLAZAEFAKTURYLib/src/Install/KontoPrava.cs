namespace CALLAZA.EFAKTURY.Lib.Install
{
   /// <summary>
   /// Výsledok kontroly práv konta, pod ktorým aplikácia pracuje s databázou.
   /// </summary>
   public class KontoPrava
   {
      /// <summary>Prihlásenie kontom je možné.</summary>
      public bool p_JePrihlasenie { get; set; }

      /// <summary>SELECT nad spoločnými tabuľkami.</summary>
      public bool p_SelectCommon { get; set; }

      /// <summary>SELECT nad firemnými tabuľkami.</summary>
      public bool p_SelectFirma { get; set; }

      /// <summary>Zápis pravidiel.</summary>
      public bool p_ZapisPravidla { get; set; }

      /// <summary>Všetky práva sú na mieste.</summary>
      public bool p_Staci { get { return p_JePrihlasenie && p_SelectCommon && p_SelectFirma && p_ZapisPravidla; } }
   }
}
