/*
 * Small helpers for the view models: appending a sequence to an observable collection and checking
 * whether a string parses as a Version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Selbedex.AdvInstVSIntegration.ProjectEditor.ViewModel
{
    public static class Extensions
    {
        public static void AddRange<T>(this ObservableCollection<T> aCol, IEnumerable<T> aNewCol)
        {
            // A null sequence is ignored; each item added raises its own collection change
            // notification.
            if (aNewCol == null)
            {
                return;
            }
            foreach (T lItem in aNewCol)
            {
                aCol.Add(lItem);
            }
        }

        public static bool IsValidVersion(this string aThis)
        {
            return Version.TryParse(aThis, out _);
        }
    }
}
