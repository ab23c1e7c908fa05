/*
 * Describes the sketch's active segment, first in the right status bar area. Start and End copy
 * each ActiveSegmentChanged event and are cleared when the sketch is deactivated; a set Start
 * makes the item visible. With both points set, the text gives the two endpoints, their distance
 * and the segment's angle; with only a start, it gives that point.
 */
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using System;
using System.Windows;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    public class SketchActiveSegmentStatusBarItem : StatusBarItemViewModel
    {
        private MapPoint _start;
        private MapPoint Start
        {
            get { return _start; }
            set
            {
                _start = value;
                RaisePropertiesChanged(() => Start,()=>Content,()=>IsVisible);
            }
        }

        private MapPoint _end;
        private MapPoint End
        {
            get { return _end; }
            set
            {
                _end = value;
                RaisePropertiesChanged(() => End, () => Content);
            }
        }

        public override bool IsVisible => Start != null;

        public override string Content
        {
            get
            {
                if (Start != null && End != null)
                {
                    var distance = GeometryUtils.CalculateVertexDistance(Start.X, Start.Y, End.X, End.Y);
                    var angle = GetActiveSegmentAngle();
                    // Coordinates are passed Y first and negated, the same swap the map
                    // coordinates item uses, after rounding to two decimals.
                    return String.Format(Messages.M058,
                        -Math.Round(Start.Y, 2), -Math.Round(Start.X, 2),
                        -Math.Round(End.Y, 2), -Math.Round(End.X, 2), distance, angle);
                }
                if (Start != null)
                {
                    return String.Format(Messages.M059, -Math.Round(Start.Y, 2), -Math.Round(Start.X, 2));
                }
                return null;
            }
        }

        public SketchActiveSegmentStatusBarItem(ISketch sketch) : base(StatusBarPosition.Right,0)
        {
            sketch.ActiveSegmentChanged += (s,e) =>
            {
                // Start is assigned before End, so the first Content notification is briefly built
                // from the new start and the previous end.
                Start = e.Start;
                End = e.End;
            };

            sketch.Deactivated += (s, e) =>
            {
                Start = null;
                End = null;
            };
        }

        private int GetActiveSegmentAngle()
        {
            // The angle is rounded to a whole number, and a result of 360 is folded to 0, e.g.
            // 359.6 rounds to 360 and shows as 0.
            var angle = (int) Math.Round(GeometryUtils.GetAngleWithXaxis(new Vector(End.X - Start.X, End.Y - Start.Y)));
            return angle==360?0:angle;
        }
    }
}
