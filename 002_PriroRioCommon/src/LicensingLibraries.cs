using National_Instruments.NSInstaller;
using StructureMap;

namespace PriroRio.Common
{
    [Pluggable("Default")]
    public partial class LicensingLibraries : ILicensingLibraries
    {
    }

}
