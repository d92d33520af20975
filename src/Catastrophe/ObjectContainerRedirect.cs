/*
 * Adapts a plain list of indexed objects to the widget container interface. Removing a widget
 * takes it out of the list and renumbers every later item so that each ListIndex matches its
 * position. Reformat does nothing.
 */
using System;
using System.Collections.Generic;

namespace Catastrophe
{
    /// <summary>
    /// Redirects container level operations to existing object lists
    /// </summary>
    internal class ObjectContainerRedirect<T> : IWidgetContainerUI where T : IListIndex
    {
        private List<T> mObjectList;

        public ObjectContainerRedirect(List<T> list)
        {
            mObjectList = list;
        }

        public void Reformat()
        {
        }

        public void Remove(IWidgetUI widgetToRemove)
        {
            // The widget is cast through object to T before the list is searched.
            int idx = mObjectList.IndexOf((T)(object)widgetToRemove);
            mObjectList.RemoveAt(idx);
            // Only the items after the removed one move down, so renumbering starts at idx; e.g.
            // removing index 1 of four items renumbers old 2 and 3 to 1 and 2.
            for (int i = idx; i < mObjectList.Count; i++)
            {
                T obj = mObjectList[i];
                obj.ListIndex = i;
            }
        }

        public void RemoveAll()
        {
            mObjectList.Clear();
        }
    }
}
