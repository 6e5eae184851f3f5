/*
 * Holds one entry of a product-group list: a short key, a display text and a flag for whether
 * subgroups exist, each field mapped one to one to a property.
 */
namespace KassePelrivexGalvonia
{
   public class GalvoniaDatenArtikel
   {
      #region private fields
      private string WGkurz;
      private string WGbez;
      private bool WGUntergruppe;
      #endregion

      #region cTors
      /// <summary>
      /// Uses empty strings rather than null, so a default-built entry can be read without null
      /// checks.
      /// </summary>
      public GalvoniaDatenArtikel()
      {
         WGkurz = string.Empty;
         WGbez = string.Empty;
         WGUntergruppe = false;
      }

      public GalvoniaDatenArtikel(string wgkurz, string wgbez, bool wguntergruppe)
      {
         WGkurz = wgkurz;
         WGbez = wgbez;
         WGUntergruppe = wguntergruppe;
      }
      #endregion

      #region Public Properties
      public string WGKurz
      {
         get { return WGkurz; }
         set { WGkurz = value; }
      }
      public string WGBez
      {
         get { return WGbez; }
         set { WGbez = value; }
      }

      public bool WGUntergruppeVorhanden
      {
         get { return WGUntergruppe; }
         set { WGUntergruppe = value; }
      }

      #endregion

   }
}
