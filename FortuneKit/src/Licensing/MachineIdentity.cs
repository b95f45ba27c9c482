/*
 * The one place that turns a machine binding text ("MachineName|UserName") into the machine hash
 * that activation requests carry and license checks compare, so both always agree.
 */
using System.Security.Cryptography;
using System.Text;

namespace FortuneKit.Licensing;

public static class MachineIdentity
{
    /// <summary>このPC・このユーザーの紐付けテキスト（MachineName|UserName）。</summary>
    public static string CurrentBinding => $"{Environment.MachineName}|{Environment.UserName}";

    /// <summary>紐付けテキストの SHA-256（小文字16進）。名前そのものは申請コードに載らない。</summary>
    public static string Hash(string binding) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(binding)));
}
