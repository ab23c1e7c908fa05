/*
 * Base for ribbon panels that edit map features. Subclasses call the Complete and ChangeAttributes
 * helpers, which wrap each create, update, delete or attribute change in EditingChange objects and
 * pass them to OnCompleted. OnCompleted raises Completed once per call with the whole batch and an
 * action description, falling back to the description given at construction. Nothing is applied to
 * features here; subscribers to Completed receive the changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;
using WELNEVEL.Commons.FontIcons;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Docking
{
	public abstract class RibbonEditorPanelViewModel : RibbonPanelViewModel, IEditor
	{
		public string EditorActionDescription { get; private set; }

		protected RibbonEditorPanelViewModel(
			string caption,
			FontIcon icon,
			RibbonPosition position,
			int order,
			string editorActionDescription,
			PanelPosition defaultPosition = PanelPosition.Float)
			: base(caption, icon, position, order, defaultPosition)
		{
			EditorActionDescription = editorActionDescription;
		}

		/// <summary>
		/// Makes one create change for each geometry and attribute pair, all in the same layer, and
		/// reports them as a single batch; an empty sequence still raises Completed with no
		/// changes.
		/// </summary>
		protected void CompleteCreate(
			IEnumerable<KeyValuePair<Geometry, IDictionary<string, object>>> newFeaturesDefinitions,
			TedFeatureLayer featureLayer)
		{
			List<EditingChange> changes = new List<EditingChange>();
			changes.AddRange(newFeaturesDefinitions.Select(featureDefinition => EditingChange.GetCreateEditingTuple(featureDefinition.Key, featureDefinition.Value, featureLayer)));
			OnCompleted(changes);
		}

		protected void CompleteUpdate(TedFeature updatedFeature, Geometry newGeometry)
		{
			OnCompleted(EditingChange.GetUpdateEditingTuple(updatedFeature, newGeometry));
		}

		protected void CompleteDelete(TedFeature deletedFeature)
		{
			OnCompleted(EditingChange.GetDeleteEditingTuple(deletedFeature));
		}

		#region Attribute changing methods

		protected void ChangeAttributes(TedFeature feature, IDictionary<string, object> attributes)
		{
			ChangeAttributes(new[] { feature }, attributes);
		}

		protected void ChangeAttributes(TedFeature feature, IDictionary<string, object> attributes, IDictionary<string, object> originalAttributes)
		{
			ChangeAttributes(new[] { feature }, attributes, originalAttributes);
		}

		protected void ChangeAttributes(IEnumerable<TedFeature> features, IDictionary<string, object> attributes)
		{
			List<EditingChange> changes = new List<EditingChange>();
			// Every feature gets the same attribute dictionary, and all changes go out in one
			// event; for example, three selected features give one Completed event with three
			// updates.
			features.ForEach(feature => changes.Add(EditingChange.GetUpdateEditingTuple(feature, attributes)));
			OnCompleted(changes);
		}

		protected void ChangeAttributes(IEnumerable<TedFeature> features, IDictionary<string, object> attributes, IDictionary<string, object> originalAttributes)
		{
			List<EditingChange> changes = new List<EditingChange>();
			// Works like the overload above, but each change also carries the original attribute
			// values.
			features.ForEach(feature => changes.Add(EditingChange.GetUpdateEditingTuple(feature, null, attributes, originalAttributes)));
			OnCompleted(changes);
		}

		#endregion

		protected void OnCompleted(EditingChange change,
			string editorActionDescription = null)
		{
			OnCompleted(new[] { change }, editorActionDescription);
		}

		protected void OnCompleted(IEnumerable<EditingChange> changes,
			string editorActionDescription = null)
		{
			// The delegate is copied to a local before the null check, so a handler removed in
			// between cannot cause a call on null.
			EventHandler<EditingCompletedEventArgs> handler = Completed;
			if (handler != null)
			{
				// A null or empty override falls back to the description set in the constructor.
				string actionDescription = String.IsNullOrEmpty(editorActionDescription) ? EditorActionDescription : editorActionDescription;
				handler(this, new EditingCompletedEventArgs(actionDescription, changes));
			}
		}

		public event EventHandler<EditingCompletedEventArgs> Completed;
	}
}
