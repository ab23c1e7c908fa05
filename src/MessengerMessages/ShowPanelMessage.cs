/*
 * Immutable payload naming a panel view-model type and the arguments to initialize it with.
 */
using System;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class ShowPanelMessage
    {
        public readonly Type PanelViewModelType;
        public readonly object[] InitializationParameters;

        /// <summary>
        /// Called with no extra arguments, params yields an empty array; an explicit null yields a
        /// null array.
        /// </summary>
        public ShowPanelMessage(Type panelViewModelType, params object[] initializationParameters)
        {
            PanelViewModelType = panelViewModelType;
            InitializationParameters = initializationParameters;
        }
    }
}
