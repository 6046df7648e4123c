/*
 * Keeps a cached list of installed printers that pass PrinterSettings validation and picks a
 * default printer from it. Each public method first calls EnsureLoaded. EnsureLoaded rebuilds the
 * list through RefreshPrinters when the list was never loaded or is older than the cache window. A
 * configured preferred printer that is found and valid becomes the only entry. Otherwise every
 * valid installed printer is listed. GetDefaultPrinterName then ranks the cached names by
 * substring.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Logging;

namespace cyvivan.Connect.ServiceInterface;

public class AvailablePrinters
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(AvailablePrinters));
    /// <summary>
    /// Age limit for the cache. A list loaded at 10:00 is still used at 10:29 and is rebuilt on the
    /// first call after 10:30.
    /// </summary>
    private const int CACHE_DURATION_MIN = 30; // refresh printer status every 30 min

    private static readonly object s_syncLock = new object();
    /// <summary>
    /// Null until the first load. It is set after each refresh attempt, even when RefreshPrinters
    /// caught an error, so a failed load is not retried until the window has passed.
    /// </summary>
    private DateTime? _lastCheck;
    private readonly List<string> _printers = new List<string>();
    private readonly NotificationOptions _notificationOptions;

    public AvailablePrinters(
        IConfigurationManager configurationManager
    )
    {
        // Both links are null-conditional, so a missing configuration means no preferred printer
        // and all valid printers are listed.
        _notificationOptions = configurationManager?.Settings?.NotificationOptions;
    }

    public bool Empty()
    {
        EnsureLoaded();
        return _printers.IsNullOrEmpty();
    }

    public IEnumerable<string> All()
    {
        EnsureLoaded();
        // Returns the live cached list, which a later refresh clears and refills.
        return _printers;
    }

    public string GetDefaultPrinterName()
    {
        EnsureLoaded();

        // Empty() is checked first so that the First() fallback below cannot hit an empty list.
        if (Empty())
        {
            throw new InvalidOperationException("No printers available.");
        }

        // Order of preference: a name containing "llprinter", then one containing "xps", then the
        // first cached entry, all matched case-insensitively through ToLower. For example, with
        // "HP Laser" and "Microsoft XPS Document Writer" cached, the second one is returned.
        var result = _printers.FirstOrDefault(x => x.ToLower().Contains("llprinter"));

        if (!result.IsNullOrEmptyAfterTrim())
        {
            return result;
        }

        result = _printers.FirstOrDefault(x => x.ToLower().Contains("xps")); //should find Microsoft XPS Document Writer

        if (!result.IsNullOrEmptyAfterTrim())
        {
            return result;
        }

        result = _printers.First();

        return result;
    }

    private void EnsureLoaded()
    {
        // The age is checked once without the lock, which skips locking on the common path. It is
        // checked again inside the lock so that callers who waited do not refresh a second time.
        if (!_lastCheck.HasValue || _lastCheck.Value < DateTime.Now.AddMinutes(-CACHE_DURATION_MIN))
        {
            lock (s_syncLock)
            {
                if (!_lastCheck.HasValue || _lastCheck.Value < DateTime.Now.AddMinutes(-CACHE_DURATION_MIN))
                {
                    RefreshPrinters();
                    _lastCheck = DateTime.Now;
                }
            }
        }
    }

    private void RefreshPrinters()
    {
        try
        {
            s_log.Debug("get installed printers");
            var printersInstalled = PrinterSettings.InstalledPrinters;
            // The list is cleared before rebuilding, so if the enumeration below throws, it keeps
            // only the names added before the failure.
            _printers.Clear();

            // prefer configured printer if available
            var preferredPrinter = _notificationOptions?.ListLabelPreferredPrinter;
            if (!string.IsNullOrWhiteSpace(preferredPrinter))
            {
                s_log.Debug($"Trying to resolve preferred printer: '{preferredPrinter}'.");
                try
                {
                    // The installed name must equal the configured one apart from case. A match
                    // that fails the IsValid check is dropped without a log entry, and the full
                    // scan below runs instead.
                    if (printersInstalled.Cast<string>().ToList()
                        .TryGetFirstOrDefault(p => p.Equals(preferredPrinter, StringComparison.OrdinalIgnoreCase),
                            out var matchedPrinter))
                    {
                        var printerDocument = new PrintDocument { PrinterSettings = { PrinterName = matchedPrinter } };

                        if (printerDocument.PrinterSettings.IsValid)
                        {
                            _printers.Add(matchedPrinter);
                            s_log.Info($"Use preferred printer: '{matchedPrinter}'.");
                        }
                    }
                    else
                    {
                        s_log.Warn($"Could not find preferred printer: '{preferredPrinter}'");
                    }
                }
                catch (Exception e)
                {
                    s_log.Warn($"Error while searching for preferred printer.", e);
                }
            }

            // Runs when no preferred printer is configured, found or valid.
            if (_printers.IsNullOrEmpty())
            {
                foreach (string printer in printersInstalled)
                {
                    var printerDocument = new PrintDocument { PrinterSettings = { PrinterName = printer } };

                    if (printerDocument.PrinterSettings.IsValid)
                    {
                        _printers.Add(printer);
                        s_log.Debug($"Printer '{printer}' valid.");
                    }
                    else
                    {
                        s_log.Debug($"Printer '{printer}' invalid.");
                    }
                }
            }
        }
        catch (Exception e)
        {
            s_log.Warn($"Could not identity default printer.!", e);
        }
    }
}
