/*
 * Represents one changeset folder as a grid row. It holds the changeset id, the files in its
 * checkout doc folder, its download and last-edit times, a user marker and whether it is the
 * project currently open. IsOpened is computed from the project manager and re-announced when the
 * project manager raises its opening, closed and opening-failed events. A watcher on the editables
 * geodatabase folder keeps LastEdited current. Dispose detaches these handlers and the watcher, so
 * whoever discards rows has to dispose them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Changesets
{
    public class ChangesetModel : BindableBase, IDisposable
    {
        private readonly IProjectManager _projectManager;
        private bool _disposed;

        private ChangesetUserMarker? _userMarker;
        private FileSystemWatcher _editablesWatcher;
        private DateTime _downloaded;
        private DateTime? _lastEdited;
             

        public int Id { get; private set; }
        public string ChangesetCaption => string.Format(Messages.ChangesetTitle, Id);        
        /// <summary>
        /// Not stored: each read compares the id with the project manager's current id, and the
        /// view re-reads it only when one of the subscribed events fires.
        /// </summary>
        public bool IsOpened => _projectManager.CurrentProjectId == Id;

        public ObservableCollection<FileInfo> Attachments { get; private set; }

        public ChangesetUserMarker? UserMarker
        {
            get { return _userMarker; }
            set
            {
                _userMarker = value;
                RaisePropertyChanged(() => UserMarker);
            }
        }

        public DateTime Downloaded
        {
            get { return _downloaded; }
            private set
            {
                _downloaded = value;
                RaisePropertyChanged(() => Downloaded);
            }
        }

        public DateTime? LastEdited
        {
            get
            {
                return _lastEdited;
            }
            private set
            {
                _lastEdited = value;
                RaisePropertyChanged(() => LastEdited);
            }
        }

        public ChangesetModel(IProjectManager projectManager, int id, string changesetDirPath)
        {
            _projectManager = projectManager;
            _projectManager.ProjectOpening += RaiseIsOpenedChanged;
            _projectManager.ProjectClosed += RaiseIsOpenedChanged;
            _projectManager.ProjectOpeningFailed += RaiseIsOpenedChanged;

            Id = id;
            // Attachments are read once here; files added to the doc folder later appear only in a
            // new model built by the next list refresh.
            Attachments = new ObservableCollection<FileInfo>(GetAttachmentsForChangeset(changesetDirPath));

            SetDateAttributes(changesetDirPath);
        }

        private void SetDateAttributes(string changesetDirPath)
        {
            // The download time is the creation time of cs<id>_checkout.zip, for example
            // cs42_checkout.zip for id 42; when that file is absent, the folder's own creation
            // time is used.
            FileInfo checkoutFile = new FileInfo(Path.Combine(changesetDirPath, $"cs{Id}_checkout.zip"));

            if (checkoutFile.Exists)
            {
                Downloaded = checkoutFile.CreationTime;
            }
            else
            {                
                DirectoryInfo dir = new DirectoryInfo(changesetDirPath);
                Downloaded = dir.CreationTime;
            }

            var editables = new DirectoryInfo(Path.Combine(changesetDirPath, "checkout", "editables.gdb"));

            if (editables.Exists)
            {
                // Writes within one minute of the download count as part of it. A download at time
                // T with a write at T plus 30 seconds leaves LastEdited null, while a write at T
                // plus 5 minutes sets it.
                if (editables.LastWriteTime > Downloaded.AddMinutes(1))
                {
                    LastEdited = editables.LastWriteTime;
                }

                // The watcher exists only if editables.gdb is present at construction.
                _editablesWatcher = new FileSystemWatcher(editables.FullName);
                _editablesWatcher.Changed += _editablesWatcher_Changed;
                _editablesWatcher.EnableRaisingEvents = true;
            }
        }

        private void _editablesWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Uses the folder's write time, not the time of the changed file, and runs on the
            // watcher's thread; the one-minute rule above does not apply here.
            DirectoryInfo dir = new DirectoryInfo(_editablesWatcher.Path);
            LastEdited = dir.LastWriteTime;            
        }

        private void RaiseIsOpenedChanged(object sender, EventArgs e) => RaisePropertyChanged(() => IsOpened);

        private IEnumerable<FileInfo> GetAttachmentsForChangeset(string changesetDirectory)
        {
            var attachmentsFolderPath = Path.Combine(changesetDirectory, "checkout", "doc");

            if (!Directory.Exists(attachmentsFolderPath))
            {
                return Enumerable.Empty<FileInfo>();
            }

            var files = Directory.GetFiles(attachmentsFolderPath);

            // The paths are wrapped lazily, and the ObservableCollection constructor enumerates
            // them immediately.
            return files
                .Select(filePath => new FileInfo(filePath));
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing; there is no finalizer, so
            // disposing is false only if a derived type passes false.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {               
                _projectManager.ProjectOpening -= RaiseIsOpenedChanged;
                _projectManager.ProjectClosed -= RaiseIsOpenedChanged;
                _projectManager.ProjectOpeningFailed -= RaiseIsOpenedChanged;

                if (_editablesWatcher != null)
                {
                    _editablesWatcher.Changed -= _editablesWatcher_Changed;                    
                    _editablesWatcher.Dispose();
                    _editablesWatcher = null;
                }
            }

            _disposed = true;
        }
        #endregion
    }
}
