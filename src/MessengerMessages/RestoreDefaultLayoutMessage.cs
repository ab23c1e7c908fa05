/*
 * Payload with no data; only its type carries meaning.
 */
namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class RestoreDefaultLayoutMessage
    {

    }
}
