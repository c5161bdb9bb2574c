using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

namespace DALLATIX
{
	/// <summary>
	/// The pane containing the tag tree (list of existing tags), above the search
	/// history pane, on the left side of the main window.
	/// </summary>
	public class TagsPane : Grid
	{
		// Update in chunks so we don't block the UI thread all at once
		private const int ITEMS_PER_UPDATE = 50;
		// Show a progress bar if we need to tag this many items or more
		private const int SHOW_PROGRESS_BAR_ITEM_COUNT = 500;
		// The largest size the tag log can get before it is compressed.
		private const int MAX_LOG_SIZE = 1048576;
		// The name of the tag version file
		private const string TAGS_FILE = "\\tags.xml";
		// The tags file format version number----bumped every time the format changes
		// Existing tag files do not need to be converted when the version number
		// bumps, since they are only loaded for backward compatibility
		private const int TAGS_VERSION = 3;
		// Arbitrary limit of 24 chars is imposed on tag names
		private const int MAX_TAG_LENGTH = 24;
		// Set to true if we can apply tagging to the current selection
		private bool canExecute = false;
		// The node the most recently open context menu was set for
		private TagNode contextMenuNode;
		// When creating a new tag using the context menu,
		// we open it in edit mode after the menu closes.
		private TagNode newNode = null;
		// The index of the tag icon
		private int tagIconIndex;
		// Determines which tag operation we do after the context menu closes.
		private bool editIsRename;
		// The list of nodes representing tags
		private List<TagNode> tagNodes = new List<TagNode>();
		// The list of global tags'
		private List<string> globalTags = new List<string>();
		// Set to true if there are selections, and they are taggable
		private bool taggableItemsSelected = false;
		// When this is true, we know we are already dealing with CheckStateChanged events
		private bool inHandleCheckStateChanged = false;
		// Warning message about why tag rules are the way they are
		private ToolTip toolTip;
		// Set to true when tag refresh is needed and selection need to recomputed.
		private bool needsUpdate = false;
		// This is true if we've just right clicked and are opening a context menu respectively.
		private bool contextMenuIsOpening = false;
		// Pending tag requests
		private List<ServerTagRequest> serverTagRequests = new List<ServerTagRequest>();
		// Spinner icon shown while server tagging is in progress
		private Spinner statusSpinner;
		// Number of items we are currently tagging. This is the number of selected rows.
		private int selectionCount;
		// Set to true if tagging operation is currently in progress.
		private bool taggingInProgress = false;
		// Handle to the current tab containing the tagged selections
		private IntPtr tab = IntPtr.Zero;
		// Handle to the tab containing the current selection
		private IntPtr serverTab = IntPtr.Zero;
		// Iterator for tagged selections
		private int itemNum = 0;
		// Used to create a hash of a row
		private MD5 hash;
		// Log of the tags that have been applied
		private StreamWriter tagLog = null;
		// Reusable stringbuilder for forming up of the server request
		private StringBuilder serverRequest;
		// Iterator for moving through the selections and over the tags
		private int iter = 0;
		// Iterator for the items
		private IntPtr itemIterHandle = IntPtr.Zero;
		// Set to true when we are compressing the existing the tag log.
		private bool compressingTagLog = false;
		// Progress Dialog if you are processing multiple tags
		private ProgressDialog progressDialog;
		// Row for the tag tree
		private RowDefinition treeRow;
		// Row for the server status bar, collapsed when nothing is happening.
		private RowDefinition statusRow;
		// Panel holding the server status text and the spinner icon
		private Grid serverStatusPanel;
		// Status text which tells you what server tagging is doing
		private TextBlock serverStatus;

		/// <summary>
		/// Singleton tag pane.
		/// </summary>
		public static TagsPane tagsPane;
		/// <summary>
		/// Singleton tag tree.
		/// </summary>
		public static TagTree tagTree;

        /// <summary>
        /// Creates the tags pane, tag underlying resources and the bottom left pane.
        /// </summary>
		public TagsPane()
		{
			// Other code reaches this pane through the static tagsPane and tagTree, so only one
			// instance is allowed.
			if (tagsPane != null)
			{
				throw new Exception("Attempt to create more than one tags pane");
			}
			tagsPane = this;

			// Parent tree row
			treeRow = new RowDefinition();
			RowDefinitions.Add(treeRow);

			// Status row
			statusRow = new RowDefinition();
			// The status row starts collapsed; ShowServerTagStatus and HideServerTagStatus switch
			// it between 22 and 0.
			statusRow.Height = new GridLength(0);
			RowDefinitions.Add(statusRow);

			// Put in a grid to support status icon
			serverStatusPanel = new Grid();
			SetRow(serverStatusPanel, 1);
			Children.Add(serverStatusPanel);

			// Status text
			serverStatus = new TextBlock();
			serverStatus.Padding = new Thickness(21, 4, 0, 0); // Clear the status icon
			serverStatus.FontStyle = FontStyles.Italic;
			serverStatusPanel.Children.Add(serverStatus);

			// Create status icon
			statusSpinner = new Spinner();
			statusSpinner.HorizontalAlignment = HorizontalAlignment.Left;
			statusSpinner.Margin = new Thickness(2, 1, 0, 0);
			serverStatusPanel.Children.Add(statusSpinner);

			// Create tag tree
			tagTree = new TagTree();
			SetRow(tagTree, 0);
			Children.Add(tagTree);

			hash = MD5.Create();
			BitmapImage tagIcon = new BitmapImage(new System.Uri("pack://application:,,,/Icons/Tag.ico"));
			tagIcon.Freeze();
			tagIconIndex = X1TreeView.AddCustomIconToIconLists(tagIcon);
			// Load needs tagIconIndex set above, because AddNewTagNode assigns it to each node.
			Load();
			toolTip = new ToolTip();

			MouseMove += new MouseEventHandler(HandleMouseMove);

			// Create a context menu for the tags
			ContextMenu = new ContextMenu();
			ContextMenu.Opened += new RoutedEventHandler(HandleContextMenuOpened);
			ContextMenu.Closed += new RoutedEventHandler(HandleContextMenuClosed);
		}

