// Stand-in for the BimAngle licence library's licence information.
namespace Bimangle.Libs.License.Types
{
    public class LicenseInfo
    {
        public bool IsActivated { get; set; }

        public string HardwareId { get; set; }
    }
}
