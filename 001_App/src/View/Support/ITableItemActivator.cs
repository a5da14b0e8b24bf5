/*
 * Activates or deactivates a TableItem, with an optional completion callback that defaults to
 * null.
 */
using System;

namespace View.Support
{
    public interface ITableItemActivator
    {
        void Deactivate(App.BehaviourX.Table.TableItem tableItem, Action onDone = null);

        void Activate(App.BehaviourX.Table.TableItem tableItem, Action onDone = null);
    }
}
