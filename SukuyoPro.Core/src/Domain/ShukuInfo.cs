/*
 * Immutable record of one mansion's identity, group and descriptive text; equality compares every
 * field.
 */
namespace SukuyoPro.Core.Domain;

public sealed record ShukuInfo(
    int Id,
    string Name,
    string ShortName,
    string Kana,
    string Sanskrit,
    ShukuGroup Group,
    string GroupName,
    string Shijin,
    string Keywords,
    string ShortSummary);
