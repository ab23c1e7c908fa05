/*
 * Shows the running length of the feature being sketched, second in the right status bar area.
 * When an active segment change brings a new start vertex, the distance from the previous vertex
 * is added to the fixed total. The active segment is then measured from start to end, and the sum
 * of the two is the displayed measure. A null start or end, or deactivation of the sketch, resets
 * the totals, the last vertex and the collected points.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    public class SketchActiveFeatureStatusBarItem : StatusBarItemViewModel
    {
        private double _totalDistance;
        private double TotalDistance
        {
            get { return _totalDistance; }
            set { _totalDistance = value; RaisePropertiesChanged(() => TotalDistance, () => Content,()=>IsVisible); }
        }

        private MapPoint _lastPoint;
        private double _activeSegmentDistance;
        private double ActiveSegmentDistance
        {
            get { return _activeSegmentDistance; }
            set
            {
                _activeSegmentDistance = value; 
                RaisePropertiesChanged(() => ActiveSegmentDistance, () => Content);
            }
        }
        private readonly IList<MapPoint> _pointCollection;

        /// <summary>
        /// Visibility ignores the active segment: while only the first segment is drawn,
        /// TotalDistance is 0 and the item stays hidden even though Content has text.
        /// </summary>
        public override bool IsVisible => TotalDistance>0 || Area>0;

        public SketchActiveFeatureStatusBarItem(ISketch sketch) : base(StatusBarPosition.Right,1)
        {
            _pointCollection = new List<MapPoint>();
            sketch.ActiveSegmentChanged += sketch_ActiveSegmentChanged;
            sketch.Deactivated += (s, e) =>
            {
                ClearProperties();
            };
        }

        private async void sketch_ActiveSegmentChanged(object sender, SketchActiveSegmentChangedEventArgs e)
        {
            // A segment missing an endpoint ends the measurement and clears all accumulated state.
            if (e.Start == null || e.End == null)
            {
                ClearProperties();
                return;
            }

            // A start that differs from _lastPoint (compared with !=) means the previous segment
            // has been fixed. When the start moves from A to B, the A–B distance is added once and
            // B becomes _lastPoint; later events that still start at B only update the active
            // segment.
            if (_lastPoint != e.Start)
            {
                // The very first start vertex has no predecessor, so nothing is added to the
                // total.
                if (_lastPoint != null)
                {
                    TotalDistance += GeometryUtils.CalculateVertexDistance(_lastPoint.X, _lastPoint.Y, e.Start.X, e.Start.Y);
                }             

                _lastPoint = e.Start;
                _pointCollection.Add(e.Start);
            }

            ActiveSegmentDistance = GeometryUtils.CalculateVertexDistance(e.Start.X, e.Start.Y, e.End.X, e.End.Y);
        }

        private void ClearProperties()
        {
            TotalDistance = 0;
            ActiveSegmentDistance = 0;
            Area = 0;
            _lastPoint = null;
            _pointCollection.Clear();
        }

        private double _area;
        private double Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertiesChanged(() => Area, () => Content, () => IsVisible);
            }
        }

        public override string Content
        {
            get
            {
                var measure = TotalDistance + ActiveSegmentDistance;
                string content = null;
                if (measure > 0)
                {
                    // A measure below 1000 is formatted with M056 as is; from 1000 upward it is
                    // divided by 1000 and rounded to three decimals for M057, e.g. 2345.6789 gives
                    // 2.346.
                    content = measure < 1000 ? string.Format(Messages.M056, measure) :
                        string.Format(Messages.M057, Math.Round(measure / 1000, 3));
                }

                return content;
            }
        }
    }
}
