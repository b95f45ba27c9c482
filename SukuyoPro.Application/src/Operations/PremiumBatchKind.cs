/*
 * Lists the premium batch kinds, with Techo as the zero default.
 */
namespace SukuyoPro.Application.Operations;

public enum PremiumBatchKind
{
    Techo = 0,
    Diff,
    Monthly
}