        /// <summary>
        /// Creates the tag nodes based on the Tags.xml file.
        /// </summary>
		private void Load()
		{
			Stack<TagNode> parentStack = new Stack<TagNode>();
			// The null entry is the root level; reaching an end element with it on top means the
			// outer Tags element closed, so reading stops.
			parentStack.Push(null);

			globalTags = new System.Collections.Generic.List<string>();
			// Global tags are read first so global tags in the file can be checked against the
			// current list.
			string globalTagsList = ToLogic.GetGlobalTagsList();
			if (globalTagsList.Length > 0)
			{
				string[] globalTagsArray = Utils.NewlineSplit(globalTagsList);
				foreach (string tag in globalTagsArray)
				{
					if (Tags.IsValid(tag) && (!Tags.IsReserved(tag)))
					{
						globalTags.Add(tag);
					}
				}
			}

			string path = ToLogic.GetDataPath() + TAGS_FILE;
			if (File.Exists(path))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.CloseInput = true;
				XmlReader xr = XmlReader.Create(new System.IO.StreamReader(path), settings);
				try
				{
					while (true)
					{
						xr.Read();
						if (xr.EOF)
						{
							break;
						}
						if (xr.NodeType != XmlNodeType.Whitespace)
						{
							if (xr.NodeType == XmlNodeType.EndElement)
							{
								if (parentStack.Peek() == null)
								{
									break;
								}
								parentStack.Pop();
							}
							else if ((xr.Name == "Tags") && xr.IsStartElement())
							{
								string ver = xr.GetAttribute("version");
								// A file written by a newer format is not read past its root; only
								// global tags are then added below.
								if (Convert.ToInt32(ver) > TAGS_VERSION)
								{
									break;
								}
							}
							else if ((xr.Name == "tag") && xr.IsStartElement())
							{
								string name = xr.GetAttribute("name");
								string global = xr.GetAttribute("global");
								if (Tags.IsValid(name))
								{
									if (!Tags.IsReserved(name))
									{
										// A tag marked global that is no longer in the global list
										// is dropped from the tree.
										if (global == "yes")
										{
											if (!globalTags.Contains(name))
											{
												continue;   // Ignore the tag
											}
										}
										// The first occurrence of a name, ignoring case, wins;
										// later duplicates are skipped.
										if (!TagExists(name))
										{
											AddNewTagNode(name, parentStack.Peek());
										}
									}
								}
							}
							else if (xr.Name == "folder")
							{
								if (xr.IsStartElement())
								{
									TagNode f = AddNewFolderNode(xr.GetAttribute("name"), parentStack.Peek());
									// A self-closing folder has no end element, so it is not
									// pushed; pushing it would mismatch the next Pop.
									if (!xr.IsEmptyElement)
									{
										parentStack.Push(f);
									}
								}
							}
						}
					}
				}
				finally
				{
					xr.Close();
				}
			}

			// Global tags missing from the file are added at the root; all of them are marked
			// global, which disables delete and rename in the context menu.
			foreach (string tag in globalTags)
			{
				TagNode tn = FindTagNode(tag);
				if (tn == null)
				{
					tn = AddNewTagNode(tag, null);
				}
				tn.IsGlobal = true;
			}
		}

        /// <summary>
        /// Save the tag tree to a Tags.xml file.
        /// </summary>
		public void Save()
		{
			string path = ToLogic.GetDataPath() + TAGS_FILE;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.CloseOutput = true;
			settings.Indent = true;
			XmlWriter xw = XmlWriter.Create(new System.IO.StreamWriter(path), settings);
			try
			{
				xw.WriteStartDocument();
				xw.WriteStartElement("Tags");
				xw.WriteAttributeString("version", TAGS_VERSION.ToString());

				foreach (TagNode childNode in tagTree.Items)
				{
					// Only top-level nodes are written; SaveToXML on a folder is expected to write
					// its children.
					if (childNode.ParentNode == tagTree.RootNode)
					{
                        childNode.SaveToXML(xw);
					}
				}

                xw.WriteEndElement();
				xw.WriteEndDocument();
			}
			catch
			{
				// Save failures are swallowed; the file may then be partial.
				; // Couldn't save for some reason---nothing can be done
			}
			finally
			{
				xw.Close();
			}
		}

        /// <summary>
        /// Search for a tag within the tag tree.
        /// </summary>
        /// <param name="tag">The tag to seach for.</param>
        /// <returns>The matching tag node, or null if the tag is not in the tree.</returns>
		private TagNode FindTagNode(string tag)
		{
			foreach (TagNode tn in tagNodes)
			{
				if (String.Compare(tn.TagName, tag, true) == 0)
				{
					return tn;
				}
			}
			return null;
		}

        /// <summary>
        /// Check to see if a tag exists before adding it to the tree.
        /// </summary>
        /// <param name="tag">The tag to check.</param>
        /// <returns>True/False if tag exists already.</returns>
		private bool TagExists(string tag)
		{
			return FindTagNode(tag) != null;
		}

        /// <summary>
        /// Add a new tag to the tag tree.
        /// </summary>
        /// <param name="name">The new tag/node to add.</param>
        /// <param name="parent">The parent of the new node.</param>
        /// <returns>The new tag node.</returns>
		private TagNode AddNewTagNode(string name, TagNode parent)
		{
            // Create a new tag node
			TagNode n = new TagNode(name, parent, false);
			n.ImageIndex = tagIconIndex;
			n.MouseRightButtonUp += new MouseButtonEventHandler(HandleNodeRightMouseButtonUp);
			n.CheckStateChanged += new System.EventHandler(HandleCheckStateChanged);
			n.EditFinished += new X1TreeViewNode.EditFinishedHandler(HandleNodeEditFinished);
			n.EndDrag += new EventHandler(HandleEndDrag);

            // Add to the tag nodes list
			tagNodes.Add(n);

			return n;
		}

