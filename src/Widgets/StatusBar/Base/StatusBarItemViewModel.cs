/*
 * Abstract base for status bar item view models: each item fixes its position and order once, at
 * construction, and subclasses supply its visibility and text.
 */
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Widgets.StatusBar.Base
{
    public abstract class StatusBarItemViewModel : ViewModelBase
    {
        public StatusBarPosition Position
        {
            get; private set;
        }

        /// <summary>
        /// Gets lower item's order number.
        /// </summary>
        public int Order
        {
            get; private set;
        }

        protected StatusBarItemViewModel(StatusBarPosition position, int order)
        {
            Position = position;
            Order = order;
        }

        /// <summary>
        /// Computed values; the subclasses raise change notifications for them whenever their
        /// backing state changes.
        /// </summary>
        public abstract bool IsVisible { get; }
        public abstract string Content { get; }
    }
}
