/*
 * Copies the selected features of every visible feature layer whose geometry type matches the
 * target layer, and pastes them as new features into the target layer. PerformToolOperation groups
 * the selections by table-of-contents layer and validates them: text and non-text layers are
 * checked against each other, and deleted features and features outside the edit area are removed.
 * It then clears every selection and passes copies of the geometry and attributes to
 * CompleteCreate. When the target is selectable, a one-shot FeaturesChanged handler selects the
 * created features, so the pasted result becomes the new selection.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

#endregion

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors
{
  public class CopyAndPasteTool : SingleRunEditorToolWithTargetLayer
  {
    #region Public Constructors

    public CopyAndPasteTool(IProjectManager projectManager, Func<IMessageBoxService> messageBoxServiceFactory) : base(
      projectManager, EditorTargetLayerType.All, Messages.CopyAndPaste, RibbonPosition.MassOperations, 0,
      ApplicationIcons.CopyAndPasteToolIcon) => _messageBoxServiceFactory = messageBoxServiceFactory;

    #endregion

    #region Protected Methods

    protected override void PerformToolOperation()
    {
      var targetLayer = CurrentProject.TargetLayer;
      var targetTocLayer = CurrentProject.TargetTocLayer;
      // The cast holds because FilterTocLayers admits only layers whose TedLayer is a
      // TedFeatureLayer. ToList builds independent lists, which ValidateFeatures prunes in place
      // and which stay filled after the selections are cleared below.
      var selectedFeatures = CurrentProject.TocLayers
        .Where(tocLayer => FilterTocLayers(tocLayer, targetLayer))
        .ToDictionary(x => x, y => ((TedFeatureLayer)y.TedLayer).SelectedFeatures.ToList());
      if (!ValidateFeatures(selectedFeatures, targetTocLayer))
      {
        return;
      }
      if (targetTocLayer.IsSelectable)
      {
        // Subscribing before the create lets the handler receive the new features.
        targetLayer.FeaturesChanged += targetLayer_FeaturesChanged;
      }
      foreach (var layer in CurrentProject.Layers.OfType<TedFeatureLayer>())
      {
        // Clearing selections after they were captured leaves only the pasted features selected.
        layer.ClearSelection();
      }
      CopyAndPasteFeatures(selectedFeatures.SelectMany(x => x.Value), targetTocLayer);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Active only when the base allows it and at least one feature is selected across all feature
    /// layers.
    /// </summary>
    public override bool CanBeActivated()
    {
      return base.CanBeActivated() &&
             CurrentProject.Layers.OfType<TedFeatureLayer>().Sum(x => x.SelectionCount) > 0;
    }

    #endregion

    #region Private Methods

    private void targetLayer_FeaturesChanged(object sender, FeaturesChangedEventArgs e)
    {
      var layer = (TedFeatureLayer)sender;
      // Unsubscribing first makes the handler one-shot, so later changes to the layer do not
      // reselect anything.
      layer.FeaturesChanged -= targetLayer_FeaturesChanged;
      layer.SelectFeaturesByObjectId(e.NewFeatures.Select(x => x.ObjectId));
    }

    private static IDictionary<string, object> CopyAttributes(TedFeature sourceFeature)
    {
      // A new dictionary keeps the pasted feature's attribute map separate from the source's,
      // though the values are the same object references.
      return sourceFeature.Attributes
        .ToDictionary(attribute => attribute.Key, attribute => attribute.Value);
    }

    #region Helpers

    private bool FilterTocLayers(TocLayerViewModel tocLayer, TedFeatureLayer targetLayer)
    {
      var featureLayer = tocLayer.TedLayer as TedFeatureLayer;
      if (!tocLayer.IsVisible || featureLayer == null)
      {
        return false;
      }

      // For example, a polygon selection is not offered to a polyline target.
      return featureLayer.SelectionCount > 0 && featureLayer.GeometryType == targetLayer.GeometryType;
    }

    private bool ValidateFeatures(Dictionary<TocLayerViewModel, List<TedFeature>> features,
      TocLayerViewModel targetTocLayer)
    {
      var targetLayer = (TedFeatureLayer)targetTocLayer.TedLayer;

      // Empty when no visible layer has a selection with the target's geometry type; the warning
      // names that type.
      if (!features.Any())
      {
        _messageBoxServiceFactory().ShowWarning(string.Format(Messages.M019, targetLayer.LayerInfo.GeometryType));
        return false;
      }
      // Text sources cannot be mixed with non-text sources and need a text target; below, a text
      // target needs text sources only.
      if (features.Keys.Any(tocLayer => tocLayer.IsForTextLayer))
      {
        if (features.Keys.Any(tocLayer => !tocLayer.IsForTextLayer))
        {
          _messageBoxServiceFactory().ShowWarning(Messages.M050);
          return false;
        }
        if (!targetTocLayer.IsForTextLayer)
        {
          _messageBoxServiceFactory().ShowWarning(Messages.M051);
          return false;
        }
      }
      if (targetTocLayer.IsForTextLayer)
      {
        if (features.Keys.Any(tocLayer => !tocLayer.IsForTextLayer))
        {
          _messageBoxServiceFactory().ShowWarning(Messages.M052);
          return false;
        }
      }
      var totalCount = features.Values.SelectMany(x => x).Count();
      // Filter out deleted features
      var deletedCount = 0;
      // The inner ToList is needed because removing from a list while enumerating it would throw.
      foreach (var list in features.Select(x => x.Value))
      {
        foreach (var feature in list.Where(x => x.IsDeleted).ToList())
        {
          list.Remove(feature);
          deletedCount++;
        }
      }
      // Three selected and three deleted aborts; three selected and one deleted continues, with a
      // warning later.
      if (deletedCount == totalCount)
      {
        _messageBoxServiceFactory().ShowWarning(Messages.M020);
        return false;
      }

      var outsideEditAreaCount = 0;
      // The recount covers only survivors, so the edit-area abort compares against those.
      totalCount = features.Values.SelectMany(x => x).Count();
      // Filter out outside edit area features
      if (CurrentProject.EditArea != null)
      {
        foreach (var list in features.Select(x => x.Value))
        {
          foreach (var feature in list.Where(x => !IsFeatureInsideEditArea(x)).ToList())
          {
            list.Remove(feature);
            outsideEditAreaCount++;
          }
        }
        if (outsideEditAreaCount == totalCount)
        {
          // Geometries are set outside of edit area
          if (_messageBoxServiceFactory().Show(Messages.M116, Messages.AttentionExclamation,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
          {
            Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());
          }
          return false;
        }
      }

      // Partial removals only warn, and the paste proceeds with the remaining features.
      if (deletedCount > 0 && outsideEditAreaCount > 0)
      {
        _messageBoxServiceFactory().ShowWarning(Messages.M118);
      }
      else if (deletedCount > 0)
      {
        _messageBoxServiceFactory().ShowWarning(Messages.M021);
      }
      else if (outsideEditAreaCount > 0)
      {
        _messageBoxServiceFactory().ShowWarning(Messages.M117);
      }

      return true;
    }

    private void CopyAndPasteFeatures(IEnumerable<TedFeature> featuresToCopy, TocLayerViewModel targetTocLayer)
    {
      var targetLayer = (TedFeatureLayer)targetTocLayer.TedLayer;
      var featuresToAdd =
        new List<KeyValuePair<Geometry, IDictionary<string, object>>>();
      foreach (var sourceFeature in featuresToCopy)
      {
        // Copy attributes of the source feature to the newly added feature
        var newFeatureAttributes = CopyAttributes(sourceFeature);
        // The source geometry object is passed on as it is, without being cloned here.
        featuresToAdd.Add(
          new KeyValuePair<Geometry, IDictionary<string, object>>(sourceFeature.Geometry, newFeatureAttributes));
      }

      CompleteCreate(featuresToAdd, targetLayer);
    }

    #endregion

    #endregion

    #region Fields

    /// <summary>
    /// Invoked anew for each message box shown.
    /// </summary>
    private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

    #endregion
  }
}
