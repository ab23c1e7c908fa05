/*
 * Small helpers: a delay that ends quietly when cancelled, and the screen DPI read through
 * reflection from non-public SystemParameters properties.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Widgets.Dialogs;

namespace Welnevel.Ted.Editor.Helpers
{
	public static class Utils
	{
		public static async Task SafeDelay(int milliseconds, CancellationToken cancellationToken)
		{
			await SafeDelay(TimeSpan.FromMilliseconds(milliseconds), cancellationToken);
		}

		/// <summary>
		/// Cancellation is swallowed, so a cancelled delay returns normally and callers must check
		/// the token themselves.
		/// </summary>
		public static async Task SafeDelay(TimeSpan timeSpan, CancellationToken cancellationToken)
        {
            try
            {
                await Task.Delay(timeSpan, cancellationToken);
            }
            catch (TaskCanceledException)
            {}
        }

        public static int GetDpiX()
        {
            // Reads the non-public static DpiX property and unboxes it to int.
            return (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic 
                                                                    | BindingFlags.Static)
                .GetValue(null, null);
        }

        public static int GetDpiY()
        {
            // Reads the non-public static property named Dpi.
            return (int)typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic
                                                                    | BindingFlags.Static)
                .GetValue(null, null);
        }
	}
}