        /// <summary>
        /// Creates a new folder node for the tag tree.
        /// </summary>
        /// <param name="name">The folder name.</param>
        /// <param name="parent">The parent of this node.</param>
        /// <returns>The new tag node.</returns>
		private TagNode AddNewFolderNode(string name, TagNode parent)
		{
			// Tags cannot hold folders, so a tag parent falls back to the root.
			if ((parent != null) && (!parent.IsFolder))
			{
				parent = null;
			}
			X1TreeViewNode parentOrRoot;
			if (parent != null)
			{
				parentOrRoot = parent;
			}
			else
			{
				parentOrRoot = tagTree.RootNode;
			}
			String baseName = name;
			int suffix = 0;
			// Duplicate folder names under one parent get a numeric suffix, e.g. "Folder",
			// "Folder1", "Folder2".
			while (parentOrRoot.ContainsFolderName(name))
			{
				++suffix;
				name = baseName + suffix.ToString();
			};

			// Create a new folder node
			TagNode n = new TagNode(name, parent, true);
			n.ImageIndex = X1TreeView.FolderImageIndex;
			n.MouseRightButtonUp += new MouseButtonEventHandler(HandleNodeRightMouseButtonUp);
			n.EditFinished += new X1TreeViewNode.EditFinishedHandler(HandleNodeEditFinished);
			n.EndDrag += new EventHandler(HandleEndDrag);

			return n;
		}

        /// <summary>
        /// Used to hide the current warning popup. This usually happens when you move the
        /// mouse around the tag tree.
        /// </summary>
        /// <param name="sender">Object invoking the mouse move event.</param>
        /// <param name="args">args to setup the mouse move event.</param>
		private void HandleMouseMove(object sender, MouseEventArgs args)
		{
			if (toolTip.IsOpen)
			{
				toolTip.IsOpen = false;
			}
		}

        /// <summary>
        /// Avoid opening the node, but select it instead when you right-click, since we are
        /// popping up a context menu now.  In addition, if this was clicked because an
        /// accelerator key was pressed, we select whichever node is currently selected.
        /// </summary>
        /// <param name="sender">Object that invoked the mouse event.</param>
        /// <param name="args">args set for the mouse event.</param>
		private void HandleNodeRightMouseButtonUp(object sender, MouseEventArgs args)
		{
			if (sender is TagNode)
			{
				// The first right-click before the menu opens picks the node;
				// HandleContextMenuOpened clears the flag.
				if (!contextMenuIsOpening)
				{
					contextMenuNode = sender as TagNode;
					contextMenuIsOpening = true;
				}
			}
		}

        /// <summary>
        /// Used to show the context menu you can execute on the tags.  This is the menu
        /// which has the new/delete/rename tag/folder, columns, and open on it.
        /// </summary>
        /// <param name="sender">Object which invoked the contextmenu opening event.</param>
        /// <param name="args">args set for the contextmenu opening event.</param>
		private void HandleContextMenuOpened(object sender, RoutedEventArgs args)
		{
			ContextMenu.Items.Clear();

			{
				// If context menu isn't open yet, the node which is selected
				// is the one that is right clicked. Else, we are fairly certain that
				// we are dealing with using an acceletor key to open the context menu.

				// In this case, we apply the tagging operations to the current selection.
				if (contextMenuNode == null)
				{
					contextMenuNode = tagTree.SelectedNode as TagNode;
				}
			}

			// Context menus for tags
			if (contextMenuNode != null)
			{
				// OPEN
				if (!contextMenuNode.IsFolder)
				{
					X1MenuItem openItem = new X1MenuItem("TagsPane.OpenTag");
					openItem.Caption = openItem.Caption.Replace("%s", contextMenuNode.Caption);
					openItem.IconResource = "Open";
					openItem.IsEnabled = true;
					openItem.Click += new RoutedEventHandler(HandleOpenClick);
					ContextMenu.Items.Add(openItem);
				}

				// DELETE
				X1MenuItem deleteTagItem = new X1MenuItem("TagsPane.DeleteTag");
				deleteTagItem.Caption = deleteTagItem.Caption.Replace("%s", contextMenuNode.Caption);
				deleteTagItem.IconResource = "Delete";
				if ((contextMenuNode.IsGlobal == false) && (contextMenuNode.ContainsReadOnlyChildren() == false))
				{
					deleteTagItem.IsEnabled = true;
					deleteTagItem.Click += new RoutedEventHandler(HandleDeleteTagClick);
				}
				else
				{
					deleteTagItem.IsEnabled = false;
				}
				ContextMenu.Items.Add(deleteTagItem);

				// RENAME
				X1MenuItem renameTagItem = new X1MenuItem("TagsPane.RenameTag");
				renameTagItem.Caption = renameTagItem.Caption.Replace("%s", contextMenuNode.Caption);
				renameTagItem.IconResource = "Rename";
				if (contextMenuNode.IsGlobal == false)
				{
					renameTagItem.IsEnabled = true;
					renameTagItem.Click += new RoutedEventHandler(HandleRenameTagClick);
				}
				else
				{
					renameTagItem.IsEnabled = false;
				}
				ContextMenu.Items.Add(renameTagItem);

				// COLUMNS
				X1MenuItem columnsItem = new X1MenuItem("TagsPane.Columns");
				columnsItem.Header = "Columns...";
				if (!contextMenuNode.IsFolder)
				{
					columnsItem.IsEnabled = true;
					columnsItem.Click += new RoutedEventHandler(HandleColumnsClick);
				}
				else
				{
					columnsItem.IsEnabled = false;
				}
				ContextMenu.Items.Add(columnsItem);

				ContextMenu.Items.Add(new Separator());
			}

            // NEW TAG
			X1MenuItem addTagItem = new X1MenuItem("TagsPane.AddTag");
			addTagItem.IsEnabled = true;
			addTagItem.Header = "New Tag";
			addTagItem.Click += new RoutedEventHandler(HandleAddTagClick);
			ContextMenu.Items.Add(addTagItem);

			// NEW FOLDER
			X1MenuItem newFolder = new X1MenuItem("TagsPane.NewFolder");
			newFolder.IsEnabled = true;
			newFolder.IconResource = "NewFolder";
			newFolder.Click += new RoutedEventHandler(HandleNewFolderClick);
			ContextMenu.Items.Add(newFolder);

			// Done
			contextMenuIsOpening = false;
		}

