// Stand-in for DevExpress (MVVM framework), written from this program's calls.
using System.IO;
using Microsoft.Win32;

namespace DevExpress.Mvvm.UI
{
    public abstract class FileDialogServiceBase : ServiceBase, IFileDialogServiceBase
    {
        public string Filter { get; set; }

        public int FilterIndex { get; set; }

        public IFileInfo File { get; private set; }

        protected abstract FileDialog CreateDialog();

        /// <summary>
        /// Only Filter and FilterIndex reach the dialog here; the DevExpress service also passes
        /// settings such as Title and InitialDirectory.
        /// </summary>
        public bool ShowDialog()
        {
            var dialog = CreateDialog();
            dialog.Filter = Filter;
            dialog.FilterIndex = FilterIndex;
            var owner = AssociatedWindow;
            var ok = (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
            File = ok ? new FileInfoWrapper(new FileInfo(dialog.FileName)) : null;
            return ok;
        }

        private sealed class FileInfoWrapper : IFileInfo
        {
            private readonly FileInfo _file;

            public FileInfoWrapper(FileInfo file) => _file = file;

            public StreamReader OpenText() => _file.OpenText();

            public StreamWriter CreateText() => _file.CreateText();
        }
    }

    public class OpenFileDialogService : FileDialogServiceBase, IOpenFileDialogService
    {
        protected override FileDialog CreateDialog() => new OpenFileDialog();
    }

    public class SaveFileDialogService : FileDialogServiceBase, ISaveFileDialogService
    {
        protected override FileDialog CreateDialog() => new SaveFileDialog();
    }
}
