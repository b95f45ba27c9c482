/*
 * Declares a single-method boundary for exporting the follow-up center PDF.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>フォローセンター PDF を書き出す境界。</summary>
public interface IFollowUpCenterPdfExporter
{
    FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request);
}
