/*
 * Saves and restores the user's settings in two stores. Window position, last changeset id and the
 * TOC column layout go through Properties.Settings.Default, and Save is called on each change.
 * Per-changeset project settings, changeset markers, custom layer symbols and selected attributes
 * are JSON files under the user's application-data folder. All of these files pass through
 * ReadAsync and WriteAsync with one shared serializer configuration. Save methods that change one
 * entry of a keyed file load the whole file, change that entry and rewrite the file; a missing
 * file loads as null or as an empty collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ESRI.ArcGIS.Client.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welnevel.Ted.Common;
using Welnevel.Ted.Editor.Widgets.Changesets;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Wpf.Core.Helpers;

namespace Welnevel.Ted.Editor.Settings
{
    /// <summary>
    /// The user's own settings. The main window's position, the last opened changeset and the TOC
    /// column layout live in the user settings of the application; everything else is kept as
    /// JSON files in the user's application-data folder. A missing file reads as "nothing saved".
    /// </summary>
    public static partial class UserPreferences
    {
        /// <summary>
        /// A folder, relative to the application-data folder, that holds one file per changeset,
        /// named by the changeset's id.
        /// </summary>
        private const string ProjectSettingsDirectory = "ProjectSettings";
        private const string ChangesetUserMarkersFile = "ChangesetUserMarkers.json";
        private const string CustomSymbologyFile = "CustomSymbology.json";
        private const string SelectedFeatureAttributesFile = "SelectedFeatureAttributes.json";

        /// <summary>
        /// Shared by every read and write here. It gives indented output, names properties as
        /// declared whatever their DataContract attributes, and writes enums as camel-cased names
        /// through StringEnumConverter.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ContractResolver = new IgnoreDataContractAttributeContractResolver(),
            Converters = new JsonConverter[] { new CustomSymbolJsonConverter(), new StringEnumConverter { CamelCaseText = true } }
        };

        #region Application user settings

        /// <summary>
        /// Bounds are taken from the restored window when it is maximised or minimised, so it
        /// comes back at its normal size; a minimised window is remembered as normal.
        /// </summary>
        public static void SaveMainWindowPosition()
        {
            var window = Application.Current.MainWindow;
            var bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.Width, window.Height)
                : window.RestoreBounds;
            var settings = Properties.Settings.Default;

            settings.WindowTop = bounds.Top;
            settings.WindowLeft = bounds.Left;
            settings.WindowHeight = bounds.Height;
            settings.WindowWidth = bounds.Width;
            settings.WindowState = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
            settings.Save();
        }

        /// <summary>
        /// Null until a changeset has been opened (the stored 0).
        /// </summary>
        public static int? LoadLastChangesetId()
        {
            var changesetId = Properties.Settings.Default.LastOpenedChangesetId;
            // Because 0 maps to null, saving the id 0 also reads back as null.
            return changesetId == 0 ? (int?)null : changesetId;
        }

        public static void SaveLastChangesetId(int changesetId)
        {
            Properties.Settings.Default.LastOpenedChangesetId = changesetId;
            Properties.Settings.Default.Save();
        }

        public static TocGridConfiguration LoadTocGridConfiguration()
        {
            var settings = Properties.Settings.Default;
            // Each call builds a new instance from the application settings, so the class's own
            // field defaults are always overwritten.
            return new TocGridConfiguration
            {
                FeatureTypeCodeColumnWidth = settings.TocFeatureTypeCodeColumnWidth,
                EditableColumnWidth = settings.TocEditableColumnWidth,
                SelectableColumnWidth = settings.TocSelectableColumnWidth,
                SnappableColumnWidth = settings.TocSnappableColumnWidth,
                IsFeatureTypeCodeColumnHidden = settings.TocIsFeatureTypeCodeColumnHidden
            };
        }

        public static void SaveTocGridConfiguration(TocGridConfiguration configuration)
        {
            // Settings.Save persists all five values together, along with any other pending
            // changes to the application settings.
            var settings = Properties.Settings.Default;
            settings.TocFeatureTypeCodeColumnWidth = configuration.FeatureTypeCodeColumnWidth;
            settings.TocEditableColumnWidth = configuration.EditableColumnWidth;
            settings.TocSelectableColumnWidth = configuration.SelectableColumnWidth;
            settings.TocSnappableColumnWidth = configuration.SnappableColumnWidth;
            settings.TocIsFeatureTypeCodeColumnHidden = configuration.IsFeatureTypeCodeColumnHidden;
            settings.Save();
        }

        #endregion

        #region Per changeset

        /// <summary>
        /// Null when nothing was saved for the changeset.
        /// </summary>
        public static Task<ProjectSettings> LoadProjectSettings(int changesetId, CancellationToken cancellationToken)
        {
            // The token cancels only the file read; deserialising is not cancellable.
            return ReadAsync<ProjectSettings>(GetProjectSettingsFile(changesetId), cancellationToken);
        }

        public static Task SaveProjectSettings(int changesetId, int? targetLayerId, IEnumerable<int> visibleLayerIds,
                                               IEnumerable<int> snappableLayerIds, IEnumerable<int> selectableLayerIds,
                                               IEnumerable<int> editableLayerIds, IDictionary<int, double> layerOpacities,
                                               IEnumerable<int> expandedGroupIds, Envelope extent)
        {
            // The id lists are copied with ToList, so lazy sequences are enumerated now, before
            // the caller can change their source; layerOpacities is stored as passed. The extent
            // is flattened into its four coordinates.
            return WriteAsync(GetProjectSettingsFile(changesetId), new ProjectSettings
            {
                TargetLayerId = targetLayerId,
                VisibleLayerIds = visibleLayerIds.ToList(),
                SnappableLayerIds = snappableLayerIds.ToList(),
                SelectableLayerIds = selectableLayerIds.ToList(),
                EditableLayerIds = editableLayerIds.ToList(),
                LayerOpacities = layerOpacities,
                ExpandedGroupIds = expandedGroupIds.ToList(),
                XMin = extent.XMin,
                YMin = extent.YMin,
                XMax = extent.XMax,
                YMax = extent.YMax
            });
        }

        /// <summary>
        /// SaveChangesetUserMarker also calls this, so the result must be a dictionary it can edit.
        /// </summary>
        public static async Task<IDictionary<int, ChangesetUserMarker>> LoadChangesetUserMarkers()
        {
            // Newtonsoft writes dictionary keys as JSON property names, so the int changeset ids
            // round-trip through their string form.
            return await ReadAsync<Dictionary<int, ChangesetUserMarker>>(ChangesetUserMarkersFile) ?? new Dictionary<int, ChangesetUserMarker>();
        }

        /// <summary>
        /// A null marker removes the changeset's marker.
        /// </summary>
        public static async Task SaveChangesetUserMarker(int changesetId, ChangesetUserMarker? marker)
        {
            // Load, change one entry, write everything back, so the markers of other changesets
            // are kept. ChangesetUserMarker is a value type, hence HasValue.
            var markers = await LoadChangesetUserMarkers();
            if (marker.HasValue)
                markers[changesetId] = marker.Value;
            else
                markers.Remove(changesetId);
            await WriteAsync(ChangesetUserMarkersFile, markers);
        }

        /// <summary>
        /// Forgets the project settings and markers of every changeset.
        /// </summary>
        public static void ResetChangesetsSettings()
        {
            var projectSettingsDirectory = GetPath(ProjectSettingsDirectory);
            // The folder is deleted recursively together with every changeset's file. The
            // existence check comes first because Directory.Delete throws on a missing folder,
            // whereas File.Delete does nothing when the file is absent.
            if (Directory.Exists(projectSettingsDirectory))
                Directory.Delete(projectSettingsDirectory, true);
            File.Delete(GetPath(ChangesetUserMarkersFile));
        }

        private static string GetProjectSettingsFile(int changesetId)
        {
            // Relative path: changeset 42 gives ProjectSettings\42.json under the application-data
            // folder.
            return Path.Combine(ProjectSettingsDirectory, changesetId + ".json");
        }

        #endregion

        #region Per layer

        /// <summary>
        /// The user's symbols keyed by the layers' unique ids; empty when there are none.
        /// </summary>
        public static async Task<IDictionary<string, CustomSymbol>> LoadCustomSymbology()
        {
            // A missing file and a file holding JSON null both give an empty dictionary.
            return await ReadAsync<Dictionary<string, CustomSymbol>>(CustomSymbologyFile) ?? new Dictionary<string, CustomSymbol>();
        }

        /// <summary>
        /// Replaces the whole custom symbology.
        /// </summary>
        public static Task SaveCustomSymbology(IDictionary<string, CustomSymbol> customSymbols)
        {
            // Overwrites the file with exactly these entries; any layer not in the dictionary
            // loses its custom symbol.
            return WriteAsync(CustomSymbologyFile, customSymbols);
        }

        /// <summary>
        /// Sets one layer's symbol; a null symbol gives the layer its own symbology back.
        /// </summary>
        public static async Task SaveCustomSymbology(string layerUniqueId, CustomSymbol customSymbol)
        {
            // Reloads the file so the change is applied on top of the symbols of all other layers.
            var customSymbols = await LoadCustomSymbology();
            if (customSymbol != null)
                customSymbols[layerUniqueId] = customSymbol;
            else
                customSymbols.Remove(layerUniqueId);
            await SaveCustomSymbology(customSymbols);
        }

        public static void ResetCustomSymbology()
        {
            // Afterwards LoadCustomSymbology returns an empty dictionary.
            File.Delete(GetPath(CustomSymbologyFile));
        }

        /// <summary>
        /// Names of the attributes last checked for the layer in the selection by attributes.
        /// </summary>
        public static async Task<IEnumerable<string>> LoadSelectedFeatureAttributes(string layerUniqueId)
        {
            var selectedAttributes = await ReadAsync<Dictionary<string, List<string>>>(SelectedFeatureAttributesFile);
            List<string> fieldNames = null;
            // Empty when the file is missing or has no entry for the layer; otherwise the stored
            // list is returned as read.
            return selectedAttributes != null && selectedAttributes.TryGetValue(layerUniqueId, out fieldNames)
                ? fieldNames
                : Enumerable.Empty<string>();
        }

        public static async Task SaveSelectedFeatureAttributes(string layerUniqueId, IEnumerable<string> fieldNames)
        {
            // Replaces only this layer's list with a ToList copy; the entries for other layers are
            // kept.
            var selectedAttributes = await ReadAsync<Dictionary<string, List<string>>>(SelectedFeatureAttributesFile)
                                     ?? new Dictionary<string, List<string>>();
            selectedAttributes[layerUniqueId] = fieldNames.ToList();
            await WriteAsync(SelectedFeatureAttributesFile, selectedAttributes);
        }

        #endregion

        #region Files

        private static string GetPath(string relativePath)
        {
            // Every relative name in this class, including the ProjectSettings subfolder, resolves
            // against the user's application-data folder.
            return Path.Combine(ApplicationDataDirectoryProvider.GetUserAppDataPath(), relativePath);
        }

        private static async Task<T> ReadAsync<T>(string relativePath, CancellationToken cancellationToken = default(CancellationToken)) where T : class
        {
            var path = GetPath(relativePath);
            // An absent file means nothing was saved, so callers get null rather than an
            // exception. A file whose content is JSON null also gives null.
            if (!File.Exists(path))
                return null;

            return JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(path, cancellationToken), JsonSettings);
        }

        private static Task WriteAsync(string relativePath, object value)
        {
            var path = GetPath(relativePath);
            // Creates the ProjectSettings subfolder, or any missing folder above the file, before
            // writing; it does nothing when the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Overwrites the whole file, so each writer passes the full content it wants kept.
            return File.WriteAllTextAsync(path, JsonConvert.SerializeObject(value, JsonSettings));
        }

        #endregion
    }
}
