/*
 * Backup and restore of the keyed database file, and the key check: a restore brings back the
 * backed-up customers, a damaged or foreign file is refused and leaves the database as it was, and
 * the database opened with another key is refused.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using FortuneKit.Security;

namespace SukuyoPro.Tests.Data;

public sealed class BackupAndKeyTests : IDisposable
{
    private static readonly BackupFormatOptions Format = new("SUKUYO_BACKUP_V1", "SukuyoProBackup", "sukuyo-pro");

    private readonly TempDatabase _db = new();
    private readonly EncryptedBackupService _service;

    public BackupAndKeyTests()
    {
        _service = new EncryptedBackupService(_db.Options.DatabasePath, Format, null);
        new InitializeCustomerStoreUseCase(_db.Customers).ExecuteAsync().GetAwaiter().GetResult();
    }

    public void Dispose() => _db.Dispose();

    private string BackupPath => Path.Combine(_db.Folder, "Backups", "backup.sukuyo");

    private Task Register(string name) => new CreateCustomerUseCase(_db.Customers)
        .ExecuteAsync(new CreateCustomerRequest(name, "", new DateOnly(1985, 7, 7), null, Gender.Male, "", ""));

    private async Task<string[]> Names() => (await new SearchCustomersUseCase(_db.Customers)
        .ExecuteAsync(new CustomerSearchQuery("", 100, 0))).Select(c => c.DisplayName).Order().ToArray();

    [Fact]
    public async Task Restore_brings_back_the_backed_up_state()
    {
        await Register("山田花子");
        var created = await new CreateBackupUseCase(_service).ExecuteAsync(BackupPath);
        await Register("佐藤一郎");
        Assert.Equal(2, (await Names()).Length);

        var restored = await new RestoreBackupUseCase(_service).ExecuteAsync(BackupPath);

        Assert.Equal(new[] { "山田花子" }, await Names());
        Assert.Equal(created.CreatedAt, restored.CreatedAt);
        Assert.Equal(new FileInfo(_db.Options.DatabasePath).Length, restored.DatabaseBytes);
        Assert.Empty(Directory.GetFiles(_db.Folder, "sukuyo-pro-*", SearchOption.AllDirectories)); // no temp file left
    }

    [Theory]
    [InlineData("damaged")]
    [InlineData("foreign")]
    [InlineData("other-magic")]
    public async Task A_damaged_or_foreign_file_is_refused_and_the_database_is_kept(string kind)
    {
        await Register("山田花子");
        await new CreateBackupUseCase(_service).ExecuteAsync(BackupPath);
        await Register("佐藤一郎");
        var before = File.ReadAllBytes(_db.Options.DatabasePath);

        switch (kind)
        {
            case "damaged":
                // One byte inside the stored database entry is changed.
                var bytes = File.ReadAllBytes(BackupPath);
                bytes[bytes.Length / 3] ^= 0x5A;
                File.WriteAllBytes(BackupPath, bytes);
                break;
            case "foreign":
                File.WriteAllText(BackupPath, "これはバックアップではありません。");
                break;
            case "other-magic":
                var other = new EncryptedBackupService(_db.Options.DatabasePath, Format with { Magic = "OTHER_APP_V1" }, null);
                await other.CreateBackupAsync(BackupPath);
                break;
        }

        await Assert.ThrowsAsync<InvalidDataException>(() => new RestoreBackupUseCase(_service).ExecuteAsync(BackupPath));
        Assert.Equal(before, File.ReadAllBytes(_db.Options.DatabasePath));
        Assert.Equal(new[] { "佐藤一郎", "山田花子" }, await Names());
    }

    [Fact]
    public async Task The_database_opened_with_another_key_is_refused()
    {
        await Register("山田花子");
        // The file holds no readable customer name: it is encrypted.
        Assert.Equal(-1, File.ReadAllBytes(_db.Options.DatabasePath).AsSpan().IndexOf("山田花子"u8));

        var wrongKey = new SqliteCustomerRepository(new SqliteConnectionFactory(_db.Options with { DatabaseKey = "another-key" }));
        await Assert.ThrowsAsync<Microsoft.Data.Sqlite.SqliteException>(() => new InitializeCustomerStoreUseCase(wrongKey).ExecuteAsync());
        Assert.Equal(new[] { "山田花子" }, await Names());
    }
}
