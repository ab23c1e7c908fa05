using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welnevel.Ted.Common;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Model.Enums;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Managers
{
    /// <summary>
    /// project.json and ValidationResults.json with the converters and settings that
    /// ProjectManager configures for them.
    /// </summary>
    public class ProjectJsonTests
    {
        private static ProjectDTO ReadProject(string json) =>
            JsonConvert.DeserializeObject<ProjectDTO>(json, new JsonSerializerSettings
            {
                Converters = new JsonConverter[] { new TocItemJsonConverter(), new ProjectLayerJsonConverter() },
                ContractResolver = new IgnoreDataContractAttributeContractResolver()
            });

        private static List<ValidationResultDTO> ReadResults(string json) =>
            JsonConvert.DeserializeObject<IEnumerable<ValidationResultDTO>>(json,
                new JsonSerializerSettings { ContractResolver = new IgnoreDataContractAttributeContractResolver() }).ToList();

        [Fact]
        public void ProjectJsonGivesGroupsLayersAndBothKindsOfProjectLayer()
        {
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
            Assert.Equal(new[] { 1d, 2, 3, 4 }, new[] { project.XMin, project.YMin, project.XMax, project.YMax });
            Assert.Equal("{\"rings\":[]}", project.EditAreaJson);
            Assert.Equal("1,2", project.Config["detailPoint.FeatureTypeCodes"]);

            var layers = project.Layers.ToList();
            var mpk = Assert.IsType<ProjectLayerMpkDTO>(layers[0]);
            Assert.Equal(("editables.mpk", "Lines", true, "u1", GeometryTypeEnum.Line), (mpk.FileName, mpk.FeatureClassName, mpk.IsEditable, mpk.Uid, mpk.GeometryType));
            var service = Assert.IsType<ProjectLayerMapServiceDTO>(layers[1]);
            Assert.Equal(("https://maps.example.org/MapServer", MapServiceTypeEnum.Tiled, "a", "b", GeometryTypeEnum.Fill), (service.Url, service.MapServiceType, service.Username, service.Password, service.GeometryType));
            // fileName wins over url.
            Assert.Equal(GeometryTypeEnum.PointText, Assert.IsType<ProjectLayerMpkDTO>(layers[2]).GeometryType);

            var items = project.Toc.Items.ToList();
            var group = Assert.IsType<ProjectTocGroupDTO>(items[0]);
            Assert.Equal(("Group", 5, (int?)null), (group.Name, group.FeatureTypeCategoryId, group.FeatureTypeGroupId));
            var layer = Assert.IsType<ProjectTocLayerDTO>(Assert.Single(group.Items));
            Assert.Equal((1, "Lines", true, 0.5, 1000d, 7, true), (layer.LayerId, layer.Name, layer.IsVisible, layer.Opacity, layer.MinScale, layer.FeatureTypeCode, layer.IsPolygonizeInput));
            // items wins over layerId.
            Assert.IsType<ProjectTocGroupDTO>(items[1]);
        }

        [Theory]
        [InlineData(@"{ ""layers"": [ { ""id"": 1, ""geometryType"": ""Point"" } ] }")]
        [InlineData(@"{ ""toc"": { ""items"": [ { ""name"": ""neither items nor layerId"" } ] } }")]
        public void AnItemWithNeitherKeyFails(string json)
        {
            Assert.Throws<NotImplementedException>(() => ReadProject(json));
        }

        [Fact]
        public void ValidationResultsReadAndWriteBackAsTheProjectManagerDoes()
        {
            var results = ReadResults(@"[
  { ""description"": ""Free end"", ""featureTypeCode"": 7, ""featureGuid"": ""0f8fad5b-d9cb-469f-a165-70867728950e"",
    ""isWarning"": true, ""details"": [ { ""x"": 10.5, ""y"": -3 } ] },
  { ""description"": ""Overlap"", ""featureTypeCode"": 8, ""featureGuid"": ""7c9e6679-7425-40de-944b-e07fc1f90ae7"" } ]");

            var changed = new List<string>();
            results[1].PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            results[1].IsResolved = true;
            results[1].IsResolved = true;
            results[1].IsWarning = true;
            results[1].LocalError = new object();
            Assert.Equal(new[] { "IsResolved", "IsWarning" }, changed);
            Assert.Empty(results[1].Details);

            var serializer = new JsonSerializer { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Include, ContractResolver = new IgnoreDataContractAttributeContractResolver() };
            serializer.Converters.Add(new JavaScriptDateTimeConverter());
            serializer.Converters.Add(new StringEnumConverter { CamelCaseText = true });
            var writer = new StringWriter();
            serializer.Serialize(writer, results);

            Assert.DoesNotContain("LocalError", writer.ToString());
            var reread = ReadResults(writer.ToString());
            Assert.Equal(("Free end", 7, Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"), true, false),
                (reread[0].Description, reread[0].FeatureTypeCode, reread[0].FeatureGuid, reread[0].IsWarning, reread[0].IsResolved));
            Assert.Equal((10.5, -3d), (reread[0].Details[0].X, reread[0].Details[0].Y));
            Assert.Equal((true, true, (object)null), (reread[1].IsResolved, reread[1].IsWarning, reread[1].LocalError));
        }
    }
}
