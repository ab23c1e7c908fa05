// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Symbols), written from this program's calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace ESRI.ArcGIS.Client.Symbols
{
	/// <summary>Symbols are property bags; no drawing. ToJson/FromJson round-trip to a new symbol of the same type.</summary>
	public abstract class Symbol : INotifyPropertyChanged
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public event PropertyChangedEventHandler PropertyChanged;

		protected T Get<T>(T fallback = default, [CallerMemberName] string name = null) =>
			_values.TryGetValue(name, out var v) ? (T)v : fallback;

		protected void Set<T>(T value, [CallerMemberName] string name = null)
		{
			_values[name] = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		public string ToJson()
		{
			var o = new JObject { ["type"] = GetType().FullName };
			foreach (var p in Bag(GetType()))
			{
				var v = p.GetValue(this);
				o[p.Name] = v switch
				{
					SolidColorBrush b => b.Color.ToString(),
					Color c => c.ToString(),
					FontFamily f => f.Source,
					Enum e => e.ToString(),
					double d => d,
					string s => s,
					_ => null
				};
			}
			return o.ToString();
		}

		public static Symbol FromJson(string json)
		{
			var o = JObject.Parse(json);
			var type = typeof(Symbol).Assembly.GetType((string)o["type"]);
			if (type == null || !typeof(Symbol).IsAssignableFrom(type) || type.IsAbstract)
				throw new ArgumentException("Unknown symbol type in JSON: " + o["type"]);
			var symbol = (Symbol)Activator.CreateInstance(type, true);
			foreach (var p in Bag(type))
			{
				var t = o[p.Name];
				if (t == null || t.Type == JTokenType.Null) continue;
				var pt = p.PropertyType;
				object v = pt == typeof(Brush) ? new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)t))
					: pt == typeof(Color) ? ColorConverter.ConvertFromString((string)t)
					: pt == typeof(FontFamily) ? new FontFamily((string)t)
					: pt.IsEnum ? Enum.Parse(pt, (string)t)
					: t.ToObject(pt);
				p.SetValue(symbol, v);
			}
			return symbol;
		}

		private static IEnumerable<System.Reflection.PropertyInfo> Bag(Type type) =>
			type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
	}

	public abstract class MarkerSymbol : Symbol { }

	public abstract class LineSymbol : Symbol
	{
		public Brush Color { get => Get<Brush>(); set => Set(value); }
		public double Width { get => Get(1.0); set => Set(value); }
	}

	public abstract class FillSymbol : Symbol
	{
		public Brush Fill { get => Get<Brush>(); set => Set(value); }
		public Brush BorderBrush { get => Get<Brush>(); set => Set(value); }
		public double BorderThickness { get => Get(1.0); set => Set(value); }
	}

	public class SimpleMarkerSymbol : MarkerSymbol
	{
		/// <summary>
		/// This stub's enum has only Circle, Cross and Diamond, while the ArcGIS SimpleMarkerStyle
		/// also has Square and Triangle.
		/// </summary>
		public enum SimpleMarkerStyle { Circle, Cross, Diamond }

		public Brush Color { get => Get<Brush>(); set => Set(value); }
		public SimpleMarkerStyle Style { get => Get<SimpleMarkerStyle>(); set => Set(value); }
		public double Size { get => Get(10.0); set => Set(value); }
		public double Angle { get => Get<double>(); set => Set(value); }
	}

	public class SimpleLineSymbol : LineSymbol
	{
		public SimpleLineSymbol() { }

		public SimpleLineSymbol(Color color, double width)
		{
			Color = new SolidColorBrush(color);
			Width = width;
		}
	}

	public class SimpleFillSymbol : FillSymbol { }

	public class PictureMarkerSymbol : MarkerSymbol
	{
		public double Width { get => Get<double>(); set => Set(value); }
		public double Height { get => Get<double>(); set => Set(value); }
	}

	/// <summary>Label symbol; sizes and offsets are in pixels, the angle in degrees.</summary>
	public class TextSymbol : Symbol
	{
		public string Text { get => Get<string>(); set => Set(value); }
		public FontFamily FontFamily { get => Get<FontFamily>(); set => Set(value); }
		public double FontSize { get => Get(11.0); set => Set(value); }
		public Brush Foreground { get => Get<Brush>(); set => Set(value); }
		public double OffsetX { get => Get<double>(); set => Set(value); }
		public double OffsetY { get => Get<double>(); set => Set(value); }
		public double Angle { get => Get<double>(); set => Set(value); }
	}
}
