using System.Windows;

namespace Welnevel.Ted.Editor.Controls.Buttons
{
    public partial class FontIconButton
    {
        /// <summary>
        /// Space around the icon glyph.
        /// </summary>
        public Thickness FontSizeMargin
        {
            get { return TbIcon.Margin; }
            set { TbIcon.Margin = value; }
        }

        /// <summary>
        /// Name of a glyph of the "Pixels" icon font. That font and its glyph names are not shipped,
        /// so the glyph is a blank placeholder.
        /// </summary>
        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                TbIcon.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private string _icon;

        /// <summary>
        /// Title of the button's tooltip; no tooltip while it is not set.
        /// </summary>
        public string OKTooltipTitle { get; set; }
    }
}
