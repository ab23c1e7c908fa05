/*
 * Maps each editor concept (layer states, dialog buttons, map navigation, editing and label tools,
 * selection, validation, file types) to a glyph from one of two icon fonts, the custom Welnevel
 * font or FontAwesome. Every member is a static expression-bodied property, so callers reach an
 * icon as ApplicationIcons.Name without creating an instance, and the glyph member is read again
 * on each access. Many properties share a glyph. Changing one property here leaves every other
 * property that shows the same glyph unchanged, so a shared look has to be edited property by
 * property.
 */
namespace Welnevel.Ted.Editor.Assets
{
    using System.Windows;
    using WELNEVEL.Commons.FontIcons;
    using WELNEVEL.Commons.FontIcons.FontAwesome;
    using WELNEVEL.Commons.FontIcons.WelnevelIconFont;

    /// <summary>
    /// Holds no state of its own; the class itself is not static, but all of its members are, so
    /// creating an instance gives access to nothing extra.
    /// </summary>
    public class ApplicationIcons
    {
        /// <summary>
        /// The four layer-state icons mix the custom Welnevel font with FontAwesome, so both icon
        /// fonts must be available wherever layer lists are shown.
        /// </summary>
        public static FontIcon SnappableLayerIcon => WelnevelFontIcon.Magnet;
        public static FontIcon SelectableLayerIcon => WelnevelFontIcon.SelectionArrow;
        public static FontIcon EditableLayerIcon => FontAwesomeIcon.Pencil;
        public static FontIcon InvisibleLayerIcon => FontAwesomeIcon.EyeSlash;
        
        /// <summary>
        /// OkIcon and CheckIcon differ: OkIcon is the bare check mark, while CheckIcon is the
        /// outline checked square.
        /// </summary>
        public static FontIcon OkIcon => FontAwesomeIcon.Check;
        /// <summary>
        /// CancelIcon, CloseIcon, ClearFormIcon and ClearFilterIcon all resolve to
        /// FontAwesomeIcon.Times, so these four actions show the same cross; to give one of them
        /// its own look, change only that property.
        /// </summary>
        public static FontIcon CancelIcon => FontAwesomeIcon.Times;
        /// <summary>
        /// OpenIcon uses the filled FolderOpen glyph and OpenLastChangesetIcon the outline
        /// FolderOpenO variant, while OpenFileIcon uses Share rather than a folder.
        /// </summary>
        public static FontIcon OpenIcon => FontAwesomeIcon.FolderOpen;
        public static FontIcon OpenFileIcon => FontAwesomeIcon.Share;
        
        public static FontIcon CloseIcon => FontAwesomeIcon.Times;
        public static FontIcon RefreshIcon => FontAwesomeIcon.Refresh;
        public static FontIcon SearchIcon => FontAwesomeIcon.Search;
        
        /// <summary>
        /// ErrorIcon is the circled cross, distinct from the bare Times used by the cancel and
        /// close icons.
        /// </summary>
        public static FontIcon ErrorIcon => FontAwesomeIcon.TimesCircle;
        /// <summary>
        /// WarningIcon and ValidationErrorIcon share FontAwesomeIcon.Warning, so a validation error
        /// shows the same symbol as a general warning.
        /// </summary>
        public static FontIcon WarningIcon => FontAwesomeIcon.Warning;
        public static FontIcon QuestionIcon => FontAwesomeIcon.QuestionCircle;
        public static FontIcon SaveIcon => FontAwesomeIcon.Save;
        public static FontIcon BusyIcon => FontAwesomeIcon.Spinner;
        public static FontIcon ClearFormIcon => FontAwesomeIcon.Times;
        public static FontIcon ClearFilterIcon => FontAwesomeIcon.Times;
        public static FontIcon CheckIcon => FontAwesomeIcon.CheckSquareO;
        public static FontIcon ToggleOffIcon => FontAwesomeIcon.ToggleOff;
        public static FontIcon ToggleOnIcon => FontAwesomeIcon.ToggleOn;
        public static FontIcon ExclamationIcon => FontAwesomeIcon.Exclamation;
        public static FontIcon PlusSquareIcon => FontAwesomeIcon.PlusSquareO;
        public static FontIcon MinusSquareIcon => FontAwesomeIcon.MinusSquareO;
        public static FontIcon LockIcon => FontAwesomeIcon.Lock;
        
