using Microsoft.SharePoint;

namespace Dorvinex.Sharepoint.XSPMT.BannerFeatures
{
    /// <summary>
    /// Builds the banner config list when the feature is activated
    /// </summary>
    public class BannerFeatureReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            BannerConfigItem.CreateConfigList();
        }
    }
}
