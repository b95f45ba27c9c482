/*
 * Pins the process culture to the Gregorian calendar with "/" as the date separator, so dates
 * written with "yyyy/MM/dd" show western years (not Japanese era years) and parse back with the
 * invariant culture. The rest of the user's culture (names, number format) is kept.
 */
using System.Globalization;

namespace FortuneKit.Application.Startup;

public static class AppCulture
{
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
        if (culture.DateTimeFormat.Calendar is not GregorianCalendar)
        {
            // A culture that offers no Gregorian calendar gives way to the invariant culture.
            var gregorian = culture.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault();
            if (gregorian is null)
            {
                culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            }
            else
            {
                culture.DateTimeFormat.Calendar = gregorian;
            }
        }

        culture.DateTimeFormat.DateSeparator = "/";
        CultureInfo.CurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
    }
}
