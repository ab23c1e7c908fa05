/*
 * Base for ribbon tools that run once and report the result as editing changes. CompleteCreate and
 * CompleteEdit turn new feature definitions and deleted features into EditingChange objects. Every
 * path ends in OnCompleted, which raises Completed with the tool caption as the action
 * description. Subclasses can use IsFeatureInsideEditArea to test a feature against the current
 * project's edit area before they change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using WELNEVEL.Commons.FontIcons;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base {
    public abstract class SingleRunEditorToolBase : SingleRunRibbonToolBase, IEditor {
        public event EventHandler<EditingCompletedEventArgs> Completed;

        protected SingleRunEditorToolBase(IProjectManager projectManager, string caption, RibbonPosition group, int order, FontIcon icon) : base(projectManager, caption, group, order, icon) { }

        /// <summary>
        /// Each pair is a geometry with its attribute values, and every new feature goes into the
        /// one given layer.
        /// </summary>
        protected void CompleteCreate(IEnumerable<KeyValuePair<Geometry, IDictionary<string, object>>> newFeaturesDefinitions, TedFeatureLayer featureLayer) {
            var changes = new List<EditingChange>();
            changes.AddRange(newFeaturesDefinitions.Select(
                featureDefinition => EditingChange.GetCreateEditingTuple(featureDefinition.Key, featureDefinition.Value, featureLayer, false)));

            OnCompleted(changes);
        }

        /// <summary>
        /// Creates come first, grouped per layer in dictionary order, followed by the deletes.
        /// Empty inputs still raise Completed, just with no changes.
        /// </summary>
        protected void CompleteEdit(IDictionary<TedFeatureLayer, IEnumerable<KeyValuePair<Geometry, IDictionary<string, object>>>> createdFeatures, IEnumerable<TedFeature> deletedFeatures) {
            var changes = new List<EditingChange>();
            createdFeatures.ForEach(kvp => {
                var result = kvp.Value.Select(featureDefinition => EditingChange.GetCreateEditingTuple(featureDefinition.Key, featureDefinition.Value, kvp.Key, false)).ToList();
                changes.AddRange(result);
            });

            deletedFeatures.ForEach(feature => changes.Add(EditingChange.GetDeleteEditingTuple(feature)));

            OnCompleted(changes);
        }

        protected void OnCompleted(EditingChange change) {
            OnCompleted(new[] { change });
        }

        protected void OnCompleted(IEnumerable<EditingChange> changes) {
            // The delegate is copied to a local so the null check and the call see the same
            // handler list. With no subscribers the changes are silently dropped.
            var completedHandler = Completed;
            if (completedHandler != null) {
                completedHandler(this, new EditingCompletedEventArgs(EditorActionDescription, changes));
            }
        }

        /// <summary>
        /// True when there is no edit area or every vertex of the feature lies inside it.
        /// </summary>
        protected bool IsFeatureInsideEditArea(TedFeature feature) {
            var editArea = CurrentProject.EditArea;
            // The vertex groups are flattened before the test. All is true on an empty sequence,
            // so a feature with no vertices counts as inside.
            return editArea == null || Helpers.EsriUtils.GetVertices(feature.Geometry, true).SelectMany(x => x).All(x => Helpers.EsriUtils.IsVertexInside(editArea, x));
        }

        /// <summary>
        /// Reuses the ribbon caption, so a change set is labelled with the name of the tool that
        /// made it.
        /// </summary>
        public string EditorActionDescription {
            get { return Caption; }
        }
    }
}
