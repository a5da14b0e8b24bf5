/*
 * Picks which value a faker produces, from EMPTY at 0 through RACE_ATTR. Values follow declaration
 * order, so any stored integer depends on this order staying the same.
 */
namespace Game
{
    public enum GameFakerMethod
    {
        EMPTY,
        AGE,
        DOB,
        GALAXY_PASS_UID,
        GALAXY_PASS_EXPIRED_AT,
        GALAXY_PASS_ISSUED_AT,
        NAME,
        SPACESHIP,
        SPACESHIP_CLASS,
        SEX,
        HEIGHT,
        DNA,
        MONEY,
        FROM_PLANET,
        PROFESSION,
        RACE,
        NOW_DATE,
        UID,
        PERSONA,
        EXPIRED_AT,
        PERSONA_VARIANT,
        VISIT_PURPOSE,
        SERIAL_ID,
        TRAITS,
        LOGO,
        WEIGHT,
        RACE_ATTR,
    }
}