        /// <summary>
        /// Handles wrap up for the context menu when it is dismissed. This is only neccesarry
        /// if you create a new tag as a result of selecting tag pane context menu.
        /// </summary>
        /// <param name="sender">Object which invoked the context menu closing event.</param>
        /// <param name="args">args set for the contextmenu closing event.</param>
		private void HandleContextMenuClosed(object sender, RoutedEventArgs args)
		{
			// Cleared so a keyboard-opened menu later falls back to the selected node.
			contextMenuNode = null;
            // If you are opening up a new tag...
			if (newNode != null)
			{
				// Start editing the new node now that the menu has closed.
				newNode.StartEdit();
				editIsRename = false;
				newNode = null;
			}
		}

        /// <summary>
        /// The user has just clicked the column chooser.
        /// </summary>
        /// <param name="sender">Object which invoked the tag pane column chooser.</param>
        /// <param name="args">args set for the tag pane column chooser.</param>
		private void HandleColumnsClick(object sender, RoutedEventArgs args)
		{
			tagTree.SelectedNode = contextMenuNode;
			ColumnChooserDialog.ShowColumnChooser();
		}

        /// <summary>
        /// The user has just clicked the Open option on the context menu.
        /// </summary>
        /// <param name="sender">Object which invoked the tag pane open request.</param>
        /// <param name="args">args set for the tag pane open request.</param>
		private void HandleOpenClick(object sender, RoutedEventArgs args)
		{
            // If you select and already selected node, then nothing happens.
            // To get around that we select a another node, then select the node
            // this context menu is for. This gives us an open, or activate the tag.
            tagTree.SelectedNode = null;
            tagTree.SelectedNode = contextMenuNode;
		}

        /// <summary>
        /// The user has just clicked the New Tag option on the context menu.
        /// </summary>
        /// <param name="sender">Object which invoked the tag pane new tag.</param>
        /// <param name="args">args set for the tag pane new tag.</param>
		private void HandleAddTagClick(object sender, RoutedEventArgs args)
		{
			string defaultTagName = ToLogic.GetTranslatedText("TagsPane.NewTagName");
			string tagName = defaultTagName;
			int iter = 1;
			// Numbers a new default name until unique, e.g. "New Tag", "New Tag1".
			while (TagExists(tagName))
			{
				tagName = defaultTagName + (iter++).ToString();
			}
			if ((contextMenuNode != null) && (contextMenuNode.IsFolder))
			{
				newNode = AddNewTagNode(tagName, contextMenuNode);
			}
			else
			{
				newNode = AddNewTagNode(tagName, null);
			}
			args.Handled = true;
		}

        /// <summary>
        /// Delete one of the nodes from the tree.
        /// </summary>
        /// <param name="n">The node to delete.</param>
        /// <param name="confirm">True if you want to confirm the delete.</param>
		public void DeleteTagNode(TagNode n, bool confirm)
		{
			if (confirm)
			{
				string caption = n.Caption;
				string msg;
				if (n.IsFolder)
				{
					msg = ToLogic.GetTranslatedText("DELETE_FOLDER_QUERY");
				}
				else
				{
					msg = ToLogic.GetTranslatedText("TagsPane.ConfirmDelete");
				}
				msg = msg.Replace("%s", caption);

				if (Utils.X1MessageDlg(msg, ToLogic.GetTranslatedText("CONFIRM_DELETE"),
									 (uint)MessageBoxButton.YesNo) != (int)MessageBoxResult.Yes)
				{
					return;
				}
			}

            // If the tag is a folder
			if (n.IsFolder)
			{
                // Delete each child node of that folder
				TagNode[] children = new TagNode[n.Items.Count];
				n.Items.CopyTo(children, 0);

				for (int i = 0; i < children.Length; ++i)
				{
					DeleteTagNode(children[i], false);
				}
			}
			else
			{
                // Remove the tag from the tag tree
				tagNodes.Remove(n);
			}

            // Delete the tag node
			n.Delete();

            // Save the tag tree
			if (confirm)
			{
				Save();
			}
		}

        /// <summary>
        /// Handle request by user to delete a tag or a folder from the tree.
        /// </summary>
        /// <param name="sender">Object invoking the delete tag.</param>
        /// <param name="args">args set for the delete tag.</param>
		private void HandleDeleteTagClick(object sender, RoutedEventArgs args)
		{
			DeleteTagNode(contextMenuNode, true);

			args.Handled = true;
		}

        /// <summary>
        /// Handle request by user to rename a tag or folder.
        /// </summary>
        /// <param name="sender">Object invoking the rename operation.</param>
        /// <param name="args">args set for the rename operation.</param>
		private void HandleRenameTagClick(object sender, RoutedEventArgs args)
		{
			contextMenuNode.StartEdit();
			editIsRename = true;

			args.Handled = true;
		}

        /// <summary>
        /// Handle request by user to create a new tag folder.
        /// </summary>
        /// <param name="sender">Object invoking the new folder operation.</param>
        /// <param name="args">args set for the new folder operation.</param>
		private void HandleNewFolderClick(object sender, RoutedEventArgs args)
		{
			newNode = AddNewFolderNode(ToLogic.GetTranslatedText("TagsPane.NewFolderName"), contextMenuNode);
			newNode.MakeVisible();

			args.Handled = true;
		}

