/*
 * Draws the point features of a map layer as text labels, building one ArcGIS TextSymbol per
 * graphic from four configured attribute fields: text, angle, height and justification. The
 * constructor checks the geometry type and the configuration. The Loaded handler then assigns
 * symbols and subscribes to attribute, collection and map extent events. The height attribute is
 * divided by the map resolution to get a pixel font size, so every extent change recomputes font
 * sizes and justification offsets, and the layer is hidden while the extent is moving. The text
 * colour comes from a custom font symbol or from the renderer's marker symbol, while deleted
 * features get a separate brush or become transparent.
 */
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.FeatureService.Symbols;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Graphics;
using ESRI.ArcGIS.Client.Local;
using ESRI.ArcGIS.Client.Symbols;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class TedTextLayer : TedFeatureLayer
    {
        /// <summary>
        /// Set once Dispose has run, so handlers are detached and the base is disposed only on the
        /// first call.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// DPI values are read once for the type and used only when rendering the legend bitmap.
        /// </summary>
        private static readonly int DpiX;
        private static readonly int DpiY;
        private readonly ArcGISLocalFeatureLayer _featureLayer;
        private readonly string _textFieldName;
        private readonly string _angleFieldName;
        private readonly string _justificationFieldName;
        private readonly string _fontHeightFieldName;
        private readonly Project _project;
        private readonly IMapControl _mapControl;
        /// <summary>
        /// True only between an ExtentChanging that hid a visible layer and the next ExtentChanged,
        /// so the layer is made visible again only if this class hid it.
        /// </summary>
        private bool _extentChangingStarted;
        /// <summary>
        /// Brush for features that are not deleted; set by SetLayerRenderer or ResetLayerRenderer
        /// and read by GetFeatureTextBrush and the legend image.
        /// </summary>
        private Brush _layerFontBrush;
        /// <summary>
        /// One shared typeface is used both to draw and to measure text, so the measured sizes
        /// behind the justification offsets match what is rendered.
        /// </summary>
        private static readonly FontFamily TextFont;
        /// <summary>
        /// Stays false until the Loaded handler has built the symbols; before that,
        /// SetLayerRenderer only stores the brush.
        /// </summary>
        private bool _isLoaded;

        static TedTextLayer()
        {
            DpiX = Utils.GetDpiX();
            DpiY = Utils.GetDpiY();
            TextFont = new FontFamily("Arial");
        }

        public TedTextLayer(ProjectTocLayerDTO tocLayer, ProjectLayerMpkDTO mpkProjectLayer, Project project,
            IDictionary<string, CustomSymbol> customSymbology, IMapControl mapControl)
            : base(tocLayer, mpkProjectLayer, project, customSymbology)
        {
            // Only Point and MultiPoint layers are accepted; any other geometry type throws before
            // any field is assigned.
            if (mpkProjectLayer.GeometryType != GeometryTypeEnum.Point && mpkProjectLayer.GeometryType != GeometryTypeEnum.MultiPoint)
            {
                throw new ArgumentException(string.Format("You cannot create TextLayer for {0} geometry type!", mpkProjectLayer.GeometryType), "mpkProjectLayer");
            }

            _project = project;
            _textFieldName = _project.Configuration.TextPointTextFieldName;
            _angleFieldName = _project.Configuration.TextPointAngleFieldName;
            _fontHeightFieldName = _project.Configuration.TextPointSizeFieldName;
            _justificationFieldName = _project.Configuration.TextPointJustificationFieldName;
            _mapControl = mapControl;

            // Each of the four field names must be configured; the first missing one throws,
            // naming its configuration key.
            if (string.IsNullOrEmpty(_textFieldName))
            {
                throw new MissingProjectConfigurationException("TextPoint.TextFieldName", Messages.M047);
            }

            if (string.IsNullOrEmpty(_angleFieldName))
            {
                throw new MissingProjectConfigurationException("TextPoint.AngleFieldName", Messages.M047);
            }

            if (string.IsNullOrEmpty(_fontHeightFieldName))
            {
                throw new MissingProjectConfigurationException("TextPoint.SizeFieldName", Messages.M047);
            }

            if (string.IsNullOrEmpty(_justificationFieldName))
            {
                throw new MissingProjectConfigurationException("TextPoint.JustificationFieldName", Messages.M047);
            }

            // The base Layer is cast to the local feature layer whose Graphics and Visible flag
            // the rest of the class drives.
            _featureLayer = (ArcGISLocalFeatureLayer)Layer;

            // Symbol building waits for Loaded because the graphics and the map resolution are
            // used to build them.
            Loaded += TedTextLayer_Loaded;
        }

        /// <summary>
        /// Features of this layer are wrapped as TedTextFeature, which receives the project and map
        /// control as well.
        /// </summary>
        protected override TedFeature CreateFeature(Graphic g)
        {
            return new TedTextFeature(g, this, _project, _mapControl);
        }

        /// <summary>
        /// RendererTakesPrecedence is turned off so each graphic's own TextSymbol is drawn instead
        /// of the renderer's marker symbol.
        /// </summary>
        protected override void SetLayerRenderer(ArcGISLocalFeatureLayer featureLayer, CustomSymbol customSymbol)
        {
            featureLayer.RendererTakesPrecedence = false;

            var customFontSymbol = customSymbol as CustomFontSymbol;
            _layerFontBrush = customFontSymbol != null
                                  ? new SolidColorBrush(customFontSymbol.FontColor)
                                  : GetBrushFromRenderer(featureLayer.Renderer);

            // Before load, the new brush is only stored; the Loaded handler picks it up when it
            // builds the symbols.
            if (_isLoaded)
            {
                SetSymbolsForFeatures(featureLayer.Graphics, ShowingDeletedFeatures, DeletorFieldName);
                OnLegendChanged();
            }
        }

        /// <summary>
        /// Falls back to the renderer's marker colour and rebuilds every symbol; unlike
        /// SetLayerRenderer, it does not check whether the layer has loaded.
        /// </summary>
        protected override void ResetLayerRenderer(ArcGISLocalFeatureLayer featureLayer)
        {
            _layerFontBrush = GetBrushFromRenderer(featureLayer.Renderer);
            SetSymbolsForFeatures(featureLayer.Graphics, ShowingDeletedFeatures, DeletorFieldName);
            OnLegendChanged();
        }

        /// <summary>
        /// Only the Foreground of the existing TextSymbols changes; the casts require symbols that
        /// were already assigned by SetSymbolsForFeatures.
        /// </summary>
        protected override void ShowDeletedFeaturesCore(ArcGISLocalFeatureLayer featureLayer, string deletorFieldName)
        {
            var deletedFeatures = featureLayer.Graphics.Where(x => IsFeatureDeleted(x, deletorFieldName));
            foreach (Graphic deletedFeature in deletedFeatures)
            {
                var textSymbol = (TextSymbol)deletedFeature.Symbol;
                textSymbol.Foreground = DeletedFeaturesBrush;
            }
        }

        /// <summary>
        /// Deleted labels are hidden by a transparent brush rather than by removing their graphics.
        /// </summary>
        protected override void HideDeletedFeaturesCore(ArcGISLocalFeatureLayer featureLayer, string deletorFieldName)
        {
            var deletedFeatures = featureLayer.Graphics.Where(x => IsFeatureDeleted(x, deletorFieldName));
            foreach (Graphic deletedFeature in deletedFeatures)
            {
                var textSymbol = (TextSymbol)deletedFeature.Symbol;
                textSymbol.Foreground = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Polls every 500 ms until the layer reports it is initialized, then fails with
        /// LegendLoadingException if initialization failed.
        /// </summary>
        public override async Task<LayerLegendInfo> QueryLegend()
        {
            //  Layer is not initialized, wait for few milieseconds and ask again.  
            while (!Layer.IsInitialized)
            {
                await Task.Delay(500);
            }

            if (Layer.InitializationFailure != null)
            {
                throw new LegendLoadingException();
            }

            // The legend has a single entry, an image of sample text drawn in the layer brush.
            var item = new LegendItemInfo
            {
                ImageSource = GetLegendImage()
            };

            return new LayerLegendInfo
            {
                LegendItemInfos = new[] { item }
            };
        }

        /// <summary>
        /// Runs once because it unsubscribes itself. Deleted features start transparent because
        /// false is passed for showing them. The attribute handlers are attached per existing
        /// graphic, and _isLoaded is set last.
        /// </summary>
        private void TedTextLayer_Loaded(object sender, EventArgs e)
        {
            Loaded -= TedTextLayer_Loaded;
            _mapControl.Map.ExtentChanging += Map_ExtentChanging;
            _mapControl.Map.ExtentChanged += Map_ExtentChanged;

            SetSymbolsForFeatures(_featureLayer.Graphics, false, DeletorFieldName);

            foreach (Graphic feature in _featureLayer.Graphics)
            {
                feature.AttributeValueChanged += feature_AttributeValueChanged;
            }

            FeaturesCollectionChanged += TedTextLayer_FeaturesCollectionChanged;

            _isLoaded = true;
        }

        /// <summary>
        /// Keeps the attribute-change subscriptions in step with the graphics collection, and
        /// builds symbols for added features using the current deleted-feature visibility.
        /// </summary>
        private void TedTextLayer_FeaturesCollectionChanged(object sender, FeaturesCollectionChangedEventArgs e)
        {
            foreach (Graphic oldFeature in e.OldFeatures)
            {
                oldFeature.AttributeValueChanged -= feature_AttributeValueChanged;
            }

            SetSymbolsForFeatures(e.NewFeatures, ShowingDeletedFeatures, DeletorFieldName);

            foreach (Graphic newFeature in e.NewFeatures)
            {
                newFeature.AttributeValueChanged += feature_AttributeValueChanged;
            }
        }

        /// <summary>
        /// Updates only the affected property of the existing symbol. A text change also recomputes
        /// the offsets, because they depend on the measured text size, while an angle change does
        /// not. Keys that match none of the configured fields are ignored.
        /// </summary>
        private void feature_AttributeValueChanged(object sender, DictionaryChangedEventArgs e)
        {
            var feature = (Graphic)sender;
            var textSymbol = (TextSymbol)feature.Symbol;

            if (e.Key == DeletorFieldName)
            {
                textSymbol.Foreground = GetFeatureTextBrush(feature, ShowingDeletedFeatures, DeletorFieldName);
            }
            else if (e.Key == _textFieldName)
            {
                textSymbol.Text = GetFeatureText(feature);
                RecalculateFeatureJustification(feature, textSymbol);
            }
            else if (e.Key == _angleFieldName)
            {
                textSymbol.Angle = GetFeatureTextAngle(feature);
            }
            else if (e.Key == _justificationFieldName)
            {
                RecalculateFeatureJustification(feature, textSymbol);
            }
            else if (e.Key == _fontHeightFieldName)
            {
                RecalculateFeatureFontSize(feature);
            }
        }

        /// <summary>
        /// Only the first ExtentChanging of a pan or zoom hides the layer, and only if it was
        /// visible; later calls before ExtentChanged do nothing.
        /// </summary>
        private void Map_ExtentChanging(object sender, ExtentEventArgs e)
        {
            if (_extentChangingStarted == false)
            {
                if (_featureLayer.Visible)
                {
                    _extentChangingStarted = true;
                    _featureLayer.Visible = false;
                }
            }
        }

        /// <summary>
        /// Font size depends on the map resolution, so every graphic is resized after each extent
        /// change before the layer is shown again.
        /// </summary>
        private void Map_ExtentChanged(object sender, ExtentEventArgs e)
        {
            foreach (Graphic graphics in _featureLayer)
            {
                RecalculateFeatureFontSize(graphics);
            }

            if (_extentChangingStarted)
            {
                _extentChangingStarted = false;
                _featureLayer.Visible = true;
            }
        }

        /// <summary>
        /// Replaces each graphic's symbol with a newly built one instead of changing the existing
        /// symbol.
        /// </summary>
        private void SetSymbolsForFeatures(IEnumerable<Graphic> features, bool showDeletedFeatures, string deletorFieldName)
        {
            foreach (Graphic feature in features)
            {
                TextSymbol textSymbol = GetTextSymbol(feature, showDeletedFeatures, deletorFieldName);
                feature.Symbol = textSymbol;
            }
        }

        /// <summary>
        /// A feature counts as deleted only when the deletor attribute exists and holds a non-null
        /// value, so layers without that field never show deleted features.
        /// </summary>
        private bool IsFeatureDeleted(Graphic feature, string deletorFieldName)
        {
            if (feature.Attributes.ContainsKey(deletorFieldName) == false)
            {
                return false;
            }

            return feature.Attributes[deletorFieldName] != null;
        }

        /// <summary>
        /// Pixel size is the height divided by the map resolution; for example, height 2 at
        /// resolution 0.5 gives 4 px. The offsets are recomputed because the measured text size has
        /// changed.
        /// </summary>
        private void RecalculateFeatureFontSize(Graphic feature)
        {
            var textSymbol = (TextSymbol)feature.Symbol;
            double fontHeightInMeters = GetFeatureTextHeight(feature);
            double fontHeightInPixels = GetPixelFontSize(fontHeightInMeters, _mapControl.Map.Resolution);
            textSymbol.FontSize = fontHeightInPixels;
            RecalculateFeatureJustification(feature, textSymbol);
        }

        /// <summary>
        /// The offsets are taken from the text measured at the symbol's current font size, so this
        /// must run after FontSize or Text has been updated.
        /// </summary>
        private void RecalculateFeatureJustification(Graphic feature, TextSymbol textSymbol)
        {
            TextJustification justification = GetFeatureTextJustification(feature);
            Size textSize = GetTextSize(textSymbol.Text, textSymbol.FontSize, textSymbol.Foreground);
            Size relativeSize = GetOffsetsForTextSizeAndJustification(justification, textSize);
            textSymbol.OffsetX = relativeSize.Width;
            textSymbol.OffsetY = relativeSize.Height;
        }

        /// <summary>
        /// Builds a complete symbol in one pass, using the same helpers that the attribute and
        /// extent handlers later use to update parts of it.
        /// </summary>
        private TextSymbol GetTextSymbol(Graphic feature, bool showDeletedFeatures, string deletorFieldName)
        {
            string text = GetFeatureText(feature);
            double angle = GetFeatureTextAngle(feature);
            double fontHeightInMeters = GetFeatureTextHeight(feature);
            var justification = GetFeatureTextJustification(feature);
            double fontHeightInPixels = GetPixelFontSize(fontHeightInMeters, _mapControl.Map.Resolution);
            Brush brush = GetFeatureTextBrush(feature, showDeletedFeatures, deletorFieldName);
            Size textSize = GetTextSize(text, fontHeightInPixels, brush);
            Size relativeSize = GetOffsetsForTextSizeAndJustification(justification, textSize);

            var textSymbol = new TextSymbol
            {
                Text = text,
                Angle = angle,
                FontFamily = TextFont,
                FontSize = fontHeightInPixels,
                Foreground = brush,
                OffsetX = relativeSize.Width,
                OffsetY = relativeSize.Height
            };

            return textSymbol;
        }

        /// <summary>
        /// A deleted feature gets DeletedFeaturesBrush when deleted features are shown and is
        /// transparent otherwise; every other feature uses the layer brush.
        /// </summary>
        private Brush GetFeatureTextBrush(Graphic feature, bool showDeletedFeatures, string deletorFieldName)
        {
            if (IsFeatureDeleted(feature, deletorFieldName))
            {
                if (showDeletedFeatures == false)
                {
                    return Brushes.Transparent;
                }

                return DeletedFeaturesBrush;
            }

            return _layerFontBrush;
        }

        /// <summary>
        /// A missing or null text attribute yields an empty label instead of null.
        /// </summary>
        private string GetFeatureText(Graphic feature)
        {
            object textValue = feature.Attributes.ContainsKey(_textFieldName) ? feature.Attributes[_textFieldName] : null;

            if (textValue == null)
            {
                return string.Empty;
            }

            return textValue.ToString();
        }

        /// <summary>
        /// A missing or unparseable angle becomes 0, because TryParse leaves 0 on failure.
        /// </summary>
        private double GetFeatureTextAngle(Graphic feature)
        {
            object angleValue = feature.Attributes.ContainsKey(_angleFieldName)
                                    ? feature.Attributes[_angleFieldName]
                                    : null;

            double angle;
            double.TryParse(angleValue != null ? angleValue.ToString() : "0", out angle);

            // The two loops bring the angle into the range (-360, 0], and the absolute value maps
            // it into [0, 360). For example, 90 becomes -270 and returns 270, -90 returns 90, and
            // 360 returns 0.
            while (angle > 0)
            {
                angle -= 360;
            }

            while (angle <= -360)
            {
                angle += 360;
            }

            return Math.Abs(angle);
        }

        /// <summary>
        /// The value must parse as an integer from 0 to 14. A missing, null or unparseable value,
        /// or one out of range, falls back to LeftBottom.
        /// </summary>
        private TextJustification GetFeatureTextJustification(Graphic feature)
        {
            object justificationValue = feature.Attributes.ContainsKey(_justificationFieldName)
                                      ? feature.Attributes[_justificationFieldName]
                                      : null;

            int justification;
            if (!int.TryParse(justificationValue != null ? justificationValue.ToString() : null, out justification) || justification < 0 || justification > 14)
            {
                return TextJustification.LeftBottom;
            }

            return (TextJustification)justification;
        }

        /// <summary>
        /// A missing attribute is parsed as "1" and an unparseable one returns 1. Values below 0.1,
        /// including zero and negatives, are raised to 0.1, so the pixel font size stays positive.
        /// </summary>
        private double GetFeatureTextHeight(Graphic feature)
        {
            object fontHeightValue = feature.Attributes.ContainsKey(_fontHeightFieldName)
                                       ? feature.Attributes[_fontHeightFieldName]
                                       : null;

            double fontHeight;
            if (!double.TryParse(fontHeightValue != null ? fontHeightValue.ToString() : "1", out fontHeight))
            {
                return 1; //  default text size...
            }

            return fontHeight < 0.1 ? 0.1 : fontHeight;  // deail with 0-height-label problem
        }

        /// <summary>
        /// Maps a justification to the offset used to anchor the label, as fractions of the
        /// measured size. For example, a 40×10 label with CenterCenter gives (20, 5). Any value not
        /// listed here, within 0 to 14, is treated like LeftBottom.
        /// </summary>
        private Size GetOffsetsForTextSizeAndJustification(TextJustification justification, Size labelSize)
        {
            switch (justification)
            {
                case TextJustification.LeftTop:
                    return new Size(0, 0);
                case TextJustification.LeftCenter:
                    return new Size(0, labelSize.Height / 2);
                case TextJustification.LeftBottom:
                    return new Size(0, labelSize.Height);
                case TextJustification.CenterTop:
                    return new Size(labelSize.Width / 2, 0);
                case TextJustification.CenterCenter:
                    return new Size(labelSize.Width / 2, labelSize.Height / 2);
                case TextJustification.CenterBottom:
                    return new Size(labelSize.Width / 2, labelSize.Height);
                case TextJustification.RightTop:
                    return new Size(labelSize.Width, 0);
                case TextJustification.RightCenter:
                    return new Size(labelSize.Width, labelSize.Height / 2);
                case TextJustification.RightBottom:
                    return new Size(labelSize.Width, labelSize.Height);
                default:
                    return new Size(0, labelSize.Height);
            }
        }

        /// <summary>
        /// Measures the text in the shared typeface at the given pixel size. The height is reduced
        /// to 65 percent, so a 20 px line height gives 13.
        /// </summary>
        private Size GetTextSize(string text, double fontSizeInPixels, Brush brush)
        {
            var formattedText = new FormattedText(text, Thread.CurrentThread.CurrentUICulture, FlowDirection.LeftToRight,
                                                  new Typeface(TextFont, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                                  fontSizeInPixels, brush);

            return new Size(formattedText.Width, formattedText.Height * 0.65); //  must be scaled by default    
        }

        /// <summary>
        /// Resolution is map units per pixel, so the division turns a height in map units into
        /// pixels.
        /// </summary>
        private double GetPixelFontSize(double fontHeightInMeters, double mapResolution)
        {
            return fontHeightInMeters / mapResolution;
        }

        /// <summary>
        /// A SimpleRenderer gives its single symbol. A UniqueValueRenderer gives the info whose
        /// value equals FeatureTypeCode, or the default symbol when there is no code.
        /// </summary>
        private Brush GetBrushFromRenderer(IRenderer renderer)
        {
            if (renderer is SimpleRenderer)
            {
                return GetBrushFromMarkerSymbol(((SimpleRenderer)renderer).Symbol);
            }

            if (renderer is UniqueValueRenderer)
            {
                UniqueValueRenderer uvr = ((UniqueValueRenderer)renderer);
                UniqueValueInfo uniqueValueInfo = uvr.Infos.FirstOrDefault(x => x.Value.Equals(FeatureTypeCode));

                // Throws when a feature type code has no matching info, or when there is no code
                // and the renderer has no default symbol. Any other renderer type throws
                // NotSupportedException.
                if (uniqueValueInfo == null)
                {
                    if (FeatureTypeCode.HasValue)
                    {
                        throw new InvalidDataException(string.Format("Layer {0} has invalid UniqueValueRenderer! There is no UniqueValueInfo for it FeatureTypeCode {1} defined in the renderer.", Layer.DisplayName, FeatureTypeCode));
                    }
                    else
                    {
                        if (uvr.DefaultSymbol == null)
                        {
                            throw new InvalidDataException($"Layer {Layer.DisplayName} has invalid UniqueValueRenderer! There is no DefaultSymbol defined in the renderer.");
                        }
                    }
                }

                return GetBrushFromMarkerSymbol(uniqueValueInfo != null ? uniqueValueInfo.Symbol : uvr.DefaultSymbol); 
            }

            //  IRenderer on the server is not supported!
            throw new NotSupportedException(string.Format("Renderer '{0}' is not supported! Layer: {1}",
                                                          renderer, Layer.DisplayName));
        }

        /// <summary>
        /// Only the SimpleMarkerSymbol types from the symbols and feature-service namespaces are
        /// accepted; the marker colour becomes the text brush.
        /// </summary>
        private Brush GetBrushFromMarkerSymbol(Symbol markerSymbol)
        {
            if (markerSymbol is ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol)
            {
                return ((ESRI.ArcGIS.Client.Symbols.SimpleMarkerSymbol)markerSymbol).Color;
            }

            if (markerSymbol is ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol)
            {
                return ((ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol)markerSymbol).Color;
            }

            throw new InvalidOperationException(string.Format("Text layer renderer contains {0} symbol. Only SympleMarkerSymbol is allowed for text layer!", markerSymbol));
        }

        /// <summary>
        /// Draws "Abc" at 12 px in the layer brush into a bitmap sized to the rounded-up text
        /// extent, at the DPI read in the static constructor.
        /// </summary>
        private ImageSource GetLegendImage()
        {
            var dummyText = new FormattedText("Abc", Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight,
                                   new Typeface(TextFont, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                   12, _layerFontBrush);

            int widthInPixels = (int)Math.Ceiling(dummyText.Width);
            int heightInPixels = (int)Math.Ceiling(dummyText.Height);
            var drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawText(dummyText, new Point(0, 0));
            drawingContext.Close();

            var textBitmap = new RenderTargetBitmap(widthInPixels, heightInPixels, DpiX, DpiY, PixelFormats.Pbgra32);
            textBitmap.Render(drawingVisual);
            return textBitmap;
        }

        /// <summary>
        /// Detaches the handlers added in the Loaded handler, including the one on each current
        /// graphic, before disposing the base. _disposed is set after base.Dispose returns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                FeaturesCollectionChanged -= TedTextLayer_FeaturesCollectionChanged;
                _mapControl.Map.ExtentChanging -= Map_ExtentChanging;
                _mapControl.Map.ExtentChanged -= Map_ExtentChanged;
                foreach (Graphic feature in _featureLayer.Graphics)
                {
                    feature.AttributeValueChanged -= feature_AttributeValueChanged;
                }
            }

            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
