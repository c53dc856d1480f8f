/*
 * Starts a WPF app whose navigation window opens on one of five pages, and every page binds to the
 * shared AppState.Current object. App reads an optional start page from the command line, logs
 * unhandled dispatcher exceptions to a file, and passes the page index to MainWindow. MainWindow
 * checks the index, may turn on a Mica backdrop, and shrinks itself to fit the work area. Once
 * loaded, it navigates to the chosen page, then starts the monitor, loads schemes and refreshes
 * the baseline, in that order; minimizing pauses the monitor and closing stops it. The pages only
 * forward clicks and load events to AppState methods and show the messages those return.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CursorTester.Services;
using CursorTester.Views;

namespace CursorTester
{
	public partial class App : Application
	{
		/// <summary>
		/// Scans the arguments for "--page N" pairs; the loop stops one short of the end, so
		/// e.Args[i + 1] always exists. A later valid pair overrides an earlier one, and a
		/// non-numeric value is ignored, so "--page 3 --page x" gives 3. The range check happens in
		/// MainWindow.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			DispatcherUnhandledException += OnUnhandledException;
			int startPage = 0;
			for (int i = 0; i + 1 < e.Args.Length; i++)
			{
				if (e.Args[i] == "--page" && int.TryParse(e.Args[i + 1], out int page))
				{
					startPage = page;
				}
			}
			new MainWindow(startPage).Show();
		}

		/// <summary>
		/// Appends a timestamped entry to cursortester_error.log next to the executable. It never
		/// sets args.Handled, so the exception still takes its normal course after logging. A
		/// failed write is swallowed, so logging cannot raise a second exception.
		/// </summary>
		private static void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
		{
			try
			{
				File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cursortester_error.log"), $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {args.Exception}\r\n\r\n");
			}
			catch
			{
			}
		}
	}

	public partial class MainWindow : Wpf.Ui.Controls.FluentWindow
	{
		/// <summary>
		/// Order matters: the --page index selects from this array, so 0 opens the live monitor
		/// page and 4 opens the report page.
		/// </summary>
		private static readonly Type[] PageTypes = new Type[]
		{
			typeof(LiveMonitorPage),
			typeof(BaselinePage),
			typeof(FileIntegrityPage),
			typeof(ProcessScanPage),
			typeof(ReportPage)
		};

		private readonly int _startPage;

		[DllImport("dwmapi.dll")]
		private static extern int DwmIsCompositionEnabled(out int enabled);

		public MainWindow(int startPage = 0)
		{
			// Out-of-range values fall back to 0, so --page 7 or --page -1 opens the live monitor
			// page. This keeps the PageTypes lookup in OnLoaded within bounds.
			_startPage = (startPage >= 0 && startPage < PageTypes.Length) ? startPage : 0;
			DataContext = AppState.Current;
			// The backdrop is requested before InitializeComponent; the size can only be clamped
			// after it, once the XAML has set Width and Height (both are NaN before).
			ApplyBackdropWithFallback();
			InitializeComponent();
			ClampToWorkingArea();
		}

		private void ApplyBackdropWithFallback()
		{
			// Mica is requested only when the OS build is at least 22000, the render tier meets a
			// fixed threshold, and DWM reports that composition is on. Otherwise the default
			// backdrop stays, and any exception from setting it is ignored.
			if (Environment.OSVersion.Version.Build >= 22000 && RenderCapability.Tier >= 131072 && IsDwmCompositionEnabled())
			{
				try
				{
					WindowBackdropType = Wpf.Ui.Controls.WindowBackdropType.Mica;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Only shrinks the window and never grows or moves it. Each axis is checked on its own,
		/// and a size larger than the work area becomes 96% of it; for example, a window 1400 wide
		/// on a 1280-wide work area becomes 1228.8 wide.
		/// </summary>
		private void ClampToWorkingArea()
		{
			Rect workArea = SystemParameters.WorkArea;
			if (Width > workArea.Width)
			{
				Width = workArea.Width * 0.96;
			}
			if (Height > workArea.Height)
			{
				Height = workArea.Height * 0.96;
			}
		}

		private static bool IsDwmCompositionEnabled()
		{
			try
			{
				// True only when the call returns 0 and the flag is nonzero; if the DLL is missing
				// or the call fails, the result is false, which skips Mica.
				return DwmIsCompositionEnabled(out int enabled) == 0 && enabled != 0;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The awaits run one after another, so schemes finish loading before the baseline refresh
		/// starts. The refresh uses the non-forced mode, the same one BaselinePage uses on load;
		/// its Rescan button passes force: true instead.
		/// </summary>
		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			RootNavigation.Navigate(PageTypes[_startPage]);
			AppState.Current.StartMonitor();
			await AppState.Current.LoadSchemesAsync();
			await AppState.Current.RefreshBaselineAsync(false);
		}

		private void OnStateChanged(object sender, EventArgs e)
		{
			// Minimizing pauses the monitor; any other state, including restored or maximized,
			// resumes it.
			AppState.Current.MonitorPaused = WindowState == WindowState.Minimized;
		}

		private void OnClosed(object sender, EventArgs e)
		{
			AppState.Current.StopMonitor();
		}

		private async void OnApplyScheme(object sender, RoutedEventArgs e)
		{
			// While an operation is running, a click does nothing and shows no message.
			if (!AppState.Current.IsBusy)
			{
				string message = await AppState.Current.ApplySelectedSchemeAsync();
				MessageBox.Show(this, message, "应用方案", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private async void OnResetAccessibility(object sender, RoutedEventArgs e)
		{
			// The busy check comes first, so no confirmation dialog appears while busy.
			if (!AppState.Current.IsBusy && MessageBox.Show(this, "将删除无障碍光标残留键值与临时缓存，并刷新系统光标。是否继续？", "清除无障碍残留", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				string message = await AppState.Current.ResetAccessibilityAsync();
				MessageBox.Show(this, message, "清除无障碍残留", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
	}
}
namespace CursorTester.Views
{
	public partial class BaselinePage : Page
	{
		public BaselinePage()
		{
			DataContext = AppState.Current;
			InitializeComponent();
		}

		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshBaselineAsync(false);
		}

		private async void OnRescanBaseline(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshBaselineAsync(force: true);
		}

		private async void OnRestoreBaseline(object sender, RoutedEventArgs e)
		{
			// The owning window is looked up once and used for both dialogs, before and after the
			// await.
			Window window = Window.GetWindow(this);
			if (MessageBox.Show(window, "将恢复为出厂默认方案（Windows Aero），当前方案会被替换。是否继续？", "恢复出厂方案", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				string message = await AppState.Current.RestoreCleanBaselineAsync();
				MessageBox.Show(window, message, "恢复出厂方案", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private async void OnRunRepro(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RunReproTestAsync();
		}

		private async void OnSimulate(object sender, RoutedEventArgs e)
		{
			await AppState.Current.SimulateAccessibilityAsync();
		}
	}

	public partial class FileIntegrityPage : Page
	{
		public FileIntegrityPage()
		{
			DataContext = AppState.Current;
			InitializeComponent();
		}

		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshFilesAsync(false);
		}

		private async void OnRescan(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshFilesAsync(force: true);
		}
	}

	public partial class LiveMonitorPage : Page
	{
		public LiveMonitorPage()
		{
			DataContext = AppState.Current;
			InitializeComponent();
		}
	}

	public partial class ProcessScanPage : Page
	{
		public ProcessScanPage()
		{
			DataContext = AppState.Current;
			InitializeComponent();
		}

		private async void OnLoaded(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshProcessesAsync(false);
		}

		private async void OnRescan(object sender, RoutedEventArgs e)
		{
			await AppState.Current.RefreshProcessesAsync(force: true);
		}
	}

	public partial class ReportPage : Page
	{
		public ReportPage()
		{
			DataContext = AppState.Current;
			InitializeComponent();
		}

		private async void OnGenerate(object sender, RoutedEventArgs e)
		{
			await AppState.Current.GenerateReportAsync();
		}

		private void OnCopy(object sender, RoutedEventArgs e)
		{
			string reportText = AppState.Current.ReportText;
			// An empty report copies nothing and shows no message; unlike OnSave, a report
			// starting with [提示] is still copied.
			if (!string.IsNullOrEmpty(reportText))
			{
				Clipboard.SetText(reportText);
				MessageBox.Show(Window.GetWindow(this), "报告已复制到剪贴板。", "成功", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void OnSave(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);
			try
			{
				// A report that is empty or starts with [提示] counts as not yet generated, so no
				// file is written for it.
				if (string.IsNullOrEmpty(AppState.Current.ReportText) || AppState.Current.ReportText.StartsWith("[提示]"))
				{
					MessageBox.Show(window, "请先点击「生成报告」。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				string docsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "docs");
				Directory.CreateDirectory(docsDir);
				// The file name carries the local time to the second, so saves made in different
				// seconds never overwrite each other.
				string fileName = $"forensic_report_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
				string fullPath = Path.Combine(docsDir, fileName);
				// UTF-8 keeps the Chinese report text intact; the CreateDirectory call above does
				// nothing when docs already exists.
				File.WriteAllText(fullPath, AppState.Current.ReportText, Encoding.UTF8);
				MessageBox.Show(window, "报告已保存至:\n" + fullPath, "保存成功", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(window, "保存报告失败: " + ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
