using FortuneKit.Domain;

namespace SukuyoPro.Core.Domain;

/// <summary>出生情報。</summary>
/// <param name="BirthTime">null は出生時刻未入力。</param>
public sealed record BirthProfile(
    string DisplayName,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender);
