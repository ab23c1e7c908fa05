/*
 * Describes one edit (create, update, delete or undelete of a feature on a feature layer) as old
 * and new geometry, old and new attributes, and flags. Instances come only from the static factory
 * methods. These snapshot the current state by cloning geometry and copying attribute
 * dictionaries, so later changes to the feature do not alter the recorded old values. The update
 * overloads all lead into one method, which records as old attributes only the keys the edit
 * touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors.Base
{
	public class EditingChange
	{
		#region Constoctors

		/// <summary>
		/// Taking the layer from the feature keeps FeatureLayer consistent with Feature for update,
		/// delete and undelete changes.
		/// </summary>
		private EditingChange(TedFeature feature)
		{
			if (feature == null)
				throw new ArgumentNullException("feature");
			
			Feature = feature;
			FeatureLayer = feature.Layer;
		}

		/// <summary>
		/// Used for creation, where no feature exists yet, so Feature stays null.
		/// </summary>
		private EditingChange(TedFeatureLayer featureLayer)
		{
			if (featureLayer == null)
				throw new ArgumentNullException("featureLayer");

			FeatureLayer = featureLayer;
		}

		#endregion
		#region Proerties

		public TedFeatureLayer FeatureLayer { get; private set; }

		public TedFeature Feature { get; set; }

		public Geometry OldGeometry { get; private set; }

		public Geometry NewGeometry { get; private set; }

		public IDictionary<string, object> OldAttributes { get; private set; }

		public IDictionary<string, object> NewAttributes { get; private set; }

		/// <summary>
		/// True when an update carries only attributes; in that case NewGeometry is just a copy of
		/// the current geometry.
		/// </summary>
		public bool SupressGeometrySetting { get; private set; }

		public bool SetEditorAttributes { get; private set; }

		public bool UndeleteFeature { get; private set; }

		#endregion
		#region Public methods

		public static EditingChange GetCreateEditingTuple(Geometry geometry, IDictionary<string, object> attributes, 
			TedFeatureLayer featureLayer, bool setEditorAttributes = false)
		{
			// The geometry is cloned so the change does not share the instance the caller keeps
			// editing.
			var newGeometry = Geometry.Clone(geometry);

			// Podporujeme i NULL atributy pro behy, kde funkce geometry() vytvari a vklada hmotny bod
			var result = new EditingChange(featureLayer)
			{
				NewGeometry = newGeometry,
				NewAttributes = attributes != null
					? attributes.ToDictionary(x => x.Key, y => y.Value)
					: new Dictionary<string, object>(),
				SetEditorAttributes = setEditorAttributes
			};

			return result;
		}

		public static EditingChange GetDeleteEditingTuple(TedFeature feature)
		{
			var result = new EditingChange(feature)
			{
				// Kopie atributu a geometrie
				OldGeometry = Geometry.Clone(feature.Geometry),
				OldAttributes = feature.Attributes.ToDictionary(x => x.Key, y => y.Value),
			};

			return result;
		}

		public static EditingChange GetUpdateEditingTuple(TedFeature feature, Geometry newGeometry)
		{
			if (newGeometry == null)
				throw new ArgumentNullException("newGeometry");

			return GetUpdateEditingTuple(feature, newGeometry, null, null);
		}

		public static EditingChange GetUpdateEditingTuple(TedFeature feature, IDictionary<string, object> newAttributes)
		{
			if (newAttributes == null)
				throw new ArgumentNullException("newAttributes");

			return GetUpdateEditingTuple(feature, null, newAttributes, null);
		}

		public static EditingChange GetUpdateEditingTuple(TedFeature feature, Geometry newGeometry, 
			IDictionary<string, object> newAttributes, IDictionary<string, object> originalAttributes)
		{
			// At least one of geometry or attributes must be supplied; the exception names
			// newGeometry in either case.
			if (newGeometry == null && newAttributes == null)
				throw new ArgumentNullException("newGeometry");

			var attributes = new Dictionary<string, object>();

			// Atributy ulozime do historie pouze v pripade, ze atributy byly definovany a zaroven existuje
			// alespon jeden atribut, ktery zmenu zazil. Tak je sice zbytecne mit OldAttributes naplnene puvodnimi atributy, ale
			// u newAttributes je to naopak relevantni...
			if (originalAttributes != null)
			{
				// Keys from originalAttributes that the feature has keep their supplied original
				// values. Example: feature {A:1, B:2}, original {A:0}, new {A:5, B:7, C:9} gives
				// OldAttributes {A:0, B:2}.
				foreach (var keyVal in originalAttributes)
				{
					if (feature.Attributes.ContainsKey(keyVal.Key))
						attributes.Add(keyVal.Key, keyVal.Value);
				}
			}

			// Pridame i pripadne nemodifikovane atributy puvodni...
			if (newAttributes != null)
			{
				foreach (var keyVal in newAttributes)
				{
					// New keys not yet captured take the feature's current value. Keys the feature
					// lacks, such as C in that example, appear only in NewAttributes.
					if (feature.Attributes.ContainsKey(keyVal.Key) && !attributes.ContainsKey(keyVal.Key))
						attributes.Add(keyVal.Key, feature.Attributes[keyVal.Key]);
				}
			}
			
			var result = new EditingChange(feature)
			{
				OldGeometry = Geometry.Clone(feature.Geometry),
				OldAttributes = attributes,
				NewGeometry = newGeometry ?? Geometry.Clone(feature.Geometry),
				NewAttributes = newAttributes != null ? newAttributes.ToDictionary(x => x.Key, y => y.Value) : new Dictionary<string, object>(),
				SupressGeometrySetting = newGeometry == null
			};

			return result;
		}

		public static EditingChange GetUndeleteFeatureEditingChange(TedFeature feature)
		{
			// Only a deleted feature can be undeleted. The change carries no geometry or
			// attributes, just the UndeleteFeature flag.
			if (!feature.IsDeleted)
				throw new ArgumentException("Cannot undelete feature! Feature is not deleted.");

			var result = new EditingChange(feature)
			{
				UndeleteFeature = true,
			};

			return result;
		}

		#endregion
	}
}
