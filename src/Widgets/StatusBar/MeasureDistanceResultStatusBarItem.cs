/*
 * Shows the latest measured distance in the right status bar, taking it from
 * MeasureDistanceMessage broadcasts on the default messenger. A null distance hides the item.
 * Values above 1000 are shown in kilometres, the others in metres.
 */
using System;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    internal class MeasureDistanceResultStatusBarItem : StatusBarItemViewModel
    {
        public MeasureDistanceResultStatusBarItem() : base(StatusBarPosition.Right,0)
        {
            Messenger.Default.Register<MeasureDistanceMessage>(this, m =>
            {
                Distance = m.Distance;
            });
        }

        public override bool IsVisible => Distance.HasValue;

        public override string Content
        {
            get
            {
                if (!Distance.HasValue)
                {
                    return null;
                }

                // A value of exactly 1000 stays in metres ("1,000.00 m"), while 1234.5678 becomes
                // 1.2345678 and is rounded to "1.235 km".
                if (Distance.Value > 1000)
                {
                    return string.Format("{0}: {1:n3} km", Messages.Distance.ToUpper(), Math.Round(Distance.Value / 1000, 3));
                }
                return string.Format("{0}: {1:n2} m", Messages.Distance.ToUpper(), Math.Round(Distance.Value, 2));
            }
        }

        private double? _distance;
        private double? Distance
        {
            get { return _distance; }
            set
            {
                _distance = value; 
                // Only the two bound outputs are notified here, not Distance itself.
                RaisePropertiesChanged(()=>IsVisible, ()=>Content);            
            }
        }
    }
}
