/*
 * Holds descriptive data for one asset: names, deployment type, version, locale, quality,
 * archive/install/verified flags and compressed size. It has no behaviour of its own.
 */
namespace RensaVel.CoreUnitySystems {

    public class ELVOFENAsset
    {
        public string assetName;
        public string assetFileName;
        public ELVOFENAssetDeploymentType deploymentType;
        public string userAssetType;
        public string assetVersion;
        public string assetLocale;
        public string assetQuality;

        public bool isArchive;
        public bool isInstalled;
        public bool isVerified;

        public int fileSizeCompressed;

        public string description;
    }
}
