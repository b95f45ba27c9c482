/*
 * Backing up the app's database to one file and restoring it from such a file, and what a backup
 * says about itself.
 */
namespace FortuneKit.Security;

public interface IApplicationBackupService
{
    /// <summary>データベースを backupPath へ書き出す（既存のファイルは置き換える）。</summary>
    Task<BackupInfo> CreateBackupAsync(string backupPath);

    /// <summary>
    /// backupPath のバックアップでデータベースを置き換える。壊れたファイルやこのアプリのものでないファイルは
    /// InvalidDataException で拒否し、データベースはそのまま残す。
    /// </summary>
    Task<BackupInfo> RestoreBackupAsync(string backupPath);
}

/// <summary>バックアップ1件の情報（作成日時とデータベースの大きさ）。</summary>
public sealed record BackupInfo(string BackupPath, DateTimeOffset CreatedAt, long DatabaseBytes);
