/*
 * The settings screen's backup and restore actions, each taking the backup file's path.
 */
namespace FortuneKit.Security;

public sealed class CreateBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public CreateBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public Task<BackupInfo> ExecuteAsync(string backupPath) => _backup.CreateBackupAsync(backupPath);
}

public sealed class RestoreBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public RestoreBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public Task<BackupInfo> ExecuteAsync(string backupPath) => _backup.RestoreBackupAsync(backupPath);
}
