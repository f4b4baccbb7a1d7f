/*
 * Holds achievement id strings as constants in a static class that cannot be instantiated, grouped
 * into item, worker and other goals.
 */
using UnityEngine;

public static class Achievements
{
    // Achievement ids about items
    public const string FirstTrash = "ACH_FIRST_TRASH";
    public const string Sea = "ACH_SEA";
    public const string GoldenWhale = "ACH_GOLDEN_WHALE";
    public const string GoldenTrash = "ACH_GOLDEN_TRASH";

    //Achievement ids about workers
    public const string Dog = "ACH_DOG";
    public const string Bike = "ACH_BIKE";
    public const string Gorilla = "ACH_GORILLA";
    public const string Chad = "ACH_CHAD";
    public const string DyingDog = "ACH_DYING_DOG";
    public const string Tank = "ACH_TANK";

    // Other
    public const string UnknownSuperPollution = "ACH_UNKNOWN";
    public const string TheEnd = "ACH_THE_END";
    public const string HiddenSkill = "ACH_HIDDEN_SKILL";
    public const string FullSkillTree = "ACH_FULL_SKILL_TREE";

}
