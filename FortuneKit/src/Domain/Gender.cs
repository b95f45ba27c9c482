/*
 * The sex recorded with a birth profile; Unknown is kept when none was given.
 */
namespace FortuneKit.Domain;

public enum Gender
{
    Male,
    Female,
    Unknown
}
