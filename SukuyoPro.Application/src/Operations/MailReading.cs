/*
 * Declares two boundaries for mail templates: exporting them as a PDF, and loading or saving the
 * whole template set at once.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>メールテンプレート PDF を書き出す境界。</summary>
public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}

/// <summary>メールテンプレートの文章セット永続化境界。</summary>
public interface IMailTemplateStore
{
    MailTemplateSet Load();
    void Save(MailTemplateSet templates);
}
