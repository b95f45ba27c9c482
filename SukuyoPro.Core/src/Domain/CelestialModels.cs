/*
 * Plain enumerations; ShukuGroup gives each chart's group in compatibility results.
 */
namespace SukuyoPro.Core.Domain;

public enum ShukuGroup
{
    Anju,
    Wazen,
    Akugai,
    Kyusoku,
    Moaku,
    Keiso,
    Goju
}

public enum SankuKind { Mei, Ei, Sui, An, Ki, Sei, Kai, Yu, Shin, Gyo, Tai }
/// <summary>
/// None is the zero value, so an unset SankuDistance defaults to None.
/// </summary>
public enum SankuDistance { None, Near, Middle, Far }
public enum SankuWeek { Yakudo, Hakai, Saisei }
public enum Kuyo { Rago, Doyo, Suiyo, Kinyo, Nichiyo, Kayo, Keito, Getsuyo, Mokuyo }
