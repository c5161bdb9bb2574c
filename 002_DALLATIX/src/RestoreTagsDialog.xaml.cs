using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Security.Cryptography;

namespace DALLATIX
{
	public partial class RestoreTagsDialog: Window
	{
		/// <summary>
		/// How much work each Idle call does, so the UI stays responsive: lines read, items hashed
		/// or items tagged per call.
		/// </summary>
		const int ITEMS_PER_UPDATE = 50;

		RestoreTagsState state;
		StreamReader backupFile;
		Dictionary<string, string> backupDict;
		Dictionary<int, string> taggedItemsDict;
		IntPtr itemIterHandle;
		MD5 hash;
		IEnumerator<int> dictEnum;
		bool confirmingCancel;

		// there can be only one instance (DLL singleton requirement)
		static RestoreTagsDialog dlg;

		public RestoreTagsDialog()
		{
			InitializeComponent();
			Title = ToLogic.GetTranslatedText("RestoreTagsDialog.Title");
			label.Content = "";
			cancelButton.Content = ToLogic.GetTranslatedText("RestoreTagsDialog.CancelButton");
			confirmingCancel = false;
		}

		void HandleLoaded(object sender, RoutedEventArgs e)
		{
			Utils.RemoveMinMaxButtons(this);
			state = RestoreTagsState.Initializing;
			// dlg is only set once the dialog has loaded, so Idle starts driving Update only after
			// that.
			dlg = this;
		}

		void HandleCancelButtonClick(object sender, RoutedEventArgs e)
		{
			if (state == RestoreTagsState.TaggingItems)
			{
				// if we're in the middle of tagging, warn that big change are about to happen
				confirmingCancel = true;
				if (Utils.X1MessageDlg(ToLogic.GetTranslatedText("RestoreTagsDialog.CancelWarning"), ToLogic.GetTranslatedText("RestoreTagsDialog.CancelTitle"), Utils.MB_YESNO) == Utils.IDYES)
				{
					Close();
				}
				confirmingCancel = false;
			}
			else
			{
				Close();
			}
		}

		void HandleClosed(object sender, EventArgs e)
		{
			// Re-enables the scanner thread on every close path, including a cancel before it was
			// ever disabled.
			ToLogic.SetScannerThreadEnabled(true);
			if (state == RestoreTagsState.LoadingBackupFile)
			{
				if (backupFile != null)
				{
					backupFile.Close();
					backupFile = null;
				}
			}
			else if (state == RestoreTagsState.FindingItems)
			{
				if (!itemIterHandle.Equals(IntPtr.Zero))
				{
					// make sure the db item iter is completed or canceled, if we get here in the middle
					while (ToLogic.GetNextDBItem(itemIterHandle) != -1) ;
				}
			}

			dlg = null;
		}

		#region Progress

		double Progress
		{
			get { return progressBar.Value; }
			set { progressBar.Value = value; }
		}

		double ProgressMax
		{
			set { progressBar.Maximum = value; }
		}

		#endregion // Progress
		
