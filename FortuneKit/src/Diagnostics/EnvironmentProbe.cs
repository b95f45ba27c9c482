/*
 * Reads the facts the first-run diagnostics need from this machine: OS, 64-bit, memory, CPU cores,
 * free disk space and write access at the app's local data folder, and the .NET version.
 */
using System.Runtime.InteropServices;

namespace FortuneKit.Diagnostics;

/// <summary>診断時点のPCの状態。取得できなかった値は null。</summary>
public sealed record EnvironmentSnapshot(
    string OsDescription,
    bool Is64BitOperatingSystem,
    long TotalMemoryBytes,
    int ProcessorCount,
    string AppDataFolder,
    long? FreeDiskBytes,
    bool CanWriteAppData,
    string DotNetVersion);

public interface IEnvironmentProbe
{
    EnvironmentSnapshot Probe();
}

/// <summary>
/// Each call to Probe measures again. CanWrite creates the app data folder as a side effect, so
/// probing can leave an empty folder behind.
/// </summary>
public sealed class SystemEnvironmentProbe : IEnvironmentProbe
{
    private readonly string _appDataFolder;

    public SystemEnvironmentProbe(string appName)
    {
        // The path is only computed here. The folder itself is created by CanWrite.
        _appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
    }

    /// <summary>
    /// TotalAvailableMemoryBytes is the memory the GC reports as available to this process.
    /// DiagnosticsService compares that figure against its memory requirement.
    /// </summary>
    public EnvironmentSnapshot Probe() => new(
        RuntimeInformation.OSDescription,
        Environment.Is64BitOperatingSystem,
        GC.GetGCMemoryInfo().TotalAvailableMemoryBytes,
        Environment.ProcessorCount,
        _appDataFolder,
        FreeDiskBytes(),
        CanWrite(),
        RuntimeInformation.FrameworkDescription);

    private long? FreeDiskBytes()
    {
        try
        {
            // Free space is read from the drive at the folder's root, which works before the
            // folder exists. A failure yields null, which the report shows as not obtainable.
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_appDataFolder))!).AvailableFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }

    /// <summary>アプリのデータフォルダを作り、試し書きしたファイルを消せれば書き込み可。</summary>
    private bool CanWrite()
    {
        try
        {
            Directory.CreateDirectory(_appDataFolder);
            // A fresh GUID in the name keeps this check from overwriting or colliding with any
            // existing file.
            var probe = Path.Combine(_appDataFolder, $".write-check-{Guid.NewGuid():N}.tmp");
            File.WriteAllText(probe, "ok");
            File.Delete(probe);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors count as not writable. Any other exception propagates out
            // of Probe.
            return false;
        }
    }
}
