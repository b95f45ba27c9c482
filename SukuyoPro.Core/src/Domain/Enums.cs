/*
 * Special-day kinds with fixed explicit values (None is the zero default) and the choice of
 * yearly-fortune method.
 */
namespace SukuyoPro.Core.Domain;

public enum SpecialDayKind
{
    None = 0,
    Kanro = 1,
    Kongobu = 2,
    Rasetsu = 3
}

public enum YearFortuneMethod
{
    YearShuku27,
    KuyoRyunen
}
