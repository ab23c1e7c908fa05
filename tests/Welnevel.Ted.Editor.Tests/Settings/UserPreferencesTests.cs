/*
 * Checks UserPreferences: per-changeset project settings, changeset markers, custom symbology per
 * layer and selected attributes per layer, each kept as files in the user app-data folder. xUnit
 * makes a new instance for every test and disposes it afterwards, so Dispose clears these files
 * after each test. Every save is awaited before the load that checks it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.Changesets;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Wpf.Core.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Settings
{
    /// <summary>
    /// The settings kept as files in the user's application-data folder.
    /// </summary>
    [Collection(UserAppDataCollection.Name)]
    public class UserPreferencesTests : IDisposable
    {
        /// <summary>
        /// Directory.Delete throws when the folder is missing, hence the Exists check. File.Delete
        /// does not throw for a missing file, so the three files need none.
        /// </summary>
        public void Dispose()
        {
            var folder = ApplicationDataDirectoryProvider.GetUserAppDataPath();
            if (Directory.Exists(Path.Combine(folder, "ProjectSettings")))
                Directory.Delete(Path.Combine(folder, "ProjectSettings"), true);
            foreach (var file in new[] { "ChangesetUserMarkers.json", "CustomSymbology.json", "SelectedFeatureAttributes.json" })
                File.Delete(Path.Combine(folder, file));
        }

        /// <summary>
        /// Every call saves the same layer lists, opacities, groups and extent. Only the changeset
        /// id and the target layer vary.
        /// </summary>
        private static Task SaveProjectSettings(int changesetId, int? targetId) =>
            UserPreferences.SaveProjectSettings(changesetId, targetId, new[] { 1, 3 }, new[] { 3 }, new int[0], new[] { 3 },
                new Dictionary<int, double> { [1] = 0.5, [3] = 1 }, new[] { 10 }, new Envelope(-10, -20, 30, 40));

        [Fact]
        public async Task ProjectSettingsAreKeptPerChangeset()
        {
            // Changesets 7 and 8 are saved one after the other. Loading each one shows that the
            // second save did not overwrite the first.
            await SaveProjectSettings(7, 3);
            await SaveProjectSettings(8, null);

            var settings = await UserPreferences.LoadProjectSettings(7, CancellationToken.None);
            Assert.Equal(3, settings.TargetLayerId);
            // A null target is saved and comes back as null, not as a default id.
            Assert.Null((await UserPreferences.LoadProjectSettings(8, CancellationToken.None)).TargetLayerId);
            // A changeset never saved loads as null, not as empty settings.
            Assert.Null(await UserPreferences.LoadProjectSettings(9, CancellationToken.None));
        }

        [Fact]
        public async Task MarkersAreSetAndClearedAndTheResetForgetsEveryChangesetButKeepsSymbology()
        {
            await UserPreferences.SaveChangesetUserMarker(7, ChangesetUserMarker.Marker3);
            await UserPreferences.SaveChangesetUserMarker(8, ChangesetUserMarker.Marker1);
            // Saving null removes changeset 8's marker instead of storing an empty one.
            await UserPreferences.SaveChangesetUserMarker(8, null);
            Assert.Equal(new Dictionary<int, ChangesetUserMarker> { [7] = ChangesetUserMarker.Marker3 }, await UserPreferences.LoadChangesetUserMarkers());

            await SaveProjectSettings(7, 3);
            await UserPreferences.SaveCustomSymbology("layer", new CustomLineSymbol { Color = "#FF000000", Width = 2 });
            // ResetChangesetsSettings is synchronous. It clears markers and project settings, and
            // the checks below show that symbology is left alone.
            UserPreferences.ResetChangesetsSettings();

            Assert.Empty(await UserPreferences.LoadChangesetUserMarkers());
            Assert.Null(await UserPreferences.LoadProjectSettings(7, CancellationToken.None));
            // The one "layer" symbol saved above is still there.
            Assert.Single(await UserPreferences.LoadCustomSymbology());
        }

        [Fact]
        public async Task CustomSymbologyKeepsEachKindPerLayerUntilReset()
        {
            // This overload stores the three symbol kinds in one call.
            await UserPreferences.SaveCustomSymbology(new Dictionary<string, CustomSymbol>
            {
                ["points"] = new CustomMarkerSymbol { Color = "#FF112233", Size = 7, Style = SimpleMarkerSymbol.SimpleMarkerStyle.Diamond },
                ["lines"] = new CustomLineSymbol { Color = "#80FF0000", Width = 2.5 },
                ["areas"] = new CustomFillSymbol { FillColor = "#FF00FF00", OutlineColor = "#FF0000FF", OutlineWidth = 1.5 }
            });
            // Null removes the entry for "lines".
            await UserPreferences.SaveCustomSymbology("lines", null);
            // The single-layer overload adds "more points" beside the stored entries instead of
            // replacing them.
            await UserPreferences.SaveCustomSymbology("more points", new CustomMarkerSymbol { Color = "#FFFFFFFF", Size = 3 });

            var symbols = await UserPreferences.LoadCustomSymbology();
            // Keys are sorted ordinally, so the check does not depend on the dictionary's order.
            Assert.Equal(new[] { "areas", "more points", "points" }, symbols.Keys.OrderBy(x => x, StringComparer.Ordinal));
            // The concrete kind and its properties, including the marker style, survive the round
            // trip.
            var marker = Assert.IsType<CustomMarkerSymbol>(symbols["points"]);
            Assert.Equal(("#FF112233", 7d, SimpleMarkerSymbol.SimpleMarkerStyle.Diamond), (marker.Color, marker.Size, marker.Style));
            var fill = Assert.IsType<CustomFillSymbol>(symbols["areas"]);
            Assert.Equal(("#FF00FF00", "#FF0000FF", 1.5), (fill.FillColor, fill.OutlineColor, fill.OutlineWidth));

            UserPreferences.ResetCustomSymbology();
            Assert.Empty(await UserPreferences.LoadCustomSymbology());
        }

        [Fact]
        public async Task SelectedAttributesAreKeptPerLayer()
        {
            await UserPreferences.SaveSelectedFeatureAttributes("a", new[] { "NAME", "CODE" });
            await UserPreferences.SaveSelectedFeatureAttributes("b", new[] { "X" });
            // A second save for "a" replaces its list rather than merging with it.
            await UserPreferences.SaveSelectedFeatureAttributes("a", new[] { "CODE" });

            Assert.Equal(new[] { "CODE" }, await UserPreferences.LoadSelectedFeatureAttributes("a"));
            Assert.Equal(new[] { "X" }, await UserPreferences.LoadSelectedFeatureAttributes("b"));
            // A layer with nothing saved gives an empty list, not null.
            Assert.Empty(await UserPreferences.LoadSelectedFeatureAttributes("c"));
        }
    }
}
