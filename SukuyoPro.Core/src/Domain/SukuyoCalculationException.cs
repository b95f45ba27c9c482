/*
 * Distinct exception type for chart calculation failures; the second constructor keeps the
 * underlying error as the inner exception.
 */
namespace SukuyoPro.Core.Domain;

public sealed class SukuyoCalculationException : Exception
{
    public SukuyoCalculationException(string message) : base(message)
    {
    }

    public SukuyoCalculationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
