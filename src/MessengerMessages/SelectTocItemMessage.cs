/*
 * Immutable payload naming one table-of-contents item; the constructor rejects null with
 * ArgumentNullException.
 */
using System;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class SelectTocItemMessage
    {
        public readonly TocItemViewModel TocItem;

        public SelectTocItemMessage(TocItemViewModel tocItem)
        {
            if (tocItem == null)
            {
                throw new ArgumentNullException("tocItem");
            }

            TocItem = tocItem;
        }
    }
}
