/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a WorkSpec via
 * Universe.GetWork.
 */
using App.DataTypes.Work;
using App.DB.Support;

namespace App.DB.Custom
{
    public class WorkSpecCustomType : AbstractScriptableCustomType<WorkSpec>
    {
        protected override WorkSpec FindScriptableObject(string value) => Universe.GetWork(value);
    }
}
