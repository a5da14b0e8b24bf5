/*
 * Two enums: the kinds of effect a persona trait can have, and how an effect's value is applied.
 * Values follow declaration order, so NONE is 0 and inserting an entry shifts every later value.
 */
namespace App.DataTypes.Trait
{
    public enum PersonaTraitEffectKind
    {
        NONE,
        SESSION_MODIFICATOR,
        SESSION_EFFECT,
        EFFECT,
        WALK_SPEED,
        SESSION_TIME,
        TIME_EFFECT,
        STAY_ON_STATION,
        SELF_REJECT_TIME,
        GARBAGE_SPEED_FACTOR,
        SESSION_OBJECT_EFFECT,
        COST,
        IGNORE_OBJECT,
        IGNORE_BLOCK,
        SESSION_PROTAGONIST_EFFECT,
        WAIT_EFFECT,
        AWARD_EFFECT,
        ONLY_OBJECT,
        IGNORE_REVIEW_REASON,
        IGNORE_GOAL,
        SALARY_EFFECT,
        WORK_SESSION_TIME,
        ADD_DOCUMENT,
        WORK_PRODUCTION_TIME,
        WORK_PRODUCTION_EFFECT,
        WORK_COST,
        WORK_SESSION_EFFECT,
        WORK_SESSION_OBJECT_EFFECT,
        TAG,
        DATA,
        GOAL,
        NO_SLEEP_EFFECT,
        SLEEP_EFFECT,
        PATIENCE_OVER_EFFECT,
        POSITIVE_REVIEW_EFFECT,
        NEGATIVE_REVIEW_EFFECT,

        TEMPORARY_SESSION_OBJECT_EFFECT,
        WORK_TEMPORARY_SESSION_OBJECT_EFFECT
    }

    public enum PersonaTraitEffectKindChange
    {
        ABSOLUTE,
        FACTOR,
        /// <summary>
        /// Alias, so VALUE and ABSOLUTE are both 0 and FACTOR is 1.
        /// </summary>
        VALUE = ABSOLUTE
    }
}
