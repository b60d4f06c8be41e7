/*
 * Hosts the installer's pages in a frame and switches between them in response to view model
 * changes and to Next/Back requests from the pages. Each view model property change is mapped to
 * an action that is queued on the dispatcher: InstallState picks the next page, and Progress
 * drives the taskbar bar. Switching to a page of a different type runs a hide storyboard, then
 * installs the pending page, and that page's Loaded event plays the matching show storyboard.
 * m_newPage and m_direction carry state across those steps. Closing asks the view model to confirm
 * cancellation, and once the window is closed the dispatcher shuts down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using CytaDex.ViewModels;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.UX;
using CytaDex.Properties;

namespace CytaDex.Views
{
	/// <summary>
	/// Interaction logic for InstallView.xaml
	/// </summary>
	public partial class InstallView : Window
	{
		#region Fields

		/// <summary>
		/// The enum name is appended to "Hide" or "Show" to look up storyboard resources, for
		/// example "HideRightToLeft".
		/// </summary>
		private enum TransitionDirection
		{
			LeftToRight,
			RightToLeft
		}

		/// <summary>
		/// Page waiting to be shown once the hide animation finishes; NewPage sets it and
		/// ShowNextPage installs it.
		/// </summary>
		private Page m_newPage;
		private Page m_currentPage;
		/// <summary>
		/// Read both when hiding the old page and when the new page loads, so both storyboards use
		/// the same direction.
		/// </summary>
		private TransitionDirection m_direction;

		#endregion
		#region Properties

		public InstallViewModel ViewModel { get; private set; }
		/// <summary>
		/// Always executable; it advances through the same forward chain as NextPage.
		/// </summary>
		public ICommand NextCommand { get; private set; }

		#endregion
		#region Initialization

		public InstallView( InstallViewModel viewModel )
		{
			// Set the data context for the UI and in code.
			this.DataContext = viewModel;
			this.ViewModel = viewModel;

			// Watch for property changes in the view model to update the view.
			viewModel.PropertyChanged += viewModel_PropertyChanged;

			// When the UI closes, ensure the dispatcher shuts down to avoid a hanging setup.exe process.
			this.Closed += (sender, e) => this.Dispatcher.InvokeShutdown();

			InitializeComponent();

			// Will redirect to the next Page
			NextCommand = new RelayCommand(
				param => this.NextPage(),
				param => true );
		}

		#endregion
		#region ViewModel

		/// <summary>
		/// Work is queued with BeginInvoke rather than run inline, so page and taskbar changes
		/// happen on the window's dispatcher; exceptions while choosing the action are swallowed.
		/// </summary>
		private void viewModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			try
			{
				Action action = null;

				if( e.PropertyName == "InstallState" )
				{
					action = InstallStateChanged();
				}
				else if( e.PropertyName == "Progress" )
				{
					// Progress is on a 0 to 100 scale and the taskbar expects 0 to 1, so 45
					// becomes 0.45.
					action = () => this.taskBarItemInfo.ProgressValue = this.ViewModel.Progress / 100.0;
				}

				if( action != null )
				{
					// Queue the action.
					this.Dispatcher.BeginInvoke( action );
				}
			}
			catch ( Exception )
			{

			}
		}

		/// <summary>
		/// Returns null for any state or detection result without a case here, and then nothing is
		/// queued.
		/// </summary>
		private Action InstallStateChanged()
		{
			Action action = null;

			switch( this.ViewModel.InstallState )
			{
				case InstallViewModel.InstallationState.Waiting: //Install stage
					switch ( ViewModel.DetectState )
					{
						case InstallViewModel.DetectionState.Unknown: //Install package is starting
							action = () => this.NewPage( new SplashPage( this ), TransitionDirection.RightToLeft );
							break;

						case InstallViewModel.DetectionState.Absent: //First run, new installation? (package has not detected any previous version)
						case InstallViewModel.DetectionState.Newer: //Upgrade
							action = () => 
							{
								// Runs inside the dispatched action, so it blocks the UI thread
								// for 1.5 seconds and keeps the splash page on screen before
								// switching.
								System.Threading.Thread.Sleep(1500);
								this.NewPage( new WelcomePage( this ), TransitionDirection.RightToLeft );
							};
							break;

						case InstallViewModel.DetectionState.Present: //For modify/repair/uninstall
							action = () =>
							{
								System.Threading.Thread.Sleep(1500);
								this.NewPage( new MaintenancePage( this ), TransitionDirection.RightToLeft );
								
							};
							break;
					}
					break;

                case InstallViewModel.InstallationState.Applying:
                    action = () =>
                    {
                        this.taskBarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                        this.NewPage(new ProgressPage(this), TransitionDirection.RightToLeft);
                    };
                    break;
                case InstallViewModel.InstallationState.Applied: //installation has finished
                case InstallViewModel.InstallationState.RestartRequired:
				action = () =>
				{
					this.taskBarItemInfo.ProgressState = TaskbarItemProgressState.None;
					Page newPage;

					// Applied and RestartRequired both land here; any nonzero FinalResult shows
					// FailurePage, which then decides between the cancel text and the failure
					// text.
					if ( ViewModel.Model.FinalResult != 0 ) //S_OK, no error occur
					{
						newPage = new FailurePage( this );
					}
					else
					{
						newPage = new SuccessPage( this, ViewModel.Model.PlannedAction );
					}

					this.NewPage( newPage, TransitionDirection.RightToLeft );
				};
				break;

				case InstallViewModel.InstallationState.Failed:
					action = () =>
					{
						this.taskBarItemInfo.ProgressState = TaskbarItemProgressState.Error;
						// With the bar in the error state and set to full, the taskbar shows a
						// complete red bar.
						this.taskBarItemInfo.ProgressValue = 1.0;
						this.NewPage( new FailurePage( this ), TransitionDirection.RightToLeft );
					};
					break;
			}

			return action;
		}

		#endregion

		#region Methods

		private void NewPage( Page newPage, TransitionDirection direction )
		{
			// Animates only when a page is already shown and the new page has a different type;
			// otherwise it assigns directly, as for the first page or for a fresh WelcomePage
			// replacing a WelcomePage.
			if ( frmContent.Content != null && frmContent.Content.GetType() != newPage.GetType() )
			{
				m_direction = direction;
				m_newPage = newPage;

				// Start animation in another task
				Task.Factory.StartNew( () => this.ShowNewPage() );
			}
			else
			{
				this.frmContent.Content = newPage;
			}
				
		}

		/// <summary>
		/// Forward chain is Splash, Welcome, Eula, Options; from any other page this does nothing.
		/// </summary>
		public void NextPage()
		{
			Page newPage = null;

			if ( frmContent.Content is SplashPage )
			{
					newPage = new WelcomePage( this );
			}
			else if ( frmContent.Content is WelcomePage )
			{
				newPage = new EulaPage(this);
			}
			else if ( frmContent.Content is EulaPage )
			{
				newPage = new OptionsPage(this);
			}


			if ( newPage != null )
			{
				this.NewPage( newPage, TransitionDirection.RightToLeft );
			}
		}

		/// <summary>
		/// Backward chain is Options, Eula, Welcome; from any other page this does nothing.
		/// </summary>
		public void PrevPage()
		{
			Page prevPage = null;

			if ( frmContent.Content is OptionsPage)
			{
				prevPage = new EulaPage(this);
			}
			else if ( frmContent.Content is EulaPage )
			{
				prevPage = new WelcomePage(this);
			}
			else
			{
				prevPage = null;
			}

			if ( prevPage != null )
			{
				this.NewPage( prevPage, TransitionDirection.LeftToRight );
			}
		}

		private void ShowNewPage()
		{
			this.Dispatcher.Invoke( () =>
			{
				// Detaching Loaded keeps the old page from replaying the show animation. The
				// switch then continues in hidePage_Completed, and an empty frame shows the
				// pending page at once.
				if ( this.frmContent.Content != null )
				{
					Page currentPage = this.frmContent.Content as Page;
					if ( currentPage != null )
					{
						currentPage.Loaded -= newPage_Loaded;
						this.UnloadPage( currentPage );
					}
				}
				else
				{
					this.ShowNextPage();
				}

			} );
		}

		private void ShowNextPage()
		{
			m_newPage.Loaded += newPage_Loaded;
			this.frmContent.Content = m_newPage;
		}

		private void UnloadPage( Page page )
		{
			// The clone gets its own Completed handler, so handlers do not pile up on the shared
			// resource across transitions.
			Storyboard storyHide = ( this.Resources[ "Hide" + m_direction.ToString() ] as Storyboard ).Clone();
			storyHide.Completed += hidePage_Completed;
			storyHide.Begin( this.frmContent );
		}

		#endregion
		#region Events

		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			try
			{
				this.frmContent.Content = new SplashPage( this );
			}
			catch ( Exception )
			{
				throw;
			}
		}

		private void OnClose( object sender, CancelEventArgs e )
		{
			// If the view model does not confirm, the close is cancelled and the installer keeps
			// running.
			if ( !this.ViewModel.ConfirmCancel() )
				e.Cancel = true;
		}

		private void newPage_Loaded( object sender, RoutedEventArgs e )
		{
			Storyboard animation = this.Resources[ "Show" + m_direction.ToString() ] as Storyboard;
			animation.Begin( this.frmContent );
			m_currentPage = sender as Page;
		}

		/// <summary>
		/// This is the last step of an animated switch: the frame is emptied, then the pending page
		/// is installed, and its Loaded event starts the show storyboard.
		/// </summary>
		private void hidePage_Completed( object sender, EventArgs e )
		{
			this.frmContent.Content = null;
			this.ShowNextPage();
		}

		#endregion
	}
}
