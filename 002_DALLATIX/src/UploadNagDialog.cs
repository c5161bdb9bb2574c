/*
 * Shows a translated dialog asking whether logs may be uploaded, with a clickable underlined line
 * that opens a log file in the browser and a don't-show-again box. The constructor prepares files
 * in the data folder according to the logging style. Without anonymous-usage logging it renames
 * the usage logs from .log to .txt. With anonymous-usage logging it concatenates the crash logs
 * into crash.txt, or marks the log as empty. HandleClosed reverses that preparation.
 * AskUserToUploadLogs is the entry point: it decides from emptyLog and the ini setting whether to
 * show the dialog, calls HandleClosed itself when it does not, and returns a yes/no answer.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace DALLATIX
{
  /// <summary>
  /// Interaction logic for UploadNagDialog.xaml
  /// </summary>
  public partial class UploadNagDialog : System.Windows.Window
  {
    public UploadNagDialog()
    {
      InitializeComponent();

      string underlineText = ToLogic.GetTranslatedText("IDS_926");
      Underline underlineUrl = new Underline();
      underlineUrl.Inlines.Add(new Run(underlineText));
      underlineUrl.Foreground = Brushes.Blue;
      underlineUrl.Cursor = Cursors.Hand;
      underlineUrl.MouseLeftButtonUp+=new MouseButtonEventHandler(HandleClickUnderline);

      Title                      = ToLogic.GetTranslatedText("IDS_929");
      textBlock1.Text            = ToLogic.GetTranslatedText("IDS_943");
      textBlock2.Text            = ToLogic.GetTranslatedText("IDS_924");
      textBlock3.Text            = ToLogic.GetTranslatedText("IDS_925");
      textBlock4.Inlines.Clear();
      textBlock4.Inlines.Add(underlineUrl);
      textBlock5.Text            = ToLogic.GetTranslatedText("IDS_927");
      dontShowAgainCheckBox.Content      = ToLogic.GetTranslatedText("IDS_928");
      yesButton.Content          = ToLogic.GetTranslatedText("IDS_930");
      noButton.Content           = ToLogic.GetTranslatedText("IDS_931");

        // The trailing separator lets log names be appended directly.
        this.path = ToLogic.GetDataPath() + '\\';
        emptyLog = false;
        // The usage logs are renamed, not copied, so the link can open usage.txt. A failed move,
        // for example a missing file, is ignored.
        if (!ToLogic.IsLoggingStyleAnonUsage())
        {
            try
            {
                File.Move(path + "usage.log", path + "usage.txt");
            }
            catch { }
            try
            {
                File.Move(path + "servUsage.log", path + "servUsage.txt");
            }
            catch { }
        }
        else
        {
            // crash.log lines come first, then servCrash.log lines. For example, 3 and 2 lines
            // give 5 with the crash.log lines leading.
            string[] lines = null;
            if (File.Exists(path + "crash.log"))
            {
                lines = File.ReadAllLines(path + "crash.log");
            }
            if (File.Exists(path + "servCrash.log"))
            {
                string[] lines2 = File.ReadAllLines(path + "servCrash.log");
                if (lines == null)
                {
                    lines = lines2;
                }
                else
                {
                    string[] lines3 = new string[lines.Length + lines2.Length];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        lines3[i] = lines[i];
                    }
                    
                    for (int i = 0; i < lines2.Length; i++)
                    {
                        lines3[i + lines.Length] = lines2[i];
                    }
                    lines = lines3;
                }
            }
            // emptyLog is only set on this anonymous-usage path. When true, it hides the link and
            // suppresses the dialog in AskUserToUploadLogs.
            if (lines == null)
            {
                textBlock4.Visibility = Visibility.Hidden;
                emptyLog = true;
            }
            else
            {
                // A failed write is handled like having no crash logs.
                try
                {
                    File.WriteAllLines(path + "crash.txt", lines);
                }
                catch
                {
                    textBlock4.Visibility = Visibility.Hidden;
                    emptyLog = true;
                }
            }
        }
    }

    private void HandleLoaded(object sender, RoutedEventArgs e)
    {
      Utils.RemoveMinMaxButtons(this);
    }

    private void HandleClosed(Object sender, EventArgs e)
    {
      // This mirrors the constructor's branch: usage files go back to .log, and the combined
      // crash.txt is removed.
      if ( ! ToLogic.IsLoggingStyleAnonUsage())
      {
        try
        {
            File.Move(path + "usage.txt", path + "usage.log");
        }
        catch { }
        try
        {          
            File.Move(path + "servUsage.txt", path + "servUsage.log");
        }
        catch { }
      }
      else
      {
        try
        {
            File.Delete(path + "crash.txt");
        }
        catch { };
      }
    }

    private void HandleYesButtonClick(object sender, RoutedEventArgs e)
    {
      // IsChecked is a nullable bool. Only an explicit false keeps the query enabled, so a checked
      // or indeterminate box turns it off.
      ToLogic.WriteIniBool("General", "ShowLogUploadQuery", dontShowAgainCheckBox.IsChecked == false);
      ToLogic.WriteIniBool("General", "LastUploadQueryAnswer", true);
      // The answer is stored both in the ini file and in the registry as 1 or 0.
      ToLogic.SaveIntInReg("LastUploadQueryAnswer", 1);
      DialogResult = true;
    }

    private void HandleNoButtonClick(object sender, RoutedEventArgs e)
    {
      ToLogic.WriteIniBool("General", "ShowLogUploadQuery", dontShowAgainCheckBox.IsChecked == false);
      ToLogic.WriteIniBool("General", "LastUploadQueryAnswer", false);
      ToLogic.SaveIntInReg("LastUploadQueryAnswer", 0);
      DialogResult = false;
    }

    public static bool AskUserToUploadLogs()
    {
      // Any earlier dialog is closed first. The static field holds at most one instance during a
      // call.
      if (nagForm != null)
        nagForm.Close();
      nagForm = new UploadNagDialog();
      try
      {
        // The dialog shows only when a log exists and the ini setting allows it. For example,
        // emptyLog true skips it.
        bool showQuery      =  ! nagForm.emptyLog && ToLogic.ReadIniBool("General", "ShowLogUploadQuery",      true);
        bool lastAnswer     =    ToLogic.ReadIniBool("General", "LastUploadQueryAnswer",      false);
        bool queryAnswer = false;
        if (showQuery)
        {
          queryAnswer = Utils.X1ShowDialog(nagForm);
          // The time is stored as a current-culture short date string.
          ToLogic.SaveStringInReg("LastUploadQueryTime",     System.DateTime.Now.ToShortDateString());
        }
        else
        {
          // With no dialog shown, this call puts the prepared files back.
          nagForm.HandleClosed(nagForm, EventArgs.Empty);
        }

        // A shown dialog returns the user's choice. A skipped one returns the last stored answer,
        // so "don't show again" keeps repeating that answer.
        return queryAnswer || (!showQuery && lastAnswer);
      }
      finally
      {
        nagForm = null;
      }
    }

    private void HandleClickUnderline(object sender, MouseButtonEventArgs e)
    {
        string url = "file://" + path;
        if (!ToLogic.IsLoggingStyleAnonUsage())
        {
            ToLogic.BrowseInNewWindow(url + "usage.txt");
        }
        else
        {
            ToLogic.BrowseInNewWindow(url + "crash.txt");
        }
    }
    private static UploadNagDialog nagForm = null;
    private string path;
    private bool emptyLog;
  }
}
