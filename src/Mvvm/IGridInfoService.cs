/*
 * Declares a one-method contract that returns grid rows as a non-generic IList.
 */
using System.Collections;
using DevExpress.Xpf.Grid;

namespace Welnevel.Ted.Editor.Mvvm
{
    public interface IGridInfoService
    {
        /// <summary>
        /// Rows come back untyped, so callers cast each element themselves.
        /// </summary>
        IList GetFilteredAndSortedRows();
    }
}
