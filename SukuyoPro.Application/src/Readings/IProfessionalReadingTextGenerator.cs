/*
 * Declares reading-text generation, either for one chart with a theme string or for a
 * compatibility result.
 */
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Application.Readings;

/// <summary>鑑定文（個人・相性）を生成する境界。</summary>
public interface IProfessionalReadingTextGenerator
{
    string Generate(SukuyoChart chart, string theme);
    string GenerateCompatibility(SukuyoCompatibilityResult result);
}
