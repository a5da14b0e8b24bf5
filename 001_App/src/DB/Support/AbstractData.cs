/*
 * Declares an empty abstract base class, AbstractData, with no members.
 */
namespace App.DB.Support {
    public abstract class AbstractData {
    }
}
