// Stand-in for MahApps.Metro's Invoke extension on DispatcherObject, which is not served here.
using System;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
    {
    public static class DispatcherObjectExtensions
        {
        /// <summary>
        /// Runs the action on the object's dispatcher thread, at once when already there.
        /// </summary>
        public static void Invoke(this DispatcherObject dispatcherObject, Action invokeAction)
            {
            if (dispatcherObject.Dispatcher.CheckAccess())
                invokeAction();
            else
                dispatcherObject.Dispatcher.Invoke(invokeAction);
            }
        }
    }
