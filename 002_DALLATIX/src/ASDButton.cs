/*
 * Defines a table of integer button identifiers and an image-based button that shows one of two
 * shared bitmaps, a gray one or a bright one. The bitmaps live in static fields and are loaded
 * when the first button is built. A button starts with no image. Setting Visible or Bright picks
 * which bitmap is shown, using a per-instance flag, and setting Visible to false clears the image
 * without forgetting that flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace DALLATIX
{
    /// <summary>
    /// Identifiers run from 0 to 43 with no gaps or repeats, so a new action takes the next free
    /// number (44).
    /// </summary>
    internal class ButtonIDs
    {
        public const int CUSTOM_ACTION = 0;
        public const int OPEN_ITEM = 1;
        public const int SEND_BY_EMAIL = 2;
        public const int PRINT_ITEM = 3;
        public const int ADD_TO_ZIP = 4;
        public const int DELETE_ITEM = 5;
        public const int REPLY_TO = 6;
        public const int REPLY_TO_ALL = 7;
        public const int FORWARD_ITEM = 8;
        public const int VIEW_FOLDER = 9;
        public const int MOVE_ITEM = 10;
        public const int COPY_ITEM = 11;
        public const int COPY_TO_PST = 12;
        public const int OPEN_ATTACH = 13;
        public const int GO_TO_ATTACH = 14;
        public const int NEW_EMAIL = 15;
        public const int MARK_AS_READ = 16;
        public const int MARK_AS_UNREAD = 17;
        public const int EMAIL_CONTACT = 18;
        public const int IM_CONTACT = 19;
        public const int OPEN_ATTACH_ITEM = 20;
        public const int MOVE_ATTACH_ITEM = 21;
        public const int NEW_APPOINTMENT = 22;
        public const int NEW_MEETING = 23;
        public const int ACCEPT_MEETING = 24;
        public const int TENTATIVE_MEETING = 25;
        public const int DECLINE_MEETING = 26;
        public const int PROPOSE_NEW_TIME = 27;
        public const int CANCEL_MEETING = 28;
        public const int FORWARD_MEETING = 29;
        public const int NEW_TASK = 30;
        public const int NEW_TASK_REQUEST = 31;
        public const int ACCEPT_TASK = 32;
        public const int DECLINE_TASK = 33;
        public const int STATUS_REPORT = 34;
        public const int ASSIGN_TASK = 35;
        public const int MARK_TASK_COMPLETE = 36;
        public const int NEW_CONTACT = 37;

        public const int GO_TO_ATTACH_ITEM = 38;
        public const int FILE_PROPERTIES = 39;
        public const int COPY_FILES_TO_FOLDER = 40;
        public const int SCHEDULE_MEETING = 41;
        public const int ANNOTATE = 42;
        public const int COPY_TO_NSF = 43;
    }

    /////////////////////////////////////////////////////////////////////////////////
    public class ASDButton : Image
    {
        /// <summary>
        /// Shared by every ASDButton. It stays null until loading succeeds, so the constructor uses
        /// it as its "already loaded" test.
        /// </summary>
        private static BitmapSource grayImage = null;
        private static BitmapSource brightImage = null;
        /// <summary>
        /// Kept per instance so that Visible = true can restore whichever image was last chosen
        /// through Bright.
        /// </summary>
        private bool bright = false;
        /// <summary>
        /// The bright image is only looked up once the gray path resolves. If the gray path is
        /// null, neither field is set, and every later constructor tries the load again.
        /// </summary>
        private static void LoadImages()
        {
            string path = ToLogic.GetRequiredImageResPath("ASDImage.bmp");
            if (path != null)
            {
                grayImage = IconHelper.LoadTransparentBitmap(path);
                path = ToLogic.GetRequiredImageResPath("ASDBrightImage.bmp");
                if (path != null)
                {
                    brightImage = IconHelper.LoadTransparentBitmap(path);
                }
            }
        }

        /// <summary>
        /// Only a positive offset sets a bottom margin; zero or a negative value keeps the default.
        /// Source is not set here, so the button shows nothing until Visible or Bright is assigned.
        /// </summary>
        public ASDButton(int offset)
        {
            if (grayImage == null)
            {
                LoadImages();
            }
            // Draws the bitmap at its natural pixel size instead of scaling it to the layout slot.
            Stretch = Stretch.None;
            if (offset > 0)
            {
                Margin = new Thickness(0, 0, 0, offset);
            }
        }

        private void SetImage()
        {
            if (bright)
            {
                Source = brightImage;
            }
            else
            {
                Source = grayImage;
            }
        }

        /// <summary>
        /// Write-only. False clears Source but leaves the bright flag alone, so true later shows
        /// the gray or bright image as before.
        /// </summary>
        public bool Visible
        {
            set
            {
                if (!value)
                {
                    Source = null;
                }
                else
                {
                    SetImage();
                }
            }
        }

        /// <summary>
        /// Write-only. It always assigns Source, so setting Bright also shows the button again even
        /// if Visible was last set to false.
        /// </summary>
        public bool Bright
        {
            set
            {
                bright = value;
                SetImage();
            }
        }
    }
}
