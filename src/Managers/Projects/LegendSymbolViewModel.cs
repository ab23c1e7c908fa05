/*
 * A legend entry that shows one symbol as an image; setting ImageSource raises a change
 * notification so bound views pick up the new image.
 */
using System.Windows.Media;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class LegendSymbolViewModel : LegendItemViewModel
    {
        private ImageSource _imageSource;

        public ImageSource ImageSource
        {
            get { return _imageSource; }
            set
            {
                _imageSource = value;
                RaisePropertyChanged(() => ImageSource);
            }
        }

        public LegendSymbolViewModel(TocLayerViewModel tocLayer)
            : base(tocLayer)
        {
        }
    }
}
