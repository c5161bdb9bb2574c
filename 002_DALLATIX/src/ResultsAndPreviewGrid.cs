/*
 * Lays out a results pane and a preview pane in one grid, either side by side or stacked, with a
 * GridSplitter between them, a Gripper on top of the splitter, and a way to collapse the preview.
 * SetSplitterAlignment rebuilds the column or row definitions for an orientation and places the
 * splitter, gripper and preview pane. ShowPreviewPane then sizes the results pane from a
 * remembered width or height, or collapses the preview. Those remembered sizes are shared by the
 * drag, resize and collapse handlers: a drag records them, a resize clamps to them, and a collapse
 * keeps them. Each show or collapse also updates the gripper's type and hint, the
 * preview-visibility flag and the View menu check marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DALLATIX
{                                  
  public class ResultsAndPreviewGrid : Grid
  {
    public ResultsAndPreviewGrid(ResultsPane resultsPane, PreviewPane previewPane)
    {
      this.resultsPane    = resultsPane;
      this.previewPane    = previewPane;

      resultsPaneColumn   = new ColumnDefinition();
      resultsPaneRow      = new RowDefinition();
      previewPaneColumn   = new ColumnDefinition();
      // A zero-width preview column keeps the preview hidden until SetSplitterAlignment gives it a
      // star size.
      previewPaneColumn.Width = new GridLength(0);
      previewPaneRow      = new RowDefinition();
      splitter            = new GridSplitter();
      splitter.Background = App.MainForm.controlBrush;
      splitterIsVertical  = true;
      splitterIsCollapsed = false;
      // The gripper starts as LeftRightHide to match the initial vertical, expanded splitter state
      // set just above.
      gripper             = new Gripper(GripperType.LeftRightHide, splitter, 0, 1);

      splitter.MouseDoubleClick += new MouseButtonEventHandler(HandleSplitterDoubleClick);
      // During a drag, the preview pane and the status pane get every DragDelta. DragCompleted
      // then records the size the user ended on.
      splitter.DragDelta        += new System.Windows.Controls.Primitives.DragDeltaEventHandler(previewPane.HandleSplitterDragDelta);
      splitter.DragDelta        += new System.Windows.Controls.Primitives.DragDeltaEventHandler(resultsPane.StatusPane.HandleSplitterDragDelta);
      splitter.DragCompleted    += new System.Windows.Controls.Primitives.DragCompletedEventHandler(HandleSplitterDragCompleted);
      splitter.ToolTip           = ToLogic.GetTranslatedText("IDS_SPLITTER_DRAG");
      gripper.Click             += new EventHandler(HandleGripperClick);

      // The results pane is never given a row or column, so it stays in cell 0,0 in both layouts.
      // The gripper is added after the splitter, so it draws above it.
      Children.Add(resultsPane);
      Children.Add(splitter);
      Children.Add(gripper);
      Children.Add(previewPane);

      SizeChanged               += new SizeChangedEventHandler(HandleSizeChanged);
    }

    public void Retranslate()  
    {
      splitter.ToolTip = ToLogic.GetTranslatedText("IDS_SPLITTER_DRAG");
      // The hint follows the gripper's current type: a Hide gripper offers to hide the preview,
      // and a Show gripper offers to show it.
      if (gripper.Type == GripperType.TopBottomHide || gripper.Type == GripperType.LeftRightHide)
      {
        gripper.Hint = ToLogic.GetTranslatedText("IDS_HIDE_PREVIEW");
      }
      else if (gripper.Type == GripperType.TopBottomShow || gripper.Type == GripperType.LeftRightShow)
      {
        gripper.Hint = ToLogic.GetTranslatedText("IDS_SHOW_PREVIEW");
      }
    }

    public void SetSplitterAlignment
        (ViewSplitMode mode, int listPaneWidth, int listPaneHeight, bool saveAfterChanges)
    {
      // ViewOnly has no layout of its own here and is treated as side by side.
      if (mode == ViewSplitMode.ViewOnly)
      {
        mode = ViewSplitMode.LeftRight;
      }

      viewSplitMode = mode;
      // A caller can pass -1 for these sizes. Any value below 1 makes ShowPreviewPane fall back to
      // half the grid, so on an 800-wide grid it becomes 400.
      rememberedResultsPaneWidth  = listPaneWidth;
      rememberedResultsPaneHeight = listPaneHeight;

      switch (mode)
      {
        case ViewSplitMode.LeftRight:
          // Both collections are cleared because the other orientation may have filled the
          // opposite one. The middle definition is Auto, so it takes the splitter's 8-pixel
          // thickness.
          ColumnDefinitions.Clear();
          RowDefinitions.Clear();

          ColumnDefinitions.Add(resultsPaneColumn);
          ColumnDefinitions.Add(new ColumnDefinition());
          ColumnDefinitions[1].Width = GridLength.Auto;
          ColumnDefinitions.Add(previewPaneColumn);

          // NaN resets the size set by the other orientation, so the splitter stretches along the
          // full height.
          splitter.Height = double.NaN;
          splitter.Width = 8;
          splitter.HorizontalAlignment = HorizontalAlignment.Center;
          splitter.VerticalAlignment   = VerticalAlignment.Stretch;

          Grid.SetRow(splitter, 0);
          Grid.SetColumn(splitter, 1);

          Grid.SetRow(gripper, 0);
          Grid.SetColumn(gripper, 1);

          Grid.SetRow(previewPane, 0);
          Grid.SetColumn(previewPane, 2);

          splitterIsVertical = true;
          ShowPreviewPane(true);
          break;

        case ViewSplitMode.TopBottom:
        // ResultsOnly shares the stacked layout and then collapses the preview, so a later show
        // opens it at the bottom.
        case ViewSplitMode.ResultsOnly:
          ColumnDefinitions.Clear();
          RowDefinitions.Clear();

          RowDefinitions.Add(resultsPaneRow);
          RowDefinitions.Add(new RowDefinition());
          RowDefinitions[1].Height = GridLength.Auto;
          RowDefinitions.Add(previewPaneRow);

          splitter.Width = double.NaN;
          splitter.Height = 8;
          splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
          splitter.VerticalAlignment = VerticalAlignment.Center;

          Grid.SetRow(splitter, 1);
          Grid.SetColumn(splitter, 0);

          Grid.SetRow(gripper, 1);
          Grid.SetColumn(gripper, 0);

          Grid.SetRow(previewPane, 2);
          Grid.SetColumn(previewPane, 0);

          splitterIsVertical = false;
          // viewSplitMode holds the mode assigned above, after ViewOnly was already mapped away.
          if (viewSplitMode == ViewSplitMode.TopBottom)
          {
            ShowPreviewPane(true);
          }
          else
          {
            ShowPreviewPane(false);
          }
          break;
      }

      if (saveAfterChanges)
      {
        App.MainForm.SaveCurrentSearchLayout();
      }
    }

    /// <summary>
    /// A collapsed preview leaves viewSplitMode at ResultsOnly, so reopening normally goes through
    /// SetSplitterAlignment. The -1 sizes place the splitter at half the width.
    /// </summary>
    public void HandlePreviewPaneRightClick()
    {
      if (viewSplitMode == ViewSplitMode.LeftRight)
      {
        if (splitterIsCollapsed)
        {
          ShowPreviewPane(true);
        }
      }
      else
      {
        SetSplitterAlignment(ViewSplitMode.LeftRight, -1, -1, true);
      }
      UpdateViewMenu();
    }

    public void HandlePreviewPaneBottomClick()
    {
      if (viewSplitMode == ViewSplitMode.TopBottom)
      {
        if (splitterIsCollapsed)
        {
          ShowPreviewPane(true);
        }
      }
      else
      {
        SetSplitterAlignment(ViewSplitMode.TopBottom, -1, -1, true);
      }
      UpdateViewMenu();
    }


    /// <summary>
    /// Collapses in the current orientation and keeps the remembered size for a later show; the
    /// layout is not saved here.
    /// </summary>
    public void HandlePreviewPaneOffClick()
    {
      ShowPreviewPane(false);
    }

    private void ShowPreviewPane(bool show)
    {
      ShowPreviewPane(show, false);
    }
    private void ShowPreviewPane(bool show, bool fromDrag)
    // If fromDrag is true, don't remember the results pane's width or height.
    {
      if (show)
      {
        if (splitterIsVertical)
        {
          // Example: with no remembered width and ActualWidth 900, the results column gets 450
          // pixels.
          if (rememberedResultsPaneWidth < 1)
          {
            rememberedResultsPaneWidth = ActualWidth / 2;
          }
          // The results pane gets a fixed pixel size and the preview pane takes the rest through
          // the star size.
          resultsPaneColumn.Width = new GridLength(rememberedResultsPaneWidth);
          previewPaneColumn.Width = new GridLength(1, GridUnitType.Star);

          gripper.Type = GripperType.LeftRightHide;
          viewSplitMode = ViewSplitMode.LeftRight;
        }
        else
        {
          if (rememberedResultsPaneHeight < 1)
          {
            rememberedResultsPaneHeight = ActualHeight / 2;
          }
          resultsPaneRow.Height = new GridLength(rememberedResultsPaneHeight);
          previewPaneRow.Height = new GridLength(1, GridUnitType.Star);

          gripper.Type = GripperType.TopBottomHide;
          viewSplitMode = ViewSplitMode.TopBottom;
        }

        splitterIsCollapsed = false;
        // This restores normal one-pixel dragging after a collapse had frozen the splitter.
        splitter.DragIncrement = 1;
        gripper.Hint = ToLogic.GetTranslatedText("IDS_HIDE_PREVIEW");
      }
      else
      {
        if (splitterIsVertical)
        {
          // Only a positive actual width is remembered, so a column that has not been laid out yet
          // (ActualWidth 0) does not wipe the stored size.
          if (( ! fromDrag) && 0 < resultsPaneColumn.ActualWidth)
          {
            rememberedResultsPaneWidth  = resultsPaneColumn.ActualWidth;
          }
          resultsPaneColumn.Width = new GridLength(1, GridUnitType.Star);
          previewPaneColumn.Width = new GridLength(0);

          gripper.Type = GripperType.LeftRightShow;
        }
        else
        {
          if (( ! fromDrag) && 0 < resultsPaneRow.ActualHeight)
          {
            rememberedResultsPaneHeight = resultsPaneRow.ActualHeight;
          }
          resultsPaneRow.Height       = new GridLength(1, GridUnitType.Star);
          previewPaneRow.Height       = new GridLength(0);

          gripper.Type = GripperType.TopBottomShow;
        }
        // Collapsing always sets ResultsOnly. splitterIsVertical keeps the orientation, so showing
        // again picks the right layout and restores LeftRight or TopBottom.
        viewSplitMode = ViewSplitMode.ResultsOnly;
        splitterIsCollapsed = true;
        splitter.DragIncrement = double.MaxValue; // Make this control too sluggish. It never moves!
        gripper.Hint = ToLogic.GetTranslatedText("IDS_SHOW_PREVIEW");
      }

      // This must come after viewSplitMode is set, because UpdatePreviewPaneIsVisible derives
      // visibility from it.
      UpdatePreviewPaneIsVisible();
      UpdateViewMenu();
    }

    private void UpdatePreviewPaneIsVisible()
    {
      bool oldPreviewPaneIsVisible = previewPaneIsVisible;
      // This acts only on transitions. The flag starts false, so the first show refreshes the
      // preview, and a hide after a show saves the last previewed selection.
      previewPaneIsVisible = (viewSplitMode != ViewSplitMode.ResultsOnly);

      if (oldPreviewPaneIsVisible && !previewPaneIsVisible)
      {
        ToLogic.SaveLastPreviewedSelection();
      }
      else if (!oldPreviewPaneIsVisible && previewPaneIsVisible)
      {
        ToLogic.UpdatePreviewPane(true, true);
      }
    }

    /// <summary>
    /// This clamps the results pane so the preview keeps MIN_PREVIEW_SIZE. With 700 remembered and
    /// ActualWidth 720, it sets min(700, 660) = 660. With ActualWidth 40 the result is -20, clamped
    /// to 0. The remembered value is not changed, so widening the window restores 700.
    /// </summary>
    private void MaybeAdjustResultsPaneSize()
    {
      double listHeight;

      if (splitterIsVertical)
      {
        double listWidth = Math.Min(rememberedResultsPaneWidth, ActualWidth - MIN_PREVIEW_SIZE);
        if (listWidth < 0)
        {
          listWidth = 0;
        }
        // The definition is rewritten only when the size differs, which avoids an extra layout
        // pass.
        if (resultsPaneColumn.ActualWidth != listWidth)
        {
          resultsPaneColumn.Width = new GridLength(listWidth);
        }
      }
      else
      {
        listHeight = Math.Min(rememberedResultsPaneHeight, ActualHeight - MIN_PREVIEW_SIZE);
        if (listHeight < 0)
        {
          listHeight = 0;
        }
        if (resultsPaneRow.ActualHeight != listHeight)
        {
          resultsPaneRow.Height = new GridLength(listHeight);
        }
      }
    }

    private void HandleSizeChanged(Object sender, SizeChangedEventArgs args)
    {
      if (args.WidthChanged || args.HeightChanged)
      {
        // Resizing is skipped while collapsed, since results then fill everything, and mid-drag,
        // since the user is setting the size.
        if ( ! splitterIsCollapsed && ! splitter.IsDragging)
        {
          MaybeAdjustResultsPaneSize();
        }
      }
    }

    private void UpdateViewMenu()
    {
      // Exactly one of the three commands ends up checked. A collapsed preview wins over the
      // orientation.
      if (splitterIsCollapsed)
      {
        Commands.HidePreviewPane.IsChecked = true;
        Commands.ShowPreviewRight.IsChecked = false;
        Commands.ShowPreviewBottom.IsChecked = false;
      }
      else if (viewSplitMode == ViewSplitMode.LeftRight)
      {
        Commands.HidePreviewPane.IsChecked = false;
        Commands.ShowPreviewRight.IsChecked = true;
        Commands.ShowPreviewBottom.IsChecked = false;
      }
      else
      {
        Commands.HidePreviewPane.IsChecked = false;
        Commands.ShowPreviewRight.IsChecked = false;
        Commands.ShowPreviewBottom.IsChecked = true;
      }
    }

    private void HandleSplitterDoubleClick(Object sender, MouseEventArgs args)
    {
      // Integer halves of the grid, e.g. 1000×600 gives width 500 and height 300. The new layout
      // starts split evenly.
      int listHeight = ((int)ActualHeight) / 2;
      int listWidth  = ((int)ActualWidth)  / 2;
      // Double-click swaps orientation. Any mode other than LeftRight, including a collapsed
      // ResultsOnly, switches to side by side.
      SetSplitterAlignment(viewSplitMode == ViewSplitMode.LeftRight ? ViewSplitMode.TopBottom : ViewSplitMode.LeftRight, listWidth, listHeight, true);
    }

    private void HandleSplitterDragCompleted(Object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs args)
    {
      if (splitterIsCollapsed)
      {
        return;
      }
      if (splitterIsVertical)
      {
        // Be sure that no weird stuff happens when the preview pane gets too small
        double previewWidth = previewPaneColumn.ActualWidth;
        if (previewWidth < 1)
        {
          // This time around, the layout didn't get far enough to really include the preview pane
          return;
        }
        // If the drag left the preview under 60 pixels, the results pane shrinks by the shortfall.
        // Example: results 700 and preview 40 gives 700 − 20 = 680.
        if (previewWidth < MIN_PREVIEW_SIZE)
        {
          rememberedResultsPaneWidth = resultsPaneColumn.ActualWidth - (MIN_PREVIEW_SIZE - previewWidth);
          resultsPaneColumn.Width = new GridLength(rememberedResultsPaneWidth);
        }
        else
        {
          rememberedResultsPaneWidth = resultsPaneColumn.ActualWidth;
        }
      }
      else
      {
        // Be sure that no weird stuff happens when the preview pane gets too small
        double previewHeight = previewPaneRow.ActualHeight;
        if (previewHeight < 1)
        {
          // This time around, the layout didn't get far enough to really include the preview pane
          return;
        }
        if (previewHeight < MIN_PREVIEW_SIZE)
        {
          rememberedResultsPaneHeight = resultsPaneRow.ActualHeight - (MIN_PREVIEW_SIZE - previewHeight);
          resultsPaneRow.Height = new GridLength(rememberedResultsPaneHeight);
        }
        else
        {
          rememberedResultsPaneHeight = resultsPaneRow.ActualHeight;
        }
      }
    }

    private void HandleGripperClick(Object sender, EventArgs args)
    {
      // The gripper toggles: a collapsed preview is shown, and an open one is collapsed. Either
      // way the layout is saved.
      ShowPreviewPane(splitterIsCollapsed);
      App.MainForm.SaveCurrentSearchLayout();
    }

    public ViewSplitMode ViewSplitMode
    {
      get { return viewSplitMode; }
    }

    public int ResultsPaneWidth
    {
      // This is the live laid-out width truncated to int, not the remembered value.
      get { return (int)resultsPaneColumn.ActualWidth; }
    }

    public int RememberedListPaneWidth
    {
      get { return (int)rememberedResultsPaneWidth; }
    }

    public int RememberedListPaneHeight
    {
      get { return (int)rememberedResultsPaneHeight; }
    }

    public bool PreviewPaneIsVisible
    {
      get { return previewPaneIsVisible; }
    }
    
    private ColumnDefinition resultsPaneColumn;
    private ColumnDefinition previewPaneColumn;

    private RowDefinition resultsPaneRow;
    private RowDefinition previewPaneRow;

    private GridSplitter splitter;
    private Gripper      gripper;

    /// <summary>
    /// This is ResultsOnly whenever the preview is collapsed, and LeftRight or TopBottom otherwise.
    /// </summary>
    private ViewSplitMode viewSplitMode;

    private ResultsPane resultsPane;
    private PreviewPane previewPane;

    private bool   splitterIsVertical;
    private bool   splitterIsCollapsed;

    /// <summary>
    /// These are pixel sizes of the results pane. A value below 1 means "use half the grid" on the
    /// next show.
    /// </summary>
    private double rememberedResultsPaneHeight;
    private double rememberedResultsPaneWidth;

    /// <summary>
    /// This is the smallest preview size in pixels that drag completion and window resizing allow.
    /// </summary>
    private const int MIN_PREVIEW_SIZE = 60;

    /// <summary>
    /// This starts false, so the first show counts as becoming visible.
    /// </summary>
    private bool   previewPaneIsVisible;
  }
}
