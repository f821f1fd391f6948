/*
 * Drives a three-page administrative setup wizard. The pages are a welcome page, a page for
 * choosing a target folder and which MSI packages and content libraries to copy, and an install
 * page that runs the admin installation or an Intune packaging step. On load, a background worker
 * reads the packages, then one AdminSelection row is built per package. Showing the install page
 * rebuilds the per-package progress rows and the MSIGroup to run, and Next starts the run. Setup
 * and package events are marshalled onto the dispatcher to move per-package and overall progress
 * bars. The completion event writes optional batch files and turns Cancel into Finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SetupBootstrapper.Includes;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.MessageBox;

namespace SetupBootstrapper
{
	/// <summary>
	/// Interaktionslogik für AdminWindow.xaml
	/// </summary>
	public partial class AdminWindow : Window
	{
		/// <summary>
		/// Engine created in admin mode; its NextPackage, ReportError, status and completion events
		/// drive the install page.
		/// </summary>
		private Setup setup;

		/// <summary>
		/// Resources for the setup's language suffix; every visible string and localized error text
		/// is read through it.
		/// </summary>
		private ResourceManager rm;
		/// <summary>
		/// Index into panels (0 welcome, 1 customize, 2 install), kept in that range by Back and
		/// Next.
		/// </summary>
		private int panelIndex;
		private List<Grid> panels;
		private string networkLocation;
		/// <summary>
		/// Types of AdminSelection rows that are currently shown, toggled by the msi and content
		/// check boxes; both start visible.
		/// </summary>
		private List<string> viewTypes = new List<string>() { "msi", "content" };
		/// <summary>
		/// Stays null until the background package load finishes, so the methods that list rows
		/// check for null.
		/// </summary>
		private List<AdminSelection> selections = null;

		/// <summary>
		/// Rebuilt from the checked rows each time the install page appears in non-Intune mode.
		/// </summary>
		private MSIGroup packagesToExecute;
		/// <summary>
		/// Number of packages started so far. Multiplied by progressIncStep, it gives the end of
		/// the running package's slice of pb_Complete.
		/// </summary>
		private int progressCount;
		/// <summary>
		/// Share of pb_Complete per package. For example, a maximum of 100 with four packages gives
		/// 25.
		/// </summary>
		private double progressIncStep = 100;
		/// <summary>
		/// Status text of the running package's row, found by matching Uid; message and error
		/// handlers write here.
		/// </summary>
		private TextBlock lb_currentStatus;
		/// <summary>
		/// Progress bar of the running package's row, found like lb_currentStatus.
		/// </summary>
		private ProgressBar pb_currentProgress;
		/// <summary>
		/// Small progress increments collected until they reach minProgress.
		/// </summary>
		private double progressInc;
		/// <summary>
		/// Divisor that turns per-package progress ticks into pb_Complete units; never below 1.
		/// </summary>
		private double completeProgressFactor;
		/// <summary>
		/// Threshold for applying collected increments: 1/100 of the package maximum after a reset,
		/// 1/200 after the maximum is extended.
		/// </summary>
		private double minProgress;

		/// <summary>
		/// Both batch files get networkLocation as target path when the run completes and are
		/// written only in non-Intune runs.
		/// </summary>
		private BatchFile installBatchFile;
		private BatchFile advertiseBatchFile;
		/// <summary>
		/// Whether the Intune packaging tool runs; preset by whether the tool lookup finds a path,
		/// and changeable in the Intune options dialog.
		/// </summary>
		private bool intune_win;
		/// <summary>
		/// Whether an Intune configuration is written; set after loading only when a main MSI
		/// package exists.
		/// </summary>
		private bool intune_json;

		/// <summary>
		/// Builds the admin-mode Setup for baseDir, loads the matching resource set and subscribes
		/// to the engine's package and error events.
		/// </summary>
		public AdminWindow(string baseDir, ConfigLoader config)
		{
			InitializeComponent();

			setup = new Setup(baseDir, config, true);
			
			// The base name carries LangSuffix, so each language is read from its own resource
			// set.
			rm = new System.Resources.ResourceManager("SetupBootstrapper.Resources.Resources" + setup.LangSuffix, Assembly.GetExecutingAssembly());
			LocalizedMessages.Initialize(rm);

			// language depending content. Should be inited only once to prevent language changes during setup.
			lb_AdminWait.Content = rm.GetString("Progress_Descr");

			setup.NextPackage += setup_NextPackage;
			setup.ReportError += setup_ReportError;
			panelIndex = 0;
			networkLocation = "";
			// A non-empty path from the tool lookup turns the packaging option on by default.
			intune_win = !String.IsNullOrEmpty(IntuneBuilder.GetIntuneWinAppUtil(""));
		}

		/// <summary>
		/// Shows only the wait label and progress bar until packages are loaded, opens on the
		/// welcome page and then starts the background load.
		/// </summary>
		private void Admin_Loaded(object sender, RoutedEventArgs e)
		{
			switchBrand();

			lb_AdminWait.Visibility = System.Windows.Visibility.Visible;
			lb_AdminWelcome_Title.Visibility = System.Windows.Visibility.Hidden;
			tb_AdminWelcome.Visibility = System.Windows.Visibility.Hidden;
			btn_AdminBack.Visibility = System.Windows.Visibility.Hidden;
			btn_AdminCancel.Visibility = System.Windows.Visibility.Hidden;
			btn_AdminNext.Visibility = System.Windows.Visibility.Hidden;
			btn_intuneOptions.IsEnabled = false;
			
			initTooltip();

			// This title replaces the one switchBrand set a few lines earlier.
			if (setup.Config.SetupTitle != null)
			{
				Title = setup.Config.SetupTitle + " " + rm.GetString("AdminSetupstring");
			}
			else
			{
				Title = setup.Config.Company + " " + rm.GetString("AdminSetupstring");
			}


			panels = getPanels();
			updatePanels();

			// For the "_jpn" suffix the Next button is made 12 units wider.
			if (setup.LangSuffix == "_jpn")
			{
				btn_AdminNext.Width = btn_AdminNext.Width + 12;
			}
			btn_AdminBack.IsEnabled = false;

			// The batch files must exist before the options dialog can be opened, since that
			// dialog receives both of them.
			installBatchFile = new BatchFile(setup.Config.SetupTitle, BatchFileType.Install);
			advertiseBatchFile = new BatchFile(setup.Config.SetupTitle, BatchFileType.Advertise);

			AdminShown(); 
		}

		/// <summary>
		/// Loads packages off the UI thread while pb_AdminInitialize shows progress, then reveals
		/// the wizard and builds the selection rows.
		/// </summary>
		private void AdminShown()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.WorkerReportsProgress = true;
			worker.DoWork += delegate (object o, DoWorkEventArgs args)
			{
				// The worker is passed in as sender, which gives the loader a way to report
				// progress that ProgressChanged copies into the initialization bar.
				setup.GetMsiPackages(o);

			};
			worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
			{
				pb_AdminInitialize.Value = args.ProgressPercentage;
			};
			worker.RunWorkerAsync();
			// The completion handler runs on the UI thread because the worker was started from it,
			// so controls can be touched directly.
			worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
			{
				panels = getPanels();
				// The platform is set to "all" before createAdminSelections asks for the "all"
				// package list.
				setup.SetPlatform("all");
				updatePanels();
		

				getTextStrings();

				btn_AdminBack.Visibility = System.Windows.Visibility.Visible;
				btn_AdminNext.Visibility = System.Windows.Visibility.Visible;
				btn_AdminCancel.Visibility = System.Windows.Visibility.Visible;
				lb_AdminWelcome_Title.Visibility = System.Windows.Visibility.Visible;
				tb_AdminWelcome.Visibility = System.Windows.Visibility.Visible;

				lb_AdminWait.Visibility = System.Windows.Visibility.Hidden;
				pb_AdminInitialize.Visibility = System.Windows.Visibility.Hidden;

				//only create intune config if some msi package exists.
				intune_json = setup.MainMsiPackage != null;
				createAdminSelections();
				btn_AdminNext.Focus();
			};
		}

		/// <summary>
		/// Swaps the visible logo according to Config.Company and sets a provisional window title
		/// from SetupTitle or, without one, the company name.
		/// </summary>
		private void switchBrand()
		{
			if (setup.Config.Company != "Cytador")
			{
				if (setup.Config.Company == "Ralleria")
				{
					CytadorLogo.Visibility = System.Windows.Visibility.Hidden;
					RalleriaLogo.Visibility = System.Windows.Visibility.Visible;
				}
			}

			if (setup.Config.SetupTitle != null)
			{
				Title = setup.Config.SetupTitle + " " + rm.GetString("SetupString");
			}
			else
			{
				Title = setup.Config.Company + " " + rm.GetString("SetupString");
			}
			
		}

		private void initTooltip()
		{
			btn_resetFolder.ToolTip = rm.GetString("cm_resetPaths_tooltip");
			btn_batchOptions.ToolTip = rm.GetString("btn_batchOptions_tooltip");
		}

	
		/// <summary>
		/// The order of this list defines panelIndex: welcome, customize, then install.
		/// </summary>
		private List<Grid> getPanels()
		{
			List<Grid> panels = new List<Grid>();
			panels.Add(pn_AdminWelcome);
			panels.Add(pn_AdminCustomize);
			panels.Add(pn_AdminInstall);
			return panels;
		}

		/// <summary>
		/// Hides every page and shows the one at panelIndex; the resulting visibility changes fire
		/// the IsVisibleChanged handlers that set the buttons.
		/// </summary>
		private void updatePanels()
		{
			foreach (Grid p in panels)
			{
				p.Visibility = System.Windows.Visibility.Hidden;
			}
			panels[panelIndex].Visibility = System.Windows.Visibility.Visible;
		}

		private void getTextStrings()
		{
			btn_AdminCancel.Content = rm.GetString("btn_Cancel");
			btn_AdminNext.Content = rm.GetString("btn_Next");
			btn_AdminBack.Content = rm.GetString("btn_Back");

			lb_AdminWelcome_Title.Content = string.Format(rm.GetString("pn_AdminWelcome_Title"), setup.Title);
			lb_AdminCustomize_Title.Content = rm.GetString("pn_Customize_Title");
			lb_AdminInstall_Title.Content = rm.GetString("pn_Install_Title");

			tb_AdminWelcome.Text = string.Format(rm.GetString("lb_AdminWelcome"), setup.Title);

			lb_AdminCustomize_Title.Content = rm.GetString("pn_Customize_Title");
			tb_adminCustomizeDesc.Text = rm.GetString("lb_adminCustomizeDesc");
			lb_NetworkLocation.Content = rm.GetString("lb_NetworkLocation");
			lb_admin_view.Content = rm.GetString("lb_admin_view");
			cb_content.Content = rm.GetString("cb_content");
			cb_msi.Content = rm.GetString("cb_msi");
			resetPaths.Header = rm.GetString("cm_resetPaths");
			batchfileSettingsToolStripMenuItem.Header = rm.GetString("batchfileSettings");

			cb_batchFiles.Content = rm.GetString("cb_batchFiles");
			btn_resetFolder.Content = rm.GetString("btn_resetFolder");
			btn_batchOptions.Content = rm.GetString("btn_batchOptions");
			cb_intune.Content = rm.GetString("cb_intune");
			btn_intuneOptions.Content = rm.GetString("btn_batchOptions");

		}

		/// <summary>
		/// Adds MSI rows first and library rows after them, in the engine's order, then applies the
		/// current view filter.
		/// </summary>
		private void createAdminSelections()
		{
			selections = new List<AdminSelection>();
			foreach (MSIPackage msi in setup.GetPackagesToInstallForPlatform("all"))
			{
				selections.Add(new AdminSelection(msi, rm, "msi"));
			}
			foreach (LibraryManager man in setup.LibraryManagers)
			{
				selections.Add(new AdminSelection(man, rm, "content"));
			}

			foreach (AdminSelection s in selections)
			{
				pn_AdminSelections.Children.Add(s);
			}

			updateSelectionList();
		}

		/// <summary>
		/// Shows each row whose Type is in viewTypes and hides the rest; does nothing before the
		/// rows exist.
		/// </summary>
		private void updateSelectionList()
		{
			if (selections != null)
			{
				foreach (AdminSelection s in selections)
				{
					if (viewTypes.Contains(s.Type))
					{
						s.Show();
					}
					else
					{
						s.Hide();
					}
				}
			}
		}

		private void btn_AdminBack_Click(object sender, RoutedEventArgs e)
		{
			panelIndex--;
			// Clamps at the welcome page, so Back there leaves panelIndex at 0.
			if (panelIndex <= 0)
			{
				panelIndex = 0;
			}
			updatePanels();
		}

		/// <summary>
		/// On the install page, Next runs the Intune preparation when cb_intune is checked, or else
		/// the admin installation. On earlier pages it advances, clamped at the last page.
		/// </summary>
		private void btn_AdminNext_Click(object sender, RoutedEventArgs e)
		{
			if (pn_AdminInstall.IsVisible)
			{
				if(cb_intune.IsChecked == true)
				{
					start_intune_prepare();
					return;
				}	
				
			}
			if(pn_AdminInstall.IsVisible)
			{
				startInstallSequence();
			}
			else
			{
				panelIndex++;
				if (panelIndex > panels.Count - 1)
				{
					panelIndex = panels.Count - 1;
				}
				updatePanels();
			}
		}

		/// <summary>
		/// Cancel doubles as Finish, and its label tells the two states apart. Finish disposes the
		/// install log, opens a file and exits.
		/// </summary>
		private void btn_AdminCancel_Click(object sender, RoutedEventArgs e)
		{
			
			if (btn_AdminCancel.Content.ToString() == rm.GetString("btn_Finish"))
			{
				setup.InstallLog.Dispose();
				setup.OpenFile();
				Application.Current.Shutdown();
			}
			else
			{
				MessageBoxResult cancel_result = MessageBox.Show(
				rm.GetString("Cancel_Text"),
				"",
				MessageBoxButton.YesNo,
				MessageBoxImage.Question,
				MessageBoxResult.No);

				if (cancel_result == MessageBoxResult.Yes)
				{
					// pb_Complete is visible only while a run is in progress. A confirmed cancel
					// then stops the engine and keeps the window open, while before a run it exits
					// the application.
					if (pb_Complete.IsVisible)
					{
						setup.Cancel();
		
						MessageBox.Show(string.Format(rm.GetString("msg_Canceled_Text"), setup.Title),
							rm.GetString("msg_Canceled_Title"),
							MessageBoxButton.OK,
							MessageBoxImage.Warning);
					}
					else
					{
						Application.Current.Shutdown();
					}
				}
			}
		}

		/// <summary>
		/// Back is disabled only on the welcome page. The null checks cover the handler running
		/// before the buttons are connected.
		/// </summary>
		private void pn_AdminWelcome_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (pn_AdminWelcome.IsVisible)
			{
				if (btn_AdminBack != null)
				{
					btn_AdminBack.IsEnabled = false;
					btn_AdminNext.IsEnabled = true;
				}
			}
			else
			{
				if (btn_AdminBack != null)
				{
					btn_AdminBack.IsEnabled = true;
				}
			}
		}
		/// <summary>
		/// Next stays disabled on the customize page until a folder is entered; setTargetPaths
		/// enables it once a valid path is applied.
		/// </summary>
		private void pn_AdminCustomize_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (pn_AdminCustomize.IsVisible)
			{
				if (btn_AdminNext != null)
				{
					if (String.IsNullOrEmpty(tb_NetworkLocation.Text))
					{
						btn_AdminNext.IsEnabled = false;
					}

					pn_AdminCustomize.Visibility = System.Windows.Visibility.Visible;
					btn_AdminCancel.Content = rm.GetString("btn_Cancel");
				}
			}
		}

		/// <summary>
		/// Hooks disk-change prompts, marks every queued package for admin install and sizes each
		/// package's share of pb_Complete. For example, 3 MSI packages and 1 library with a maximum
		/// of 100 give 25 each. With nothing queued the step is 0, which avoids a division by zero.
		/// </summary>
		private void startInstallSequence()
		{
			prepare_ui_for_running_sequence();
			foreach (Media m in setup.Config.Media)
			{
				m.DiskChange += media_DiskChange;
			}

			foreach (ICustomizable p in packagesToExecute.Packages("all"))
			{
				p.SetRequest(Request.adminInstall);
			}

			int count = packagesToExecute.MsiPackages("all").Count;
			count += packagesToExecute.LibraryManagers.Count;
			if (count > 0)
			{
				progressIncStep = pb_Complete.Maximum / count;
			}
			else
			{
				progressIncStep = 0;
			}
			// networkLocation is the root target; each package's own AdminTargetPath was copied
			// from its row in createExecuteList.
			setup.RunAdminInstallationSequence(packagesToExecute, networkLocation);
		}

		/// <summary>
		/// Runs the Intune step as the single row built by createExecuteList. A step of 100 and a
		/// progressCount of 1 give that row the whole overall bar.
		/// </summary>
		void start_intune_prepare()
		{
			bool intuneScriptConfig = true;
			prepare_ui_for_running_sequence();
			progressIncStep = 100;
			progressCount = 1;
			foreach (Object o in gd_installationList.Children)
			{
				if (o is ProgressBar)
				{
					ProgressBar pb = o as ProgressBar;
					pb_currentProgress = pb;
				}
				else if (o is TextBlock)
				{
					TextBlock tb = o as TextBlock;
					lb_currentStatus = tb;
				}
			}
			// The configuration result becomes the completion result only when the packaging tool
			// is not run; otherwise completion comes through the engine's event.
			if (intune_json)
			{
				intuneScriptConfig = setup.Create_intune_config(networkLocation);
			}
			if (intune_win)
			{

				IntuneBuilder builder = setup.Create_intune_builder(networkLocation);
				builder.NewMsiMessage += package_NewMsiMessage;
				builder.PackageStatusUpdate += package_MsiStatusUpdate;
				builder.MsiProgessUpdate += package_MsiProgessUpdate;
				builder.ReportError += package_ReportError;

				setup.Run_intune_preparation(builder);
			}
			else
			{
				setup_installation_done(intuneScriptConfig);
			}
		}

		/// <summary>
		/// Locks navigation and shows the row bars, then subscribes to the engine's status and
		/// completion events before the run starts.
		/// </summary>
		void prepare_ui_for_running_sequence()
		{
			btn_AdminCancel.IsEnabled = true;
			btn_AdminNext.Visibility = System.Windows.Visibility.Hidden;
			btn_AdminBack.Visibility = System.Windows.Visibility.Hidden;
			pb_Complete.Visibility = System.Windows.Visibility.Visible;

			foreach (Object o in gd_installationList.Children)
			{
				if (o is ProgressBar)
				{
					ProgressBar pb = o as ProgressBar;
					pb.Visibility = System.Windows.Visibility.Visible;
				}
			}

			setup.MsiStatusUpdate += package_MsiStatusUpdate;
			setup.ReportIntallationProcess += setup_installation_done;
		}


		/// <summary>
		/// Runs when the engine reports completion, or directly after an Intune configuration-only
		/// run. It hides the bars, aims both batch files at networkLocation and turns Cancel into
		/// Finish.
		/// </summary>
		void setup_installation_done(bool result)
		{
			pb_Complete.Visibility = System.Windows.Visibility.Hidden;

			foreach (Object o in gd_installationList.Children)
			{
				if (o is ProgressBar)
				{
					ProgressBar pb = o as ProgressBar;
					pb.Visibility = System.Windows.Visibility.Hidden;
				}
			}
			
			installBatchFile.TargetPath = networkLocation;
			advertiseBatchFile.TargetPath = networkLocation;		
			
			// Batch files are written only for non-Intune runs and list only packages whose
			// Request reached done.
			if (cb_batchFiles.IsChecked == true && cb_intune.IsChecked == false)
			{
				List<string> netrworkLocations = new List<string>();
				{
					foreach (MSIPackage msiPackage in packagesToExecute.MsiPackages("all"))
					{
						if (msiPackage.Request == Request.done)
						{
							// The path is the package's admin target plus the MSI file name, so
							// AdminTargetPath X:\Admin\A with PackageFile a.msi gives
							// X:\Admin\A\a.msi.
							netrworkLocations.Add(Path.Combine(msiPackage.AdminTargetPath, Path.GetFileName(msiPackage.PackageFile)));
						}
					}
				}
				installBatchFile.Create(netrworkLocations, packagesToExecute.LibraryManagers);
				advertiseBatchFile.Create(netrworkLocations, packagesToExecute.LibraryManagers);
			}
			btn_AdminCancel.Content = rm.GetString("btn_Finish");
			btn_AdminNext.IsEnabled = false;
			btn_AdminBack.IsEnabled = false;
		}

		/// <summary>
		/// Called once per package as it starts. It moves the overall bar to the start of that
		/// package's slice, focuses its row and subscribes to its events.
		/// </summary>
		private void setup_NextPackage(WindowsInstallerPackage package, ICustomizable runningGroup)
		{
			Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Background,
				  new ThreadStart(() =>
				  {
					  // The value is set before the increment, so it is the start of this
					  // package's slice. The third package with a step of 25 sets 50, and
					  // progressCount becomes 3, ending its slice at 75.
					  pb_Complete.Value = progressCount * progressIncStep;
					  progressCount++;

					  foreach (Object o in gd_installationList.Children)
					  {
						  if (o is ProgressBar)
						  {
							  ProgressBar pb = o as ProgressBar;
							  if (pb.Uid == package.CompressedGuid)
							  {
								  pb_currentProgress = pb;
							  }
						  }
						  else if (o is TextBlock)
						  {
							  TextBlock tb = o as TextBlock;
							  if (tb.Uid == package.CompressedGuid)
							  {
								  lb_currentStatus = tb;
							  }
						  }
					  }
					  // Scrolls so the row sits about 20 units below the top of the list, at 120
					  // units per second.
					  var relativePoint = pb_currentProgress.TranslatePoint(new Point(0, 0), sv_installationList);
					  shiftScrollViever(sv_installationList,
						  relativePoint.Y - 20, 120);

					  package.NewMsiMessage += package_NewMsiMessage;
					  package.PackageStatusUpdate += package_MsiStatusUpdate;
					  package.MsiProgessUpdate += package_MsiProgessUpdate;
					  package.ReportError += package_ReportError;
				  }
				  ));
		}

		/// <summary>
		/// Shows the engine's error synchronously on the UI thread and always returns true to the
		/// engine.
		/// </summary>
		bool setup_ReportError(string productName, string error, string message, int errorCode)
		{
			Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Background,
				  new ThreadStart(() =>
				  {
					  MessageBoxResult result = MessageBoxResult.Cancel;
					  string errorTitle = String.Format(rm.GetString(error), setup.Title);
					  // Only code 1603 asks OK/Cancel, with the product name appended to the
					  // message. Code 1706 formats the product name and title into the message.
					  if (errorCode == 1603)
					  {
						  result = MessageBox.Show(this, rm.GetString(message) + "\r\n\r\n" + productName, rm.GetString(error),
							  MessageBoxButton.OKCancel,
							  MessageBoxImage.Information);
					  }
					  else if (errorCode == 1706)
					  {
						  string errorText = String.Format(rm.GetString(message), productName, setup.Title);

						  MessageBox.Show(this, errorText,
							   errorTitle,
							  MessageBoxButton.OK,
							  MessageBoxImage.Error);


					  }
					  else
					  {
						  MessageBox.Show(this, rm.GetString(message), errorTitle,
							MessageBoxButton.OK,
							MessageBoxImage.Error);
					  }
					  // Other codes never change result from Cancel, so after their error box the
					  // Cancel button is always clicked. The same happens after Cancel on the 1603
					  // prompt.
					  if (result == MessageBoxResult.Cancel)
					  {
						  RoutedEventArgs eventArgs = new RoutedEventArgs(Button.ClickEvent);
						  btn_AdminCancel.RaiseEvent(eventArgs);
					  }
				  }
				  ));

			return true;
		}

		/// <summary>
		/// Scrolls smoothly by moving the offset on each rendered frame at a constant speed. The
		/// destination is clamped to the scrollable range, so an offset of 100, a distance of 300
		/// and a ScrollableHeight of 250 give a destination of 250 and a distance of 150.
		/// </summary>
		void shiftScrollViever(ScrollViewer target, double distance, double speed = 40)
		{
			var startOffset = target.VerticalOffset;
			var destinationOffset = target.VerticalOffset + distance;
			if (destinationOffset < 0)
			{
				destinationOffset = 0;
				distance = target.VerticalOffset;
			}
			if (destinationOffset > target.ScrollableHeight)
			{
				destinationOffset = target.ScrollableHeight;
				distance = target.ScrollableHeight - target.VerticalOffset;
			}

			// Time follows from the clamped distance at a constant speed, so 240 px at 120 px/s
			// takes 2 s. A negative distance gives a negative time, and the scroll then jumps to
			// the destination on the first frame.
			var animationTime = distance / speed;
			var startTime = DateTime.Now;

			// Declared before it is assigned so the lambda can remove itself from the Rendering
			// event when it finishes.
			EventHandler renderHandler = null;
			renderHandler = (sender, args) =>
			{
				var deltaTime = (DateTime.Now - startTime).TotalSeconds;
				// The last frame sets the clamped destination and ends the scroll.
				if (deltaTime >= animationTime)
				{
					target.ScrollToVerticalOffset(destinationOffset);
					System.Windows.Media.CompositionTarget.Rendering -= renderHandler;
					return;
				}
				target.ScrollToVerticalOffset(startOffset + deltaTime * speed);
			};
			System.Windows.Media.CompositionTarget.Rendering += renderHandler;
		}

		/// <summary>
		/// The dialog opens at the current target folder, and OK both fills the text box and
		/// applies the path.
		/// </summary>
		private void btn_NetworkLocationBrowse_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderDiag = new System.Windows.Forms.FolderBrowserDialog();
			folderDiag.Description = rm.GetString("NetworkLocationBrowser_text");
			folderDiag.SelectedPath = networkLocation;
			
			if (folderDiag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				tb_NetworkLocation.Text = folderDiag.SelectedPath;
				setTargetPaths(folderDiag.SelectedPath);
			}


			folderDiag.Dispose();
		}


		/// <summary>
		/// The four view check boxes add or remove their type without duplicates, then refresh the
		/// visible rows.
		/// </summary>
		private void cb_content_Checked(object sender, RoutedEventArgs e)
		{
			if (!viewTypes.Contains("content"))
			{
				viewTypes.Add("content");
			}
			updateSelectionList();
		}
		private void cb_content_Unchecked(object sender, RoutedEventArgs e)
		{
			if (viewTypes.Contains("content"))
			{
				viewTypes.Remove("content");
			}
			updateSelectionList();
		}

		private void cb_msi_Checked(object sender, RoutedEventArgs e)
		{
			if (!viewTypes.Contains("msi"))
			{
				viewTypes.Add("msi");
			}
			updateSelectionList();
		}
		private void cb_msi_Unchecked(object sender, RoutedEventArgs e)
		{
			if (viewTypes.Contains("msi"))
			{
				viewTypes.Remove("msi");
			}
			updateSelectionList();
		}

		/// <summary>
		/// Filters typing as it happens: a leading space clears the whole box, and an invalid path
		/// character at the end is removed with the caret placed at the new end. Changing Text
		/// raises this handler again.
		/// </summary>
		private void tb_NetworkLocation_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (tb_NetworkLocation.Text.Length > 0)
			{
				int stringEnd = tb_NetworkLocation.Text.Length - 1;
				if(tb_NetworkLocation.Text[0] == ' ')
				{
					tb_NetworkLocation.Text = "";
				}
				else if(Path.GetInvalidPathChars().Contains(tb_NetworkLocation.Text[stringEnd]))
				{
					tb_NetworkLocation.Text = tb_NetworkLocation.Text.Remove(stringEnd);
					tb_NetworkLocation.SelectionStart = stringEnd;
				}
			}
		}


		/// <summary>
		/// The typed path is applied only when the box loses focus.
		/// </summary>
		private void tb_NetworkLocation_LostFocus(object sender, RoutedEventArgs e)
		{
			setTargetPaths(tb_NetworkLocation.Text);
		}

		/// <summary>
		/// An invalid path changes nothing. A valid one enables Next, becomes networkLocation and
		/// is passed to every row without forcing a reset of customized row paths.
		/// </summary>
		private void setTargetPaths(string path)
		{
			if(Util.IsValidFilePath(path))
			{
				btn_AdminNext.IsEnabled = true;
				networkLocation = path;
				foreach (AdminSelection s in selections)
				{
					s.SetPath(networkLocation, false);
				}
			}
		}


		/// <summary>
		/// Return and Escape both move focus to the label, which commits the path through
		/// LostFocus.
		/// </summary>
		private void tb_NetworkLocation_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				lb_NetworkLocation.Focus();
			}
			else if (e.Key == Key.Escape)
			{
				lb_NetworkLocation.Focus();
			}

		}

		/// <summary>
		/// Passes true so every row's path is reset to the current target folder.
		/// </summary>
		private void resetPaths_Click(object sender, EventArgs e)
		{
			foreach (AdminSelection s in selections)
			{
				s.SetPath(networkLocation, true);
			}
		}

		private void pn_AdminInstall_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (pn_AdminInstall.IsVisible)
			{
				// The execute list is rebuilt every time the install panel appears, which also
				// replaces packagesToExecute.
				createExecuteList();
				// The null checks cover the handler running before the button and resources exist.
				if (btn_AdminNext != null &&  rm != null)
				{
					btn_AdminNext.Content = rm.GetString("btn_Install");
				}
				btn_AdminCancel.IsEnabled = false;
			}
			else
			{
				if (btn_AdminNext != null && rm != null)
				{
					btn_AdminNext.Content = rm.GetString("btn_Next");
				}
				btn_AdminCancel.IsEnabled = true;
			}
		}

		/// <summary>
		/// Clears and rebuilds the install list. Intune mode gets a single row with Uid "intune".
		/// Otherwise, each checked Windows Installer package gets a row, and each checked package
		/// or library is queued with its row's target path.
		/// </summary>
		private void createExecuteList()
		{
			int row_count = 0;
			gd_installationList.Children.Clear();
			gd_installationList.RowDefinitions.Clear();
			if(cb_intune.IsChecked == true)
			{
				create_executeList_objects("prepare intune", "intune", row_count);
			}
			else
			{ 
				packagesToExecute = new MSIGroup("adminInstallations", "all");


				foreach (AdminSelection sl in selectionsToExecute)
				{
					string name = sl.Package.Name;

					if (sl.Package is WindowsInstallerPackage)
					{
						WindowsInstallerPackage wip = sl.Package as WindowsInstallerPackage;
						create_executeList_objects(name, wip.CompressedGuid, row_count);
					}
					if (sl.Package is MSIPackage)
					{
						packagesToExecute.AddPackage(sl.Package as MSIPackage);
					}
					else if (sl.Package is LibraryManager)
					{
						packagesToExecute.AddLibraryManager(sl.Package as LibraryManager);
					}

					sl.Package.AdminTargetPath = sl.TargetPath;
					// row_count advances for every checked selection, including those that got no
					// row.
					row_count++;
				}

			}
		}

		/// <summary>
		/// Adds a 30-unit grid row with the name, a hidden progress bar and a status text. The bar
		/// and text share compressedGuid as Uid so setup_NextPackage can find them.
		/// </summary>
		void create_executeList_objects(string package_name, string compressedGuid, int row_count)
		{
			RowDefinition Row = new RowDefinition();
			Row.Height = new GridLength(30);
			gd_installationList.RowDefinitions.Add(Row);

			TextBlock packageText = new TextBlock();
			packageText.Text = package_name;
			packageText.VerticalAlignment = VerticalAlignment.Center;
			Grid.SetColumn(packageText, 0);
			Grid.SetRow(packageText, row_count);
			gd_installationList.Children.Add(packageText);


			ProgressBar progress = new ProgressBar();
			progress.Uid = compressedGuid;
			progress.Visibility = System.Windows.Visibility.Hidden;
			progress.Width = 180d;
			progress.Height = 10d;
			progress.Margin = new Thickness(20, 0, 0, 0);
			Grid.SetColumn(progress, 1);
			Grid.SetRow(progress, row_count);
			gd_installationList.Children.Add(progress);

			TextBlock tbProgress = new TextBlock();

			if (package_name == "prepare intune")
			{
				// The Intune row's status shows the packaging tool's version and path in place of
				// the to-do text.
				tbProgress.Text = "IntuneWinAppUtil Version: " +IntuneBuilder.Get_tool_version(networkLocation) + IntuneBuilder.GetIntuneWinAppUtil(networkLocation);
			}
			else
			{
				tbProgress.Text = rm.GetString("todoInstall");
			}
			tbProgress.Uid = compressedGuid;
			tbProgress.VerticalAlignment = VerticalAlignment.Center;
			tbProgress.Margin = new Thickness(20, 0, 0, 0);
			Grid.SetColumn(tbProgress, 2);
			Grid.SetRow(tbProgress, row_count);
			gd_installationList.Children.Add(tbProgress);
		}

		/// <summary>
		/// Rows marked for execution, in selection order; empty before the packages are loaded.
		/// </summary>
		private List<AdminSelection> selectionsToExecute
		{
			get
			{
				List<AdminSelection> result = new List<AdminSelection>();
				if (selections != null)
				{
					foreach (AdminSelection s in selections)
					{
						if (s.Execute == true)
						{
							result.Add(s);
						}
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Blocks the calling thread until the disk dialog closes, because Invoke is synchronous.
		/// It returns true only when the dialog is confirmed; otherwise it clicks Cancel and
		/// returns false.
		/// </summary>
		bool media_DiskChange(string volumeLabel, string packageName, string driveLetter, BitmapImage diskPicture)
		{
			bool diskchangeResult = false;
			Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Background,
				  new ThreadStart(() =>
				  {
					  DiskChangeWindow diskchangeWindow = new DiskChangeWindow(rm, packageName, volumeLabel, driveLetter, diskPicture);
					  diskchangeWindow.Owner = this;
					  bool? result = diskchangeWindow.ShowDialog();
					  if (result.HasValue && result.Value)
					  {
						  diskchangeResult = true;
					  }
					  else
					  {
						  RoutedEventArgs eventArgs = new RoutedEventArgs(Button.ClickEvent);
						  btn_AdminCancel.RaiseEvent(eventArgs);
					  }
				  }
				  ));

			return diskchangeResult;
		}


		void package_NewMsiMessage(string message)
		{
			if (message != null)
			{
				Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Background,
				  new ThreadStart(() =>
				  {
					  // A message that resolves to an empty string leaves the current status text
					  // unchanged.
					  message = LocalizedMessages.Resolve_msi_message(message, setup.LangSuffix);
					  if (message != "" && lb_currentStatus != null)
					  {
						  lb_currentStatus.Text = message;
					  }

				  }
				  ));
			}
		}

		/// <summary>
		/// Reads the action from field 1 and the amount from field 3. Field 7 equal to "1" on
		/// action 0 resets the row.
		/// </summary>
		void package_MsiProgessUpdate(string[] messages)
		{
			Application.Current.Dispatcher.Invoke(
				  DispatcherPriority.Background,
				  new ThreadStart(() =>
				  {
					  string Action = messages[1];
					  switch (Action)
					  {
						  case "0":
							  // A reset snaps the overall bar back to the start of the slice. With
							  // a maximum of 5000 and a step of 25, the factor is 200 and the
							  // threshold is 50, so each applied 50 ticks move pb_Complete by
							  // 0.25.
							  pb_currentProgress.Maximum = Convert.ToDouble(messages[3]);
							  if (messages[7] == "1")
							  {
								  pb_currentProgress.Value = 0;
								  progressInc = 0d;
								  pb_Complete.Value = (progressCount - 1) * progressIncStep;
								  completeProgressFactor = pb_currentProgress.Maximum / progressIncStep;
								  minProgress = pb_currentProgress.Maximum / 100;
								  if (completeProgressFactor < 1)
								  {
									  completeProgressFactor = 1d;
								  }
							  }
							  break;

						  case "1":
							  // Extends the package total and recomputes the factor, with a finer
							  // threshold of 1/200 of the new maximum.
							  pb_currentProgress.Maximum += Convert.ToDouble(messages[3]);
							  completeProgressFactor = pb_currentProgress.Maximum / progressIncStep;
							  minProgress = pb_currentProgress.Maximum / 200;
							  if (completeProgressFactor < 1)
							  {
								  completeProgressFactor = 1d;
							  }
							  break;

						  case "2":
							  if ((messages[3] != "") && (messages.Length > 5))
							  {
								  double increment = Convert.ToDouble(messages[3]);
								  progressInc += increment;
								  // Small increments are collected in progressInc, and at the
								  // threshold the collected total is applied to the bars and
								  // reset.
								  if (progressInc >= minProgress)
								  {
									  increment = progressInc;
									  progressInc = 0d;
									  if (pb_currentProgress.Maximum >= (pb_currentProgress.Value + increment))
									  {
										  pb_currentProgress.Value += increment;
									  }
									  if ((pb_Complete.Value + (increment / completeProgressFactor)) <= pb_Complete.Maximum)
									  {
										  pb_Complete.Value += (increment / completeProgressFactor);
									  }
								  }
							  }
							  break;
						  case "8":
							  if ((messages[3] != "") && (messages.Length > 5))
							  {
								  // Absolute position. diff is measured against the row bar before
								  // it is updated, and the row bar is set only while the position
								  // is within its maximum.
								  double position = Convert.ToDouble(messages[3]);
								  double diff = position - pb_currentProgress.Value;
								  if (pb_currentProgress.Maximum >= (position))
								  {
									  pb_currentProgress.Value = position;
								  }
								  // Only moves the overall bar while it stays within the end of the
								  // current package's share, progressCount * progressIncStep.
								  // Without this, a package's absolute action data could spill
								  // into the next package's slice of pb_Complete.
								  if ((pb_Complete.Value + (diff / completeProgressFactor) <= (progressCount * progressIncStep)) &&
									  ((pb_Complete.Value + (diff / completeProgressFactor)) <= pb_Complete.Maximum))
								  {
									  pb_Complete.Value += (diff / completeProgressFactor);
								  }

							  }
							  break;
						  default:
							  // Do nothing
							  break;
					  }
				  }
				  ));
		}

		/// <summary>
		/// Code 1602 closes the window. Any other error is localized with the package name when the
		/// error key has a resource, shown in the running row and reported in a box with its code.
		/// </summary>
		void package_ReportError(string name, string error, string message, int errorCode)
		{
			Application.Current.Dispatcher.Invoke(
			DispatcherPriority.Background,
			new ThreadStart(() =>
			{
				if (errorCode == 1602)
				{
					Close();
				}
				else
				{
					string msiError = error;
					if (rm.GetString(error) != null)
					{
						msiError = String.Format(rm.GetString(error), name);
					}

					lb_currentStatus.Text = msiError;

					MessageBox.Show(msiError + "\r\n" + message + "\r\n" + rm.GetString("errorCode") + " " + errorCode.ToString(), msiError,
						MessageBoxButton.OK,
						MessageBoxImage.Error);
				}
			}
			));
		}

		/// <summary>
		/// Only the done status is handled. It fills the running row's bar by setting the maximum
		/// and value to 1, and shows the localized text.
		/// </summary>
		private void package_MsiStatusUpdate(string status, string actuator)
		{
			if (status == "%statDone%")
			{
				if (lb_currentStatus != null)
				{
					Application.Current.Dispatcher.Invoke(
						DispatcherPriority.Background,
						new ThreadStart(() =>
						{
							pb_currentProgress.Maximum = 1d;
							pb_currentProgress.Value = pb_currentProgress.Maximum;
							lb_currentStatus.Text = LocalizedMessages.Resolve(status);
						}
						));
				}
			}
		}

		/// <summary>
		/// The dialog receives both batch files, so settings chosen there apply when they are
		/// written after the run.
		/// </summary>
		private void btn_batchOptions_Click(object sender, RoutedEventArgs e)
		{
			AdminBatchFileOptionsWindow abw = new AdminBatchFileOptionsWindow(rm, installBatchFile, advertiseBatchFile);
			abw.Owner = this;
			abw.ShowDialog();
			abw.Close();
		}

		/// <summary>
		/// Resets every row's path to the current target folder, the same way as the context-menu
		/// reset.
		/// </summary>
		private void btn_resetFolder_Click(object sender, RoutedEventArgs e)
		{
			foreach (AdminSelection s in selections)
			{
				s.SetPath(networkLocation, true);
			}
		}

		/// <summary>
		/// The dialog starts from the current flags, the target folder and whether a main MSI
		/// exists. Only OK copies its check boxes back.
		/// </summary>
		private void btn_intuneOptions_Click(object sender, RoutedEventArgs e)
		{
			IntuneOptionsWindow intuneWindow = new IntuneOptionsWindow(rm, intune_win,intune_json, networkLocation, setup.MainMsiPackage != null);
			intuneWindow.Owner = this;
			intuneWindow.ShowDialog();
			intuneWindow.Close();
			if(intuneWindow.DialogResult == true)
			{
				intune_win = intuneWindow.cb_intune_win.IsChecked == true;
				intune_json = intuneWindow.cb_intune_json.IsChecked == true;
			}
			// With both outputs off, Intune mode is turned off, and the Unchecked handler then
			// re-enables the rows and batch options.
			if(!intune_win && !intune_json)
			{
				cb_intune.IsChecked = false;
			}
			
		}

		/// <summary>
		/// Intune mode freezes the package rows and batch-file options and enables the Intune
		/// options button; unchecking reverses each of these.
		/// </summary>
		private void cb_intune_Checked(object sender, RoutedEventArgs e)
		{
			
			foreach (AdminSelection s in pn_AdminSelections.Children)
			{
				s.IsEnabled = false;
			}
			cb_batchFiles.IsEnabled = false;
			btn_batchOptions.IsEnabled = false;
			btn_intuneOptions.IsEnabled = true;
			

		}

		private void cb_intune_Unchecked(object sender, RoutedEventArgs e)
		{
			foreach (AdminSelection s in pn_AdminSelections.Children)
			{
				s.IsEnabled = true;
			}
			cb_batchFiles.IsEnabled = true;
			btn_batchOptions.IsEnabled = true;
			btn_intuneOptions.IsEnabled = false ;
		}
	}
}
