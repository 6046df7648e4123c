/*
 * Watches configured folders for incoming scan files that match an extension filter and publishes
 * a ProcessQrCode message for each file through the local message client. Setup checks the
 * configured OLE, target, error, retry and SEPA folders and writes fallback paths under the OLE
 * share back into the configuration. It throws when an OLE mapping folder is missing. Run
 * registers one watcher per watch folder. New files, files already present at registration and
 * files found after a reconnect all go through EnqueueFile, which uses the cache to publish a
 * given path at most once per minute. Dispose stops and releases the watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using cyvivan.Connect.ServiceInterface.QrCode;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Caching;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface;

public class QrCodeWatcher : IMessagingWorker, IDisposable
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(QrCodeWatcher));

    /// <summary>
    /// Lifetime of the per-path cache entry in EnqueueFile, and therefore the window in which the
    /// same path is not published again.
    /// </summary>
    private static readonly TimeSpan s_retry_timespan = TimeSpan.FromMinutes(1);
    private readonly IConfigurationManager _configManager;
    private readonly ServiceModel.QrCodeOptions _qrCodeConfig;
    private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
    private readonly ILocalMessageClient _messageClient;
    private readonly ICacheClient _cacheClient;

    private readonly string _filterExt;
    public string Name => "QR-Code-Watcher";

    public QrCodeWatcher(
        IConfigurationManager configurationManager,
        ILocalMessageClient messageClient,
        ICacheClient cache)
    {
        _configManager = configurationManager;

        _messageClient = messageClient;

        _qrCodeConfig = configurationManager.Settings.QrCodeOptions;
        _cacheClient = cache;

        // WithDefault supplies "*.pdf" as the fallback filter. The same pattern drives both the
        // watchers and the scan of existing files.
        _filterExt = _qrCodeConfig.FileExtensionFilter.WithDefault("*.pdf");
    }

    public void Setup(CancellationToken token)
    {
        s_log.Info($"OleDir:\t{_configManager.Settings.NotificationOptions.LissyOleDirUnc}");
        // A missing OLE share is replaced by the relative path "OLE". The folder fallbacks below
        // are built from this value, so this check has to come first.
        if (!Directory.Exists(_configManager.Settings.NotificationOptions.LissyOleDirUnc))
        {
            _configManager.Settings.NotificationOptions.LissyOleDirUnc = "OLE";
            s_log.Warn(
                $"Das OLE-Verzeichnis der LISSY-Freigabe wurde nicht gefunden. Fallback auf: {_configManager.Settings.NotificationOptions.LissyOleDirUnc}");
        }

        foreach (var oleFolder in _qrCodeConfig.OleMappings.Safe())
        {
            s_log.Info($"Ole-Mapping: {oleFolder.Id} - {oleFolder.Path}");
            // Unlike the other folders, a blank or missing OLE mapping folder has no fallback and
            // aborts Setup with an exception.
            if (string.IsNullOrWhiteSpace(oleFolder.Path) || !Directory.Exists(oleFolder.Path))
            {
                throw new Exception(
                    $"Verzeichnis {oleFolder.Path} für OLE existiert nicht. QR-Codes werden nicht überwacht.");
            }
        }

        s_log.Info($"DefaultTargetDir:\t{_qrCodeConfig.DefaultTargetDir}");
        if (string.IsNullOrWhiteSpace(_qrCodeConfig.DefaultTargetDir) ||
            !Directory.Exists(_qrCodeConfig.DefaultTargetDir))
        {
            // Fallbacks are written into the configuration objects, so later readers of these
            // options see the substituted paths. For DefaultTargetDir, GetSubFolder is called on
            // the OLE share with "Scans" and "OK".
            _qrCodeConfig.DefaultTargetDir = _configManager.Settings
                .NotificationOptions.LissyOleDirUnc.GetSubFolder(true, "Scans", "OK");
            s_log.Warn(
                $"Das OLE-Verzeichnis für erfolgreich erkannte Dateien existiert nicht. Fallback auf: {_qrCodeConfig.DefaultTargetDir}");
        }

        s_log.Info($"ErrorDir:\t{_qrCodeConfig.ErrorDir}");
        if (string.IsNullOrWhiteSpace(_qrCodeConfig.ErrorDir) ||
            !Directory.Exists(_qrCodeConfig.ErrorDir))
        {
            _qrCodeConfig.ErrorDir = _configManager.Settings
                .NotificationOptions.LissyOleDirUnc.GetSubFolder(true, "Scans", "ERROR");
            s_log.Warn(
                $"Das Verzeichnis für fehlerhaft erkannte Dateien existiert nicht. Fallback auf: {_qrCodeConfig.ErrorDir}");
        }

        s_log.Info($"RetryDir:\t{_qrCodeConfig.RetryDir}");
        if (string.IsNullOrWhiteSpace(_qrCodeConfig.RetryDir) ||
            !Directory.Exists(_qrCodeConfig.RetryDir))
        {
            _qrCodeConfig.RetryDir = _configManager.Settings
                .NotificationOptions.LissyOleDirUnc.GetSubFolder(true, "Scans", "ERROR", "RETRY");
            s_log.Warn($"Das Verzeichnis für Retrials existiert nicht. Fallback auf: {_qrCodeConfig.RetryDir}");
        }

        s_log.Info($"SepaMandateDir:\t{_qrCodeConfig.SepaMandateDir}");
        if (string.IsNullOrWhiteSpace(_qrCodeConfig.SepaMandateDir) ||
            !Directory.Exists(_qrCodeConfig.SepaMandateDir))
        {
            // This fallback is logged only at debug level, unlike the warnings for the other
            // folders.
            _qrCodeConfig.SepaMandateDir = _configManager.Settings
                .NotificationOptions.LissyOleDirUnc.GetSubFolder(true, "Scans", "SEPA");
            s_log.Debug($"Ordner für Mandate wurde anlegt: {_qrCodeConfig.SepaMandateDir}");
        }
    }

    public Task Run(CancellationToken token)
    {
        try
        {
            // Entries with a blank path are skipped. A cancellation or any error stops
            // registration of the remaining folders and is logged. The method still returns a
            // completed task, so the caller sees no failure.
            foreach (var watchDir in _qrCodeConfig.WatchDirs.Safe().Where(x=>!string.IsNullOrWhiteSpace(x.Path)))
            {
                token.ThrowIfCancellationRequested();
                RegisterWatchDir(watchDir, token);
            }

            s_log.Debug("QRCodeScanService erfolgreich gestartet.");
        }
        catch (Exception e)
        {
            s_log.Error("Es ist ein Fehler beim Start der QR-Code-Automatik aufgetreten.", e);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns false without creating a watcher when the folder is absent at this moment; the
    /// folder is not checked again later.
    /// </summary>
    private bool RegisterWatchDir(ServiceModel.Folder watchDir, CancellationToken token)
    {
        s_log.Debug($"Verzeichnis {watchDir.Name} ({watchDir.Path}) wird zur Überwachung hinzufügen.");

        s_log.Info($"WatchDir:\t{watchDir.Path}");
        if (!Directory.Exists(watchDir.Path))
        {
            s_log.Warn($"Zu überwachendes Verzeichnis '{watchDir}' wurde nicht gefunden.");
            return false;
        }

        s_log.Debug($"FileSystemWatcher anmelden: {watchDir.Path} - {_filterExt}");

        var watcher = new NetFileSystemWatcher(watchDir.Path, _filterExt);
        // Kept so that Dispose can stop and release it.
        _watchers.Add(watcher);

        watcher.Created += (o, e) =>
        {
            token.ThrowIfCancellationRequested();
            // The existence check skips created events whose file is already gone by the time the
            // handler runs.
            if (File.Exists(e.FullPath))
            {
                try
                {
                    EnqueueFile(e.FullPath);
                }
                catch (Exception ex)
                {
                    s_log.Error($"Could not create job for incoming document: {e.FullPath}", ex);
                }
            }
        };
        // Events are enabled before existing files are scanned, so a file that arrives during the
        // scan is not missed. A file seen both ways is not published twice within a minute,
        // because of the cache in EnqueueFile.
        watcher.EnableRaisingEvents = true;
        watcher.ConnectionStateChanged += Watcher_ConnectionStateChanged;
        AddExistingFiles(watchDir.Path, token);

        return true;
    }

    private void AddExistingFiles(string dir, CancellationToken? token = default)
    {
        s_log.Debug("Nach bereits im Ordner liegenden Dateien suchen.");
        // Called with a token during registration and without one after a reconnect, so only the
        // first scan can be cancelled. An error for one file is logged and the loop goes on.
        foreach (var filepath in Directory.GetFiles(dir, _filterExt))
        {
            token?.ThrowIfCancellationRequested();
            try
            {
                EnqueueFile(filepath);
            }
            catch (Exception ex)
            {
                s_log.Error($"Could not create job for incoming document: {filepath}", ex);
            }
        }
    }

    private void Watcher_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
    {
        // Only connect and reconnect trigger a rescan, which picks up files that arrived while the
        // share was unreachable.
        if (e.ConnectionState.IsIn(ConnectionState.Connected, ConnectionState.Reconnected))
        {
            var watcher = sender as NetFileSystemWatcher;

            if (watcher != null)
            {
                AddExistingFiles(watcher.Path);
            }
        }
    }

    private void EnqueueFile(string path)
    {
        var message = new ProcessQrCode
        {
            FileName = Path.GetFileName(path),
            FolderPath = Path.GetDirectoryName(path)
        };

        // The URN is built from the full path, so the same file name in two folders counts as two
        // documents.
        var urn = IdUtils.CreateUrn<ProcessQrCode>(path);

        // The message is published before the cache entry is set, and a second call for the same
        // path within s_retry_timespan is only logged. For example, a file enqueued at 10:00:00 by
        // the scan and again at 10:00:20 by its created event is published once.
        if (_cacheClient.Get<ProcessQrCode>(urn) == null)
        {
            _messageClient.Publish(message);

            _cacheClient.Set(urn, message, s_retry_timespan);
        }
        else
        {
            s_log.Warn($"Gleiches Document (${message.FileName}) kann nicht mehrmals innerhalb von {s_retry_timespan} eingescannt werden.");
        }
    }

    public void Dispose()
    {
        try
        {
            s_log.Debug("QrCodeWatcher is beeing stopped.");


            // All watchers stop raising events before any of them is disposed. Any error is logged
            // rather than thrown from Dispose.
            foreach (var watcher in _watchers.Safe())
            {
                watcher.EnableRaisingEvents = false;
            }

            foreach (var watcher in _watchers.Safe())
            {
                watcher.Dispose();
            }
        }
        catch (Exception e)
        {
            s_log.Error("Could not stop QrCodeWatcher properly.", e);
        }
    }
}
