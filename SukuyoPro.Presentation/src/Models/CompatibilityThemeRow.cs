/*
 * Pairs one theme's numeric score with its grade text in an immutable record.
 */
namespace SukuyoPro.Presentation.Models;

public sealed record CompatibilityThemeRow(
    string Theme,
    int Score,
    string Grade);
