/*
 * Holds small helpers for the tags pane and for progress display. ServerTagRequest posts tag
 * updates to a server and polls it for tag info no more often than every 30 seconds. TagTree and
 * TagNode form the tag tree: nodes attach themselves to the shared TagsPane tree, save as nested
 * XML, and run a tag search when selected. Spinner flips through eight bitmaps each time Update is
 * called. CanvasSpinner draws twelve fading ticks and rotates them with a WPF animation.
 */
using System;
using System.Net;
using System.Text;
using System.Windows.Controls;

namespace DALLATIX
{
    internal class ServerTagRequest
    {

        /// <summary>
        /// Seconds between tag-info polls; a successful tag update also pushes the next poll back
        /// by this amount.
        /// </summary>
        private const int SERVER_TAG_QUERY_FREQUENCY = 30;

        private System.Net.WebClient webClient;
        /// <summary>
        /// A random non-negative int sent as updateId with every request from this instance.
        /// </summary>
        private int uniqueID;
        private string command;
        private System.DateTime nextUpdate;

        /// <summary>
        /// One Random is created lazily and shared by all instances.
        /// </summary>
        private static System.Random random;

        public ServerTagRequest(System.IntPtr tab)
        {
            string serverName, user, pwd;
            ToLogic.GetServerLoginInfo(tab, out serverName, out this.command, out user, out pwd);
            // An empty user name aborts construction, so no request object exists without
            // credentials.
            if (user == "")
            {
                throw new System.Exception("No credentials");
            }
            string domain = "";
            // A user name of the form dom\name is split into domain "dom" and user "name". Only
            // the first two pieces are used.
            if (user.Contains(@"\"))
            {
                string[] userSplits = user.Split('\\');
                domain = userSplits[0];
                user = userSplits[1];
            }
            if (random == null)
            {
                random = new Random();
            }
            this.uniqueID = random.Next();
            this.webClient = new WebClient();
            this.webClient.BaseAddress = "http://" + serverName;
            this.webClient.Credentials = new System.Net.NetworkCredential(user, pwd, domain);
            // Poll results arrive in the tags pane's handler; each call to MaybeSendTagInfoRequest
            // passes this instance as the user state.
            this.webClient.DownloadStringCompleted += TagsPane.tagsPane.HandleServerTagInfoResponse;
        }

        /// <summary>
        /// Sends the body synchronously as an ASCII POST to the command path, which resolves
        /// against BaseAddress. An exception is turned into "ERROR: message". Any response
        /// containing "ERROR" is returned to the caller, and an empty string means success.
        /// </summary>
        public string SendTagRequest(string body)
        {
            string address = this.command + @"/?cmd=updateTags&updateId=" + this.uniqueID;
            string response;
            try
            {
                response = System.Text.Encoding.ASCII.GetString(this.webClient.UploadData(address, @"POST", Encoding.ASCII.GetBytes(body)));
            }
            catch (System.Exception e)
            {
                response = "ERROR: " + e.Message;
            }
            if (response.Contains(@"ERROR"))
            {
                return response;
            }
            // After a successful update, the next poll is delayed a full interval.
            this.nextUpdate = System.DateTime.Now + System.TimeSpan.FromSeconds(SERVER_TAG_QUERY_FREQUENCY);
            return "";
        }

        /// <summary>
        /// Meant to be called often; it returns at once until nextUpdate has passed or while a
        /// request is still in flight, because a WebClient runs one operation at a time.
        /// </summary>
        public void MaybeSendTagInfoRequest()
        {
            if (nextUpdate > System.DateTime.Now)
            {
                return;
            }
            if (this.webClient.IsBusy == true)
            {
                return;
            }
            try
            {
                // The address is built absolute here, from BaseAddress plus the command path.
                string address = this.webClient.BaseAddress + this.command + @"/?cmd=tagInfo&updateId=" + this.uniqueID;
                this.webClient.DownloadStringAsync(new System.Uri(address), this);
                // Failures are ignored. When the call throws, nextUpdate is not advanced, so the
                // next call tries again.
                this.nextUpdate = System.DateTime.Now + System.TimeSpan.FromSeconds(SERVER_TAG_QUERY_FREQUENCY);
            }
            catch
            {
            }
        }
    }

    internal struct Selection
    {
        public System.IntPtr tab;
        public int itemNum;

        public Selection(System.IntPtr tab, int itemNum)
        {
            this.tab = tab;
            this.itemNum = itemNum;
        }

        /// <summary>
        /// Two selections are equal only when both the tab handle and the item number match. This
        /// is an overload taking Selection and does not replace object.Equals.
        /// </summary>
        public bool Equals(Selection s)
        {
            return ( s.itemNum == itemNum && s.tab == tab );
        }
    }

    public class TagTree : X1TreeView
    {

        public TagTree()
            : base(true)
        {
            // Drag and drop is enabled for the tree; whether a given drop is accepted is decided
            // by TagNode.CanDrop.
            allowDragAndDrop = true;
            BorderThickness = new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0);
            SetupRootNode();
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
        }

    }

