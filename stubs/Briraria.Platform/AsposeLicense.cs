// Stand-in for Briraria.Platform.ThirdParty.AsposeLicense: no Aspose licence key exists here, so these set no
// licence; the Aspose stand-ins in this folder need none.
namespace Briraria.Platform.ThirdParty.AsposeLicense
{
    public static class SetAsposeLicense
    {
        public static void CellsLicense()
        {
        }

        public static void WordsLicense()
        {
        }

        public static void PdfLicense()
        {
        }
    }
}
