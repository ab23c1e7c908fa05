/*
 * Keeps the user's marker colours, marker sizes and application theme in a string-keyed JSON
 * dictionary in the application-data folder. UserSymbolSettings loads that file once in its static
 * constructor and exposes the values as static properties, falling back to UserSymbolDefaults for
 * each absent key. Each Save method first sets some of those properties and then rewrites the
 * whole file from all eight current values, so a save never drops keys it did not touch.
 * SetApplicationThemeAsync also switches the DevExpress theme of the running application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using Welnevel.Ted.Editor.Widgets.Settings;

namespace Welnevel.Ted.Editor.Settings
{
    public static partial class UserPreferences
    {
        /// <summary>
        /// Relative to the application-data folder; GetPath in the other part of this class makes
        /// it absolute.
        /// </summary>
        private const string UserSymbolSettingsFile = "UserSymbolSettings.json";

        /// <summary>
        /// The factory colours and sizes of snapping, highlighting and error markers.
        /// </summary>
        public static class UserSymbolDefaults
        {
            public static readonly Color SnapColor = Colors.Magenta;
            public static readonly Color SnapVertexColor = Colors.Red;
            public static readonly int SnapVertexSize = 10;
            public static readonly Color FeatureHighlightColor = Colors.Orange;
            public static readonly Color SelectionColor = Colors.Cyan;
            public static readonly Color ErrorColor = Colors.Red;
            public static readonly int ErrorCircleSize = 20;
        }

        /// <summary>
        /// The user's colours, sizes and theme, read from the application-data folder on first use;
        /// a value never saved is the default.
        /// </summary>
        public static class UserSymbolSettings
        {
            /// <summary>
            /// Runs once, on the first access to any member of UserSymbolSettings. If
            /// ColorConverter, int.Parse or Enum.Parse cannot read a stored value, the exception is
            /// thrown here, and the runtime then reports a TypeInitializationException on that
            /// access and on every later one.
            /// </summary>
            static UserSymbolSettings()
            {
                var path = GetPath(UserSymbolSettingsFile);
                // Default serializer settings are enough for a flat string dictionary. An absent
                // file gives an empty dictionary, so every value falls back to its default.
                var stored = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();

                // Reads back what Color.ToString wrote: Colors.Magenta is saved as "#FFFF00FF",
                // and ConvertFromString turns that into the same colour.
                Color ReadColor(string name, Color fallback) =>
                    stored.TryGetValue(name, out var value) ? (Color)ColorConverter.ConvertFromString(value) : fallback;
                int ReadInt(string name, int fallback) =>
                    stored.TryGetValue(name, out var value) ? int.Parse(value) : fallback;

                SnapColor = ReadColor(nameof(SnapColor), UserSymbolDefaults.SnapColor);
                SnapVertexColor = ReadColor(nameof(SnapVertexColor), UserSymbolDefaults.SnapVertexColor);
                SnapVertexSize = ReadInt(nameof(SnapVertexSize), UserSymbolDefaults.SnapVertexSize);
                FeatureHighlightColor = ReadColor(nameof(FeatureHighlightColor), UserSymbolDefaults.FeatureHighlightColor);
                SelectionColor = ReadColor(nameof(SelectionColor), UserSymbolDefaults.SelectionColor);
                ErrorColor = ReadColor(nameof(ErrorColor), UserSymbolDefaults.ErrorColor);
                ErrorCircleSize = ReadInt(nameof(ErrorCircleSize), UserSymbolDefaults.ErrorCircleSize);
                // The theme is stored as the enum member's name, and a missing key gives White.
                ApplicationTheme = stored.TryGetValue(nameof(ApplicationTheme), out var theme)
                    ? (ApplicationTheme)Enum.Parse(typeof(ApplicationTheme), theme)
                    : ApplicationTheme.White;
            }

            /// <summary>
            /// The setters are internal. Setting a value without one of the Save methods below
            /// changes it only until the application restarts.
            /// </summary>
            public static Color SnapColor { get; internal set; }

            public static Color SnapVertexColor { get; internal set; }

            public static int SnapVertexSize { get; internal set; }

            public static Color FeatureHighlightColor { get; internal set; }

            public static Color SelectionColor { get; internal set; }

            public static Color ErrorColor { get; internal set; }

            public static int ErrorCircleSize { get; internal set; }

            public static ApplicationTheme ApplicationTheme { get; internal set; }

            /// <summary>
            /// The DevExpress theme that draws the chosen application theme.
            /// </summary>
            public static Theme DxApplicationTheme
            {
                get
                {
                    // LightGray and DarkGray get their own Office2013 variants; any other value
                    // falls through to plain Office2013.
                    switch (ApplicationTheme)
                    {
                        case ApplicationTheme.LightGray:
                            return Theme.Office2013LightGray;
                        case ApplicationTheme.DarkGray:
                            return Theme.Office2013DarkGray;
                        default:
                            return Theme.Office2013;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the in-memory values first, so the file written below already contains them.
        /// </summary>
        public static Task SaveSnappingSymbolSettingsAsync(Color snapColor, Color snapVertexColor, int snapVertexSize)
        {
            UserSymbolSettings.SnapColor = snapColor;
            UserSymbolSettings.SnapVertexColor = snapVertexColor;
            UserSymbolSettings.SnapVertexSize = snapVertexSize;
            return SaveUserSymbolSettingsAsync();
        }

        public static Task SaveFeatureHighlightSettingsAsync(Color featureHighlightColor, Color selectionColor)
        {
            UserSymbolSettings.FeatureHighlightColor = featureHighlightColor;
            UserSymbolSettings.SelectionColor = selectionColor;
            return SaveUserSymbolSettingsAsync();
        }

        public static Task SaveErrorHighlightSettingsAsync(Color errorColor, int errorCircleSize)
        {
            UserSymbolSettings.ErrorColor = errorColor;
            UserSymbolSettings.ErrorCircleSize = errorCircleSize;
            return SaveUserSymbolSettingsAsync();
        }

        /// <summary>
        /// Switches the running application to the theme and keeps it for the next start.
        /// </summary>
        public static Task SetApplicationThemeAsync(ApplicationTheme theme)
        {
            UserSymbolSettings.ApplicationTheme = theme;
            // Must come after the assignment above, because DxApplicationTheme is computed from
            // ApplicationTheme.
            ThemeManager.ApplicationThemeName = UserSymbolSettings.DxApplicationTheme.Name;
            return SaveUserSymbolSettingsAsync();
        }

        private static Task SaveUserSymbolSettingsAsync()
        {
            // Each key is a property name taken through nameof, matching the names the static
            // constructor reads. Renaming a property therefore keeps both sides aligned, but a
            // value saved under the old name is no longer found.
            return WriteAsync(UserSymbolSettingsFile, new Dictionary<string, string>
            {
                [nameof(UserSymbolSettings.SnapColor)] = UserSymbolSettings.SnapColor.ToString(),
                [nameof(UserSymbolSettings.SnapVertexColor)] = UserSymbolSettings.SnapVertexColor.ToString(),
                [nameof(UserSymbolSettings.SnapVertexSize)] = UserSymbolSettings.SnapVertexSize.ToString(),
                [nameof(UserSymbolSettings.FeatureHighlightColor)] = UserSymbolSettings.FeatureHighlightColor.ToString(),
                [nameof(UserSymbolSettings.SelectionColor)] = UserSymbolSettings.SelectionColor.ToString(),
                [nameof(UserSymbolSettings.ErrorColor)] = UserSymbolSettings.ErrorColor.ToString(),
                [nameof(UserSymbolSettings.ErrorCircleSize)] = UserSymbolSettings.ErrorCircleSize.ToString(),
                [nameof(UserSymbolSettings.ApplicationTheme)] = UserSymbolSettings.ApplicationTheme.ToString()
            });
        }
    }
}