    public class TagNode : X1TreeViewNode
    {

        private bool isGlobal;

        /// <summary>
        /// A null parent attaches the node to the shared tag tree's root, so the static
        /// TagsPane.tagTree must exist first. The base receives !isFolder, which marks tags and not
        /// folders.
        /// </summary>
        public TagNode(string name, TagNode parent, bool isFolder)
            : base(TagsPane.tagTree, (parent == null) ? TagsPane.tagTree.RootNode : parent, !isFolder)
        {
            this.Caption = name;
            this.isFolder = isFolder;
            this.isGlobal = false;

            if (parent != null)
            {
                parent.AddChild(this);
            }
            else
            {
                TagsPane.tagTree.RootNode.AddChild(this);
            }

            if (!isFolder)
            {
                // Only tags react to selection; folders never start a search.
                this.Selected += HandleSelected;
            }
            this.KeyUp += HandleKeyUp;
            // Renaming is limited to the tag length limit defined in Tags.
            maxNameLength = Tags.MAX_TAG_LENGTH;
        }

        /// <summary>
        /// Writes a folder element that wraps its children recursively, or an empty tag element.
        /// global="yes" is written only for global tags. For example, a folder A holding global tag
        /// B gives &lt;folder name="A"&gt;&lt;tag name="B" global="yes"/&gt;&lt;/folder&gt;.
        /// </summary>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            if (isFolder == true)
            {
                writer.WriteStartElement("folder");
                writer.WriteAttributeString("name", TagName);
                foreach (TagNode subnode in Items)
                {
                    subnode.SaveToXML(writer);
                }
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement("tag");
                writer.WriteAttributeString("name", TagName);
                if (isGlobal == true)
                {
                    writer.WriteAttributeString("global", "yes");
                }
                writer.WriteEndElement();
            }
        }

        private void HandleKeyUp(object sender, System.Windows.Input.KeyEventArgs args)
        {
            // Delete is ignored while a label is being edited, so the key can still edit the text
            // in the label.
            if (args.Key == System.Windows.Input.Key.Delete && TagsPane.tagTree.Editing == false)
            {
                TagsPane.tagsPane.DeleteTagNode(this, true);
                args.Handled = true;
            }
        }

        protected override void HandleLabelClick(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Clicking an already selected node runs its search again, which a plain selection
            // would not.
            if (IsSelected)
            {
                HandleSelected(this, new System.Windows.RoutedEventArgs());
            }
        }

        private void HandleSelected(object sender, System.Windows.RoutedEventArgs args)
        {
            if (isFolder == true)
            {
                return;
            }
            // Server and plugin searches filter through the Document Tags column, with the text
            // "TagName=". Other searches load a tag search directly.
            if (Utils.CurrentSearchIsServerSearch() == true || ToLogic.CurrentSearchIsPluginSearch())
            {
                //Find the ColumnHeader
                ColumnHeader header = ColumnHeaderPanel.visiblePanel.FindHeaderByColumnName("Document Tags");
                if (header != null)
                {
                    // Focus is kept from jumping to the main search box while it is cleared and
                    // the header text is set.
                    MainSearchEdit.mainSearchEdit.IgnoreNextSetFocus();
                    ToLogic.HandleClearButtonClick();
                    header.EditText = TagName + "=";
                    ToLogic.HandleFederatorSearchButtonClick();
                }
            }
            else
            {
                ToLogic.LoadTagSearch(TagName);
                App.MainForm.HandleSearchChanged();
            }
        }

        protected override bool CanDrop()
        {
            // Only tag nodes can be dropped onto a tag node.
            if ((X1TreeViewNode.dragNode is TagNode) == false)
            {
                return false;
            }
            return true;
        }

        public string TagName
        {
            get
            {
                return Caption;
            }
            set
            {
                Caption = value;
            }
        }

        public bool IsGlobal
        {
            get
            {
                return isGlobal;
            }
            set
            {
                isGlobal = value;
                // Global tags are also made read-only, so they cannot be renamed in place.
                IsReadOnly = value;
            }
        }

    }

    /// <summary>
    /// Shows a frame-by-frame spinner. Update only advances it, so the owner must call Update
    /// repeatedly.
    /// </summary>
    internal class Spinner : System.Windows.Controls.Image
    {

        private const int NUM_FRAMES = 8;
        private const int FRAME_INTERVAL = 150;

        private int frame;
        private System.Windows.Media.Imaging.BitmapSource[] frames;
        private bool spinning;
        private System.DateTime nextUpdate;

