/*
 * Holds the TOC grid's four column widths and whether the feature-type-code column is hidden, as
 * bindable properties, so a bound grid and this object stay in step both ways. UserPreferences
 * fills an instance from the application settings and saves it back.
 */
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Settings
{
    /// <summary>
    /// Column layout of the TOC grid. A new instance holds the default layout.
    /// </summary>
    public class TocGridConfiguration : BindableBase
    {
        /// <summary>
        /// Factory defaults are 60, 45, 60 and 45 for the four columns, with the code column shown.
        /// LoadTocGridConfiguration overwrites all five from the application settings.
        /// </summary>
        private double _featureTypeCodeColumnWidth = 60;
        private double _editableColumnWidth = 45;
        private double _selectableColumnWidth = 60;
        private double _snappableColumnWidth = 45;
        private bool _isFeatureTypeCodeColumnHidden;

        public double FeatureTypeCodeColumnWidth
        {
            get => _featureTypeCodeColumnWidth;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref _featureTypeCodeColumnWidth, value, () => FeatureTypeCodeColumnWidth);
        }

        public double EditableColumnWidth
        {
            get => _editableColumnWidth;
            set => SetProperty(ref _editableColumnWidth, value, () => EditableColumnWidth);
        }

        public double SelectableColumnWidth
        {
            get => _selectableColumnWidth;
            set => SetProperty(ref _selectableColumnWidth, value, () => SelectableColumnWidth);
        }

        public double SnappableColumnWidth
        {
            get => _snappableColumnWidth;
            set => SetProperty(ref _snappableColumnWidth, value, () => SnappableColumnWidth);
        }

        public bool IsFeatureTypeCodeColumnHidden
        {
            get => _isFeatureTypeCodeColumnHidden;
            set => SetProperty(ref _isFeatureTypeCodeColumnHidden, value, () => IsFeatureTypeCodeColumnHidden);
        }
    }
}
