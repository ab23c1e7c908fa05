/*
 * Saves the user settings of changeset 42 through UserPreferences and builds a Project with the
 * same id. It then loads those settings back, applies them, and checks the TOC layers and groups
 * they changed. Every layer is a map service layer. The settings file is deleted in finally, so
 * other tests in the collection never find it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Model.Enums;
using Welnevel.Wpf.Core.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Managers
{
    /// <summary>
    /// A changeset's TOC set up again from the settings saved when it was last closed. Map
    /// service layers are the ones a project can hold without WPF; they can be neither edited,
    /// snapped to nor selected.
    /// </summary>
    [Collection(UserAppDataCollection.Name)]
    public class ProjectUserSettingsTests
    {
        /// <summary>
        /// The TOC id (1 to 3) and LayerId (101 to 103) differ. The checks below show that the
        /// saved settings are matched by TOC id.
        /// </summary>
        private static ProjectTocLayerDTO Layer(int id, bool isVisible) =>
            new ProjectTocLayerDTO { Id = id, LayerId = 100 + id, Name = "L" + id, IsVisible = isVisible, Opacity = 1 };

        /// <summary>
        /// The three map service layers take ids 101 to 103, so each TocLayer's LayerId finds its
        /// layer. The config maps every "&lt;name&gt;FieldName" key to the name in upper case, e.g.
        /// "lockFieldName" to "LOCK".
        /// </summary>
        private static Project OpenProject()
        {
            // Group 10 starts with both layers shown and group 11 with its one layer hidden, so
            // applying the settings visibly flips both groups.
            var toc = new ProjectTocGroupDTO
            {
                Items = new ProjectTocItemDTO[]
                {
                    new ProjectTocGroupDTO { Id = 10, Name = "Base", Items = new ProjectTocItemDTO[] { Layer(1, true), Layer(2, true) } },
                    new ProjectTocGroupDTO { Id = 11, Name = "Other", Items = new ProjectTocItemDTO[] { Layer(3, false) } }
                }
            };
            var layers = Enumerable.Range(101, 3).Select(id => new ProjectLayerMapServiceDTO { Id = id, MapServiceType = MapServiceTypeEnum.Tiled, Url = "https://maps.example.org/" + id });
            var config = new[] { "creator", "created", "editor", "edited", "deletor", "deleted", "featureTypeCode", "lock", "guid" }
                .ToDictionary(x => x + "FieldName", x => x.ToUpper());
            return new Project(42, new Envelope(0, 0, 1, 1), null, toc, layers, null, config, new ValidationResultDTO[0], null);
        }

        [Fact]
        public async Task SavedSettingsOfTheChangesetRestoreVisibilityOpacityAndExpandedGroups()
        {
            // One file per changeset id, kept under ProjectSettings in the user app-data folder.
            var file = Path.Combine(ApplicationDataDirectoryProvider.GetUserAppDataPath(), "ProjectSettings", "42.json");
            try
            {
                // Layers 1 and 3 are saved as visible, with opacity 0.4 for layer 1 and 0.1 for id
                // 9, which has no TOC layer. Group 10 is saved as expanded and layer 2 as target.
                await UserPreferences.SaveProjectSettings(42, 2, new[] { 1, 3 }, new[] { 1 }, new int[0], new[] { 1 },
                    new Dictionary<int, double> { [1] = 0.4, [9] = 0.1 }, new[] { 10 }, new Envelope(0, 0, 1, 1));
                var project = OpenProject();
                // Both dictionaries are taken before applying. Their objects change afterwards, so
                // ApplyUserProjectSettings updates the existing view models in place.
                var tocLayers = project.TocLayers.ToDictionary(x => x.Id);
                var groups = project.TocGroups.ToDictionary(x => x.Id);

                project.ApplyUserProjectSettings(await UserPreferences.LoadProjectSettings(42, CancellationToken.None));

                // Layer 2 was shown and becomes hidden. Layer 3 was hidden and becomes shown,
                // because only the saved list counts.
                Assert.Equal((true, false, true), (tocLayers[1].IsVisible, tocLayers[2].IsVisible, tocLayers[3].IsVisible));
                // Layer 2 has no saved opacity and keeps 1, and the entry for id 9 is dropped
                // without error.
                Assert.Equal((0.4, 1d), (tocLayers[1].Opacity, tocLayers[2].Opacity));
                // The groups' check boxes follow their layers: mixed, and all shown.
                Assert.Equal((null, true), (groups[10].IsVisible, groups[11].IsVisible));
                // Group 11 was not in the saved list, so it ends collapsed.
                Assert.Equal((true, false), (groups[10].IsExpanded, groups[11].IsExpanded));
                // Layer 2 was saved as target, yet no target is set, as a map service layer cannot
                // be edited.
                Assert.Null(project.TargetTocLayer);
                Assert.Empty(project.SnappableTocLayers);
            }
            finally
            {
                // The file is deleted even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
