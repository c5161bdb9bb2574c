/**
 * This class makes a WPF control that shows whatever kind of file is in it.
 */

namespace DALLATIX
{
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Input;

    /// <summary>
    /// Child is switched between three viewers: the browser, the image and stellentViewer. Only the
    /// one matching the current file type is attached.
    /// </summary>
    public class FileViewer : Border
    {
        public FileViewer()
        {
            // Set up our border and clear the background to white.
            BorderThickness = new Thickness(1);
            SnapsToDevicePixels = true;
            BorderBrush = Brushes.Black;
            Background = Brushes.White;

            imageViewer = new Image();
            imageViewer.Focusable = true;
            imageViewer.Stretch = Stretch.Uniform;
            imageViewer.StretchDirection = StretchDirection.DownOnly;
            imageViewer.PreviewKeyDown += new KeyEventHandler(HandleImageViewerKeyDown);

            htmlFileViewer = new HTMLFileViewer();
        }

        public void ShowFile(string filename)
        {
            ShowFile(filename, false, false, false);
        }

        /// <summary>
        /// Check to see if image has dpiX less than 20 and substitute 96.
        /// </summary>
        private BitmapSource MaybeNormalizeDPI(BitmapImage image)
        {
            // Images reporting under 20 DPI are rebuilt at 96 DPI. The pixels are unchanged, so
            // Uniform and DownOnly sizing works from a normal physical size. Row stride example:
            // 100 pixels at 24 bits per pixel gives 300 bytes per row.
            if (image.DpiX < 20)
            {
                int bytesPerRow = image.PixelWidth * image.Format.BitsPerPixel / 8;
                byte[] pixels = new byte[image.PixelHeight * bytesPerRow];
                image.CopyPixels(pixels, bytesPerRow, 0);
                return BitmapSource.Create(
                    image.PixelWidth,
                    image.PixelHeight,
                    96.0,
                    96.0,
                    image.Format,
                    image.Palette,
                    pixels,
                    bytesPerRow);
            }
            else
            {
                return image;
            }
        }

        public bool ShowFile(string filename, bool autoPlay, bool tempFile, bool encrypted)
        {
            // The file viewer is only made visible for a non-empty name. An empty name just clears
            // the display.
            if (filename != "")
                App.MainForm.previewPane.SetFileViewerVisible(true);

            // Handle empty filename
            if (filename == "")
            {
                Clear();
                currentFile = "";
                return true;
            }

            PerfLog.LogEvent(PerfEvents.PREVIEW_FILE,
                "Preview file: \"" + filename + "\"");

            // Even if it's not openable, display something.
            string reason;
            // If the file can't be opened, the generated error HTML replaces filename. From here
            // on it is classified, displayed and stored in currentFile as if it were the requested
            // file.
            if (!Utils.CheckFileOpenable(filename, out reason))
                filename = ToLogic.GenerateErrorHTML(reason);

            // The HTML viewer seems to leak memory. Nuking it frequently saves resources.
            App.MainForm.previewPane.HTMLViewer.Clear();
            // Both browser views are cleared and stopped before a viewer is chosen, so nothing
            // from the previous file keeps loading.
            htmlFileViewer.Stop();

            if (IsWebBrowserFile(filename))
            {
                // The file is allegedly displayable by a web browser... show it as such.
                App.MainForm.previewPane.HTMLViewer.SafeNavigate("file://" + filename);
            }
            else if (IsMediaFile(filename))
            {
                // It's a file that Media Player can handle. Set up an HTML file that calls Media Player
                // and display it
                ShowMediaFile(filename, autoPlay);
            }
            else if (IsFastImage(filename))
            {
                // The browser is blanked so it stops holding the previous page while the image is
                // shown.
                DisplayInBrowser("about:blank");

                // A few image types can be handled faster by WPF than by Outside
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the file is not kept open.
                    // Freeze makes the bitmap read-only.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new System.Uri(filename);
                    image.EndInit();
                    image.Freeze();
                    imageViewer.Source = MaybeNormalizeDPI(image);
                }
                catch
                {
                    // It's ok, since a failure on an image shouldn't be too catastrophic
                    imageViewer.Source = null;
                }
                ShowViewer(imageViewer);
            }
            else
            {
                // Otherwise it's displayed by the Stellent viewer. Initialize the viewer to
                // display the file.
                bool sameFile = (currentFile == filename);
                DisplayInBrowser("about:blank");
                if (stellentViewer == null)
                {
                    // The holds true if there's no viewer, or if someone messed around inside FileViewer to remove the
                    // viewer we put there.
                    stellentViewer = new StellentViewer();
                    // A new viewer has nothing loaded, so a full load is forced even for the same
                    // name.
                    sameFile = false;
                }
                ShowViewer(stellentViewer);

                if (sameFile)
                {
                    stellentViewer.ReHighlight();
                }
                else
                {
                    stellentViewer.ViewFile(filename, encrypted, false);
                }
            }
            // This is reached by every branch except the empty-name return, so currentFile always
            // names what was last displayed.
            currentFile = filename;

