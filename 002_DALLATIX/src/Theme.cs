/*
 * Works out Office 2003-style toolbar, dock and Outlook panel colours for the current Windows
 * look. It holds them in static fields exposed by read-only properties. InitializeColors has to
 * run before the properties are read, otherwise they return default values. Without an active
 * visual style, the colours are blended from the system ButtonFace, Window and ButtonShadow
 * colours. Otherwise the theme's colour scheme name picks one of three fixed palettes.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DALLATIX
{
	class Theme
	{
		#region Properties

		public static Office11Schemes CurrentScheme
		{
			get { return currentScheme; }
		}
		public static System.Windows.Media.Color Office11ToolbarsColor1
		{
			get { return office11ToolbarsColor1; }
		}
		public static System.Windows.Media.Color Office11ToolbarsColor2
		{
			get { return office11ToolbarsColor2; }
		}
		public static System.Windows.Media.Color Office11DockColor1
		{
			get { return office11DockColor1; }
		}
		public static System.Windows.Media.Color Office11DockColor2
		{
			get { return office11DockColor2; }
		}
		public static System.Windows.Media.Color Office11OutlookControlColor
		{
			get { return office11OutlookControlColor; }
		}
		public static System.Windows.Media.Color Office11OutlookBorderColor
		{
			get { return office11OutlookBorderColor; }
		}

		#endregion

		#region Color Initialize
		private static Office11Schemes currentScheme;
		private static System.Windows.Media.Color office11DockColor1;
		private static System.Windows.Media.Color office11DockColor2;
		private static System.Windows.Media.Color office11OutlookControlColor;
		private static System.Windows.Media.Color office11OutlookBorderColor;
		private static System.Windows.Media.Color office11ToolbarsColor1;
		private static System.Windows.Media.Color office11ToolbarsColor2;

		public static void InitializeColors()
		{
			// set colors when no visual style is active
			if (!Win32.IsThemeActive())
			{
				currentScheme = Office11Schemes.None;
				// Percent is the ButtonFace weight, so 0.22 is mostly Window and 0.96 almost pure
				// ButtonFace.
				office11ToolbarsColor1 = GetMiddleColor(System.Drawing.SystemColors.ButtonFace, System.Drawing.SystemColors.Window, 0.22);
				office11ToolbarsColor2 = GetMiddleColor(System.Drawing.SystemColors.ButtonFace, System.Drawing.SystemColors.Window, 0.96);
				// Copies ButtonFace from System.Drawing into a WPF colour, forcing full opacity.
				office11DockColor1 = System.Windows.Media.Color.FromArgb(255, System.Drawing.SystemColors.ButtonFace.R, System.Drawing.SystemColors.ButtonFace.G, System.Drawing.SystemColors.ButtonFace.B); ;
				office11DockColor2 = GetMiddleColor(System.Drawing.SystemColors.ButtonFace, System.Drawing.SystemColors.Window, 0.2);
				// The Outlook control shares the first dock colour when no visual style is active.
				office11OutlookControlColor = office11DockColor1;
				office11OutlookBorderColor = System.Windows.Media.Color.FromArgb(255, System.Drawing.SystemColors.ButtonShadow.R, System.Drawing.SystemColors.ButtonShadow.G, System.Drawing.SystemColors.ButtonShadow.B);
				return;
			}

			// set colors for Office 2003 schemes
			currentScheme = GetOffice11Scheme();

			// GetOffice11Scheme never returns None, so only the NormalColor, Homestead and
			// Metallic cases are reached from here.
			switch (currentScheme)
			{
				case Office11Schemes.NormalColor:
					office11ToolbarsColor1 = System.Windows.Media.Color.FromArgb(255, 221, 236, 254);
					office11ToolbarsColor2 = System.Windows.Media.Color.FromArgb(255, 129, 169, 226);
					office11DockColor1 = System.Windows.Media.Color.FromArgb(255, 158, 190, 245);
					office11DockColor2 = System.Windows.Media.Color.FromArgb(255, 195, 218, 249);
					office11OutlookControlColor = System.Windows.Media.Color.FromArgb(255, 196, 218, 250);
					office11OutlookBorderColor = System.Windows.Media.Color.FromArgb(255, 0, 45, 150);
					break;

				case Office11Schemes.Homestead:
					office11ToolbarsColor1 = System.Windows.Media.Color.FromArgb(255, 244, 247, 222);
					office11ToolbarsColor2 = System.Windows.Media.Color.FromArgb(255, 183, 198, 145);
					office11DockColor1 = System.Windows.Media.Color.FromArgb(255, 217, 217, 167);
					office11DockColor2 = System.Windows.Media.Color.FromArgb(255, 242, 240, 228);
					office11OutlookControlColor = System.Windows.Media.Color.FromArgb(255, 242, 241, 228);
					office11OutlookBorderColor = System.Windows.Media.Color.FromArgb(255, 96, 128, 88);
					break;

				case Office11Schemes.Metallic:
					office11ToolbarsColor1 = System.Windows.Media.Color.FromArgb(255, 243, 244, 250);
					office11ToolbarsColor2 = System.Windows.Media.Color.FromArgb(255, 153, 151, 181);
					office11DockColor1 = System.Windows.Media.Color.FromArgb(255, 215, 215, 229);
					office11DockColor2 = System.Windows.Media.Color.FromArgb(255, 243, 243, 247);
					office11OutlookControlColor = System.Windows.Media.Color.FromArgb(255, 243, 243, 247);
					office11OutlookBorderColor = System.Windows.Media.Color.FromArgb(255, 124, 124, 148);
					break;
			}
		}

		private static byte CalcValue(byte a, byte b, double percent)
		{
			// Each weighted part is truncated before adding and the sum is capped at 255; e.g.
			// a=200, b=255, percent 0.22 gives 44 + 198 = 242.
			int result = (int)((double)a * percent) + (int)((double)b * (1.0 - percent));
			if (result > 255)
				result = 255;
			return (byte)result;
		}
		private static System.Windows.Media.Color GetMiddleColor(System.Drawing.Color c1, System.Drawing.Color c2, double percent)
		{
			// Alpha is fixed at 255, so blended colours are always opaque.
			return new System.Windows.Media.Color {
				A = 255,
				R = CalcValue(c1.R, c2.R, percent),
				G = CalcValue(c1.G, c2.G, percent),
				B = CalcValue(c1.B, c2.B, percent)
			};
		}
		private static Office11Schemes GetOffice11Scheme()
		{
			System.Text.StringBuilder lpThemeFileName = new System.Text.StringBuilder(1024);
			System.Text.StringBuilder lpColorBuff = new System.Text.StringBuilder(1024);
			System.Text.StringBuilder lpSizeBuff = new System.Text.StringBuilder(1024);

			// Only the colour scheme name in lpColorBuff is used; the theme file name, size name
			// and return value are ignored.
			Win32.GetCurrentThemeName(lpThemeFileName, 1024, lpColorBuff, 1024, lpSizeBuff, 1024);
			// Lower-casing makes the scheme name match regardless of case.
			switch (lpColorBuff.ToString().ToLower())
			{
				case "normalcolor": return Office11Schemes.NormalColor;
				case "homestead": return Office11Schemes.Homestead;
				case "metallic": return Office11Schemes.Metallic;
			}
			// Any other scheme name falls back to the Metallic palette.
			return Office11Schemes.Metallic;
		}
		#endregion
	}
}
