/*
 * Immutable payload holding a measured distance, where null means no distance value.
 */
namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class MeasureDistanceMessage
    {
        public double? Distance { get; private set; }

        public MeasureDistanceMessage(double? distance)
        {
            Distance = distance;
        }
    }
}
