/*
 * Shrinks the loading window from its designed size in proportion to the primary screen, then
 * centres it. The constructor stores the size that InitializeComponent set before FitWindowSize
 * rescales it, so those raw values have to be read first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media.Effects;
using Microsoft.Expression.Media;
using Microsoft.Expression.Shapes;

namespace CPU_DRAM_OC
{
	/// <summary>
	/// Interaction logic for LoadingWindow.xaml
	/// </summary>
	/// 
	public partial class LoadingWindow : System.Windows.Window
	{
		#region - Keep window scale with screen solution -
		double _dbRawWidth;
		double _dbRawHeight;

		public LoadingWindow()
		{			
			this.InitializeComponent();
			
			//* Original windows size */
			_dbRawWidth = this.Width;
			_dbRawHeight = this.Height;
			
			FitWindowSize();
		}
		
		private void FitWindowSize()
		{

			double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
			double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
			
			int targetWidth = 3223;
			int targetHeight = 2006;
			
			// Each ratio compares a fixed reference size with the screen. On a 1920-wide screen,
			// 3223 / 1920 * 1.2 ≈ 2.01, so the width is roughly halved.
			double dbWidthRatio = targetWidth / screenWidth * 1.2;
			double dbHeightRatio = targetHeight / screenHeight * 1.1;

			this.Width = _dbRawWidth / dbWidthRatio;
			this.Height = _dbRawHeight / dbHeightRatio;
			this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			this.InvalidateVisual();
		}

		#endregion		
		private void Window_ContentRendered(object sender, System.EventArgs e)
		{

		}
	}
}
