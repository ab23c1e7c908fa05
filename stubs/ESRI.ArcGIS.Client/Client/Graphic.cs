// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ESRI.ArcGIS.Client.Graphics;
using ESRI.ArcGIS.Client.Symbols;

namespace ESRI.ArcGIS.Client
{
	/// <summary>A feature: geometry, symbol and attributes; each change is told through its events.</summary>
	public class Graphic : INotifyPropertyChanged
	{
		private readonly ObservableDictionary<string, object> _attributes = new ObservableDictionary<string, object>();
		private Geometry.Geometry _geometry;
		private Symbol _symbol;
		private bool _selected;

		public Graphic()
		{
			_attributes.DictionaryChanged += (s, e) => AttributeValueChanged?.Invoke(this, e);
		}

		public event EventHandler<DictionaryChangedEventArgs> AttributeValueChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Reading a missing key throws, as a dictionary does; every add or set raises AttributeValueChanged.</summary>
		public IDictionary<string, object> Attributes => _attributes;

		public Geometry.Geometry Geometry
		{
			get => _geometry;
			set { _geometry = value; OnPropertyChanged(nameof(Geometry)); }
		}

		public Symbol Symbol
		{
			get => _symbol;
			set { _symbol = value; OnPropertyChanged(nameof(Symbol)); }
		}

		public bool Selected
		{
			get => _selected;
			set { if (_selected != value) { _selected = value; OnPropertyChanged(nameof(Selected)); } }
		}

		public void Select() => Selected = true;

		public void UnSelect() => Selected = false;

		private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
	}

	public class GraphicCollection : ObservableCollection<Graphic>
	{
		public void AddRange(IEnumerable<Graphic> graphics)
		{
			foreach (var g in graphics.ToList()) Add(g);
		}

		/// <summary>Removes one by one, so listeners learn which graphics left.</summary>
		protected override void ClearItems()
		{
			while (Count > 0) RemoveAt(Count - 1);
		}
	}
}