        /// <summary>
        /// Handle wrap up when a edit to a tag or folder is complete.
        /// </summary>
        /// <param name="sender">Object invoking the edit complete.</param>
        /// <param name="args">args set for the edit complete.</param>
		private void HandleNodeEditFinished(object sender, NodeEditFinishedArgs args)
		{
			if (!(sender is TagNode))
			{
				return;
			}

			TagNode n = sender as TagNode;
			string text = n.EditText;
			// Case is ignored, so a rename that changes only case also returns here without
			// saving.
			if (editIsRename && (String.Compare(n.Caption, text, true) == 0))
			{
                // We're renaming, but the text wasn't changed; return without
                // redisplaying the ugly warning messages.
				return;
			}

			if (n.IsFolder == false)	// if checking tags
			{
				if (!Tags.IsValid(text))
				{
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("TagsPane.InvalidMessage"),
									 ToLogic.GetTranslatedText("TagsPane.InvalidTitle"),
									 (uint)MessageBoxImage.Error);
					args.TextIsInvalid = true;
					return;
				}
				if (Tags.IsReserved(text))
				{
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("TagsPane.ReservedMessage"),
									 ToLogic.GetTranslatedText("TagsPane.ReservedTitle"),
									 (uint)MessageBoxImage.Error);
					args.TextIsInvalid = true;
					return;
				}
				// The match may be the node itself when a new node is renamed, so only a different
				// node counts as a duplicate.
				TagNode tn = FindTagNode(text);
				if ((tn != null) && (tn != n))
				{
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("TagsPane.DuplicateMessage").Replace("%s", text),
									 ToLogic.GetTranslatedText("TagsPane.DuplicateTitle"),
									 (uint)MessageBoxImage.Error);
					args.TextIsInvalid = true;
					return;
				}
			}

			n.TagName = text;
			Save();
		}

        /// <summary>
        /// Handle event when the checkstate of a selection is changed.
        /// </summary>
        /// <param name="sender">BELDAFEN treenode object.</param>
        /// <param name="args">arg passed in for the event.</param>
		private void HandleCheckStateChanged(object sender, EventArgs args)
		{
			// Setting CheckState below raises this event again; the flag makes that nested call
			// return at once.
			if (inHandleCheckStateChanged)
			{
				return;
			}

			// With nothing taggable selected, any check is undone at once and a tooltip explains
			// why; HandleMouseMove hides it on the next mouse move.
			if (taggableItemsSelected == false)
			{
				X1TreeViewNode n = sender as X1TreeViewNode;

				if (n.CheckState != X1TreeView.CHECK_STATE_EMPTY)
				{
					inHandleCheckStateChanged = true;
					n.CheckState = X1TreeView.CHECK_STATE_EMPTY;
					inHandleCheckStateChanged = false;
					toolTip.Content = ToLogic.GetTranslatedText("TagsPane.CantTagMessage");
					toolTip.PlacementTarget = this;
					toolTip.IsOpen = true;
					return;
				}
			}
			// Any accepted check change enables tagging until the next DoUpdate or ApplyTags
			// clears it.
			canExecute = true;
		}

        /// <summary>
        /// Handle restructuring a folder tree after a drag and drop operation.
        /// </summary>
        /// <param name="sender">Object which invoked the drag and drop operation.</param>
        /// <param name="args">args set for the drag and drop operation.</param>
		private void HandleEndDrag(object sender, EventArgs args)
		{
			Save();
		}

        /// <summary>
        /// Flag to control when to update the tree.
        /// </summary>
		public static void NeedsUpdate()
		{
			if (tagsPane != null)
				tagsPane.needsUpdate = true;
		}

        /// <summary>
        /// Process updates to the tag tree when necessary.
        /// </summary>
        /// <param name="Done">Set to false if more work remains.</param>
		public static void Update(ref bool Done)
		{
			if (tagsPane != null)
				tagsPane.DoUpdate(ref Done);
		}

        /// <summary>
        /// Update the tag tree based on changes.
        /// </summary>
        /// <param name="Done">Set to false if more work remains.</param>
		private void DoUpdate(ref bool Done)
		{
			if (!Tags.Enabled)
			{
				return;
			}

			// A tagging run or log compression takes the whole update; Done false asks the caller
			// to call again soon.
			if (taggingInProgress)
			{
				DoTagWork();
				Done = false;
				return;
			}
			else if (compressingTagLog)
			{
				CompressTagLog();
				Done = false;
				return;
			}

			// Process pending server update tag requests regardless if the groups are up to date.
			foreach (ServerTagRequest request in serverTagRequests)
			{
				request.MaybeSendTagInfoRequest();
			}
			statusSpinner.Update();

			if (!needsUpdate)
			{
				return;
			}
			needsUpdate = false;

			List<Selection> selections = new List<Selection>();

			int selIter;
			IntPtr selTab;
			// Selection numbers end at -1.
			int selNo = ToLogic.GetFirstSelection(out selIter, out selTab);
			while (selNo != -1)
			{
				selections.Add(new Selection(selTab, selNo));
				selNo = ToLogic.GetNextSelection(ref selIter, out selTab);
			}

			canExecute = false;
			taggableItemsSelected = false;
			selectionCount = selections.Count;
			// With no selection all boxes are cleared so no stale state shows.
			if (selectionCount == 0)
			{
				foreach (TagNode node in tagNodes)
				{
					node.CheckState = X1TreeView.CHECK_STATE_EMPTY;
				}
				canExecute = false;
				return;
			}

			// Count how many times each tag occurs
			Dictionary<string, int> tagCounts = new Dictionary<string, int>();
			foreach (TagNode n in tagNodes)
			{
				// Keys are lower-cased so counting is case-insensitive, like FindTagNode; tag
				// names are unique ignoring case, so Add does not hit duplicate keys.
				tagCounts.Add(n.TagName.ToLower(), 0);
			}
			int nTaggable = 0;
			string tags;

            foreach (Selection selToCount in selections)
			{
				if (GetTagField(selToCount.tab, selToCount.itemNum, out tags))
				{
					if (tags != "")
					{
						bool isServerSearch = IsServerSearch(selToCount.tab);

						// Server items keep tags separated by '|', local items by spaces.
						char separator = isServerSearch ? '|' : ' ';
                        string[] selectionTags = tags.ToLower().Split(separator);
						foreach (string tag in selectionTags)
						{
							if (tagCounts.ContainsKey(tag))
							{
								tagCounts[tag] = tagCounts[tag] + 1;
							}
						}
					}
					// An item counts as taggable when its tab has the tags column, even if the
					// field is empty.
					++nTaggable;
				}
			}

			if (nTaggable == 0)
			{
				return;
			}

			taggableItemsSelected = true;

			// Update checkboxes
			foreach (TagNode n in tagNodes)
			{
				if (tagCounts.ContainsKey(n.TagName.ToLower()))
				{
					int count = tagCounts[n.TagName.ToLower()];
					if (count == 0)
					{
						n.CheckState = X1TreeView.CHECK_STATE_EMPTY;
					}
					else if (count < nTaggable)
					{
						n.CheckState = X1TreeView.CHECK_STATE_PARTIAL;
					}
					else
					{
						n.CheckState = X1TreeView.CHECK_STATE_FULL;
					}
				}
			}

			// Setting check states above fires HandleCheckStateChanged, which sets canExecute;
			// this resets it so the refresh alone does not trigger tagging.
			canExecute = false;	// Can't tag till next update, after you force the result
		}

        /// <summary>
        /// Is this search a server only search.
        /// </summary>
        /// <param name="tab">The tab to check for server only search.</param>
        /// <returns>True/False</returns>
		private bool IsServerSearch(IntPtr tab)
		{
			bool isServerSearch = ToLogic.IsRemoteDataSource(tab);
			if (!isServerSearch)
			{
				uint sourceID = ToLogic.GetTabSourceID(tab);
				string pluginName;
				ToLogic.GetNamespaces(sourceID, out pluginName);
				if (Utils.IsPluginNameSupported(pluginName))
				{
					isServerSearch = true;
				}
			}
			return isServerSearch;
		}

        /// <summary>
        /// Show the server tagging status.
        /// </summary>
		private void ShowServerTagStatus()
		{
			if (statusRow.Height.Value == 0)
			{
				statusRow.Height = new GridLength(22);
			}
		}

        /// <summary>
        /// When the user clicks the search button, make sure we initialize the
        /// server status bar ONLY if there are no pending server requests.
        /// </summary>
		public void SearchButtonWasPressed()
		{
			if (serverTagRequests.Count == 0)
			{
				this.HideServerTagStatus();
			}
		}

        /// <summary>
        /// Hide the server tagging status.
        /// </summary>
		private void HideServerTagStatus()        // Hide the status pane
		{
			if (statusRow.Height.Value != 0)
			{
				statusRow.Height = new GridLength(0);
				statusSpinner.Stop();
			}
		}

        /// <summary>
        /// Get the checkstate on a specicif tag.
        /// </summary>
        /// <param name="tag">The tag to get the check state of.</param>
        /// <returns>The checkstate for the treenode.</returns>
		private int GetTagCheckState(string tag)
		{
			TagNode n = FindTagNode(tag);
			if (n != null)
			{
				return n.CheckState;
			}
			// CHECK_STATE_NONE is returned for a tag not in the tree, so it never matches the
			// partial check in DoTagWork.
			return X1TreeView.CHECK_STATE_NONE;
		}

        /// <summary>
        /// Work done to tag/untag the selections.
        /// </summary>
        /// <remarks>
        /// There will be some coupling in here during the computation of the next server request.
        /// </remarks>
        private void DoTagWork()
        {
            // With a progress dialog, work is split into ITEMS_PER_UPDATE chunks so the UI stays
            // responsive; otherwise everything is done at once.
            int chunk = 0;
            if (progressDialog != null)
            {
                chunk = ITEMS_PER_UPDATE;
            }
            else
            {
                chunk = selectionCount;
            }

            // Loop bound uses <=, so one pass handles chunk+1 items; without a progress dialog
            // chunk is the selection count, so the whole selection is normally handled in a single
            // update, and the extra pass reaches the itemNum == -1 wrap-up.
            for (int i = 0; i <= chunk; ++i)
            {
                // itemNum becomes -1 once GetNextSelection runs out; this is the only place
                // tagging finishes, closing the log, sending the batched server request and
                // possibly starting log compression.
                if (itemNum == -1)
                {
                    // serverTab is set only when at least one item came from a server search, so a
                    // purely local run sends no request.
                    if (!serverTab.Equals(IntPtr.Zero))
                    {
                        SendServerUpdateTagsReqest(serverTab, serverRequest.ToString());
                    }

                    // Close the append log before the size check below, which may reopen the same
                    // file for overwrite.
                    tagLog.Close();
                    taggingInProgress = false;

                    // Refresh details pane (but don't do any other updates) so we see the new tags
                    ListPane.listPane.DoResize(App.MainForm.ResultsPane.ListPane.ClientHeight, true);
                    if (Tags.SelectNextResultAfterTagging)
                    {
                        ListPane.listPane.HandleDownArrowKey();
                    }

                    // When the backup log exceeds MAX_LOG_SIZE (1048576 bytes, 1 MiB), it is
                    // rewritten from scratch with one line per item that currently has a non-empty
                    // field 128, dropping superseded entries.
                    if (Utils.GetFileSize(Tags.BackupFile) > MAX_LOG_SIZE)
                    {
                        // Opened with append false, so the old log is truncated; CompressTagLog
                        // then refills it over later updates.
                        tagLog = new StreamWriter(Tags.BackupFile, false);
                        // The out parameter reuses chunk to receive the item count for the
                        // compression progress bar; the current loop returns right after, so its
                        // bound no longer matters.
                        itemIterHandle = ToLogic.BeginNonemptyFieldItemIteration(100, Tags.FIELD_ALL_TAG, out chunk);
                        itemNum = ToLogic.GetNextDBItem(itemIterHandle);
                        compressingTagLog = true;

                        // Reuse the progress dialog for the compression
                        if (progressDialog != null)
                        {
                            progressDialog.Message = "Compressing tag log...";
                            progressDialog.ProgressMax = chunk;
                            progressDialog.Progress = 0;

                        }
                    }

                    // Keep the dialog open when compression starts; CompressTagLog closes it when
                    // that pass ends.
                    if ((progressDialog != null) && !compressingTagLog)
                    {
                        progressDialog.Close();
                        progressDialog = null;
                    }
                    canExecute = false;	// Can't re-tag until current selection changes
                    return;
                }

                string tags;
                // Items in a tab without a "Document Tags" column are skipped and not counted on
                // the progress bar.
                if (!GetTagField(tab, itemNum, out tags))
                {
                    itemNum = ToLogic.GetNextSelection(ref iter, out tab);
                    continue;
                }

                bool isServerSearch = IsServerSearch(tab);
                char tagSeparator = isServerSearch ? '|' : ' ';
                StringBuilder newTags = new StringBuilder();

                // Splitting an empty string would yield one empty tag, so it is skipped.
                if (tags != "")
                {
                    string[] currentTags = tags.Split(tagSeparator);
                    foreach (string currentTag in currentTags)
                    {
                        // If the user is tagging a server request, they do not control all the tags. So
                        // we can't go about deleting any which are already present. Instead, we keep
                        // those that are not in our own tag list.
                        if ((isServerSearch && (FindTagNode(currentTag) == null)) ||
                            (GetTagCheckState(currentTag) == X1TreeView.CHECK_STATE_PARTIAL))
                        // Keep tag
                        {
                            newTags.Append(currentTag);
                            newTags.Append(tagSeparator);
                        }
                    }
                }
                foreach (TagNode tn in tagNodes)
                {
                    if (tn.CheckState == X1TreeView.CHECK_STATE_FULL)
                    {
                        newTags.Append(tn.TagName);
                        newTags.Append(tagSeparator);
                    }
                }
                // Drop the trailing separator added after the last tag; e.g. "a b " becomes "a b".
                if (newTags.Length > 0)
                {
                    newTags.Remove(newTags.Length - 1, 1);
                }

                // Only the last server tab seen is kept in serverTab, so one request is sent for
                // that tab with every server item's lines.
                if (isServerSearch)
                {
                    // The server is a special case: we don't set the tag here.  Instead we tally
                    // them up and send the request when we are done.
                    serverTab = tab;
                    AddTagsToServerRequest(tab, itemNum, newTags.ToString(), serverRequest);
                }
                else
                {
                    // Local items are written directly to field 128 and logged, so the log can
                    // restore tags by content hash.
                    ToLogic.SetFieldString(tab, itemNum, Tags.FIELD_ALL_TAG, newTags.ToString());
                    LogTags(itemNum, newTags.ToString());
                }

                itemNum = ToLogic.GetNextSelection(ref iter, out tab);

                // If there is a progressBar, update it.
                if (progressDialog != null)
                {
                    progressDialog.Progress += 1;
                }
            }
        }
		
		/// <summary>
        /// Write to the log that a tag has been stored in an item.
        /// </summary>
		/// <param name="itemNum">The item that was just tagged.</param>
		/// <param name="tags">The tag associated with the item.</param>
		private void LogTags(int itemNum, string tags)
		{
			// Each log line is keyed by an MD5 of the item's hashable fields, written as hex, then
			// the space-separated tags.
			string hashableFields = ToLogic.GetHashableFieldStrings(itemNum);
			string fieldsHash = Utils.ByteArrayToHexString(hash.ComputeHash(UnicodeEncoding.Unicode.GetBytes(hashableFields)));
			tagLog.WriteLine("{0} {1}", fieldsHash, tags);
		}

        /// <summary>
        /// Compress the current tag log.
        /// </summary>
		private void CompressTagLog()
		{
			// Compression processes ITEMS_PER_UPDATE items per update and returns; DoUpdate keeps
			// calling it while compressingTagLog is true.
			for (int i = 0; i < ITEMS_PER_UPDATE; ++i)
			{
				if (itemNum == -1)
				{
					tagLog.Close();
					if (progressDialog != null)
					{
						progressDialog.Close();
						progressDialog = null;
					}
					compressingTagLog = false;
					return;
				}

				// IntPtr.Zero with column 128 reads the stored tag field straight from the
				// database item rather than through a tab.
				string tags = ToLogic.GetFieldString(IntPtr.Zero, itemNum, Tags.FIELD_ALL_TAG);
				LogTags(itemNum, tags);

				if (progressDialog != null)
				{
					progressDialog.Progress += 1;
				}

				itemNum = ToLogic.GetNextDBItem(itemIterHandle);
			}
		}

        /// <summary>
        /// Set up tagging for the current selections.
        /// </summary>
		public void ApplyTags()
		{
			// Starts an iteration that DoTagWork continues; iter and tab carry its state between
			// updates.
			itemNum = ToLogic.GetFirstSelection(out iter, out tab);
			if (itemNum != -1)
			{
				// The log is opened in append mode here and closed only when DoTagWork finishes.
				tagLog = new StreamWriter(Tags.BackupFile, true);
                serverRequest = new StringBuilder();
                serverTab = IntPtr.Zero;
                
                canExecute = false;	// Can't tag in this update
				taggingInProgress = true;	// Start tagging in the background next update
				// selectionCount comes from the last DoUpdate that found selections, not from the
				// iteration started above.
				if (selectionCount >= SHOW_PROGRESS_BAR_ITEM_COUNT)
				{
					ShowProgressDialog(selectionCount, ToLogic.GetTranslatedText("TagsPane.TaggingProgressMessage"));
				}
			}
			else
			{
				canExecute = false;	// Can't tag in this update
			}
		}

        /// <summary>
        /// Show the progress bar when tagging a large amount of items.
        /// </summary>
        /// <param name="count">The amount of items we need to tag.</param>
        /// <param name="msg">The message display with the progress bar.</param>
		private void ShowProgressDialog(int count, string msg)
		{
			progressDialog = new ProgressDialog(ToLogic.GetTranslatedText("TagsPane.TaggingProgressTitle"));
			progressDialog.Message = msg;
			progressDialog.ProgressMax = count;
			progressDialog.cancelButton.IsEnabled = false;
			Utils.X1ShowDialog(progressDialog);
		}

        /// <summary>
        /// Add a new server tagging requests to the request to be sent to
        /// the server when we are done tagging.
        /// </summary>
        /// <param name="tab">Tab we are tagging.</param>
        /// <param name="itemNum">Item we are tagging.</param>
        /// <param name="tags">The tags we are storing in that item.</param>
        /// <param name="body">The body to write these tags out to.</param>
		private void AddTagsToServerRequest(IntPtr tab, int itemNum, string tags, StringBuilder body)
		{
			// A missing column yields an empty string, leaving that slot of the prefix empty.
			string prefix = GetServerField(tab, itemNum, "Scanner Host") + "|"
							+ GetServerField(tab, itemNum, "Mountpoint ID") + "|"
							+ GetServerField(tab, itemNum, "X1EE Document ID") + "|";

			// Each item gets a line ending in 2 for its prefix, and a line ending in 0 followed by
			// the tags only when tags are left; an item with no tags gets just the first line.
			body.Append(prefix + "2\n");

			if (tags.Length > 0)
			{
				body.Append(prefix + "0|" + tags + '\n');
			}
		}

        /// <summary>
        /// Handle the response from the server tagging.
        /// </summary>
        /// <param name="sender">The plug-in object initiating the response.</param>
        /// <param name="args">DownloadStringCompletedEventArgs set for the response.</param>
		public void HandleServerTagInfoResponse(object sender, DownloadStringCompletedEventArgs args)
		{
			try
			{
				// Only a result containing "Committed" removes the request; any other reply keeps
				// it pending and MaybeSendTagInfoRequest keeps being called on it.
				if (args.Result.Contains("Committed"))
				{
					serverTagRequests.Remove(args.UserState as ServerTagRequest);
					if (serverTagRequests.Count == 0)
					{
						statusSpinner.Stop();

						if (Utils.CurrentSearchIsServerSearch() || ToLogic.CurrentSearchIsPluginSearch())
						{
							this.serverStatus.Text = ToLogic.GetTranslatedText("TDesktopMainForm.ClickSearch");
						}
						else
						{
							this.HideServerTagStatus();
						}
					}
				}
			}
			catch
			{
				statusSpinner.Stop();
				serverTagRequests.Remove(args.UserState as ServerTagRequest);

				if (Utils.CurrentSearchIsServerSearch() || ToLogic.CurrentSearchIsPluginSearch())
				{
					this.serverStatus.Text = "An error occurred while tagging";
				}
			}
		}

        /// <summary>
        /// Prepare a request to send to the server to update the tags and send it off.
        /// </summary>
        /// <param name="tab">Tab we are tagging.</param>
        /// <param name="body">The body for the request.</param>
		private void SendServerUpdateTagsReqest(IntPtr tab, string body)
		{
			ServerTagRequest request;
			try
			{
				request = new ServerTagRequest(tab);
			}
			catch (Exception e)
			{
				// Only the "No credentials" failure is reported to the user; any other
				// construction failure silently drops the batched request.
				if (e.Message == "No credentials")
				{
					Utils.X1MessageDlg(ToLogic.GetTranslatedText("EnsureCredentials"),
									 ToLogic.GetTranslatedText("IDS_3002"),
									 (uint)MessageBoxImage.Information);
				}
				return;
			}

			string error = request.SendTagRequest(body);
			// An empty string from SendTagRequest means the request went out; it is then kept
			// until a response handles it.
			if (error == "")
			{
				this.serverTagRequests.Add(request);
				this.ShowServerTagStatus();
				this.serverStatus.Text = ToLogic.GetTranslatedText("TDesktopMainForm.ProcessingTags");
				this.statusSpinner.Start();

			}
			else
			{
				this.ShowServerTagStatus();
				this.serverStatus.Text = error;
			}
		}

        /// <summary>
        /// Get a tag field.
        /// </summary>
        /// <param name="tab">Tab to retrieve tags from.</param>
        /// <param name="itemNum">Item we are retrieving tags from.</param>
        /// <param name="tags">Tag we are retrieving.</param>
        /// <returns>True/False if tags are found.</returns>
		private bool GetTagField(IntPtr tab, int itemNum, out string tags)
		{
			int column = ToLogic.FindColumnByName(tab, "Document Tags");
			if (column == -1)
			{
				tags = "";
				return false;
			}
			tags = ToLogic.GetFieldString(tab, itemNum, column);
			return true;
		}

        /// <summary>
        /// Get a server tagging field.
        /// </summary>
        /// <param name="tab">Tab to retrieve tags from.</param>
        /// <param name="itemNum">Item we are retrieving tags from.</param>
        /// <param name="name">Tag we are retrieving.</param>
        /// <returns>The field value, or an empty string if the column is missing.</returns>
		private string GetServerField(IntPtr tab, int itemNum, string name)
		{
			int column = ToLogic.FindColumnByName(tab, name);
			if (column == -1)
			{
				return "";
			}
			return ToLogic.GetFieldString(tab, itemNum, column);
		}

        /// <summary>
        /// Determine whether we should delete the log and delete it.
        /// </summary>
        /// <remarks>
        /// Deletion occurs if the user clicks Yes. If he clicks No or closes the
        /// dialog box, the log is kept.
        /// </remarks>
		public static void MaybeDeleteTagsLog()
		{
			if (!Tags.Enabled || !File.Exists(Tags.BackupFile))
			{
				return;
			}
			if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("TDesktopMainForm.DeleteTagLog"),
							  ToLogic.GetTranslatedText("IDS_3003"),
							  (uint)MessageBoxButton.YesNo | (uint)MessageBoxImage.Question) == (int)MessageBoxResult.Yes)
			{
				File.Delete(Tags.BackupFile);
			}
		}

		/// <summary>
        /// Used to determine if we should enable the tag check boxes for the selected items.
        /// We compute this by determing if we have valid items that can be tagged.
        /// </summary>
		public bool CanExecute
		{
			get { return canExecute; }
		}
	}
} // namespace DALLATIX
