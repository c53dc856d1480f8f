/*
 * Holds one shared set of UI-bound state for the cursor tester: the live slot list, the scan
 * result lists, the scheme names, the busy flags and the log and report text. Each operation runs
 * its engine call on the thread pool through Task.Run and then, after the await, fills a
 * collection or sets text. Collection updates therefore land on the UI thread only when the method
 * is started there. A background monitor samples every slot every 1500 ms and posts the results to
 * the dispatcher. The Loaded flags let later refreshes and the report reuse earlier scan results
 * unless forced.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CursorTester.Models;
using Application = System.Windows.Application;

namespace CursorTester.Services;

public sealed class AppState : BindableBase
{
    /// <summary>
    /// Created eagerly on first access; the private constructor keeps this the only instance.
    /// </summary>
    public static AppState Current { get; } = new();

    public IReadOnlyList<RoleDef> Roles => CursorEngine.Roles;

    /// <summary>
    /// Filled once in the constructor in CursorEngine.Roles order; ApplySamples pairs samples with
    /// items by index, so the sample array must follow the same order.
    /// </summary>
    public ObservableCollection<CursorStatusItem> LiveItems { get; } = new();
    public ObservableCollection<BaselineItem> BaselineItems { get; } = new();
    public ObservableCollection<FileIntegrityItem> FileItems { get; } = new();
    public ObservableCollection<SuspectProcessItem> ProcessItems { get; } = new();
    public ObservableCollection<string> Schemes { get; } = new();

    private string? _selectedScheme;
    public string? SelectedScheme
    {
        get => _selectedScheme;
        set => Set(ref _selectedScheme, value);
    }

    private string _dpiStatusText = "";
    public string DpiStatusText
    {
        get => _dpiStatusText;
        set => Set(ref _dpiStatusText, value);
    }

    private string _reproLog = "[就绪] 点击「开始复现测试」，检测系统是否存在光标槽位单色化缺陷。";
    public string ReproLog
    {
        get => _reproLog;
        set => Set(ref _reproLog, value);
    }

    private string _reportText = "[提示] 点击「生成报告」汇总当前扫描结果。";
    public string ReportText
    {
        get => _reportText;
        set => Set(ref _reportText, value);
    }

    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set => Set(ref _isBusy, value);
    }

    private bool _isBaselineScanning;
    public bool IsBaselineScanning
    {
        get => _isBaselineScanning;
        set => Set(ref _isBaselineScanning, value);
    }

    private bool _isFileScanning;
    public bool IsFileScanning
    {
        get => _isFileScanning;
        set => Set(ref _isFileScanning, value);
    }

    private bool _isProcessScanning;
    public bool IsProcessScanning
    {
        get => _isProcessScanning;
        set => Set(ref _isProcessScanning, value);
    }

    private bool _isReproRunning;
    public bool IsReproRunning
    {
        get => _isReproRunning;
        set => Set(ref _isReproRunning, value);
    }

    private bool _isReportRunning;
    public bool IsReportRunning
    {
        get => _isReportRunning;
        set => Set(ref _isReportRunning, value);
    }

    public bool BaselineLoaded { get; private set; }
    public bool FilesLoaded { get; private set; }
    public bool ProcessesLoaded { get; private set; }

    /// <summary>
    /// Volatile because the monitor loop reads it on a thread-pool thread while other code sets it;
    /// while true the timer keeps ticking but each tick is skipped.
    /// </summary>
    public volatile bool MonitorPaused;
    /// <summary>
    /// Non-null while a monitor loop is running; StartMonitor checks it, and StopMonitor clears it
    /// so a later start can create a new loop.
    /// </summary>
    private CancellationTokenSource? _monitorCts;

    private AppState()
    {
        foreach (var role in CursorEngine.Roles)
            LiveItems.Add(new CursorStatusItem(role.Id, role.NameZh, role.IsVulnerableSlot));

        // Percentage uses integer division: DPI 144 gives 144*100/96 = 150, and DPI 120 gives 125.
        DpiStatusText = $"光标基准 {CursorEngine.CursorBaseWidth}×{CursorEngine.CursorBaseHeight}  |  " +
                        $"DPI {CursorEngine.Dpi} ({CursorEngine.Dpi * 100 / 96}%)";
    }

    public void StartMonitor()
    {
        if (_monitorCts != null) return;
        _monitorCts = new CancellationTokenSource();
        var token = _monitorCts.Token;
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(1500));
            try
            {
                // Cancelling the token makes WaitForNextTickAsync throw
                // OperationCanceledException, which the catch below treats as the normal end of
                // the loop.
                while (await timer.WaitForNextTickAsync(token))
                {
                    if (MonitorPaused) continue;
                    // Sampling runs on the thread-pool thread; only applying the samples to the
                    // bound items is sent to the UI thread.
                    var snapshot = CursorEngine.SampleAll();
                    var dispatcher = Application.Current?.Dispatcher;
                    // Application.Current can be null while the app is shutting down, so the tick
                    // is skipped rather than posting to a missing dispatcher.
                    if (dispatcher == null) continue;
                    // Awaiting the dispatcher call means the next sample is only taken after the
                    // UI has applied this one; Background priority lets input and rendering go
                    // first.
                    await dispatcher.InvokeAsync(() => ApplySamples(snapshot), DispatcherPriority.Background);
                }
            }
            catch (OperationCanceledException)
            {
                // 正常退出
            }
        });
    }

    public void StopMonitor()
    {
        _monitorCts?.Cancel();
        _monitorCts = null;
    }

    private void ApplySamples(SlotSample[] samples)
    {
        // Guards against a length mismatch: with 15 samples and 17 items, only the first 15 items
        // update and the rest keep their old values.
        int n = Math.Min(samples.Length, LiveItems.Count);
        for (int i = 0; i < n; i++)
            LiveItems[i].Update(samples[i]);
    }

    /// <summary>
    /// Scheme names are read off the UI thread and then appended. The current scheme is selected if
    /// it is in the list; otherwise the first name is. An empty list leaves SelectedScheme
    /// unchanged.
    /// </summary>
    public async Task LoadSchemesAsync()
    {
        var result = await Task.Run(() =>
        {
            var names = CursorEngine.LoadSchemeNames(out var current);
            return (names, current);
        });

        foreach (var name in result.names)
            Schemes.Add(name);

        if (Schemes.Count > 0)
        {
            int idx = result.current != null ? Schemes.IndexOf(result.current) : -1;
            SelectedScheme = Schemes[idx >= 0 ? idx : 0];
        }
    }

    public async Task<string> ApplySelectedSchemeAsync()
    {
        // Copied before the await so the returned message names the scheme that was applied, even
        // if the selection changes meanwhile.
        var scheme = SelectedScheme;
        if (string.IsNullOrEmpty(scheme)) return "请先选择一个指针方案。";
        IsBusy = true;
        try
        {
            await Task.Run(() => CursorEngine.ApplyScheme(scheme));
            // Resamples at once so the live slots show the new cursors without waiting for the
            // next monitor tick.
            RefreshLiveNow();
            return $"已应用方案 [{scheme}]（{CursorEngine.CursorBaseWidth}×{CursorEngine.CursorBaseHeight}）。";
        }
        catch (Exception ex)
        {
            return "应用方案失败: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Order matters: the reset runs first, then a forced baseline rescan, because the cached
    /// result no longer matches the settings. A failure in either step is returned as a message and
    /// not thrown.
    /// </summary>
    public async Task<string> ResetAccessibilityAsync()
    {
        IsBusy = true;
        try
        {
            await Task.Run(CursorEngine.ResetAccessibility);
            await RefreshBaselineAsync(force: true);
            RefreshLiveNow();
            return "已清除无障碍残留键值与临时缓存，并刷新系统光标。";
        }
        catch (Exception ex)
        {
            return "清除失败: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task<string> RestoreCleanBaselineAsync()
    {
        IsBusy = true;
        try
        {
            await Task.Run(CursorEngine.RestoreCleanBaseline);
            await RefreshBaselineAsync(force: true);
            RefreshLiveNow();
            return "已恢复为出厂默认方案（Windows Aero）。";
        }
        catch (Exception ex)
        {
            return "恢复失败: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private int _baselineGeneration;

    public async Task RefreshBaselineAsync(bool force = false)
    {
        // The running flag stops overlapping scans unless forced, since a change may have come after
        // the running scan read the settings; only the newest scan publishes and clears the flag.
        // Without force an already loaded result is reused. The flag is reset in finally so a
        // failed scan can be retried.
        if (IsBaselineScanning && !force) return;
        if (BaselineLoaded && !force) return;
        // Example: scan 1 is running when a forced scan 2 starts, raising the generation to 2.
        // When scan 1 ends, 1 != 2, so its items are dropped and the flag is left for scan 2 to
        // clear.
        int generation = ++_baselineGeneration;
        IsBaselineScanning = true;
        try
        {
            var items = await Task.Run(BaselineEngine.Scan);
            if (generation != _baselineGeneration) return;
            ReplaceAll(BaselineItems, items);
            BaselineLoaded = true;
        }
        finally
        {
            if (generation == _baselineGeneration) IsBaselineScanning = false;
        }
    }

    public async Task RefreshFilesAsync(bool force = false)
    {
        // Unlike the baseline refresh, force does not override a running scan here; a forced call
        // during a scan returns without rescanning.
        if (IsFileScanning) return;
        if (FilesLoaded && !force) return;
        IsFileScanning = true;
        try
        {
            var items = await Task.Run(FileIntegrityEngine.Scan);
            ReplaceAll(FileItems, items);
            FilesLoaded = true;
        }
        finally
        {
            IsFileScanning = false;
        }
    }

    public async Task RefreshProcessesAsync(bool force = false)
    {
        if (IsProcessScanning) return;
        if (ProcessesLoaded && !force) return;
        IsProcessScanning = true;
        try
        {
            var items = await Task.Run(ProcessScanEngine.Scan);
            ReplaceAll(ProcessItems, items);
            ProcessesLoaded = true;
        }
        finally
        {
            IsProcessScanning = false;
        }
    }

    public async Task RunReproTestAsync()
    {
        if (IsReproRunning) return;
        IsReproRunning = true;
        // The in-progress text is shown first and then replaced, either by the result string or by
        // a failure line.
        ReproLog = "[执行中] 正在广播并采样，请稍候…";
        try
        {
            var result = await Task.Run(CursorEngine.RunReproductionTest);
            ReproLog = result;
            RefreshLiveNow();
        }
        catch (Exception ex)
        {
            ReproLog = "[失败] " + ex.Message;
        }
        finally
        {
            IsReproRunning = false;
        }
    }

    /// <summary>
    /// Sets no busy flag. The forced baseline refresh lets the baseline list show the newly written
    /// marker. A failure in either the write or the rescan yields the same failure text.
    /// </summary>
    public async Task SimulateAccessibilityAsync()
    {
        try
        {
            await Task.Run(CursorEngine.SimulateAccessibilityTouch);
            ReproLog = "[已写入] 已向无障碍注册表写入测试标记。" +
                       "\r\n请点击「开始复现测试」，观察槽位是否变为单色。";
            await RefreshBaselineAsync(force: true);
        }
        catch (Exception ex)
        {
            ReproLog = "[失败] 模拟写入失败: " + ex.Message;
        }
    }

    /// <summary>
    /// Cached lists are copied and missing results are scanned one after another. New results are
    /// published to the collections only after every step succeeds, so a failure leaves the earlier
    /// collections and Loaded flags as they were. A fresh cursor sample is always taken.
    /// </summary>
    public async Task GenerateReportAsync()
    {
        if (IsReportRunning) return;
        IsReportRunning = true;
        ReportText = "[生成中] 正在汇总…";
        try
        {
            var baseline = BaselineLoaded
                ? new List<BaselineItem>(BaselineItems)
                : await Task.Run(BaselineEngine.Scan);

            var procs = ProcessesLoaded
                ? new List<SuspectProcessItem>(ProcessItems)
                : await Task.Run(ProcessScanEngine.Scan);

            var files = FilesLoaded
                ? new List<FileIntegrityItem>(FileItems)
                : await Task.Run(FileIntegrityEngine.Scan);

            var samples = await Task.Run(CursorEngine.SampleAll);

            if (!BaselineLoaded) { ReplaceAll(BaselineItems, baseline); BaselineLoaded = true; }
            if (!ProcessesLoaded) { ReplaceAll(ProcessItems, procs); ProcessesLoaded = true; }
            if (!FilesLoaded) { ReplaceAll(FileItems, files); FilesLoaded = true; }

            ApplySamples(samples);
            ReportText = ReportEngine.Build(baseline, samples, procs, files);
        }
        catch (Exception ex)
        {
            ReportText = "[失败] " + ex.Message;
        }
        finally
        {
            IsReportRunning = false;
        }
    }

    /// <summary>
    /// Samples synchronously on the calling thread, so it must be called where the live items may
    /// be changed.
    /// </summary>
    private void RefreshLiveNow()
    {
        ApplySamples(CursorEngine.SampleAll());
    }

    /// <summary>
    /// Clear then per-item Add raises one reset notification followed by one add notification per
    /// item.
    /// </summary>
    private static void ReplaceAll<T>(ObservableCollection<T> target, List<T> source)
    {
        target.Clear();
        foreach (var item in source)
            target.Add(item);
    }
}
