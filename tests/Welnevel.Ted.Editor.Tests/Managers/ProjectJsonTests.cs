/*
 * Checks that project.json is read into a ProjectDTO whose layers and TOC items come out as
 * concrete types, chosen by which keys each JSON object carries. ReadProject supplies the
 * converters. The fact reads one document that holds both layer kinds and both TOC item kinds and
 * checks every mapped value. The theory checks that an object with neither deciding key stops
 * deserialization with NotImplementedException.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Welnevel.Ted.Common;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Model.Enums;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Managers
{
    /// <summary>
    /// project.json with the converters and settings that ProjectManager configures for it.
    /// </summary>
    public class ProjectJsonTests
    {
        /// <summary>
        /// Fresh settings are built on every call. Without the two converters, the abstract element
        /// types of layers and TOC items could not be created from JSON.
        /// </summary>
        private static ProjectDTO ReadProject(string json) =>
            JsonConvert.DeserializeObject<ProjectDTO>(json, new JsonSerializerSettings
            {
                Converters = new JsonConverter[] { new TocItemJsonConverter(), new ProjectLayerJsonConverter() },
                ContractResolver = new IgnoreDataContractAttributeContractResolver()
            });

        [Fact]
        public void ProjectJsonGivesGroupsLayersAndBothKindsOfProjectLayer()
        {
            // Layer 1 has only fileName, so it becomes an MPK layer, and layer 2 has only url, so
            // it becomes a map service layer. The geometryType strings "polyline", "Polygon" and
            // "Text" are expected as Line, Fill and PointText. camelCase keys fill PascalCase
            // properties.
            var project = ReadProject(@"{
  ""changesetId"": 42, ""xMin"": 1, ""yMin"": 2, ""xMax"": 3, ""yMax"": 4,
  ""editAreaJson"": ""{\""rings\"":[]}"",
  ""config"": { ""lockFieldName"": ""LOCK"", ""detailPoint.FeatureTypeCodes"": ""1,2"" },
  ""layers"": [
    { ""id"": 1, ""fileName"": ""editables.mpk"", ""featureClassName"": ""Lines"", ""isEditable"": true, ""uid"": ""u1"", ""geometryType"": ""polyline"" },
    { ""id"": 2, ""url"": ""https://maps.example.org/MapServer"", ""mapServiceType"": ""Tiled"", ""username"": ""a"", ""password"": ""b"", ""geometryType"": ""Polygon"" },
    { ""id"": 3, ""fileName"": ""texts.mpk"", ""url"": ""https://maps.example.org/x"", ""geometryType"": ""Text"" } ],
  ""toc"": { ""items"": [
    { ""name"": ""Group"", ""featureTypeCategoryId"": 5, ""items"": [
      { ""layerId"": 1, ""name"": ""Lines"", ""isVisible"": true, ""opacity"": 0.5, ""minScale"": 1000, ""featureTypeCode"": 7, ""isPolygonizeInput"": true } ] },
    { ""layerId"": 2, ""name"": ""Base"", ""items"": [] } ] }
}");

            Assert.Equal(42, project.ChangesetId);
            // The `1d` makes the whole array double[], so the four extent values compare as
            // doubles.
            Assert.Equal(new[] { 1d, 2, 3, 4 }, new[] { project.XMin, project.YMin, project.XMax, project.YMax });
            // editAreaJson stays a raw string: its inner JSON is kept, not parsed.
            Assert.Equal("{\"rings\":[]}", project.EditAreaJson);
            // Config keeps each JSON key as written, dot included, as a dictionary key.
            Assert.Equal("1,2", project.Config["detailPoint.FeatureTypeCodes"]);

            var layers = project.Layers.ToList();
            var mpk = Assert.IsType<ProjectLayerMpkDTO>(layers[0]);
            Assert.Equal(("editables.mpk", "Lines", true, "u1", GeometryTypeEnum.Line), (mpk.FileName, mpk.FeatureClassName, mpk.IsEditable, mpk.Uid, mpk.GeometryType));
            var service = Assert.IsType<ProjectLayerMapServiceDTO>(layers[1]);
            // Username and password pass through unchanged, and "Polygon" maps to Fill.
            Assert.Equal(("https://maps.example.org/MapServer", MapServiceTypeEnum.Tiled, "a", "b", GeometryTypeEnum.Fill), (service.Url, service.MapServiceType, service.Username, service.Password, service.GeometryType));
            // fileName wins over url.
            Assert.Equal(GeometryTypeEnum.PointText, Assert.IsType<ProjectLayerMpkDTO>(layers[2]).GeometryType);

            var items = project.Toc.Items.ToList();
            var group = Assert.IsType<ProjectTocGroupDTO>(items[0]);
            // featureTypeGroupId is missing from the JSON, so it stays null rather than becoming
            // 0.
            Assert.Equal(("Group", 5, (int?)null), (group.Name, group.FeatureTypeCategoryId, group.FeatureTypeGroupId));
            var layer = Assert.IsType<ProjectTocLayerDTO>(Assert.Single(group.Items));
            // Opacity 0.5 and minScale 1000 arrive as doubles, and featureTypeCode 7 arrives as
            // the layer's code.
            Assert.Equal((1, "Lines", true, 0.5, 1000d, 7, true), (layer.LayerId, layer.Name, layer.IsVisible, layer.Opacity, layer.MinScale, layer.FeatureTypeCode, layer.IsPolygonizeInput));
            // items wins over layerId.
            Assert.IsType<ProjectTocGroupDTO>(items[1]);
        }

        /// <summary>
        /// One case is a layer with neither fileName nor url. The other is a TOC item with neither
        /// items nor layerId.
        /// </summary>
        [Theory]
        [InlineData(@"{ ""layers"": [ { ""id"": 1, ""geometryType"": ""Point"" } ] }")]
        [InlineData(@"{ ""toc"": { ""items"": [ { ""name"": ""neither items nor layerId"" } ] } }")]
        public void AnItemWithNeitherKeyFails(string json)
        {
            Assert.Throws<NotImplementedException>(() => ReadProject(json));
        }

    }
}
