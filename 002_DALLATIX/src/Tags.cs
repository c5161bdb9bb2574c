/*
 * Static helpers for tags: checking a tag's length and characters, spotting two reserved names,
 * locating the backup log, caching whether tagging is enabled, and storing one yes/no registry
 * setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.IO;

namespace DALLATIX
{
	class Tags
	{
		public const int MAX_TAG_LENGTH = 24;
		public const int DB_ID_ALLTAG = 101;
		public const int FIELD_ALL_TAG = 128;

		public static bool IsValid(string tag)
		{
			// A valid tag has 1 to 24 characters, each an ASCII letter or digit after
			// lower-casing; e.g. "Tag7" passes, "my-tag" fails.
			if (tag.Length < 1 || tag.Length > MAX_TAG_LENGTH)
				return false;

			tag = tag.ToLower();
			foreach (char c in tag)
			{
				if (!IsValidTagChar(c))
					return false;
			}
			return true;
		}
		private static bool IsValidTagChar(char c)
		{
			if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
				return true;
			return false;
		}
		public static bool IsReserved(string tag)
		{
			// Case-insensitive comparison.
			return string.Compare(tag, "duplicate", true) == 0 || string.Compare(tag, "nocontent", true) == 0;
		}

		public static bool RestoreCanExecute
		{
			get
			{
				return File.Exists(BackupFile);
			}
		}
		public static string BackupFile
		{
			get
			{
				return ToLogic.GetDataPath() + "\\tags.log";
			}
		}

		private static bool enabled;
		private static bool enabledChecked = false;

		public static bool Enabled
		{
			get
			{
				if (!enabledChecked)
				{
					// Read once and cached for the rest of the process.
					enabled = ToLogic.GetFeatureState("fTagging") == "fsEnabled";
					enabledChecked = true;
				}
				return enabled;
			}
		}

		private const string REG_ENTRY = "SelectNextResultAfterTagging";
		
		public static bool SelectNextResultAfterTagging
		{
			get
			{
				return ToLogic.GetStringFromReg(REG_ENTRY, "No") == "Yes";
			}
			set
			{
				// Saving false is skipped while no entry exists, since a missing entry already
				// reads as "No".
				if(!value && ToLogic.GetStringFromReg(REG_ENTRY, "") == "")
					return;
				ToLogic.SaveStringInReg(REG_ENTRY, value ? "Yes" : "No");
			}
		}
	}
}
