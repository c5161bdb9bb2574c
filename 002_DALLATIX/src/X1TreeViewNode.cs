/*
 * A WPF tree item that builds its own header and keeps tree structure by moving itself between
 * ItemCollections. The header is a vertical stack: a 2-pixel line above, a row of an optional
 * check-box image, an icon and a label that StartEdit swaps for a text box, and a 2-pixel line
 * below. Drag and drop runs on static fields shared by every node. A press records the node, a
 * move past the drag distance starts DoDragDrop, DragOver paints the insert lines and arms a
 * shared one-second expand timer, and Drop picks a target and moves the dragged node. Toggling a
 * check box sets the whole subtree, then recomputes every state from the tree's root. Handle hands
 * out a GCHandle-backed IntPtr that NodeFromHandle maps back, until Delete or FreeHandle releases
 * it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace DALLATIX;

public class X1TreeViewNode : TreeViewItem
{
    protected const int NODE_HEIGHT = 20;
    /// <summary>
    /// Allocated lazily by the Handle getter and released by FreeHandle; while allocated it keeps
    /// this node reachable through its IntPtr.
    /// </summary>
    private GCHandle handle;
    private Image img;
    private Image checkImg;
    /// <summary>
    /// Stays -1 until ImageIndex is assigned.
    /// </summary>
    private int imageIndex = -1;
    private object dataObject;
    /// <summary>
    /// Holds one of the X1TreeView CHECK_STATE_ values; CHECK_STATE_NONE marks a node without a
    /// check box.
    /// </summary>
    private int checkState;
    /// <summary>
    /// When false, UpdateCheckState resets a checked leaf back to empty instead of reporting it
    /// full.
    /// </summary>
    private bool canCheckIfLeaf = true;
    /// <summary>
    /// Created on the first StartEdit and reused for later edits.
    /// </summary>
    private TextBox edit;
    private IntPtr data;
    private bool isReadOnly;
    protected X1TreeView tree;
    protected StackPanel vStack;
    protected StackPanel hStack;
    protected Border textBorder;
    protected TextBlock label;
    protected X1TreeViewNode parentNode;
    /// <summary>
    /// Thin lines above and below the row; DragOver turns one of them black to show whether a drop
    /// inserts before or after this node.
    /// </summary>
    protected Rectangle topRect, bottomRect;
    protected bool isFolder;
    /// <summary>
    /// When positive, StartEdit uses it as the edit box's MaxLength.
    /// </summary>
    protected int maxNameLength;
    /// <summary>
    /// The drag fields are static because only one drag runs at a time across all nodes and trees:
    /// mouseDownNode is set on press and cleared on release or drag end, dragNode is non-null only
    /// while DoDragDrop runs, and lastDragOver is the node whose indicators are showing.
    /// </summary>
    protected static Point mouseDownPosition;
    protected static X1TreeViewNode mouseDownNode;
    protected static X1TreeViewNode dragNode;
    protected static X1TreeViewNode lastDragOver;
    /// <summary>
    /// Created once, by the first node constructed, and shared by every later node.
    /// </summary>
    protected static DispatcherTimer expandFolderTimer;
    protected static DispatcherTimer clearDragEffectsTimer;
    protected static X1TreeViewNode dropTarget;
    public EditFinishedHandler EditFinished;
    public EventHandler CheckStateChanged;
    public EventHandler BeginDrag;
    public EventHandler EndDrag;
    public delegate void EditFinishedHandler(object sender, NodeEditFinishedArgs args);

    public X1TreeViewNode(X1TreeView tree,
        X1TreeViewNode parent, bool checkbox)
    {
        this.tree = tree;
        parentNode = parent;
        isReadOnly = false;

        vStack = new StackPanel();
        vStack.Orientation = Orientation.Vertical;

        topRect = new Rectangle();
        topRect.Stroke = Brushes.Transparent;
        topRect.Height = 2;
        topRect.Width = 40;
        topRect.HorizontalAlignment = HorizontalAlignment.Left;
        topRect.SnapsToDevicePixels = true;
        vStack.Children.Add(topRect);

        bottomRect = new Rectangle();
        bottomRect.Stroke = Brushes.Transparent;
        bottomRect.Height = 2;
        bottomRect.Width = 40;
        bottomRect.HorizontalAlignment = HorizontalAlignment.Left;
        bottomRect.SnapsToDevicePixels = true;
        // Header is assigned before the row and bottom line are appended; because it is the same
        // StackPanel, those later children still appear, in the order top line, row, bottom line.
        Header = vStack;

        hStack = new StackPanel();
        vStack.Children.Add(hStack);
        vStack.Children.Add(bottomRect);
        hStack.Orientation = Orientation.Horizontal;

        // Drag-and-drop handlers are wired only when the owning tree allows it, so nodes in other
        // trees never start or accept drags.
        if (tree.AllowsDragAndDrop)
        {
            AllowDrop = true;
            PreviewMouseLeftButtonDown += HandlePreviewMouseLeftButtonDown;
            DragOver += HandleDragOver;
            DragLeave += HandleDragLeave;
            PreviewMouseLeftButtonUp += HandlePreviewMouseLeftButtonUp;
            PreviewMouseMove += HandlePreviewMouseMove;
            Drop += HandleDrop;
        }

        if (expandFolderTimer == null)
        {
            expandFolderTimer = new DispatcherTimer();
            expandFolderTimer.Tick += ExpandFolder;
            expandFolderTimer.Interval = TimeSpan.FromSeconds(1);
        }

        // The CheckState setter draws an image only when checkImg exists, so in the no-check-box
        // branch checkImg is nulled first.
        if (!checkbox)
        {
            checkImg = null;
            CheckState = X1TreeView.CHECK_STATE_NONE;
        }
        else
        {
            checkImg = new Image();
            checkImg.Stretch = System.Windows.Media.Stretch.None;
            checkImg.VerticalAlignment = VerticalAlignment.Center;
            checkImg.Height = 16;
            checkImg.SnapsToDevicePixels = true;
            checkImg.MouseLeftButtonDown += HandleCheckboxMouseLeftButtonDown;
            hStack.Children.Add(checkImg);
            // checkImg is created before this assignment so the setter can draw the empty-box
            // image into it.
            CheckState = X1TreeView.CHECK_STATE_EMPTY;
        }

        img = new Image();
        img.Stretch = System.Windows.Media.Stretch.None;
        img.VerticalAlignment = VerticalAlignment.Center;
        img.Margin = new Thickness(0, 0, 3, 0);
        img.Height = 16;
        img.SnapsToDevicePixels = true;
        hStack.Children.Add(img);

        textBorder = new Border();
        textBorder.BorderThickness = new Thickness(1, 0, 6, 0);
        textBorder.SnapsToDevicePixels = true;
        hStack.Children.Add(textBorder);

        label = new TextBlock();
        textBorder.Child = label;
        label.Text = "";
        label.MouseLeftButtonUp += HandleLabelClick;

        // Only nodes with a parent go into the tree's all-nodes list; Delete removes a node from
        // that list under the same condition.
        if (parentNode != null)
            tree.AddNodeToAllNodesList(this);

        // Don't show focus rect:
        FocusVisualStyle = null;

        // Need these to update highlighting when item gets selected and de-selected:
        Selected += UpdateHighlight;
        Unselected += UpdateHighlight;
        GotFocus += UpdateHighlight;
        LostFocus += UpdateHighlight;

        // Need to update highlighting when item gets disabled (unavailable) or enabled:
        IsEnabledChanged += IsEnabledStateChanged;

        // So the selection highlighting appears correctly:
        Loaded += (object a, RoutedEventArgs b) =>
        {
            // "Bd" is the border part of the default TreeViewItem template; making it transparent
            // hides the built-in selection fill, so textBorder alone shows the highlight. FindName
            // gives null if the template has no such part.
            var bd = (Border)Template.FindName("Bd", this);
            if (bd != null)
                bd.Background = Brushes.Transparent;
        };
    }

    /// <summary>
    /// Reverses the Handle property: zero maps to null, and any other value must come from a handle
    /// not yet freed by Delete or FreeHandle.
    /// </summary>
    public static X1TreeViewNode NodeFromHandle(IntPtr nodeHandle)
    {
        if (IntPtr.Zero.Equals(nodeHandle))
            return null;
        return (X1TreeViewNode)GCHandle.FromIntPtr(nodeHandle).Target;
    }

    private void HandlePreviewMouseLeftButtonDown(object sender, MouseEventArgs args)
    {
        if (!IsDraggable)
            return;
        // Stored in tree coordinates, because HandlePreviewMouseMove measures the drag distance in
        // the same space.
        mouseDownPosition = args.GetPosition(tree);
        mouseDownNode = this;
    }

    /// <summary>
    /// The drop-into band leaves out 5 pixels at the top and bottom; with a 20-pixel item, Y from 5
    /// up to but not including 15 counts as the center.
    /// </summary>
    protected bool MouseIsInCenter(DragEventArgs args)
    {
        const int cornerH = 5;
        Point pos = args.GetPosition(this);
        return pos.Y >= cornerH && pos.Y < ActualHeight - cornerH;
    }

    /// <summary>
    /// A fixed 10-pixel split measured from the item's top, which is half of a 20-pixel row.
    /// </summary>
    protected bool MouseIsInTopHalf(DragEventArgs args)
    {
        Point pos = args.GetPosition(this);
        return pos.Y < 10;
    }

    /// <summary>
    /// Hides both insert lines on the last hovered node and restores its normal colors. It doesn't
    /// stop its own timer, so it keeps repeating every 100 ms until DragOver, DragLeave or Drop
    /// stops it.
    /// </summary>
    private static void ClearDragEffects(object sender, EventArgs args)
    {
        if (lastDragOver != null)
        {
            lastDragOver.topRect.Stroke = Brushes.Transparent;
            lastDragOver.bottomRect.Stroke = Brushes.Transparent;
            lastDragOver.UpdateHighlight(null, null);
        }
    }

    /// <summary>
    /// Expands whichever node was hovered last, which need not be the folder that started the
    /// timer, then stops so it fires once per start.
    /// </summary>
    private static void ExpandFolder(object sender, EventArgs args)
    {
        if (lastDragOver != null)
            lastDragOver.IsExpanded = true;
        expandFolderTimer.Stop();
    }

    /// <summary>
    /// Subclasses override this to refuse drops on this node; the base class accepts all drops.
    /// </summary>
    protected virtual bool CanDrop()
    {
        return true;
    }

    private void HandleDragOver(object sender, DragEventArgs args)
    {
        // dragNode is set only by HandlePreviewMouseMove, so a drag that did not start from one of
        // these nodes is refused here.
        if (dragNode == null)
        {
            args.Handled = true;
            args.Effects = DragDropEffects.None;
            return;
        }
        if (!CanDrop())
        {
            args.Handled = true;
            args.Effects = DragDropEffects.None;
            return;
        }

        // Three zones. The center of a folder highlights the folder as the target and arms
        // auto-expand. The top 10 pixels show the top line (insert before). The rest shows the
        // bottom line (insert after).
        if (IsFolder && MouseIsInCenter(args))
        {
            textBorder.Background = SystemColors.HighlightBrush;
            textBorder.BorderBrush = SystemColors.HighlightBrush;
            topRect.Stroke = Brushes.Transparent;
            bottomRect.Stroke = Brushes.Transparent;

            if (!IsExpanded)
            {
                if (!expandFolderTimer.IsEnabled)
                    expandFolderTimer.Start();
            }
        }
        else if (MouseIsInTopHalf(args))
        {
            topRect.Stroke = Brushes.Black;
            bottomRect.Stroke = Brushes.Transparent;
            expandFolderTimer.Stop();
        }
        else
        {
            topRect.Stroke = Brushes.Transparent;
            bottomRect.Stroke = Brushes.Black;
            expandFolderTimer.Stop();
        }

        // Clears the previously hovered node at once when the pointer moves to another node,
        // rather than waiting for the clear timer.
        if (lastDragOver != null && lastDragOver != this)
        {
            lastDragOver.topRect.Stroke = Brushes.Transparent;
            lastDragOver.bottomRect.Stroke = Brushes.Transparent;
            lastDragOver.UpdateHighlight(null, null);
        }
        lastDragOver = this;

        // A DragLeave, which also fires when moving between this item's child elements, has
        // scheduled a clear 100 ms later; stopping it keeps the lines just drawn.
        if (clearDragEffectsTimer != null)
            clearDragEffectsTimer.Stop();
        args.Handled = true;
    }

    /// <summary>
    /// Clearing is deferred by 100 ms so a DragOver that follows right away can cancel it and avoid
    /// flicker; any pending timer is replaced by a fresh one.
    /// </summary>
    private void HandleDragLeave(object sender, DragEventArgs args)
    {
        if (clearDragEffectsTimer != null)
            clearDragEffectsTimer.Stop();
        clearDragEffectsTimer = new DispatcherTimer();
        clearDragEffectsTimer.Tick += ClearDragEffects;
        clearDragEffectsTimer.Interval = TimeSpan.FromMilliseconds(100);
        clearDragEffectsTimer.Start();
    }

    private void HandleDrop(object sender, DragEventArgs args)
    {
        args.Handled = true;
        if (clearDragEffectsTimer != null)
            clearDragEffectsTimer.Stop();
        // Indicators are removed before the early returns below, so they disappear even when
        // nothing moves.
        ClearDragEffects(sender, args);

        if (dragNode == null)
            return;

        // && binds tighter than ||, so the test reads (folder and center) or top. Example:
        // dropping on the lower half of the last child of P gives a null dropTarget, which later
        // means "append to P".
        if (IsFolder && MouseIsInCenter(args) || MouseIsInTopHalf(args))
            dropTarget = this;

        // Mouse is below the halfway point; insert before the next sibling
        else
            dropTarget = GetNextSibling();

        // Dropping a node on itself, or above itself, changes nothing.
        if (dragNode == dropTarget)
            return;

        // if drag and drop from ALL SEARCHES to FAVORITES, copy to FAVORITES, do not move
        if ((this.tree == App.MainForm.FavoritesTree) && (dragNode.Tree == App.MainForm.AllSearchesTree))
        {
            ToLogic.AddNodeToFavorites(dragNode.Data, true);
            return;
        }

        // Illegal drag; can't drag a node to its own children
        if ((dropTarget ?? this).HasAsParent(dragNode))
            return;

        // Moving removes and reinserts items, which can change the tree's selection, so the
        // selection is restored afterwards.
        X1TreeViewNode oldSelected = tree.SelectedNode;

        // Folder center inserts dragNode as the folder's first child. A null target under a parent
        // appends to this node's parent. Otherwise MoveTo inserts dragNode before dropTarget.
        if (IsFolder && MouseIsInCenter(args))
            dragNode.MoveToFolder(dropTarget);
        else if (dropTarget == null && parentNode != null)
            dragNode.MoveToEndOf(parentNode);
        else
            dragNode.MoveTo(dropTarget);

        tree.SetFocusedNode(oldSelected);
        if (EndDrag != null)
            EndDrag(this, new EventArgs());
    }

    /// <summary>
    /// Starts a drag only while no drag is running, after a recorded press, with the left button
    /// still held and the pointer past Utils.IsDragDistance from the press.
    /// </summary>
    private void HandlePreviewMouseMove(object sender, MouseEventArgs args)
    {
        if (dragNode == null && mouseDownNode != null &&
            args.LeftButton == MouseButtonState.Pressed)
        {
            Point currentPos = args.GetPosition(tree);

            if (Utils.IsDragDistance(mouseDownPosition, currentPos))
            {
                dragNode = mouseDownNode;
                // BeginDrag is raised with this node as sender; the node being moved is dragNode,
                // which travels as the DataObject payload.
                if (BeginDrag != null)
                    BeginDrag(this, new EventArgs());

                System.Windows.DataObject data = new System.Windows.DataObject(dragNode);
                try
                {
                    // DoDragDrop blocks until the drop completes or is cancelled, so the finally
                    // block runs after the whole drag.
                    DragDrop.DoDragDrop(this, data,
                        DragDropEffects.Move);
                }
                finally
                {
                    dragNode = null;
                    mouseDownNode = null;
                    App.MainForm.FavoritesTree.SetAllowDrop(true);
                    App.MainForm.AllSearchesTree.SetAllowDrop(true);
                }
            }
        }
    }

    /// <summary>
    /// Only nodes with a check box react. Marking the press handled keeps handlers further along
    /// the route that ignore handled events from acting on it.
    /// </summary>
    private void HandleCheckboxMouseLeftButtonDown(object sender, MouseEventArgs args)
    {
        if (CheckState != X1TreeView.CHECK_STATE_NONE)
        {
            ToggleChecked();
            args.Handled = true;
        }
    }

    /// <summary>
    /// Hook for subclasses; the base class does nothing on a label click.
    /// </summary>
    protected virtual void HandleLabelClick(object sender, MouseEventArgs args)
    {
    }

    private void HandlePreviewMouseLeftButtonUp(object sender, MouseEventArgs args)
    {
        // Clearing the press means later mouse moves cannot start a drag until the next press.
        mouseDownNode = null;
    }

    protected void SetFocusedSelectedColors()
    {
        textBorder.Background = SystemColors.HighlightBrush;
        textBorder.BorderBrush = SystemColors.HighlightBrush;
        label.Foreground = SystemColors.HighlightTextBrush;
    }

    /// <summary>
    /// Selected but unfocused: control-colored fill, with blue text when blueNotBlack is set
    /// (read-only nodes).
    /// </summary>
    protected void SetSelectedColors(bool blueNotBlack)
    {
        textBorder.Background = SystemColors.ControlBrush;
        textBorder.BorderBrush = SystemColors.ControlBrush;
        if (blueNotBlack)
            label.Foreground = Brushes.Blue;
        else
            label.Foreground = SystemColors.ControlTextBrush;
    }

    /// <summary>
    /// No fill; read-only text stays blue, and enabled and disabled nodes get normal or gray text.
    /// </summary>
    protected void SetUnselectedColors(bool blueNotBlack)
    {
        textBorder.Background = null;
        textBorder.BorderBrush = null;
        if (blueNotBlack)
            label.Foreground = Brushes.Blue;
        else if (IsEnabled)
            label.Foreground = SystemColors.ControlTextBrush;
        else
            label.Foreground = SystemColors.GrayTextBrush;
    }

    /// <summary>
    /// Swaps the label for the edit box, focused with all text selected. Any other node's edit is
    /// then ended by its own FinishEdit, and this node is recorded as the one being edited.
    /// </summary>
    public void StartEdit()
    {
        if (edit == null)
        {
            edit = new TextBox();
            edit.KeyDown += HandleEditKeyDown;
        }
        edit.Text = label.Text;
        textBorder.Child = edit;
        edit.Focus();
        edit.SelectAll();
        if (maxNameLength > 0)
            edit.MaxLength = maxNameLength;
        if (tree.NodeBeingEdited != null)
            tree.NodeBeingEdited.FinishEdit();
        tree.NodeBeingEdited = this;
    }

    /// <summary>
    /// EditFinished subscribers may set TextIsInvalid to reject the text, and the label then keeps
    /// its old caption. Either way the label is shown again and the tree no longer records an edit.
    /// </summary>
    public void FinishEdit()
    {
        bool textInvalid = false;
        if (EditFinished != null)
        {
            NodeEditFinishedArgs args = new NodeEditFinishedArgs();
            EditFinished(this, args);
            textInvalid = args.TextIsInvalid;
        }
        // EditText trims trailing spaces, so "Name  " is stored as "Name".
        if (!textInvalid)
            label.Text = EditText;
        tree.NodeBeingEdited = null;
        textBorder.Child = label;
    }

    private void HandleEditKeyDown(object sender, KeyEventArgs args)
    {
        if (args.Key == Key.Return)
            FinishEdit();
        else if (args.Key == Key.Escape)
        {
            // Escape copies the old caption back into the box before finishing, so the label is
            // unchanged; EditFinished is still raised.
            edit.Text = label.Text;
            FinishEdit();
        }
    }

    private void IsEnabledStateChanged(object sender,
            DependencyPropertyChangedEventArgs args)
    {
        UpdateHighlight(sender, new RoutedEventArgs());
    }

    /// <summary>
    /// Picks one of three color sets. The drag code also calls this with null arguments, which it
    /// never reads.
    /// </summary>
    private void UpdateHighlight(object sender, RoutedEventArgs args)
    {
        if (IsSelected)
        {
            if (IsFocused)
                SetFocusedSelectedColors();
            else
                SetSelectedColors(isReadOnly);
        }
        else
            SetUnselectedColors(isReadOnly);
    }

    /// <summary>
    /// Checks direct children only, using case-sensitive String.Compare, and ignores non-folder
    /// children with the same caption.
    /// </summary>
    public bool ContainsFolderName(string name)
    {
        foreach (X1TreeViewNode node in Nodes)
        {
            if (node.isFolder && String.Compare(name, node.Caption) == 0)
                return true;
        }
        return false;
    }

    public void AddChild(X1TreeViewNode node)
    {
        Nodes.Add(node);
    }

    /// <summary>
    /// Add a default tree view node.
    /// </summary>
    public virtual X1TreeViewNode AddChild()
    {
        // The new child gets a check box exactly when this node has one.
        X1TreeViewNode node = new X1TreeViewNode(tree, this, CheckState != X1TreeView.CHECK_STATE_NONE);
        AddChild(node);
        return node;
    }

    /// <summary>
    /// Null for a parentless node or for the last child. Top-level nodes have the root as parent,
    /// whose Nodes are the tree's items, so they find siblings as well.
    /// </summary>
    public X1TreeViewNode GetNextSibling()
    {
        if (parentNode == null)
            return null;
        return parentNode.GetNextChild(this);
    }

    public X1TreeViewNode GetFirstChild()
    {
        if (Nodes.Count == 0)
            return null;
        return (X1TreeViewNode)Nodes[0];
    }

    public X1TreeViewNode GetNextChild(X1TreeViewNode child)
    {
        // The loop stops before the last index, so the last child, or a node that is not a child,
        // yields null.
        for (int i = 0; i < Nodes.Count - 1; i++)
        {
            if (Nodes[i] == child)
                return (X1TreeViewNode)Nodes[i + 1];
        }
        return null;
    }

    /// <summary>
    /// Inserts this node before dest; a null dest appends it to its current parent. The index is
    /// read after removal, so same-list moves land correctly. Example: [A,B,C,D], A moved to D
    /// gives [B,C,D], D at 2, result [B,C,A,D].
    /// </summary>
    public void MoveTo(X1TreeViewNode dest)
    {
        // If dest is already the next sibling, the node is already in place.
        if ((this == dest) || (GetNextSibling() == dest))
            return; // Drag and drop onto self?

        if (parentNode != null)
        {
            RawRemoveChild(parentNode, this);
            if (dest == null)
                parentNode.Nodes.Add(this);
            else
            {
                int destIndex = dest.ParentNode.Nodes.IndexOf(dest);
                dest.ParentNode.Nodes.Insert(destIndex, this);
                parentNode = dest.ParentNode;
            }
        }
    }

    /// <summary>
    /// Puts the node first in the folder's children.
    /// </summary>
    public void MoveToFolder(X1TreeViewNode folder)
    {
        if (parentNode != null)
        {
            RawRemoveChild(parentNode, this);
            folder.Nodes.Insert(0, this);
            parentNode = folder;
        }
    }

    private void MoveToEndOf(X1TreeViewNode folder)
    {
        if (parentNode != null)
        {
            RawRemoveChild(parentNode, this);
            folder.Nodes.Add(this);
            parentNode = folder;
        }
    }

    /// <summary>
    /// The index is read before removal, so inserting at index-1 puts it ahead of its former
    /// predecessor: [A,B,C] with C gives [A,C,B].
    /// </summary>
    public void MoveUp()
    {
        if (parentNode != null)
        {
            int index = parentNode.Nodes.IndexOf(this);
            if (index > 0)
            {
                RawRemoveChild(parentNode, this);
                parentNode.Nodes.Insert(index - 1, this);
            }
        }
    }

    /// <summary>
    /// [A,B,C] with A: index 0, removal gives [B,C], insert at 1 gives [B,A,C].
    /// </summary>
    public void MoveDown()
    {
        if (parentNode != null)
        {
            int index = parentNode.Nodes.IndexOf(this);
            if (index < parentNode.Nodes.Count - 1)
            {
                RawRemoveChild(parentNode, this);
                parentNode.Nodes.Insert(index + 1, this);
            }
        }
    }

    public void MoveToBottom()
    {
        if (parentNode != null)
        {
            int index = parentNode.Nodes.IndexOf(this);
            if (index < parentNode.Nodes.Count - 1)
            {
                RawRemoveChild(parentNode, this);
                // Count is read after removal, so this is an append.
                parentNode.Nodes.Insert(parentNode.Nodes.Count, this);
            }
        }
    }

    public void MoveToTop()
    {
        if (parentNode != null)
        {
            int index = parentNode.Nodes.IndexOf(this);
            if (index > 0)
            {
                RawRemoveChild(parentNode, this);
                parentNode.Nodes.Insert(0, this);
            }
        }
    }

    /// <summary>
    /// Returns right after Remove, so the foreach never continues over the changed collection; a
    /// child that is not found leaves the list untouched.
    /// </summary>
    private static void RawRemoveChild(X1TreeViewNode parent, X1TreeViewNode child)
    {
        foreach (X1TreeViewNode node in parent.Nodes)
        {
            if (child == node)
            {
                parent.Nodes.Remove(node);
                return;
            }
        }
    }

    /// <summary>
    /// Children are not removed here; DeleteChildren does that. The handle is freed in every case,
    /// so IntPtr values from Handle must not be used afterwards.
    /// </summary>
    public void Delete()
    {
        if (parentNode != null)
        {
            RawRemoveChild(parentNode, this);
            tree.RemoveNodeFromAllNodesList(this);
        }
        FreeHandle();
    }

    public void DeleteChildren()
    {
        // Walks backward because each Delete shrinks Nodes, and deletes grandchildren first so
        // they also leave the all-nodes list.
        for (int i = NumChildren - 1; i >= 0; i--)
        {
            X1TreeViewNode child = (X1TreeViewNode)Nodes[i];
            child.DeleteChildren();
            child.Delete();
        }
    }

    /// <summary>
    /// Only nodes with children are expanded; leaves keep their IsExpanded value.
    /// </summary>
    public void Expand(bool recurse)
    {
        if (Nodes.Count > 0)
        {
            IsExpanded = true;
            if (recurse)
            {
                foreach (X1TreeViewNode node in Nodes)
                    node.Expand(recurse);
            }
        }
    }

    public void Collapse(bool recurse)
    {
        if (Nodes.Count > 0)
        {
            IsExpanded = false;
            if (recurse)
            {
                foreach (X1TreeViewNode node in Nodes)
                    node.Collapse(recurse);
            }
        }
    }

    /// <summary>
    /// Recurses to the root first, expanding every ancestor that has children, and this node too if
    /// it has children.
    /// </summary>
    public void MakeVisible()
    {
        if (parentNode != null)
            parentNode.MakeVisible();
        if (Nodes.Count > 0)
            IsExpanded = true;
    }

    /// <summary>
    /// Checks strict ancestors only; a node is not its own parent.
    /// </summary>
    public bool HasAsParent(X1TreeViewNode node)
    {
        bool foundParent = false;
        for (X1TreeViewNode n = parentNode; n != null && !foundParent; n = n.parentNode)
            foundParent = (n == node);
        return foundParent;
    }

    /// <summary>
    /// After Free, IsAllocated is false, so a second call does nothing.
    /// </summary>
    public void FreeHandle()
    {
        if (handle.IsAllocated)
            handle.Free();
    }

    /// <summary>
    /// Return true if any child node (at any depth) is read-only (cannot be modified or deleted).
    /// </summary>
    public bool ContainsReadOnlyChildren()
    {
        // Walks this.Items recursively but descends only into folders; children of non-folder
        // items are not examined.
        foreach (X1TreeViewNode child in this.Items)
        {
            if (child.isFolder && child.ContainsReadOnlyChildren())
                return true;
            if (child.IsReadOnly)
                return true;
        }
        return false;
    }

    public IntPtr Handle
    {
        get
        {
            // The first read allocates the handle; later reads return the same IntPtr until it is
            // freed.
            if (!handle.IsAllocated)
                handle = GCHandle.Alloc(this);
            return GCHandle.ToIntPtr(handle);
        }
    }

    public string Caption
    {
        get
        {
            return label.Text;
        }
        set
        {
            label.Text = value;
        }
    }

    public X1TreeViewNode ParentNode
    {
        get
        {
            return parentNode;
        }
    }

    public ItemCollection Nodes
    {
        get
        {
            // The parentless node stands for the whole tree, so its children are the tree's
            // top-level items.
            return parentNode == null ? tree.Items : Items;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return isReadOnly;
        }
        set
        {
            // Clearing the flag does not repaint; the next UpdateHighlight applies the normal
            // color.
            isReadOnly = value;

            // If node is currently selected, the UpdateHighlight event will update
            // the label blue color based on the selection status of the node.
            if (isReadOnly)
                label.Foreground = Brushes.Blue;
        }
    }

    public X1TreeViewNode GetNode(int i)
    {
        // Throws for an index outside Nodes.
        return (X1TreeViewNode)Nodes[i];
    }

    public int ImageIndex
    {
        get
        {
            return imageIndex;
        }
        set
        {
            imageIndex = value;
            // The index is resolved to a picture by X1TreeView.SetImageSource.
            X1TreeView.SetImageSource(img, imageIndex);
        }
    }

    public BitmapSource IconImage
    {
        get
        {
            // Null until an image has been set.
            return (BitmapSource)img.Source;
        }
    }

    public object DataObject
    {
        get
        {
            return dataObject;
        }
        set
        {
            dataObject = value;
        }
    }

    public int NumChildren
    {
        get
        {
            return Nodes.Count;
        }
    }

    public int Level
    {
        get
        {
            // Starts at -1 so the root is -1, top-level nodes 0 and their children 1.
            int level = -1;
            for (X1TreeViewNode n = parentNode; n != null; n = n.parentNode)
                level++;
            return level;
        }
    }

    // 0-based index position in whole tree (taking subtrees into account):
    public int AbsoluteIndex
    {
        get
        {
            // Pre-order walk from the first top-level node, counting steps until this node,
            // through collapsed subtrees too. Example: A with children A1 and A2, then B, gives
            // A=0, A1=1, A2=2, B=3, reached by climbing from A2 to A and taking A's next sibling.
            if (this.ParentNode == null)
                return -1;
            int index = 0;
            X1TreeViewNode n = tree.RootNode.GetFirstChild();
            while (n != this)
            {
                index++;
                if (n.Nodes.Count > 0)
                    n = n.GetFirstChild();
                else
                {
                    while (n.GetNextSibling() == null)
                        n = n.ParentNode;
                    n = n.GetNextSibling();
                }
            }
            return index;
        }
    }

    /// <summary>
    /// Post-order: leaves report, inner nodes store and return the combined state of their
    /// children.
    /// </summary>
    public int UpdateCheckState()
    {
        if (NumChildren == 0)
        {
            // It's safe to check this state:
            if (IsChecked)
            {
                if (canCheckIfLeaf)
                    return X1TreeView.CHECK_STATE_FULL;
                CheckState = X1TreeView.CHECK_STATE_EMPTY;
            }
            return X1TreeView.CHECK_STATE_EMPTY;
        }

        bool full = true;
        bool empty = true;
        for (int i = 0; i < NumChildren; i++)
        {
            // Any partial child makes the parent partial; otherwise all-full gives full, all-empty
            // gives empty, and a mix gives partial. Example: FULL and EMPTY children give partial.
            int state = GetNode(i).UpdateCheckState();
            if (state == X1TreeView.CHECK_STATE_PARTIAL)
            {
                empty = false;
                full = false;
            }
            else if (state != X1TreeView.CHECK_STATE_EMPTY)
                empty = false;
            else
                full = false;
        }

        if (empty)
            CheckState = X1TreeView.CHECK_STATE_EMPTY;
        else if (full)
            CheckState = X1TreeView.CHECK_STATE_FULL;
        else
            CheckState = X1TreeView.CHECK_STATE_PARTIAL;

        return CheckState;
    }

    /// <summary>
    /// Every node in the subtree is set to the same value, then the whole tree is recomputed so
    /// ancestors show full or partial.
    /// </summary>
    public void ToggleChecked()
    {
        // empty must change to full
        // full and partial must change to empty
        CheckNodeAndChildren(CheckState == X1TreeView.CHECK_STATE_EMPTY);
        tree.RootNode.UpdateCheckState();
    }

    private void CheckNodeAndChildren(bool on)
    {
        if (on)
            CheckState = X1TreeView.CHECK_STATE_FULL;
        else
            CheckState = X1TreeView.CHECK_STATE_EMPTY;
        // Each changed node raises its own CheckStateChanged.
        for (int i = 0; i < NumChildren; i++)
            GetNode(i).CheckNodeAndChildren(on);
    }

    public bool IsChecked
    {
        get
        {
            // A node without a check box counts as checked, so as a leaf it reports full unless
            // CanCheckIfLeaf is false.
            return CheckState == X1TreeView.CHECK_STATE_NONE || CheckState == X1TreeView.CHECK_STATE_FULL;
        }
    }

    public int CheckState
    {
        get
        {
            return checkState;
        }
        set
        {
            // Assigning the current value neither redraws nor raises CheckStateChanged.
            if (checkState != value)
            {
                checkState = value;
                if (checkImg != null)
                    X1TreeView.SetImageSource(checkImg, checkState);
                if (CheckStateChanged != null)
                    CheckStateChanged(this, new EventArgs());
            }
        }
    }

    public Image Img
    {
        get
        {
            return img;
        }
    }

    public Image CheckImg
    {
        get
        {
            return checkImg;
        }
    }

    public bool CanCheckIfLeaf
    {
        get
        {
            return canCheckIfLeaf;
        }
        set
        {
            canCheckIfLeaf = value;
            // Recomputes all check states at once, which may clear this node if it is a checked
            // leaf.
            tree.RootNode.UpdateCheckState();
        }
    }

    public string EditText
    {
        get
        {
            // Remove trailing spaces, since they can be stripped off in ParseNode, and because
            // new spaces get added when there is a move to the left or right:
            return edit != null ? edit.Text.TrimEnd(' ') : "";
        }
    }

    public bool IsFolder
    {
        get
        {
            return isFolder;
        }
    }

    public X1TreeView Tree
    {
        get
        {
            return tree;
        }
    }

    public IntPtr Data
    {
        get
        {
            return data;
        }
        set
        {
            // Routed through the virtual SetData so subclasses can react when data is assigned.
            SetData(value);
        }
    }

    protected virtual void SetData(IntPtr value)
    {
        data = value;
    }

    /// <summary>
    /// Subclasses return false to keep presses on this node from being recorded, so no drag starts
    /// from it.
    /// </summary>
    protected virtual bool IsDraggable
    {
        get
        {
            return true;
        }
    }
}
