/*
 * Loads eight custom mouse cursors from .cur files embedded as application resources and hands
 * them out through static properties. Init must run first: it reads each file through a pack URI
 * and wraps its stream in a Cursor. When a resource lookup returns null, it falls back to the
 * system Cross cursor for the five cross variants or to the system Arrow for the three selection
 * variants. Every getter checks the shared _initialized flag and throws InvalidOperationException
 * until Init has completed, so the call order is enforced at runtime.
 */
namespace Welnevel.Ted.Editor.Assets
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Resources;

    public class CustomCursors
    {
        /// <summary>
        /// Set only at the end of Init, after all eight fields are assigned; it guards every getter
        /// and makes repeated Init calls return at once.
        /// </summary>
        private static bool _initialized;
        
        private static Cursor _cross;
        /// <summary>
        /// Throws until Init has run; afterwards returns the loaded cursor or the system fallback,
        /// never null, since Init assigns a non-null Cursor to each field.
        /// </summary>
        public static Cursor Cross
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _cross;
            }
        }
        
        private static Cursor _crossRotated;
        public static Cursor CrossRotated
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _crossRotated;
            }
        }
        
        private static Cursor _crossBan;
        public static Cursor CrossBan
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _crossBan;
            }
        }
        
        private static Cursor _crossMinus;
        public static Cursor CrossMinus
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _crossMinus;
            }
        }
        
        private static Cursor _crossTimes;
        public static Cursor CrossTimes
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _crossTimes;
            }
        }
        
        private static Cursor _selection;
        public static Cursor Selection
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _selection;
            }
        }
        
        private static Cursor _selectionInfo;
        public static Cursor SelectionInfo
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _selectionInfo;
            }
        }
        
        private static Cursor _selectionBan;
        public static Cursor SelectionBan
        {
            get
            {
                if (!_initialized)
                {
                    throw new InvalidOperationException("Custom cursors ar not initialized!");
                }
                return _selectionBan;
            }
        }
        
        /// <summary>
        /// A second call after a successful one returns immediately and keeps the Cursor objects
        /// already created.
        /// </summary>
        public static void Init()
        {
            if (_initialized)
            {
                return;
            }

            // Each pack URI names a file under Assets/Cursors in the application's resources; a
            // lookup that yields null selects the fallback below instead of failing.
            StreamResourceInfo crossAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/cross.cur"));
            StreamResourceInfo crossRotatedAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/cross_rotated.cur"));
            StreamResourceInfo crossBanAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/cross_ban.cur"));
            StreamResourceInfo crossMinusAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/cross_minus.cur"));
            StreamResourceInfo crossTimesAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/cross_times.cur"));
            StreamResourceInfo selectionAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/selection_arrow.cur"));
            StreamResourceInfo selectionInfoAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/selection_info.cur"));
            StreamResourceInfo selectionBanAsset = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Cursors/selection_ban.cur"));

            // Example: if cross_ban.cur is not found, crossBanAsset is null, so _crossBan becomes
            // System.Windows.Input.Cursors.Cross and the CrossBan property then looks exactly like
            // Cross.
            _cross = crossAsset != null ? new Cursor(crossAsset.Stream) : System.Windows.Input.Cursors.Cross;
            _crossRotated = crossRotatedAsset != null ? new Cursor(crossRotatedAsset.Stream) : System.Windows.Input.Cursors.Cross;
            _crossBan = crossBanAsset != null ? new Cursor(crossBanAsset.Stream) : System.Windows.Input.Cursors.Cross;
            _crossMinus = crossMinusAsset != null ? new Cursor(crossMinusAsset.Stream) : System.Windows.Input.Cursors.Cross;
            _crossTimes = crossTimesAsset != null ? new Cursor(crossTimesAsset.Stream) : System.Windows.Input.Cursors.Cross;
            // The three selection cursors fall back to the system Arrow rather than Cross.
            _selection = selectionAsset != null ? new Cursor(selectionAsset.Stream) : System.Windows.Input.Cursors.Arrow;
            _selectionInfo = selectionInfoAsset != null ? new Cursor(selectionInfoAsset.Stream) : System.Windows.Input.Cursors.Arrow;
            _selectionBan = selectionBanAsset != null ? new Cursor(selectionBanAsset.Stream) : System.Windows.Input.Cursors.Arrow;

            // The flag is set last, so if any load above throws, it stays false: the getters keep
            // throwing, and the next Init call repeats every load.
            _initialized = true;
        }
    }
}
