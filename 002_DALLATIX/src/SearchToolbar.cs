/*
 * Builds the search toolbar as a horizontal strip. It holds a label, the main search edit, an
 * ASDButton and a thin slider rectangle that resizes the edit by dragging, then command buttons,
 * with a separator always last. The command buttons come from an XML file in the data folder
 * through Load, or from a fixed default set when loading fails. Customizing is a two-step
 * sequence: BeginCustomize strips the toolbar back to its four fixed children so the customize
 * dialog can add buttons, and EndCustomize appends the separator and saves the buttons' command
 * names. The three slider mouse handlers share resizingSearchEdit and the last accepted pointer
 * position, with mouse capture holding the drag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Xml;


namespace DALLATIX
{
  public class SearchToolbar : StackPanel
  {
    private TextBlock searchLabel;
    private MainSearchEdit mainSearchEdit;
    private bool resizingSearchEdit;
    private Rectangle searchEditSlider;
    private Point searchEditSliderMouseDown;

    /// <summary>
    /// This is appended directly to the data path, hence the leading backslash.
    /// </summary>
    private const string TOOLBAR_FILE = @"\searchtoolbar.xml";
    /// <summary>
    /// A file with any other version makes Load return false, and the defaults are used.
    /// </summary>
    private const int   TOOLBAR_VERSION = 1;

    public ASDButton ASDImage;

    public SearchToolbar()
    {
      Background = App.MainForm.controlBrush;
      Orientation = System.Windows.Controls.Orientation.Horizontal;
      Height = 29; // height of toolbar excluding border
      SnapsToDevicePixels = true;

      ContextMenu = new ContextMenu();
      // Retranslate casts every context-menu item to X1MenuItem, so only that type can be added
      // here.
      X1MenuItem menuItem = new X1MenuItem("CustomizeBarsButton");
      menuItem.Click += new RoutedEventHandler(HandleCustomizeClick);
      ContextMenu.Items.Add(menuItem);

      searchLabel                      = new TextBlock();
      searchLabel.Text                 = ToLogic.GetTranslatedText("TDesktopMainForm.SearchLabel");
      searchLabel.HorizontalAlignment  = HorizontalAlignment.Left ;
      searchLabel.Padding              = new Thickness(2, 7, 2, 0) ;
      Children.Add(searchLabel);

      mainSearchEdit = new MainSearchEdit();
      Children.Add(mainSearchEdit);

      ASDImage = new ASDButton(1);
      ASDImage.MouseLeftButtonUp+=new MouseButtonEventHandler(App.MainForm.HandleASDClick);
      Children.Add(ASDImage);

      searchEditSlider                    = new Rectangle();

      searchEditSlider.Margin             = new Thickness(-1, 0, 0, 1);
      searchEditSlider.Width              = 3;
      searchEditSlider.Height             = 21;
      searchEditSlider.Stroke             = System.Windows.SystemColors.ControlDarkBrush;
      searchEditSlider.Cursor             = System.Windows.Input.Cursors.SizeWE;
      searchEditSlider.PreviewMouseDown  +=new MouseButtonEventHandler(HandleSearchEditSliderMouseDown);
      searchEditSlider.PreviewMouseMove  +=new MouseEventHandler(HandleSearchEditSliderMouseMove);
      searchEditSlider.PreviewMouseUp    +=new MouseButtonEventHandler(HandleSearchEditSliderMouseUp);
      Children.Add(searchEditSlider);

      // Load adds the saved buttons itself. The defaults below apply when it returns false.
      if ( ! Load())
      {
        Children.Add(new X1Button(Commands.FederatorSearch));

          Children.Add(new X1Button(Commands.Clear));
        Children.Add(new X1Button(Commands.SaveSearchAs));

        Children.Add(new X1Button(Commands.SearchYahoo));

        // Optional commands may be null and are only added when defined.
        if (Commands.SearchSession != null)
        {
          Children.Add(new X1Button(Commands.SearchSession));
        }

        if (Commands.Report != null)
        {
          Children.Add(new X1Button(Commands.Report));
        }
        if (Commands.ContentExport != null)
        {
          Children.Add(new X1Button(Commands.ContentExport));
        }
      }
      Children.Add(new Separator());
    }

    public void Retranslate()                                 
    {
      searchLabel.Text = ToLogic.GetTranslatedText("TDesktopMainForm.SearchLabel");
      foreach (Object element in Children)
      {
        if (element is X1Button)
        {
          ((X1Button)element).Retranslate();
        }
      }
      // Each item is cast to X1MenuItem and gets its caption rebuilt from its internal name.
      foreach (X1MenuItem childMenuItem in ContextMenu.Items)
      {
        childMenuItem.Header = Utils.MakeMenuCaption(childMenuItem.InternalName);          
      }
    }

    public void BeginCustomize() 
    {
      // This removes every command button and the trailing separator. The four fixed children are
      // re-added in their original order.
      Children.Clear();
      Children.Add(searchLabel);
      Children.Add(mainSearchEdit);
      Children.Add(ASDImage);
      Children.Add(searchEditSlider);
    }

    public void EndCustomize() 
    {
      // This must follow BeginCustomize and the dialog's additions. The separator is not an
      // X1Button, so Save does not write it.
      Children.Add(new Separator());
      Save();
    }

    public void SetASDImage(bool bright)
    {
      ASDImage.Bright = bright;
    }

    public void SetASDImageVisible(bool visible)
    {
      ASDImage.Visible = visible;
    }
    
    private void Save()
    {
      string fname = ToLogic.GetDataPath() + TOOLBAR_FILE;
      XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
      xmlWriterSettings.CloseOutput = true;
      xmlWriterSettings.Indent = true;

      // Because of CloseOutput, closing the writer also closes the StreamWriter over the file.
      XmlWriter writer = XmlWriter.Create(new StreamWriter(fname), xmlWriterSettings);
      try
      {
        writer.WriteStartDocument();
        writer.WriteStartElement("Searchtoolbar");
        writer.WriteAttributeString("version", TOOLBAR_VERSION.ToString());
        // This writes one empty button element per X1Button, in display order, under a versioned
        // Searchtoolbar root. Load reads that shape back.
        foreach (Object element in App.MainForm.searchToolbar.Children)
        {
          if (element is X1Button)
          {
            X1Button x1Button = element as X1Button;
            writer.WriteStartElement("button");
            writer.WriteAttributeString("name", x1Button.X1Command.Name);
            writer.WriteEndElement();
          }
        }
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
      catch
      {
      }
      finally
      {
        writer.Close();
      }
    }

    private void HandleCustomizeClick(Object sender, RoutedEventArgs args)
    {
      Utils.X1ShowDialog(new CustomizeSearchToolbarDialog());
    }

  private  void HandleSearchEditSliderMouseDown(Object sender, System.Windows.Input.MouseEventArgs args)
    {
      // Positions are taken relative to the edit. Capture keeps moves arriving after the pointer
      // leaves the 3-pixel slider.
      searchEditSliderMouseDown = args.GetPosition(mainSearchEdit);
      resizingSearchEdit        = true;
      System.Windows.Input.Mouse.Capture(searchEditSlider);
      args.Handled = true;
    }

    private void HandleSearchEditSliderMouseMove(Object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (resizingSearchEdit)
      {
        Point pos          = args.GetPosition(mainSearchEdit);
        // Delta from the last accepted position, e.g. width 200 with the anchor at x 200 and the
        // pointer at 230 gives 230.
        double deltaX      = pos.X - searchEditSliderMouseDown.X;
        double newWidth    = mainSearchEdit.Width + deltaX;
        // Widths must stay strictly between 20 and the main form's maximum. A rejected move leaves
        // the anchor unchanged, so the delta keeps growing until a valid width is reached.
        if (newWidth > 20 && newWidth < App.MainForm.MaxSearchEditWidth())
        {
          // The chosen width is kept on the main form as the preferred width.
          App.MainForm.mainSearchEditPreferredWidth = (int)newWidth;
          mainSearchEdit.Width   = newWidth;
          searchEditSliderMouseDown = pos;
        }
        args.Handled = true;
      }
    }
 
    private void HandleSearchEditSliderMouseUp(Object sender, System.Windows.Input.MouseEventArgs args)
    {
      if (resizingSearchEdit)
      {
        resizingSearchEdit = false;
        // Passing null releases the capture taken on mouse down.
        System.Windows.Input.Mouse.Capture(null);
        args.Handled = true;
      }
    }

    public void SetSearchSessionText(bool startNotStop)
    {
      foreach (Object element in App.MainForm.searchToolbar.Children)
      {
        if (element is X1Button)
        {
          X1Button x1Button = element as X1Button;
          if (x1Button.X1Command == Commands.SearchSession)
          {
            // The first SearchSession button found gets the start or the stop caption, and the
            // loop then stops.
            if (startNotStop)
            {
              x1Button.Caption = ToLogic.GetTranslatedText("TDesktopMainForm.searchSessionButton");
              break;
            }
            else
            {
              x1Button.Caption = ToLogic.GetTranslatedText("TDesktopMainForm.searchSessionButton2");
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns true when the file was read through without an exception, even if no buttons
    /// matched. It returns false for a missing file, a version mismatch or a read error.
    /// </summary>
    private bool Load()
    {
      string fname = ToLogic.GetDataPath() + TOOLBAR_FILE;
      if ( ! File.Exists(fname))
        return false;

      XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
      xmlReaderSettings.CloseInput = true;

      XmlReader reader = XmlReader.Create(new StreamReader(fname), xmlReaderSettings);
      try
      {
        while (true)
        {
          reader.Read();
          if (reader.EOF)
            break;
          if (reader.NodeType == XmlNodeType.Whitespace)
            continue;
          // Buttons are written as empty elements, so the first end element is the root's closing
          // tag.
          if (reader.NodeType == XmlNodeType.EndElement)
            break;        
          if (reader.Name == "Searchtoolbar" && reader.IsStartElement())
          {
            string version = reader.GetAttribute("version");
            if (version != TOOLBAR_VERSION.ToString())
              return false;
            continue;
          }
          if (reader.Name == "button")
          {
            if ( ! reader.IsStartElement())
              continue;
            string commandName = reader.GetAttribute("name");
            // Names are matched against Commands.MenuCommands. Unknown names are skipped, and the
            // first match adds one button.
            foreach (X1RoutedCommand command in Commands.MenuCommands)
            {
              if (commandName == command.Name)
              {
                Children.Add(new X1Button(command));
                break;
              }
            }
          }
        }
        return true;
      }
      catch
      {
        return false;
      }                
      finally
      {
        reader.Close();
      }                
    }

    public TextBlock SearchLabel
    {
      get { return searchLabel; }
    }
  }
}
