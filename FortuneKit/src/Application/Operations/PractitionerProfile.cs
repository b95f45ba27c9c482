/*
 * The practitioner's own details printed on reports and cards: brand, name, contact line, the
 * disclaimer closing every report, and the accent colour as #RRGGBB.
 */
namespace FortuneKit.Application.Operations;

public sealed record PractitionerProfile(
    string Brand,
    string PractitionerName,
    string Contact,
    string Disclaimer,
    string AccentColorHex);