            return true;
        }

        public void SaveStellentSettings()
        {
            if (stellentViewer != null)
            {
                stellentViewer.SaveSettings();
            }
        }

        /// <summary>
        /// Clear the display if the Stellent viewer is showing and is being held open.
        /// </summary>
        public void ClearIfHeldOpen()
        {
            if ((Child != null) && (Child == stellentViewer) && stellentViewer.IsHeldOpen())
            {
                Clear();
            }
        }

        /// <summary>
        /// Print the current file, if one is displayed
        /// </summary>
        public void Print()
        {
            if (Child != null)
            {
                if (Child == stellentViewer)
                {
                    stellentViewer.Print();
                }
                else if (Child == htmlFileViewer)
                {
                    htmlFileViewer.Print();
                }
                else if (Child == imageViewer)
                {
                    PrintDialog pd = new PrintDialog();
                    if (Utils.X1ShowDialog(pd))
                    {
                        try
                        {
                            pd.PrintVisual(imageViewer, "BELDAFEN print job");
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public void SetFocus()
        {
            Focus();
            if (Child == null)
                return;

            if (Child == stellentViewer)
                stellentViewer.SetFocus();
            else
                Child.Focus();
        }

        public void CreateThumbnail(string fileIn, string fileOut, bool encrypted)
        {
            // Avoid highlighting when creating thumbnail
            bool oldHighlight = ToLogic.ShouldHighlightResults();
            ToLogic.SetShouldHighlightResults(false);
            try
            {
                // Thumbnails reuse or create stellentViewer without attaching it as Child.
                if (stellentViewer == null)
                {
                    stellentViewer = new StellentViewer();
                }
                stellentViewer.CreateThumbnail(fileIn, fileOut, encrypted);
            }
            finally
            {
                ToLogic.SetShouldHighlightResults(oldHighlight);
            }
        }

        private void ShowMediaFile(string filename, bool autoPlay)
        {
            string source;
            if (!ToLogic.GetResourcePath(
                autoPlay ? "mediatemplate.html" : "mediaDontView.html",
                out source))
                return;

            StringBuilder htmlSB = new StringBuilder(Utils.ReadFileAsString(source));

            // We need to set the base directory to our Resources folder, so that
            // the html can refer to javascript in its coworker .js files.
            string baseDirRaw = System.IO.Path.GetDirectoryName(source);
            string baseDir = baseDirRaw.Replace('\\', '/');
            // The base tag goes in just before "</head>"; a template without that tag gets no
            // base. Backslashes become slashes, so "C:\App\Res" yields href "C:/App/Res/".
            htmlSB.Replace("</head>",
                "<base href=\"" + baseDir + "/\"></head>");

            // Initialize the HTML with the file's name & type. This default information is
            // supplied by MediaPlayer if we use the control, but we can't use the control
            // since it's VMR based...
            htmlSB.Replace("<!--SORRY-->", ToLogic.GetTranslatedText("IDS_83"));
            // The file name is HTML-encoded because it is inserted into markup.
            htmlSB.Replace("<!--FILENAME-->", System.Net.WebUtility.HtmlEncode(filename));

            // Special handling for MP3 tags
            string mediaInfo;
            if (Utils.SafeGetExtension(filename).ToLower() == ".mp3")
            {
                mediaInfo = ToLogic.GetMP3Tags(filename);
                // The tag labels are filled in only when tags were found. Otherwise the
                // placeholders stay in the page as comments.
                if (mediaInfo != "")
                {
                    htmlSB.Replace("<!--INFORMATION-->", mediaInfo);
                    htmlSB.Replace("<!--TITLE-->", ToLogic.GetTranslatedText("IDS_MP3_TITLE"));
                    htmlSB.Replace("<!--ARTIST-->", ToLogic.GetTranslatedText("IDS_MP3_ARTIST"));
                    htmlSB.Replace("<!--ALBUM-->", ToLogic.GetTranslatedText("IDS_MP3_ALBUM"));
                    htmlSB.Replace("<!--TRACK-->", ToLogic.GetTranslatedText("IDS_MP3_TRACK"));
                    htmlSB.Replace("<!--YEAR-->", ToLogic.GetTranslatedText("IDS_MP3_YEAR"));
                    htmlSB.Replace("<!--GENRE-->", ToLogic.GetTranslatedText("IDS_MP3_GENRE"));
                }
            }

            // One fixed file in the data path is overwritten on every media preview.
            string viewPath = ToLogic.GetDataPath() + "\\mediaview.html";
            Utils.SaveStringToUTF8File(htmlSB.ToString(), viewPath);

            DisplayInBrowser("file://" + viewPath);
            ShowViewer(htmlFileViewer);
        }

        private void ShowViewer(FrameworkElement viewer)
        {
            // Child is only assigned when it changes, so the current viewer is not detached and
            // reattached.
            if (Child != viewer)
                Child = viewer;
        }

        private void Clear()
        {
            if (stellentViewer != null)
                stellentViewer.Clear();
            if (imageViewer != null)
                imageViewer.Source = null;
            DisplayInBrowser("about:blank");
            currentFile = "";
        }

        private void DisplayInBrowser(string url)
        {
            try
            {
                // No navigation happens if the browser is already at this URL. Navigation errors
                // are swallowed, leaving the current page.
                if (htmlFileViewer.CurrentURL != url)
                {
                    htmlFileViewer.Stop();
                    htmlFileViewer.Navigate(url);
                }
            }
            catch
            {
            }
        }

        // List of media file extensions that the web browser believes it can handle
        private static string[] mediaExts =
        {
                ".mp3", ".wav", ".mpg", ".avi", ".wma", ".wmv", ".mpeg", ".asf", ".m3u",
                ".asx", ".wax", ".wpl", ".wvx", ".mid", ".rmi", ".midi", ".mp2", ".m1v",
                ".snd", ".au", ".aif", ".mwf", ".awm",".cmv", ".mmm", ".mov", ".mpa", ".mpe",
                ".dvx", ".vue", ".wm", ".qt", ".mpv2"
        };

        // Only act as a web browser if the file is small enough
        public static bool IsWebBrowserFile(string fn)
        {
            string ext = Utils.SafeGetExtension(fn).ToLower();
            long fileSize;
            if (System.IO.File.Exists(fn))
                fileSize = Utils.GetFileSize(fn);
            else
                fileSize = 0;

            // Both conditions must hold. A missing file counts as size 0, and the limit is 256 *
            // 1024 = 262,144 bytes.
            return (((ext == ".html") || (ext == ".htm")) && fileSize < MAX_HTML_SIZE);
        }

        public static bool IsMediaFile(string fn)
        {
            string ext = Utils.SafeGetExtension(fn).ToLower();
            // This is an exact match against the lowercased extension, so entries must be
            // lowercase with a leading dot.
            foreach (string s in mediaExts)
            {
                if (s == ext)
                    return true;
            }
            return false;
        }

        public static bool IsFastImage(string fn)
        {
            string ext = Utils.SafeGetExtension(fn).ToLower();
            return ((ext == ".jpg") || (ext == ".jpeg") || (ext == ".bmp") || (ext == ".gif")
                    || (ext == ".ico") || (ext == ".png"));
        }

        public void Idle(ref bool Done)
        {
            // Idle is only forwarded while the browser is the attached viewer.
            if (Child != null && Child == htmlFileViewer)
            {
                htmlFileViewer.Idle(ref Done);
            }
        }

        public void HideStellent()
        {
            if (stellentViewer != null)
            {
                stellentViewer.Visibility = Visibility.Hidden;
            }
        }

        public void ShowStellent()
        {
            if (stellentViewer != null)
            {
                stellentViewer.Visibility = Visibility.Visible;
            }
        }

        private void HandleImageViewerKeyDown(object sender, KeyEventArgs args)
        {
            // Tab is marked handled and focus is passed to the favorites tree through the main
            // form flag.
            if ((args.Key == Key.Tab))
            {
                App.MainForm.setFocusToFavoritesTree = true;
                args.Handled = true;
            }
        }

        // Do we perform Stellent viewing now?
        public StellentViewer stellentViewer;
        string currentFile;

        // Or do we just show an image?
        private Image imageViewer;

        // Or do we show using the web browser?
        private HTMLFileViewer htmlFileViewer;

        // Any file bigger than this is not eligible for browser viewing
        private const int MAX_HTML_SIZE = 256 * 1024;
    }
}
