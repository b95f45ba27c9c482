/*
 * The program's default practitioner profile: used for reports and cards until the practitioner
 * saves their own, and whenever a request carries no profile.
 */
using FortuneKit.Application.Operations;

namespace SukuyoPro.Application.Operations;

public static class SukuyoBranding
{
    public static PractitionerProfile DefaultProfile { get; } = new(
        Brand: "宿曜占星術 鑑定",
        PractitionerName: "",
        Contact: "",
        Disclaimer: "・本書は宿曜占星術に基づく傾向の整理であり、将来の出来事を保証・断定するものではありません。\n" +
                    "・医療・法律・投資など専門的な判断が必要な事柄は、各分野の専門家にご相談ください。",
        AccentColorHex: "#0E6E5C");
}
