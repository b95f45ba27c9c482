/*
 * What marks the app's backup files: the magic text recorded in every backup, the name of the
 * metadata entry inside it, and the prefix of the temporary files written while backing up or
 * restoring.
 */
namespace FortuneKit.Security;

public sealed record BackupFormatOptions(string Magic, string MetadataFileName, string TempFilePrefix);
