using System;
using System.Collections.Generic;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;

namespace Welnevel.Ted.Editor.Docking
{
	/// <summary>
	/// Třída BasePanelViewModel, která nám jako rodič přináší všechny základní požadavky.<br/>
	/// Já navíc poskytuju přesouvání informací o provedených změnách v polygonech do editační administrace TED-U
	/// </summary>
	public abstract class EditorPanelViewModel : BasePanelViewModel, IEditor
	{
		protected EditorPanelViewModel(string caption, string editorActionDescription, PanelPosition defaultPosition = PanelPosition.Float) : base(caption, defaultPosition)
		{
			this.EditorActionDescription = editorActionDescription;
		}

		/// <summary>
		/// Builds one update change per feature, all with the same attributes, and reports them
		/// together in one Completed event. An empty features collection still raises the event
		/// with an empty list.
		/// </summary>
		protected void ChangeAttributes(IEnumerable<TedFeature> features, IDictionary<string, object> attributes)
		{
			List<EditingChange> changes = new List<EditingChange>();
			
			features.ForEach(feature =>
			{
				changes.Add(EditingChange.GetUpdateEditingTuple(feature, attributes));
			});

			this.OnCompleted(changes);
		}

		public event EventHandler<EditingCompletedEventArgs> Completed;

		private void OnCompleted(EditingChange change)
		{
			OnCompleted(new[] {change});
		}

		private void OnCompleted(IEnumerable<EditingChange> changes)
		{
			// The local copy means an unsubscribe between the null check and the call cannot cause
			// a null invocation.
			var handler = this.Completed;
			if (handler != null)
			{
				handler.Invoke(this, new EditingCompletedEventArgs(this.EditorActionDescription, changes));
			}
		}

		/// <summary>
		/// Používá se pro popis akce, kterou jsme změnili atributy
		/// </summary>
		public string EditorActionDescription { get; private set; }
	}
}
