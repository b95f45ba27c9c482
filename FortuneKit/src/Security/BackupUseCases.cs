/*
 * The settings screen's backup and restore actions, each taking the backup file's path.
 */
namespace FortuneKit.Security;

public sealed class CreateBackupUseCase(IApplicationBackupService backup)
{
    public Task<BackupInfo> ExecuteAsync(string backupPath) => backup.CreateBackupAsync(backupPath);
}

public sealed class RestoreBackupUseCase(IApplicationBackupService backup)
{
    public Task<BackupInfo> ExecuteAsync(string backupPath) => backup.RestoreBackupAsync(backupPath);
}
