/*
 * Attach and Detach share one reflection pass over CscScriptHost's public events, and the attach
 * flag decides whether each handler is added or removed.
 */
using System;
using System.Reflection;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
    /// <summary>
    /// Connects a script host's layout events to a change tracker: each event goes to the tracker's
    /// public handler named "Script" + the event name (TabActivate to ScriptTabActivate).
    /// </summary>
    internal static class ScriptHostEvents
    {
        internal static void Attach(CscScriptHost host, ScriptChangeTrackerBase tracker)
        {
            Connect(host, tracker, true);
        }

        internal static void Detach(CscScriptHost host, ScriptChangeTrackerBase tracker)
        {
            Connect(host, tracker, false);
        }

        private static void Connect(CscScriptHost host, ScriptChangeTrackerBase tracker, bool attach)
        {
            // A null host is ignored rather than failing.
            if (host == null)
            {
                return;
            }

            foreach (EventInfo hostEvent in typeof(CscScriptHost).GetEvents())
            {
                MethodInfo handler = tracker.GetType().GetMethod("Script" + hostEvent.Name);
                // The lookup uses the tracker's runtime type. Because throwOnBindFailure is false,
                // a method that does not fit the event's delegate type gives null, and that event
                // is skipped.
                Delegate handlerDelegate = handler == null ? null : Delegate.CreateDelegate(hostEvent.EventHandlerType, tracker, handler, false);
                if (handlerDelegate == null)
                {
                    continue;
                }

                if (attach)
                {
                    hostEvent.AddEventHandler(host, handlerDelegate);
                }
                else
                {
                    // Delegates bound to the same target and method compare equal, so Detach
                    // removes what Attach added.
                    hostEvent.RemoveEventHandler(host, handlerDelegate);
                }
            }
        }
    }
}
