/*
 * Backs a settings panel that edits snapping, feature-highlight, error-highlight and theme
 * preferences, and that imports, exports or resets custom symbols. The constructor copies each
 * stored value from UserPreferences.UserSymbolSettings into both an editable property and an
 * original field. The Is...Changed properties compare the two, and the Save and theme commands use
 * them as their can-execute test. Each Save sends its group to UserPreferences and then copies the
 * current values into the originals, which clears the flag. Restore commands only load defaults
 * into the editable properties, and closing offers to save any changed group first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Ribbon;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Welnevel.Ted.Common;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;

namespace Welnevel.Ted.Editor.Widgets.Settings
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Backing fields

        private Color _snappingColor;
        private Color _snapVertexColor;
        /// <summary>
        /// This field's spelling differs from _originalSnapVertexSize; the two are paired by role,
        /// not by name.
        /// </summary>
        private int _snapVertextSize;
        private Color _featureHighlightColor;
        private Color _selectionColor;
        private ApplicationTheme _theme;
        private Color _errorColor;
        private int _errorCircleSize;

        /// <summary>
        /// Each command is created on first read of its property below and cached here, so later
        /// reads return the same instance.
        /// </summary>
        private DelegateCommand _restoreSnappingSettingDefaultsCommand;
        private AsyncCommand _saveSnappingSettingsCommand;
        private AsyncCommand _saveFeatureHighlightSettingsCommand;
        private DelegateCommand _restoreFeatureHighlightDefaultsCommand;
        private DelegateCommand _restoreErrorHighlightDefaultsCommand;
        private AsyncCommand _saveErrorHighlightSettingsCommand;
        private AsyncCommand _importCustomSymbolsCommand;
        private AsyncCommand _exportCustomSymbolsCommand;
        private DelegateCommand _resetCustomSymbolsCommand;
        private DelegateCommand _restoreDefaultLayoutCommand;
        private AsyncCommand _closeSettingsCommand;
        private DelegateCommand _resetChangesetSettingsCommand;
        private AsyncCommand _changeThemeCommand;

        #endregion

        #region Original settings

        /// <summary>
        /// These fields hold the values last loaded from or saved to UserPreferences. Only the
        /// constructor, the three Save methods and ChangeTheme write them, so Restore and plain
        /// edits never move the baseline.
        /// </summary>
        private Color _originalSnappingColor;
        private Color _originalSnapVertexColor;
        private int _originalSnapVertexSize;
        private Color _originalFeatureHighlightColor;
        private Color _originalSelectionColor;
        private Color _originalErrorColor;
        private int _originalErrorCircleSize;
        private ApplicationTheme _originalTheme;

        #endregion

        #region Properties

        /// <summary>
        /// Like every editable property here, the setter raises a notification for itself and for
        /// its group's Is...Changed flag on each assignment, even when the value does not change.
        /// </summary>
        public Color SnappingColor
        {
            get { return _snappingColor; }
            set
            {
                _snappingColor = value;
                RaisePropertyChanged(() => SnappingColor);
                RaisePropertyChanged(() => IsSnapSettingsChanged);
            }
        }

        public Color SnapVertexColor
        {
            get { return _snapVertexColor; }
            set
            {
                _snapVertexColor = value;
                RaisePropertyChanged(() => SnapVertexColor);
                RaisePropertyChanged(() => IsSnapSettingsChanged);
            }
        }

        public int SnapVertextSize
        {
            get { return _snapVertextSize; }
            set
            {
                _snapVertextSize = value;
                RaisePropertyChanged(() => SnapVertextSize);
                RaisePropertyChanged(() => IsSnapSettingsChanged);
            }
        }

        /// <summary>
        /// Computed on each read, so it is true while any of the three snapping values differs from
        /// its original. Setting a value back to its original clears the flag again without saving.
        /// </summary>
        public bool IsSnapSettingsChanged
        {
            get
            {
                return SnappingColor != _originalSnappingColor
                    || SnapVertexColor != _originalSnapVertexColor
                    || SnapVertextSize != _originalSnapVertexSize;
            }
        }

        public Color FeatureHighlightColor
        {
            get { return _featureHighlightColor; }
            set
            {
                _featureHighlightColor = value;
                RaisePropertyChanged(() => FeatureHighlightColor);
                RaisePropertyChanged(() => IsHighlightSettingsChanged);
            }
        }

        public Color SelectionColor
        {
            get { return _selectionColor; }
            set
            {
                _selectionColor = value;
                RaisePropertyChanged(() => SelectionColor);
                RaisePropertyChanged(() => IsHighlightSettingsChanged);
            }
        }

        /// <summary>
        /// Choices for the theme picker, filled once in the constructor from the ApplicationTheme
        /// enum by EnumHelper.GetItems.
        /// </summary>
        public IList<ReferenceItem<ApplicationTheme>> Themes { get; private set; }

        public ApplicationTheme Theme
        {
            get { return _theme; }
            set
            {
                _theme = value;
                RaisePropertyChanged(() => Theme);
                RaisePropertyChanged(() => IsThemeChanged);
            }
        }

        /// <summary>
        /// The theme has its own flag and is stored through ChangeTheme rather than a Save method,
        /// so it is tracked apart from the symbol groups.
        /// </summary>
        public bool IsThemeChanged
        {
            get
            {
                return _originalTheme != Theme;
            }
        }

        public bool IsHighlightSettingsChanged
        {
            get
            {
                return FeatureHighlightColor != _originalFeatureHighlightColor
                    || SelectionColor != _originalSelectionColor;
            }
        }

        public Color ErrorColor
        {
            get { return _errorColor; }
            set
            {
                _errorColor = value;
                RaisePropertyChanged(() => ErrorColor);
                RaisePropertyChanged(() => IsErrorSettingsChanged);
            }
        }

        public int ErrorCircleSize
        {
            get { return _errorCircleSize; }
            set
            {
                _errorCircleSize = value;
                RaisePropertyChanged(() => ErrorCircleSize);
                RaisePropertyChanged(() => IsErrorSettingsChanged);
            }
        }

        public bool IsErrorSettingsChanged
        {
            get
            {
                return ErrorColor != _originalErrorColor
                     || ErrorCircleSize != _originalErrorCircleSize;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Each chained assignment sets the original field first and then passes the same value
        /// through the setter. As a result, every Is...Changed flag starts false; the setters still
        /// raise notifications during construction.
        /// </summary>
        public SettingsViewModel()
        {
            // set up user symbol settings and default
            SnappingColor = _originalSnappingColor = UserPreferences.UserSymbolSettings.SnapColor;
            SnapVertexColor = _originalSnapVertexColor = UserPreferences.UserSymbolSettings.SnapVertexColor;
            SnapVertextSize = _originalSnapVertexSize = UserPreferences.UserSymbolSettings.SnapVertexSize;
            FeatureHighlightColor = _originalFeatureHighlightColor = UserPreferences.UserSymbolSettings.FeatureHighlightColor;
            SelectionColor = _originalSelectionColor = UserPreferences.UserSymbolSettings.SelectionColor;
            ErrorColor = _originalErrorColor = UserPreferences.UserSymbolSettings.ErrorColor;
            ErrorCircleSize = _originalErrorCircleSize = UserPreferences.UserSymbolSettings.ErrorCircleSize;

            // set up theme
            Themes = EnumHelper.GetItems<ApplicationTheme>(true);
            // The theme is read from UserSymbolSettings alongside the symbol values and, like
            // them, starts equal to its original.
            Theme = _originalTheme = UserPreferences.UserSymbolSettings.ApplicationTheme;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Restore commands are built without a can-execute test, so they stay enabled even when
        /// the values already equal the defaults.
        /// </summary>
        public DelegateCommand RestoreSnappingSettingDefaultsCommand
        {
            get { return _restoreSnappingSettingDefaultsCommand ?? (_restoreSnappingSettingDefaultsCommand = new DelegateCommand(RestoreSnappingDefaults)); }
        }

        public AsyncCommand SaveSnappingSettingsCommand
        {
            // The command can run only while IsSnapSettingsChanged is true. The highlight, error
            // and theme commands below follow the same rule with their own flags.
            get { return _saveSnappingSettingsCommand ?? (_saveSnappingSettingsCommand = new AsyncCommand(SaveSnappingSettingsAsync, () => IsSnapSettingsChanged)); }
        }

        public DelegateCommand RestoreFeatureHighlightDefaultsCommand
        {
            get { return _restoreFeatureHighlightDefaultsCommand ?? (_restoreFeatureHighlightDefaultsCommand = new DelegateCommand(RestoreFeatureHighlightDefaults)); }
        }

        public AsyncCommand SaveFeatureHighlightSettingsCommand
        {
            get { return _saveFeatureHighlightSettingsCommand ?? (_saveFeatureHighlightSettingsCommand = new AsyncCommand(SaveFeatureHighlightSettingsAsync, () => IsHighlightSettingsChanged)); }
        }

        public DelegateCommand RestoreErrorHighlightDefaultsCommand
        {
            get { return _restoreErrorHighlightDefaultsCommand ?? (_restoreErrorHighlightDefaultsCommand = new DelegateCommand(RestoreErrorHighlightDefaults)); }
        }

        public AsyncCommand SaveErrorHighlightSettingsCommand
        {
            get { return _saveErrorHighlightSettingsCommand ?? (_saveErrorHighlightSettingsCommand = new AsyncCommand(SaveErrorHighlightSettingsAsync, () => IsErrorSettingsChanged)); }
        }

        /// <summary>
        /// Import, export and the reset commands have no can-execute test; their own methods handle
        /// the empty and cancelled cases.
        /// </summary>
        public AsyncCommand ImportCustomSymbolsCommand
        {
            get { return _importCustomSymbolsCommand ?? (_importCustomSymbolsCommand = new AsyncCommand(ImportCustomSymbols)); }
        }

        public AsyncCommand ExportCustomSymbolsCommand
        {
            get { return _exportCustomSymbolsCommand ?? (_exportCustomSymbolsCommand = new AsyncCommand(ExportCustomSymbols)); }
        }

        public DelegateCommand ResetCustomSymbolsCommand
        {
            get { return _resetCustomSymbolsCommand ?? (_resetCustomSymbolsCommand = new DelegateCommand(ResetCustomSymbols)); }
        }

        public DelegateCommand ResetChangesetSettingsCommand
        {
            get { return _resetChangesetSettingsCommand ?? (_resetChangesetSettingsCommand = new DelegateCommand(ResetChangesetsSettings)); }
        }

        public DelegateCommand RestoreDefaultLayoutCommand
        {
            get { return _restoreDefaultLayoutCommand ?? (_restoreDefaultLayoutCommand = new DelegateCommand(RestoreDefaultLayout)); }
        }

        public AsyncCommand ChangeThemeCommand
        {
            get { return _changeThemeCommand ?? (_changeThemeCommand = new AsyncCommand(ChangeTheme, () => IsThemeChanged)); }
        }

        public AsyncCommand CloseSettingsCommand
        {
            get { return _closeSettingsCommand ?? (_closeSettingsCommand = new AsyncCommand(CloseSettingsAsync)); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The originals move only after the await completes. If the save throws, the flag stays
        /// true and the edits remain pending. The flag is raised by hand because writing the
        /// original fields goes through no setter.
        /// </summary>
        private async Task SaveSnappingSettingsAsync()
        {
            await UserPreferences.SaveSnappingSymbolSettingsAsync(SnappingColor, SnapVertexColor, SnapVertextSize);

            // update original settings
            _originalSnappingColor = SnappingColor;
            _originalSnapVertexColor = SnapVertexColor;
            _originalSnapVertexSize = SnapVertextSize;

            RaisePropertyChanged(() => IsSnapSettingsChanged);
        }


        /// <summary>
        /// Loads defaults into the editable properties only; nothing is stored until Save. The flag
        /// turns true only if some default differs from the stored value. Example: if the stored
        /// snap colors and vertex size already equal the defaults, IsSnapSettingsChanged stays
        /// false afterwards.
        /// </summary>
        private void RestoreSnappingDefaults()
        {
            SnappingColor = UserPreferences.UserSymbolDefaults.SnapColor;
            SnapVertexColor = UserPreferences.UserSymbolDefaults.SnapVertexColor;
            SnapVertextSize = UserPreferences.UserSymbolDefaults.SnapVertexSize;
        }


        /// <summary>
        /// Same order as the snapping save: store first, then move both color originals and raise
        /// the flag.
        /// </summary>
        private async Task SaveFeatureHighlightSettingsAsync()
        {
            await UserPreferences.SaveFeatureHighlightSettingsAsync(FeatureHighlightColor, SelectionColor);

            // update original settings
            _originalFeatureHighlightColor = FeatureHighlightColor;
            _originalSelectionColor = SelectionColor;

            RaisePropertyChanged(() => IsHighlightSettingsChanged);
        }

        private void RestoreFeatureHighlightDefaults()
        {
            FeatureHighlightColor = UserPreferences.UserSymbolDefaults.FeatureHighlightColor;
            SelectionColor = UserPreferences.UserSymbolDefaults.SelectionColor;
        }

        /// <summary>
        /// Stores the color and circle size, then updates the originals so IsErrorSettingsChanged
        /// reads false.
        /// </summary>
        private async Task SaveErrorHighlightSettingsAsync()
        {
            await UserPreferences.SaveErrorHighlightSettingsAsync(ErrorColor, ErrorCircleSize);

            // update original settings
            _originalErrorColor = ErrorColor;
            _originalErrorCircleSize = ErrorCircleSize;

            RaisePropertyChanged(() => IsErrorSettingsChanged);
        }

        private void RestoreErrorHighlightDefaults()
        {
            ErrorColor = UserPreferences.UserSymbolDefaults.ErrorColor;
            ErrorCircleSize = UserPreferences.UserSymbolDefaults.ErrorCircleSize;
        }

        /// <summary>
        /// Cancelling the file dialog ends silently. A file that throws while being read or parsed,
        /// or that deserializes to null, gets warning M135 and leaves the current symbols
        /// untouched.
        /// </summary>
        private async Task ImportCustomSymbols()
        {
            var file = SelectFileForImport();
            if (file == null) { return; }

            var symbols = await ParseCustomSymbols(file);
            if (symbols == null)
            {
                this.GetService<IMessageBoxService>().ShowWarning(Messages.M135);
                return;
            }

            // The stored symbols are cleared before the imported set is saved, so the import
            // replaces the old set rather than adding to it. The new set is then broadcast in a
            // SetCustomSymbolsMessage through the default messenger.
            UserPreferences.ResetCustomSymbology();
            await UserPreferences.SaveCustomSymbology(symbols);
            Messenger.Default.Send(new SetCustomSymbolsMessage(symbols));

            this.GetService<IMessageBoxService>().ShowInfo(Messages.M138);
        }

        private async Task ExportCustomSymbols()
        {
            var symbols = await UserPreferences.LoadCustomSymbology();
            // With no stored custom symbols, warning M142 is shown and the save dialog is never
            // opened.
            if (!symbols.Any())
            {
                this.GetService<IMessageBoxService>().ShowWarning(Messages.M142);
                return;
            }

            var file = SelectFileForExport();
            if (file == null) { return; }

            // Any exception from serializing or writing the file shows warning M136 instead of
            // propagating. M137 is shown only after the write completes.
            try
            {
                await SerializeObjectToJsonAsync(symbols, file);
                this.GetService<IMessageBoxService>().ShowInfo(Messages.M137);
            }
            catch (Exception)
            {
                this.GetService<IMessageBoxService>().ShowWarning(Messages.M136);
            }
        }

        private void ResetCustomSymbols()
        {
            // Any answer other than Yes leaves everything as it was.
            if (this.GetService<IMessageBoxService>().ShowQuestion(Messages.M143) != MessageBoxResult.Yes) { return; }

            // A throw from clearing the stored symbols or from sending
            // ResetAllCustomSymbolsMessage shows warning M141. In that case the M140 confirmation
            // is skipped.
            try
            {
                UserPreferences.ResetCustomSymbology();
                Messenger.Default.Send(new ResetAllCustomSymbolsMessage());
                this.GetService<IMessageBoxService>().ShowInfo(Messages.M140);
            }
            catch (Exception)
            {
                this.GetService<IMessageBoxService>().ShowWarning(Messages.M141);
            }
        }

        /// <summary>
        /// Both file dialogs filter to *.ted files labelled with Messages.FilesWithSymbols. A
        /// dialog closed without a choice yields null, which the callers treat as cancellation.
        /// </summary>
        private IFileInfo SelectFileForImport()
        {
            var dialogService = this.GetService<IOpenFileDialogService>();
            dialogService.Filter = string.Format("{0} (*.ted)|*.ted", Messages.FilesWithSymbols);
            dialogService.FilterIndex = 0;

            var result = dialogService.ShowDialog();
            if (!result)
            {
                return null;
            }

            return dialogService.File;
        }

        private IFileInfo SelectFileForExport()
        {
            var dialogService = this.GetService<ISaveFileDialogService>();
            dialogService.Filter = string.Format("{0} (*.ted)|*.ted", Messages.FilesWithSymbols);
            dialogService.FilterIndex = 0;

            var result = dialogService.ShowDialog();
            if (!result)
            {
                return null;
            }

            return dialogService.File;
        }

        /// <summary>
        /// Reads the whole file as text, then deserializes a string-keyed dictionary of
        /// CustomSymbol using CustomSymbolJsonConverter and
        /// IgnoreDataContractAttributeContractResolver.
        /// </summary>
        private async Task<IDictionary<string, CustomSymbol>> ParseCustomSymbols(IFileInfo importFile)
        {
            try
            {
                using (var reader = importFile.OpenText())
                {
                    var text = await reader.ReadToEndAsync();
                    var jsonSettings = new JsonSerializerSettings
                    {
                        Converters = new JsonConverter[] { new CustomSymbolJsonConverter() },
                        ContractResolver = new IgnoreDataContractAttributeContractResolver()
                    };
                    return JsonConvert.DeserializeObject<IDictionary<string, CustomSymbol>>(text, jsonSettings);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes indented JSON with null values kept and dates through
        /// JavaScriptDateTimeConverter. By default it also writes enums as camel-case strings; the
        /// only caller here uses that default. The write runs inside Task.Factory.StartNew, and any
        /// exception thrown there is rethrown at the await.
        /// </summary>
        private static async Task SerializeObjectToJsonAsync(object objectToSerialize, IFileInfo file, bool useStringEnumConverter = true)
        {
            var serializer = new JsonSerializer();
            serializer.Converters.Add(new JavaScriptDateTimeConverter());

            if (useStringEnumConverter)
            {
                serializer.Converters.Add(new StringEnumConverter { CamelCaseText = true });
            }

            serializer.Formatting = Formatting.Indented;
            serializer.NullValueHandling = NullValueHandling.Include;
            serializer.ContractResolver = new IgnoreDataContractAttributeContractResolver();

            await Task.Factory.StartNew(() =>
            {
                using (var streamWriter = file.CreateText())
                using (JsonWriter writer = new JsonTextWriter(streamWriter))
                {
                    serializer.Serialize(writer, objectToSerialize);
                }
            });
        }

        /// <summary>
        /// Only a Yes to M146 calls UserPreferences.ResetChangesetsSettings. No property of this
        /// view model changes either way.
        /// </summary>
        private void ResetChangesetsSettings()
        {
            if (this.GetService<IMessageBoxService>().ShowQuestion(Messages.M146) == MessageBoxResult.Yes)
            {
                UserPreferences.ResetChangesetsSettings();
            }
        }

        /// <summary>
        /// Asks only if some group is changed. Cancel keeps the panel open, No closes it without
        /// storing the edits, and Yes saves each changed snapping, highlight, error and theme group in
        /// turn. If a save throws, Close is not reached and the panel stays open.
        /// </summary>
        private async Task CloseSettingsAsync()
        {
            // show save message if settings have been changed
            if (IsSnapSettingsChanged || IsHighlightSettingsChanged || IsErrorSettingsChanged || IsThemeChanged)
            {
                // One prompt covers every changed group; the answer applies to all of them
                // together.
                var saveMessageResult = this.GetService<IMessageBoxService>().Show(Messages.M147, Messages.ApplicationTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (saveMessageResult == MessageBoxResult.Cancel)
                {
                    // return without closing
                    return;
                }
                // Example: with only ErrorCircleSize edited, Yes runs
                // SaveErrorHighlightSettingsAsync alone and then closes the window. The other
                // three flags read false, so their saves are skipped.
                if (saveMessageResult == MessageBoxResult.Yes)
                {
                    // save changed settings
                    if (IsSnapSettingsChanged)
                    {
                        await SaveSnappingSettingsAsync();
                    }
                    if (IsHighlightSettingsChanged)
                    {
                        await SaveFeatureHighlightSettingsAsync();
                    }
                    if (IsErrorSettingsChanged)
                    {
                        await SaveErrorHighlightSettingsAsync();
                    }
                    if (IsThemeChanged)
                    {
                        // The theme is applied last, after every changed symbol group has been
                        // stored.
                        await ChangeTheme();
                    }
                }
            }

            // close the settings panel
            this.GetService<ICurrentWindowService>().Close();
        }

        /// <summary>
        /// Only sends RestoreDefaultLayoutMessage through the default messenger. Unlike the resets,
        /// it asks no question first and changes nothing here.
        /// </summary>
        private void RestoreDefaultLayout()
        {
            Messenger.Default.Send(new RestoreDefaultLayoutMessage());
        }


        /// <summary>
        /// Called both by ChangeThemeCommand and by the close prompt. As with the Save methods,
        /// _originalTheme moves only after SetApplicationThemeAsync completes. IsThemeChanged is
        /// raised by hand because no setter runs.
        /// </summary>
        private async Task ChangeTheme()
        {
            await UserPreferences.SetApplicationThemeAsync(Theme);

            // update original settings
            _originalTheme = Theme;

            RaisePropertyChanged(() => IsThemeChanged);
        }

        #endregion
    }

}