        public static FontIcon LayersIcon => WelnevelFontIcon.Layers;
        /// <summary>
        /// AboutIcon and InfoIcon both use InfoCircle, while InfoToolIcon further down uses the
        /// plain Info glyph.
        /// </summary>
        public static FontIcon AboutIcon => FontAwesomeIcon.InfoCircle;
        public static FontIcon SettingsIcon => FontAwesomeIcon.Cogs;
        public static FontIcon InfoIcon => FontAwesomeIcon.InfoCircle;
        public static FontIcon AttributeTableIcon => FontAwesomeIcon.Table;
        /// <summary>
        /// ChangesetsIcon shares FileTextO with FileTextIcon in the file-type group.
        /// </summary>
        public static FontIcon ChangesetsIcon => FontAwesomeIcon.FileTextO;
        public static FontIcon OpenLastChangesetIcon => FontAwesomeIcon.FolderOpenO;
        
        /// <summary>
        /// TocIcon and LayersIcon both map to WelnevelFontIcon.Layers, so the table of contents and
        /// the layers entry look identical.
        /// </summary>
        public static FontIcon TocIcon => WelnevelFontIcon.Layers;
        /// <summary>
        /// ZoomToChangesetExtentIcon, ZoomToLayerIcon, ZoomToFeatureIcon and SearchIcon all use the
        /// plain Search glyph. ZoomToSelectionIcon uses its own Welnevel glyph instead.
        /// </summary>
        public static FontIcon ZoomToChangesetExtentIcon => FontAwesomeIcon.Search;
        public static FontIcon ZoomInIcon => FontAwesomeIcon.SearchPlus;
        public static FontIcon ZoomOutIcon => FontAwesomeIcon.SearchMinus;
        /// <summary>
        /// The extent history pair uses plain left and right arrows, the edit pair UndoIcon and
        /// RedoIcon uses MailReply and MailForward, and ResetSymbolIcon uses the Undo glyph, so
        /// these three pairs stay visually distinct.
        /// </summary>
        public static FontIcon UndoExtentChangeIcon => FontAwesomeIcon.ArrowLeft;
        public static FontIcon RedoExtentChangeIcon => FontAwesomeIcon.ArrowRight;
        public static FontIcon ZoomToLayerIcon => FontAwesomeIcon.Search;
        public static FontIcon ShowFeatureIcon => FontAwesomeIcon.Bolt;
        public static FontIcon ZoomToFeatureIcon => FontAwesomeIcon.Search;
        public static FontIcon ShowEditAreaIcon => FontAwesomeIcon.Crosshairs;
        public static FontIcon UndoIcon => FontAwesomeIcon.MailReply;
        public static FontIcon RedoIcon => FontAwesomeIcon.MailForward;
        public static FontIcon StopEditsIcon => FontAwesomeIcon.Stop;
        public static FontIcon MassAttributeEditIcon => WelnevelFontIcon.MassEdit;
        public static FontIcon UndeleteFeatureIcon => FontAwesomeIcon.Recycle;
        
        /// <summary>
        /// The geometry editing tools take their glyphs from the Welnevel font, except the copy,
        /// cut and info tools, which use FontAwesome.
        /// </summary>
        public static FontIcon NewFeatureToolIcon => WelnevelFontIcon.AddFeature;
        public static FontIcon DeleteFeatureToolIcon => WelnevelFontIcon.DeleteFeature;
        public static FontIcon MoveVerticesToolIcon => WelnevelFontIcon.MoveVertex;
        public static FontIcon InsertVerticesToolIcon => WelnevelFontIcon.AddVertex;
        public static FontIcon DeleteVerticesToolIcon => WelnevelFontIcon.DeleteVertex;
        public static FontIcon CopyAndPasteToolIcon => FontAwesomeIcon.Copy;
        public static FontIcon CutAndPasteToolIcon => FontAwesomeIcon.Cut;
        public static FontIcon InfoToolIcon => FontAwesomeIcon.Info;
        public static FontIcon MeasureDistanceIcon => WelnevelFontIcon.Ruler;
        public static FontIcon SplitToolIcon => WelnevelFontIcon.Split2;
        public static FontIcon TrimExtendToolIcon => WelnevelFontIcon.TrimExtend;
        public static FontIcon TrimToIntersectionToolIcon => WelnevelFontIcon.TrimToIntersection;
        public static FontIcon IntersectionToolIcon => WelnevelFontIcon.Intersection;
        public static FontIcon ParallelIcon => WelnevelFontIcon.Parallel;
        public static FontIcon RotateIcon => WelnevelFontIcon.Rotate;
        public static FontIcon ChangeDirectionIcon => WelnevelFontIcon.ChangeDirection;
        public static FontIcon ArcToolIcon => WelnevelFontIcon.Arc;
        
