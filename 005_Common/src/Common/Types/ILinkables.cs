/*
 * Exposes a sequence of linkable items for callers to enumerate.
 */
using System.Collections.Generic;

namespace Common.Types
{
    public interface ILinkables
    {
        IEnumerable<ILinkable> GetLinkables();
    } 
}
