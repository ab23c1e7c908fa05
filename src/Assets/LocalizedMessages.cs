/*
 * Every LocalizedMessages instance returns one shared Messages object, created once in a static
 * field.
 */
namespace Welnevel.Ted.Editor.Assets
{
    public class LocalizedMessages
    {
        private static Messages _localizedMessages = new Messages();

        public Messages Messages
        {
            get
            {
                return _localizedMessages;
            }
        }
    }
}
