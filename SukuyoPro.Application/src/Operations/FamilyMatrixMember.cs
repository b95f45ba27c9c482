using FortuneKit.Application.Operations;
using SukuyoPro.Core.Domain;
using SukuyoPro.Application.Operations;

namespace SukuyoPro.Application.Operations;

/// <summary>
/// 家族並列比較用マトリクス PDF に渡す1人分の入力。
/// </summary>
public sealed record FamilyMatrixMember(string DisplayName, SukuyoChart Chart);
