// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public interface IMessageBoxService
    {
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    }

    public interface IDialogService
    {
        /// <summary>Shows the view model's view modally; returns the command whose button closed the dialog, or null.</summary>
        UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, object viewModel);
    }

    public static class DialogServiceExtensions
    {
        public static MessageBoxResult ShowDialog(this IDialogService service, MessageBoxButton dialogButtons, string title, object viewModel)
        {
            var ids = dialogButtons switch
            {
                MessageBoxButton.OK => new[] { MessageBoxResult.OK },
                MessageBoxButton.OKCancel => new[] { MessageBoxResult.OK, MessageBoxResult.Cancel },
                MessageBoxButton.YesNo => new[] { MessageBoxResult.Yes, MessageBoxResult.No },
                _ => new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel },
            };
            var commands = Array.ConvertAll(ids, id => new UICommand
            {
                Id = id,
                Caption = id.ToString(),
                IsDefault = id == MessageBoxResult.OK || id == MessageBoxResult.Yes,
                IsCancel = id == MessageBoxResult.Cancel,
            });
            return service.ShowDialog(commands, title, viewModel)?.Id is MessageBoxResult result ? result : MessageBoxResult.None;
        }
    }

    public class UICommand
    {
        public object Id { get; set; }
        public object Caption { get; set; }
        public bool IsCancel { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>Run with a CancelEventArgs when its button is pressed; Cancel keeps the dialog open.</summary>
        public ICommand Command { get; set; }
    }

    public interface ICurrentWindowService
    {
        void Close();
        void Activate();
        void Hide();
    }

    public interface ISplashScreenService
    {
        void HideSplashScreen();
    }

    public interface IFileDialogServiceBase
    {
        string Filter { get; set; }
        int FilterIndex { get; set; }
        /// <summary>False when the user cancels.</summary>
        bool ShowDialog();
        IFileInfo File { get; }
    }

    public interface IOpenFileDialogService : IFileDialogServiceBase { }

    public interface ISaveFileDialogService : IFileDialogServiceBase { }

    public interface IFileInfo
    {
        StreamReader OpenText();
        StreamWriter CreateText();
    }
}
