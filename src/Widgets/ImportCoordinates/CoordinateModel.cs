using System;
using System.Collections.Generic;
using DevExpress.Mvvm;

namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// Model pro jeden naviagovaný bod.
    /// </summary>
    public class CoordinateModel : BindableBase
    {
        #region Fields
        private bool _includeToImport;
        private bool _hasXYDuplicity;
        private bool _hasDuplicity;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Geometrie souřadnic bodu.
        /// </summary>
        public ESRI.ArcGIS.Client.Geometry.MapPoint Point { get; private set; }

        /// <summary>
        /// Geometrie souřadnic bodu s prohozenými x a y.
        /// </summary>
        public ESRI.ArcGIS.Client.Geometry.MapPoint PointReverseCoordinates { get; private set; }

        /// <summary>
        /// Atributy bodu.
        /// </summary>
        public IDictionary<string, object> Attributes { get; private set; }

        /// <summary>
        /// Příznak, že se má bod načítat jako prvek.
        /// </summary>
        public bool IncludeToImport
        {
            get => _includeToImport;
            set
            {
                _includeToImport = value;

                this.RaisePropertyChanged(() => IncludeToImport);
            }
        }

        /// <summary>
        /// Příznak, že má bod na stejném místě (x, y) jiný bod.
        /// </summary>
        public bool HasXYDuplicity
        {
            get => _hasXYDuplicity;
            set
            {
                _hasXYDuplicity = value;

                this.RaisePropertyChanged(() => HasXYDuplicity);
            }
        }

        /// <summary>
        /// Příznak, že má bod na stejném místě duplicitní bod. Tedy nezáleží jen na x, y ale i na z.
        /// </summary>
        public bool HasDuplicity
        {
            get => _hasDuplicity;
            set
            {
                _hasDuplicity = value;

                this.RaisePropertyChanged(() => HasDuplicity);
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="point">Bod</param>
        /// <param name="attributes">Atributy bodu.</param>
        public CoordinateModel(ESRI.ArcGIS.Client.Geometry.MapPoint point, IDictionary<string, object> attributes)
        {
            if (point == null)
            {
                throw new ArgumentNullException("point");
            }

            Point = point;
            // Swaps X and Y and negates both; used only for the grid's X and Y columns. Example:
            // (100, 200) becomes (-200, -100).
            PointReverseCoordinates = new ESRI.ArcGIS.Client.Geometry.MapPoint(-point.Y, -point.X);
            // Null attributes become an empty dictionary, so Attributes is never null.
            Attributes = attributes ?? new Dictionary<string, object>();
            // Every new point starts included; duplicate marking may clear this later.
            IncludeToImport = true;
        }
        #endregion Constructors

        public bool HasSameCoordinates(CoordinateModel otherCoordinateModel)
        {
            // Exact duplicate: X, Y and Z each differ by less than 0.01.
            return HasSameXYCoordinates(otherCoordinateModel) && Math.Abs(Point.Z - otherCoordinateModel.Point.Z) < 0.01;
        }

        public bool HasSameXYCoordinates(CoordinateModel otherCoordinateModel)
        {
            // Tolerance is 0.01 per axis, so (1.000, 2.000) and (1.009, 2.005) match.
            return (Math.Abs(Point.X - otherCoordinateModel.Point.X) < 0.01) && (Math.Abs(Point.Y - otherCoordinateModel.Point.Y) < 0.01);
        }
    }
}
