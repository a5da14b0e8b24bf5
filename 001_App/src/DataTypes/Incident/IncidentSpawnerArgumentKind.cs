/*
 * Value kinds an incident spawner argument can have, scalar or list.
 */
namespace App.DataTypes.Incident
{
    public enum IncidentSpawnerArgumentKind
    {
        STRING,
        INT,
        FLOAT,
        BOOL,
        STRINGS,
        RESOURCES
    }
}
