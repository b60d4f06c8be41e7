/*
 * Animates the progress page. A DispatcherTimer cycles a fade slideshow over three images, the
 * caption is chosen from the planned launch action, and the busy spinner is reversed when the
 * install is cancelled. The timer interval is read from the "TimerInterval" page resource in whole
 * seconds. OnLoaded shows the first image and then enables the timer for the following ones.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for ProgressPage.xaml
	/// </summary>
	public partial class ProgressPage : RootPage
	{
		private System.Windows.Threading.DispatcherTimer timerImageChange;
		private Image[] ImageControls;
		/// <summary>
		/// -1 means no image has been shown yet, so the first call only fades in image 0.
		/// </summary>
		private int CurrentCtrlIndex = -1;

		public ProgressPage(InstallView view) : base(view)
		{
			InitializeComponent();

			ImageControls = new Image[]
			{
				this.imgProgress1,
				this.imgProgress2,
				this.imgProgress3
			};

			timerImageChange = new System.Windows.Threading.DispatcherTimer();
			// The resource is cast to int and used as seconds, so it must hold a boxed integer.
			timerImageChange.Interval = new TimeSpan(0, 0, (int)this.Resources["TimerInterval"]);
			timerImageChange.Tick += timerImageChange_Tick;
			this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		public String Caption
		{
			get
			{
				// Actions other than Install, Repair and Uninstall give an empty caption.
				switch (ViewModel.Model.PlannedAction)
				{
					case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install:
						//Installing
						return ProductNameInserter.Convert(CytaDex.Properties.Resources.StrInstalling);
					case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair:
						//Repairing
						return ProductNameInserter.Convert(CytaDex.Properties.Resources.StrRepairing);
					case Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall:
						//Uninstalling
						return ProductNameInserter.Convert(CytaDex.Properties.Resources.StrUninstalling);
				}
				return "";
			}
		}
		public void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts only when Canceled turns true: the forward spin stops and the "spinBack"
			// storyboard from ImgBusy's resources starts.
			if (e.PropertyName == "Canceled")
			{
				if (ViewModel.Canceled)
				{
					spinFwd.Stop();
					Storyboard fadeStoryboard = (Storyboard)ImgBusy.FindResource("spinBack");
					fadeStoryboard.Begin();
				}
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			PlaySlideShow();
			this.timerImageChange.IsEnabled = true;
		}

		private void timerImageChange_Tick(object sender, EventArgs e)
		{
			PlaySlideShow();
		}


		private void PlaySlideShow()
		{
			try
			{
				var currentIndex = CurrentCtrlIndex;

				CurrentCtrlIndex++;
				// The index wraps around the array, so with three images it runs 0, 1, 2, 0; going
				// from 2, (2 + 1) % 3 = 0, which fades out image 2 and fades in image 0.
				CurrentCtrlIndex = CurrentCtrlIndex % ImageControls.Length;

				if (currentIndex >= 0)
				{
					Image curImage = ImageControls[currentIndex];
					Storyboard fadeOutStoryboard = (this.Resources["FadeOut"] as Storyboard).Clone();
					fadeOutStoryboard.Begin(curImage);
				}

				Image newImage = ImageControls[CurrentCtrlIndex];


				Storyboard fadeInStoryboard = (this.Resources["FadeIn"] as Storyboard);
				fadeInStoryboard.Begin(newImage);
			}
			catch (Exception ex)
			{
				// Errors are traced instead of rethrown, so a bad storyboard resource does not
				// break the timer's Tick handling.
				System.Diagnostics.Trace.WriteLine(ex.ToString());
			}
		}
	}
}
