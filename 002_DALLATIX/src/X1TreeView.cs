/*
 * Extends the WPF TreeView with a root node, a flat list of nodes at every depth, and icon lists
 * shared by all trees and addressed by index. InitIconLists must run before any icon is added or
 * looked up, because it creates the lists and fixes the first indices for the folder, server
 * folder, collections and the three checkbox states. The all-nodes list, filled through
 * AddNodeToAllNodesList, lets ClearSelection and FreeHandles reach nested nodes that Items, which
 * holds only top-level nodes, does not. The tree also tracks the node being edited and finishes
 * that edit whenever the selection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Windows.Automation;
using System.Windows.Automation.Peers;


namespace DALLATIX
{
    public class X1TreeView : TreeView
    {
        #region Protected Members

        /// <summary>
        /// Created by SetupRootNode during construction.
        /// </summary>
        protected X1TreeViewNode root;
        /// <summary>
        /// Every registered node regardless of depth; ClearSelection and FreeHandles walk this
        /// list.
        /// </summary>
        protected ArrayList allNodes;
        protected bool allowDragAndDrop;

        #endregion Protected Members

        /// <summary>
        /// The small and large lists stay the same length because every add method appends to both,
        /// so one index addresses both.
        /// </summary>
        private static List<BitmapSource> icons;
        private static List<BitmapSource> largeIcons;
        /// <summary>
        /// Icons with an index below this count get Uniform stretch in SetImageSource.
        /// </summary>
        private static int stretchIconCount;
        private static int folderImageIndex;
        private static int serverFolderImageIndex;
        private static int collectionsImageIndex;

        // must match X1TreeView.h in UI
        public static int CHECK_STATE_NONE = -1;
        /// <summary>
        /// Assigned in InitIconLists to the indices of the checkbox images. Given the four icons
        /// added before them, these are 4, 5 and 6.
        /// </summary>
        public static int CHECK_STATE_EMPTY;
        public static int CHECK_STATE_PARTIAL;
        public static int CHECK_STATE_FULL;

        private X1TreeViewNode selectedNode;
        private bool hasCheckboxes;

        /// <summary>
        /// Rebuilds both lists from scratch, so calling it again discards icons added earlier along
        /// with their indices. The order fixes the indices: folder at 0, the same folder image
        /// again at 1, server folder at 2 and collections at 3, which makes stretchIconCount 4,
        /// then the checkbox images at 4 to 6. Bitmaps are frozen so that WPF can share them across
        /// every tree.
        /// </summary>
        public static void InitIconLists()
        {
            icons = new List<BitmapSource>();
            largeIcons = new List<BitmapSource>();
            
            folderImageIndex = icons.Count;
            BitmapImage b = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("defaultFolder.ico")));
            b.Freeze();
            icons.Add(b);
            largeIcons.Add(b);
            
            icons.Add(b);
            largeIcons.Add(b);
            
            serverFolderImageIndex = icons.Count;
            b = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("serverFolder.ico")));
            b.Freeze();
            icons.Add(b);
            largeIcons.Add(b);

            collectionsImageIndex = icons.Count;
            b = new BitmapImage(new Uri(ToLogic.GetRequiredImageResPath("collections.ico")));
            b.Freeze();
            icons.Add(b);
            largeIcons.Add(b);

            stretchIconCount = icons.Count;

            CHECK_STATE_EMPTY = AddCustomIconToIconLists("chkempty.bmp");
            CHECK_STATE_PARTIAL = AddCustomIconToIconLists("chkpartial.bmp");
            CHECK_STATE_FULL = AddCustomIconToIconLists("chkfull.bmp");
        }

        /// <summary>
        /// Adds the file's small and large icons at the same index and returns that index. For
        /// example, it returns 7 after InitIconLists if nothing else was added.
        /// </summary>
        public static int AddIconToIconListsFromLogic(string x1FilePath)
        {
            icons.Add(IconHelper.LoadSmallFileIconAsBitmap(x1FilePath));
            largeIcons.Add(IconHelper.LoadLargeFileIconAsBitmap(x1FilePath));
            return icons.Count - 1;
        }

        public static int AddCustomIconToIconLists(string resourceName)
        {
            // Handle png files
            string resPath = ToLogic.GetRequiredImageResPath(resourceName);
            BitmapSource trans;
            // The extension check ignores case. .ico files load as a plain BitmapImage, and
            // anything else goes through LoadTransparentBitmap.
            if (System.IO.Path.GetExtension(resourceName).ToLower() == ".ico")
            {
                trans = new BitmapImage(new Uri(resPath));
            }
            else
            {
                trans = IconHelper.LoadTransparentBitmap(resPath);
            }
            return AddCustomIconToIconLists(trans);
        }

        /// <summary>
        /// The same bitmap goes into both lists, and its shared index is returned.
        /// </summary>
        public static int AddCustomIconToIconLists(BitmapSource bitmap)
        {
            icons.Add(bitmap);
            largeIcons.Add(bitmap);
            return icons.Count - 1;
        }

		/// <summary>
		/// SetupRootNode is virtual and called here, so an override runs before a derived class's
		/// constructor body and cannot rely on fields set there.
		/// </summary>
		public X1TreeView(bool checkboxes)
        {
            hasCheckboxes = checkboxes;
            allNodes = new ArrayList();
            SetupRootNode();

            SelectedItemChanged += new RoutedPropertyChangedEventHandler<Object>(HandleSelectionChanged);
            selectedNode = null;
            allowDragAndDrop = false;

            lastPreviewKeyDownTime = DateTime.Now;
            this.PreviewKeyDown += new KeyEventHandler(HandlePreviewKeyDown);
            this.FocusVisualStyle = null;
        }

        DateTime lastPreviewKeyDownTime;
        /// <summary>
        /// Ignores any key pressed less than 100 ms after the last accepted one. The timestamp
        /// moves only on accepted presses, so a key repeating every 30 ms is accepted at 0, 120 and
        /// 240 ms. With checkboxes enabled, Space toggles the selected node's check state.
        /// </summary>
        void HandlePreviewKeyDown(object sender, KeyEventArgs args)
        {
            DateTime now = DateTime.Now;
            if (now - lastPreviewKeyDownTime < TimeSpan.FromMilliseconds(100))
            {
                return;
            }
            lastPreviewKeyDownTime = now;

            if (hasCheckboxes && args.Key == Key.Space && selectedNode != null)
            {
                selectedNode.ToggleChecked();
            }
        }

        protected virtual void SetupRootNode()
        {
            root = new X1TreeViewNode(this, null, hasCheckboxes);
        }

        public virtual void AddNodeToAllNodesList(X1TreeViewNode node)
        {
            allNodes.Add(node);
        }

        public virtual void RemoveNodeFromAllNodesList(X1TreeViewNode node)
        {
            allNodes.Remove(node);
        }

        // ---- used for deselecting anything that is allready selected -------------
        public void ClearSelection()
        {
            // Walks every registered node, not just top-level Items, so nested selections are
            // cleared too.
            selectedNode = null;
            foreach (X1TreeViewNode node in allNodes)
            {
                if(node.IsSelected) node.IsSelected = false;
            }
        }

        public void SetFocusedNode(X1TreeViewNode node)
        {
            // A null node clears every selection rather than selecting nothing.
            if (node == null)
            {
                ClearSelection();
                return;
            }

            node.IsSelected = true;
        }

        X1TreeViewNode nodeBeingEdited;

        /// <summary>
        /// Keeps selectedNode in step with SelectedItem and finishes any open inline edit when the
        /// selection moves.
        /// </summary>
        protected virtual void HandleSelectionChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            selectedNode = (X1TreeViewNode)SelectedItem;

            if (nodeBeingEdited != null)
            {
                nodeBeingEdited.FinishEdit();
            }
        }

        // not perfect - but works in all the current cases.
        // if the child was booting out of the tree we crash anyways.
        public X1TreeViewNode GetNextChild(X1TreeViewNode child)
        {
            // Searches top-level Items only and returns null when the child is the last item or is
            // absent. Example: with Items [a, b, c], passing a gives b and passing c gives null.
            for(int i = 0; i < Items.Count - 1; ++i)
            {
                if((X1TreeViewNode)Items[i] == child)
                {
                    return (X1TreeViewNode)Items[i + 1];
                }
            }
            return null;
        }

        # region Public Members

        public X1TreeViewNode RootNode
        {
            get { return root; }
        }

        public X1TreeViewNode SelectedNode
        {
            // Reads WPF's SelectedItem directly rather than the cached selectedNode.
            get { return (X1TreeViewNode)SelectedItem; }
            set { SetFocusedNode(value); }
        }

        public ArrayList AllNodesList
        {
            get { return allNodes; }
        }

        public void FreeHandles()
        {
            // Frees the handle of every registered node at any depth.
            foreach (X1TreeViewNode node in allNodes)
            {
                node.FreeHandle();
            }
        }

        // stupid winforms was smarter than WPF by not requiring an update layout before
        // getting the size information... go home wpf...
        public int RequiredHeight()
        {
            // Sums the ActualHeight of top-level items, truncating each to an int, so two items of
            // 20.6 give 40. ActualHeight stays 0 until layout has run.
            int height = 0;
            foreach (X1TreeViewNode node in Items)
            {
                height += (int)node.ActualHeight;
            }
            return height;
        }

        public X1TreeViewNode NodeBeingEdited
        {
            get { return nodeBeingEdited; }
            set { nodeBeingEdited = value; }
        }


        #endregion Public Members

        public bool Editing
        {
            // True while a node edit is open; SearchTreeNode uses this to leave the Delete key to
            // the text box.
            get { return !(nodeBeingEdited == null); }

        }


        public bool AllowsDragAndDrop
        {
            get { return allowDragAndDrop; }
        }

        public static void SetImageSource(System.Windows.Controls.Image img, int imageIndex)
        {
            // Out-of-range indices, including CHECK_STATE_NONE's -1, leave the image unchanged.
            // Only the leading built-in icons set Uniform stretch, and Stretch is not reset for
            // other icons.
            if (imageIndex >= 0 && imageIndex < icons.Count)
            {
                img.Source = icons[imageIndex];
                if (imageIndex < stretchIconCount)
                {
                    img.Stretch = System.Windows.Media.Stretch.Uniform;
                }
            }
        }
        
        public static BitmapSource GetSmallImageSource(int imageIndex)
        {
            // Returns null for any index outside the list.
            if (imageIndex >= 0 && imageIndex < icons.Count)
            {
                return icons[imageIndex];
            }
            return null;
        }

        public static BitmapSource GetLargeImageSource(int imageIndex)
        {
            if (imageIndex >= 0 && imageIndex < largeIcons.Count)
            {
                return largeIcons[imageIndex];
            }
            return null;
        }

        public static int FolderImageIndex
        {
            // Valid only after InitIconLists has run; until then this is 0.
            get { return folderImageIndex; }
        }

        public static int ServerFolderImageIndex
        {
            get { return serverFolderImageIndex; }
        }

        public static int CollectionsImageIndex
        {
            get { return collectionsImageIndex; }
        }
    }
}
