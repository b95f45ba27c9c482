/*
 * Defines the two lecturer-kit levels, which set the focus steps and quiz length in
 * LecturerKitContentBuilder, and the PDF export boundary for the kit.
 */
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;
using SukuyoPro.Core.Services;

namespace SukuyoPro.Application.Operations;

/// <summary>講師キット（組込版）の初級/中級。</summary>
public enum LecturerKitLevel
{
    Beginner,
    Intermediate
}

/// <summary>講師キット PDF を書き出す境界。</summary>
public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}
