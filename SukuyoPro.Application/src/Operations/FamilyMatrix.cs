/*
 * Fixes the family table's member range at three to six inclusive, and declares the single-call
 * PDF export for that table.
 */
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Application.Operations;

/// <summary>家族関係表の対象人数（最小3・最大6）。</summary>
public static class FamilyMatrixLimits
{
    public const int MinMembers = 3;
    public const int MaxMembers = 6;
}

/// <summary>家族関係表 PDF を書き出す境界。</summary>
public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}
