/*
 * Refresh blocks until the element's dispatcher runs an empty delegate at Render priority, so
 * pending rendering is processed and the control redraws during long UI-thread work.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Nexo_Import_Towarow_XLS
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void Refresh(this UIElement uiElement)
        {
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