        /// <summary>
        /// All five label tools use the Welnevel glyphs whose names start with Font, which keeps
        /// the text tools visually grouped.
        /// </summary>
        public static FontIcon TextEditorToolIcon => WelnevelFontIcon.FontTable;
        public static FontIcon NewLabelToolIcon => WelnevelFontIcon.FontPlus;
        public static FontIcon DeleteLabelToolIcon => WelnevelFontIcon.FontMinus;
        public static FontIcon RotateLabelToolIcon => WelnevelFontIcon.FontRotate;
        public static FontIcon MoveLabelToolIcon => WelnevelFontIcon.FontMove;
        
        /// <summary>
        /// SelectionToolIcon uses SelectionArrowBottom, while SelectionToolCenteredIcon reuses
        /// SelectionArrow, the glyph also shown for SelectableLayerIcon.
        /// </summary>
        public static FontIcon SelectionToolIcon => WelnevelFontIcon.SelectionArrowBottom;
        public static FontIcon SelectionToolCenteredIcon => WelnevelFontIcon.SelectionArrow;
        public static FontIcon SelectionByRectangleToolIcon => WelnevelFontIcon.SelectByRectangle;
        public static FontIcon SelectionByPolygonToolIcon => WelnevelFontIcon.SelectByPolygon;
        
        public static FontIcon SearchFeaturesIcon => FontAwesomeIcon.Binoculars;
        public static FontIcon ClearSelectionIcon => WelnevelFontIcon.ClearSelection;
        /// <summary>
        /// DeleteSelectionIcon reuses the DeleteFeature glyph of DeleteFeatureToolIcon.
        /// </summary>
        public static FontIcon DeleteSelectionIcon => WelnevelFontIcon.DeleteFeature;
        public static FontIcon InvertSelectionIcon => WelnevelFontIcon.InvertSelection;
        public static FontIcon ZoomToSelectionIcon => WelnevelFontIcon.ZoomToSelection;
        public static FontIcon SelectionByAttributesIcon => WelnevelFontIcon.SelectionByProperties;
        
        public static FontIcon GoogleStreetViewIcon => FontAwesomeIcon.StreetView;
        /// <summary>
        /// Showing and hiding deleted features use two Welnevel eye glyphs, whereas ShowErrorIcon
        /// and HideErrorIcon use FontAwesome Eye and EyeSlash; HideErrorIcon therefore matches
        /// InvisibleLayerIcon.
        /// </summary>
        public static FontIcon ShowDeletedFeaturesIcon => WelnevelFontIcon.EyeTimes;
        public static FontIcon HideDeletedFeaturesIcon => WelnevelFontIcon.EyeTimesSlash;
        public static FontIcon NoFeaturesIcon => WelnevelFontIcon.EmptySet;
        
        public static FontIcon ManagerAppIcon => FontAwesomeIcon.User;
        
        public static FontIcon ValidationErrorIcon => FontAwesomeIcon.Warning;
        public static FontIcon ShowErrorIcon => FontAwesomeIcon.Eye;
        public static FontIcon HideErrorIcon => FontAwesomeIcon.EyeSlash;
        public static FontIcon FeatureProfileIcon => FontAwesomeIcon.AreaChart;
        
        
        public static FontIcon ChangeSymbolIcon => FontAwesomeIcon.Random;
        public static FontIcon ResetSymbolIcon => FontAwesomeIcon.Undo;
        
        public static FontIcon DetailedPointsCoordinatesValidationIcon => WelnevelFontIcon.CheckHeights;
        public static FontIcon FreeEndsValidationIcon => FontAwesomeIcon.TencentWeibo;
        /// <summary>
        /// IntersectionValidationIcon reuses the glyph of IntersectionToolIcon.
        /// </summary>
        public static FontIcon IntersectionValidationIcon => WelnevelFontIcon.Intersection;
        
        public static FontIcon MassCoordinateImportIcon => FontAwesomeIcon.SignIn;

        public static FontIcon ChangesetUserMarkerIcon => FontAwesomeIcon.Flag;
        
        /// <summary>
        /// Every file-type icon uses a FontAwesome outline variant with the O suffix;
        /// FileArchiveIcon maps to FileZipO.
        /// </summary>
        public static FontIcon FilePdfIcon => FontAwesomeIcon.FilePdfO;
        public static FontIcon FileIcon => FontAwesomeIcon.FileO;
        public static FontIcon FileExcelIcon => FontAwesomeIcon.FileExcelO;
        public static FontIcon FileWordIcon => FontAwesomeIcon.FileWordO;
        public static FontIcon FileArchiveIcon => FontAwesomeIcon.FileZipO;
        public static FontIcon FileImageIcon => FontAwesomeIcon.FileImageO;
        public static FontIcon FileTextIcon => FontAwesomeIcon.FileTextO;
        public static FontIcon FileAudioIcon => FontAwesomeIcon.FileAudioO;
        public static FontIcon FileVideoIcon => FontAwesomeIcon.FileVideoO;
    }
}
