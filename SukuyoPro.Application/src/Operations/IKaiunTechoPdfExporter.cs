/*
 * Declares a single-method boundary that turns a KaiunTechoPdfRequest into a PDF result.
 */
using SukuyoPro.Application.Readings;
using SukuyoPro.Core.Domain;

namespace SukuyoPro.Application.Operations;

/// <summary>開運手帳 PDF を書き出す境界。</summary>
public interface IKaiunTechoPdfExporter
{
    KaiunTechoPdfResult Export(KaiunTechoPdfRequest request);
}