		/// <summary>
		/// State machine advanced one batch per idle call: load the backup file, hash the database
		/// items, then apply the tags.
		/// </summary>
		void Update()
		{
			if (confirmingCancel)
			{
				return;
			}
			switch (state)
			{
			case RestoreTagsState.Initializing:
				label.Content = ToLogic.GetTranslatedText("RestoreTagsDialog.Loading");

				// open tag dump file
				backupFile = new StreamReader(Tags.BackupFile);

				// init start of scan for item hashes
				backupDict = new Dictionary<string, string>();
				Progress = 0;
				ProgressMax = new FileInfo(Tags.BackupFile).Length;

				state = RestoreTagsState.LoadingBackupFile;
				break;

			case RestoreTagsState.LoadingBackupFile:
				for (int i = 0; i < ITEMS_PER_UPDATE; i++)
				{
					if (!backupFile.EndOfStream)
					{
						string str = backupFile.ReadLine();
						// The + 2 counts the line terminator that ReadLine strips, so progress
						// tracks file bytes against the file length. With "\n" line endings it
						// runs slightly ahead.
						Progress += str.Length + 2;
						// Splitting with null splits on whitespace into at most two parts: the
						// hash, then the rest of the line as tags. A line with no whitespace has
						// no item[1].
						string[] item = str.Split(null, 2);
						// if file has dupes, last tag wins
						if (item.Length > 1)
						{
							backupDict[item[0]] = item[1];
						}
					}
					else
					{
						// close file
						backupFile.Close();
						backupFile = null;

						// inform logic that we're iterating db (goes with setting Erase query flag)
						ToLogic.SetScannerThreadEnabled(false);

						label.Content = ToLogic.GetTranslatedText("RestoreTagsDialog.Searching");

						// begin iteration through items
						int count;
						itemIterHandle = ToLogic.BeginDBItemIteration(100, out count);

						// init start of scan for item tags
						Progress = 0;
						ProgressMax = count;

						// init hashing algorithm
						hash = System.Security.Cryptography.MD5.Create();

						// init output dictionary
						taggedItemsDict = new Dictionary<int, string>();

						// update state machine
						state = RestoreTagsState.FindingItems;
						break;
					}
				}
				break;
			case RestoreTagsState.FindingItems:
				for (int i = 0; i < ITEMS_PER_UPDATE; i++)
				{
					int item = ToLogic.GetNextDBItem(itemIterHandle);
					if (item != -1)
					{
						// calc hash
						string hashableFields = ToLogic.GetHashableFieldStrings(item);
						// This hash must match the key format of the backup file: the MD5 of the
						// UTF-16 bytes of the hashable fields, as a hex string.
						string hash_str = Utils.ByteArrayToHexString(hash.ComputeHash(System.Text.Encoding.Unicode.GetBytes(hashableFields)));

						// store match if found (dupes will overwrite - an item tagged twice will wind up with the last instance
						//					     in the tag db as the tag for the item)
						string tags;
						if (backupDict.TryGetValue(hash_str, out tags))
						{
							taggedItemsDict[item] = tags;
						}
						Progress += 1;
					}
					else
					{
						// iteration is complete
						itemIterHandle = IntPtr.Zero;

						// init start of scan for tagging updates
						Progress = 0;
						ProgressMax = taggedItemsDict.Count;

						label.Content = ToLogic.GetTranslatedText("RestoreTagsDialog.Tagging");

						// set up first dict iteration state
						dictEnum = taggedItemsDict.Keys.GetEnumerator();
						// Reset before the first MoveNext has no effect, because a new enumerator
						// already starts before the first key.
						dictEnum.Reset();

						// ensure there's no leftover sorting state that will move our updated items around
						ToLogic.EraseIndex(101);

						// update state machine
						state = RestoreTagsState.TaggingItems;
						break;
					}
				}
				break;
			case RestoreTagsState.TaggingItems:
				for (int i = 0; i < ITEMS_PER_UPDATE; i++)
				{
					if (dictEnum.MoveNext())
					{
						// set new tags
						int item = dictEnum.Current;
						ToLogic.SetFieldString(IntPtr.Zero, item, Tags.FIELD_ALL_TAG, taggedItemsDict[item]);
						Progress += 1;
					}
					else
					{
						// refresh query
						ListPane.listPane.DoResize(App.MainForm.ResultsPane.ListPane.ClientHeight, true);

						// close dialog
						Close();
						break;
					}
				}
				break;
			}
		}

		#region External

		/// <summary>
		/// Called from the idle loop. Returns true while a restore is in progress.
		/// </summary>
		public static bool Idle()
		{
			if (dlg != null)
			{
				dlg.Update();
				return true;
			}
			return false;
		}

		#endregion // External
	}

	enum RestoreTagsState
	{
		Initializing,
		LoadingBackupFile,
		FindingItems,
		TaggingItems
	}
}
