/*
 * A placeholder legend entry whose caption shows either the loading text or the loading-failed
 * text, taken from the resource messages.
 */
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class LegendLoadingSymbolViewModel : LegendItemViewModel
    {
        private bool _loadingError;

        public bool LoadingError
        {
            get { return _loadingError; }
            // Setting the flag rewrites Caption: false gives the loading text and true the failure
            // text. The constructor goes through this setter, so the caption is filled from the
            // start.
            set
            {
                _loadingError = value;
                Caption = _loadingError == false ? Messages.LoadingLegend : Messages.LegendLoadingFailed;
                RaisePropertiesChanged(() => LoadingError, () => Caption);
            }
        }

        public LegendLoadingSymbolViewModel(TocLayerViewModel tocLayer, bool loadingError)
            : base(tocLayer)
        {
            LoadingError = loadingError;
        }
    }
}
