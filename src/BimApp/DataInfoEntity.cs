/*
 * Holds a model's name, client number, local model info and licence details with an activation
 * flag, as plain settable properties.
 */
using Bimangle.Libs.License.Types;
using RenreVia.Utility;

namespace RenreVia.BimApp
{
    class DataInfoEntity
    {
        public string modelName { get; set; }
        public string clientNo { get; set; }
        public LocalModelInfoEntity localModelInfoEntity { get; set; }

        /*
        * 许可证是否合规
        * */
        public bool IsActivated { get; set; }

        public LicenseInfo licenseInfo { get; set; }
    }
}
