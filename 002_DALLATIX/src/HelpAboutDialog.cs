/*
 * Shows a web page in a hosted WinForms WebBrowser and runs a registration exchange with it. The
 * page requests actions by setting its status text, and HandleStatusTextChanged answers by running
 * script functions in that page. ShowTheDialog builds the window, applies the trial days and shows
 * it. The title comes from the feature name or translated text, and the banner shows the caption,
 * the feature name or nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace DALLATIX
{
    /// <summary>
    /// Interaction logic for HelpAboutDialog.xaml
    /// </summary>
    public partial class HelpAboutDialog : Window
    {
        /// <summary>
        /// Trial day values: -1 means no trial applies, -2 that the trial expired, and 0 or more
        /// counts remaining days.
        /// </summary>
        const int TRIAL_DAYS_NA = -1;
        const int TRIAL_DAYS_EXPIRED = -2;
        /// <summary>
        /// Codes at least this long are upper-cased before use.
        /// </summary>
        const int NEW_REG_CODE_LENGTH = 19;

        System.Windows.Forms.WebBrowser browser;
        System.Windows.Forms.Integration.WindowsFormsHost browserHost; 

        string feature;
        /// <summary>
        /// Ensures X1RegInit is sent at most once per dialog.
        /// </summary>
        bool initCalled;
        int trialDaysLeft;

        /// <summary>
        /// Static, so one guard serves every instance; it stops status changes made while handling
        /// one change from re-entering the handler.
        /// </summary>
        static bool isInsideStatusTextChange;

        public HelpAboutDialog(string featureName, string url, string bannerCaption, bool market)
        {
            InitializeComponent();

            browserHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            browser = new System.Windows.Forms.WebBrowser();
            
            this.browser.StatusTextChanged += new System.EventHandler(this.HandleStatusTextChanged);
            browserHost.Child = browser;
            this.browserGrid.Children.Add(browserHost);
            browser.Navigate(url);

            feature = featureName;
            if (feature == ToLogic.GetRegisterProductFeatureName())
            {
                this.Title = ToLogic.GetTranslatedText("RegisterProductTitle");
            }
            else
            {
                this.Title = feature;
            }
            initCalled = false;

            // "nobanner" hides the banner and drops the browser's top margin, keeping its bottom
            // margin; an empty caption falls back to the feature name.
            if (bannerCaption == "nobanner")
            {
                bannerGrid.Visibility = Visibility.Collapsed;
                browserGrid.Margin = new Thickness(0, 0, 0, browserGrid.Margin.Bottom);
            }
            else if (bannerCaption != "")
            {
                SetBannerText(bannerCaption);
            }
            else
            {
                SetBannerText(feature);
            }
            
            trialDaysLeft = TRIAL_DAYS_NA;
            okButton.Content = ToLogic.GetTranslatedText("btnOK");
            bannerImage.Source = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("options1.bmp")));
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            Utils.RemoveMinMaxButtons(this);
        }

        public static void ShowTheDialog(string featureName, string url, string bannerCaption, bool market, int days)
        {
            HelpAboutDialog dlg = new HelpAboutDialog(featureName, url, bannerCaption, market);
            dlg.SetTrialDaysLeft(days);
            
            Utils.X1ShowDialog(dlg);
        }

        void SetBannerText(string text)
        {
            System.Windows.Documents.Italic i = new System.Windows.Documents.Italic();
            i.Inlines.Add(new System.Windows.Documents.Run(text));
            bannerTextBlock.Inlines.Clear();
            bannerTextBlock.Inlines.Add(i);
        }

        void SetTrialDaysLeft(int days)
        {
            trialDaysLeft = days;
            // Active or expired trials hide OK and change the title; the number shown is one
            // higher, so 0 days left shows 1.
            if (trialDaysLeft >= 0 || trialDaysLeft == TRIAL_DAYS_EXPIRED)
            {
	            okButton.Visibility = Visibility.Collapsed;

                if (trialDaysLeft >= 0)
                {
                    Title = ToLogic.GetTranslatedText("TrialDaysRemainingTitle").Replace("%d", Convert.ToString(trialDaysLeft + 1));
                }
                else 
                {
                    Title = ToLogic.GetTranslatedText("TrialExpiredTitle");
                }
            }
        }

        void HandleStatusTextChanged(object sender, System.EventArgs args)
        {
            // Requests arrive lower-cased as "reginit", "regset:" followed by a code, or
            // "dialogclose"; an empty status is ignored.
            if (isInsideStatusTextChange)
            {
                return;
            }
            isInsideStatusTextChange = true;
            try
            {
                mshtml.IHTMLDocument2 document = (mshtml.IHTMLDocument2)this.browser.Document.DomDocument;
                mshtml.IHTMLWindow2 window = document.parentWindow;
                if (window != null)
                {
                    String status = this.browser.StatusText.ToLower();
                    if (status == "") return;
                    // Clears the page status before acting on the request.
                    window.status = "";

                    string label, repairLabel, expiredLabel, productInfoType, code;
                    ToLogic.GetHelpAboutStrings(out label, out repairLabel, out code, out expiredLabel, out productInfoType);

                    if (status == "reginit" && !initCalled)
                    {
                        initCalled = true;
                        string info = "";
                        // The trial value goes to the page only for active or expired trials;
                        // otherwise an empty string is sent.
                        if (trialDaysLeft >= 0 || trialDaysLeft == TRIAL_DAYS_EXPIRED)
                        {
                            info += trialDaysLeft;
                        }
                        window.execScript("X1RegInit(\"" + expiredLabel + "\",\"" + productInfoType + "\",\"" + label + "\",\"" + feature + "\",\"" + code + "\",\"" + repairLabel + "\",\"" + info + "\")", "JavaScript");
                    }
                    else if (status.IndexOf("regset:") == 0)
                    {
                        // Skips the seven characters of "regset:".
                        String newRegCode = status.Substring(7, status.Length - 7);
                        if (newRegCode.Length >= NEW_REG_CODE_LENGTH)
                        {
                            newRegCode = newRegCode.ToUpper();
                        }
                        if (newRegCode != code) // no action if the user didn't change the code in the text box
                        {
                            bool isInvalidCodeContext;
                            // A parse failure reports "oldcode" or "invalid" by the context flag,
                            // a failed commit reports "noaccess", and success sends an empty
                            // status and flags the main form.
                            if (!ToLogic.ParseRegistration(newRegCode, out isInvalidCodeContext))
                            {
                                if (isInvalidCodeContext)
                                {
                                    window.execScript("X1RegStatus(\"" + "oldcode" + "\")", "JavaScript");
                                }
                                else
                                {
                                    window.execScript("X1RegStatus(\"" + "invalid" + "\")", "JavaScript");
                                }
                            }
                            else if (!ToLogic.MakeRegCodeChangeOfficial(newRegCode))
                            {
                                window.execScript("X1RegStatus(\"" + "noaccess" + "\")", "JavaScript");
                            }
                            else
                            {
                                window.execScript("X1RegStatus(\"" + "" + "\")", "JavaScript");
                                App.MainForm.regcodeChanged = true;
                            }
                        }
                    }
                    else if (status == "dialogclose")
                    {
                        DialogResult = true;
                    }
                }
            }
            finally
            {
                // Reset in finally so an exception does not leave later status changes ignored.
                isInsideStatusTextChange = false;
            }
        }
    }
}