        public Spinner()
        {
            this.Stretch = System.Windows.Media.Stretch.None;
            this.frames = new System.Windows.Media.Imaging.BitmapSource[NUM_FRAMES];
            for (int i = 0; i < NUM_FRAMES; i++)
            {
                // Frames are loaded from spinner1.bmp to spinner8.bmp.
                this.frames[i] = IconHelper.LoadTransparentBitmap(ToLogic.GetRequiredImageResPath(@"spinner" + (i + 1) + @".bmp"));
            }
            this.Source = null;
            this.frame = 0;
            this.spinning = false;
        }

        public void Start()
        {
            this.spinning = true;
            // The frame counter is not reset, so a restart continues from the frame where Stop
            // left off.
            this.Source = this.frames[this.frame % NUM_FRAMES];
            this.nextUpdate = System.DateTime.Now + System.TimeSpan.FromMilliseconds(FRAME_INTERVAL);
        }

        public void Stop()
        {
            this.spinning = false;
            // Clearing the source hides the image; the current frame is kept.
            this.Source = null;
        }

        public void Update()
        {
            if (this.spinning == true && System.DateTime.Now > nextUpdate)
            {
                frame++;
                this.Source = this.frames[this.frame % NUM_FRAMES];
                // nextUpdate moves forward by one interval from its previous value, not from now.
                // After a delay, each call therefore advances one frame until the schedule catches
                // up.
                this.nextUpdate += System.TimeSpan.FromMilliseconds(FRAME_INTERVAL);
            }
        }

    }

    /// <summary>
    /// Draws its ticks into the inner canvas and spins them through the supplied RotateTransform.
    /// The caller keeps the initialized flag, so the ticks are created only once.
    /// </summary>
    internal class CanvasSpinner
    {

        private double lineX1, lineX2, lineY1, lineY2, strokeThickness;
        private System.Windows.Media.Brush strokeColor;
        private double lineWidth, lineHeight;
        private double spinSpeed;
        private System.Windows.Controls.Canvas innerSpinnerCanvas, spinnerCanvas;
        private System.Windows.Media.RotateTransform spinner;

        public CanvasSpinner(double ratio, double speed, Canvas innerSpinnerCanvas, Canvas spinnerCanvas, System.Windows.Media.RotateTransform spinner)
        {
            // All sizes scale with ratio. At ratio 1, each tick runs from (10,0) to (10,5) in a 20
            // by 20 box, a short mark at the top centre.
            lineX1 = 10.0 * ratio;
            lineX2 = 10.0 * ratio;
            lineY1 = 0.0 * ratio;
            lineY2 = 5.0 * ratio;
            strokeThickness = 1.0 * ratio;
            strokeColor = System.Windows.Media.Brushes.Gray;
            lineWidth = 20.0 * ratio;
            lineHeight = 20.0 * ratio;

            spinSpeed = speed;

            this.innerSpinnerCanvas = innerSpinnerCanvas;
            this.spinnerCanvas = spinnerCanvas;
            this.spinner = spinner;
        }

        /// <summary>
        /// The thickness is only read when the ticks are first built, so setting it afterwards has
        /// no visible effect.
        /// </summary>
        public void SetStrokeThickness(double thickness)
        {
            this.strokeThickness = thickness;
        }

        public double GetStrokeThickness()
        {
            return this.strokeThickness;
        }

        public void StopSpinnerAnimation()
        {
            // Only the canvas is hidden; the rotation animation is not stopped.
            this.spinnerCanvas.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void StartSpinnerAnimation(ref bool isSpinnerInitialized)
        {
            int i;
            if (isSpinnerInitialized == false)
            {
                // Twelve ticks, rotated 30 degrees apart to fill the circle, with opacity rising
                // from 0 to 11/12 to form a fading tail.
                for (i = 0; i < 12; i++)
                {
                    System.Windows.Shapes.Line myLine = new System.Windows.Shapes.Line
                    {
                        X1 = lineX1,
                        X2 = lineX2,
                        Y1 = lineY1,
                        Y2 = lineY2,
                        StrokeThickness = strokeThickness,
                        Stroke = strokeColor,
                        Width = lineWidth,
                        Height = lineHeight
                    };
                    myLine.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    myLine.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    myLine.RenderTransformOrigin = new System.Windows.Point(.5, .5);
                    myLine.RenderTransform = new System.Windows.Media.RotateTransform(i * 30);
                    myLine.Opacity = (i * 1.0) / 12.0;
                    this.innerSpinnerCanvas.Children.Add(myLine);
                }
                isSpinnerInitialized = true;
            }

            this.spinnerCanvas.Visibility = System.Windows.Visibility.Visible;
            System.Windows.Media.Animation.DoubleAnimation rotateAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            rotateAnimation.From = 0;
            rotateAnimation.To = 360;
            rotateAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            rotateAnimation.SpeedRatio = spinSpeed;
            // Each call starts a new 0 to 360 animation on the transform, which replaces any
            // animation already running; spinSpeed scales how fast it turns.
            this.spinner.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, rotateAnimation);

        }

    }
}
