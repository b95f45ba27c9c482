/*
 * Writes a client reading to disk as plain text or RTF and returns the path, byte size and a
 * message. The content comes whole from the builder that matches the format. The code here only
 * validates the request, names the file and picks the encoding.
 */
using FortuneKit.Pdf;
using SukuyoPro.Application.Operations;

namespace SukuyoPro.Pdf;

/// <summary>
/// 鑑定文をテキストファイル（.txt／.rtf）として書き出す。組成そのものは
/// <see cref="PlainTextReportBuilder"/>／<see cref="RtfReportBuilder"/>（Application層）が担い、
/// このクラスはファイル名の安全化とディスクへの書き込みのみを受け持つ。
/// </summary>
public sealed class TextReportExporter : ITextReportExporter
{
    /// <summary>プレミアム版ビルド。</summary>
    private const bool IsPremiumBuild = true;

    public TextReportExportResult Export(TextReportExportRequest request)
    {
        // The customer name leads the file name, so a blank one is refused before any directory is
        // created.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);

        // Any format other than Rtf falls back to plain text.
        var isRtf = request.Format == TextReportFormat.Rtf;

        var content = isRtf
            ? RtfReportBuilder.Build(request)
            : PlainTextReportBuilder.Build(request);

        var extension = isRtf ? "rtf" : "txt";
        // The timestamp is to the second: the same customer twice within one second yields the
        // same name, and File.WriteAllText replaces an existing file.
        var safeFileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定文.{extension}");
        var filePath = Path.Combine(request.OutputDirectory, safeFileName);

        // RTFはBOMなしのUTF-8で書き出す。
        // .txtはUTF-8 BOM付きにして、メモ帳等でも文字化けさせない。
        var encoding = isRtf
            ? new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
            : new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true);

        File.WriteAllText(filePath, content, encoding);

        // Length is the size on disk in bytes, so a .txt result includes the three-byte BOM on top
        // of the text.
        var fileInfo = new FileInfo(filePath);
        var note = isRtf
            ? "Wordで開けるリッチテキスト（.rtf）を作成しました。"
            : "整形テキスト（.txt）を作成しました。";

        return new TextReportExportResult(filePath, fileInfo.Length, DateTimeOffset.Now, note);
    }
}
