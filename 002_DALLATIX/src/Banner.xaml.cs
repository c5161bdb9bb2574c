using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DALLATIX
{
    public class Banner : Image
    {
        private const string URL = "http://www.shop.example/cart/?SRC=xpc&utm_source={0}&utm_medium=X1Banner&utm_campaign={1}";

        public Banner()
        {          
            Margin = new Thickness(0, 2, 5, 0);

            // We come up in enterprise mode, then later switch to paid mode.  We don't want enterprise upsell mode to be the default.
            string bannerImageName = ToLogic.IsPaidMode() ? "paidupsell.bmp" : "main2.bmp";
            string bannerImagePath = ToLogic.GetRequiredImageResPath(bannerImageName);
            this.Source = IconHelper.LoadTransparentBitmap(bannerImagePath);
            
            this.Stretch = System.Windows.Media.Stretch.None;
            this.Cursor = Cursors.Hand;
            this.MouseLeftButtonUp += new MouseButtonEventHandler(HandleClick);
            
            if (ToLogic.IsPaidMode())
            {
                this.ToolTip = ToLogic.GetTranslatedText("IDS_TRY_ENTERPRISE");
            }
            else
            {
                this.ToolTip = ToLogic.GetTranslatedText("IDS_BUY_PROFESSIONAL");
            }                     
        }

        private void HandleClick(object sender, MouseButtonEventArgs args)
        {
            string utmSource;
            string utmCampaign;

            // Use special utm values if we are running X1P in evaluation mode.  This allows us to differentiate between prof eval and prof paid upsell.
            bool taggingTrialMode = ToLogic.FeatureIsInTrial("fTagging");
            // A tagging trial counts as eDiscovery for the source tag, even when the eDiscovery
            // mode is not set.
            if (ToLogic.IsEDiscoveryMode() || taggingTrialMode)
            {
                utmSource = "X1EDiscoveryClient";
            }
            else
            {
                utmSource = "X1ProfessionalClient";
            }

            // Use special utm values if we are running X1P/X1E evaluation.  This allows us to differentiate free/pro post eval upsell.
            if (ToLogic.IsTrialMode() || taggingTrialMode)
            {
                utmCampaign = "xpctrial";
            }
            else
            {
                utmCampaign = "xpcpaid";
            }

            // {0} is filled with the source and {1} with the medium value. That value ends up in
            // the URL's utm_campaign parameter, while utm_medium stays fixed as X1Banner.
            ToLogic.BrowseInNewWindow(String.Format(URL, utmSource, utmCampaign));
        }
    }
}
