using Microsoft.SharePoint;
using Dorvinex.Sharepoint.XSPMT.BannerFeatures;

namespace XSPMTFeaturesV4.Features.BannerFeature
{
    /// <summary>
    /// Builds the banner config list when the feature is activated.
    /// </summary>
    public class BannerFeatureEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            BannerConfigItem.CreateConfigList();
        }
    }
}
