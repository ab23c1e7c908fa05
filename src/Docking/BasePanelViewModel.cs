/*
 * Holds the shared state of a dockable panel's view model: visibility, activation and busy flags
 * raise change notifications for the bound view, and the concrete type name acts as the panel's
 * key. ShowPanel and ClosePanel set these flags and then call the virtual hooks OnShown,
 * OnActivated, Init and OnClosed, which subclasses override. CloseCommand routes to ClosePanel.
 */
using System.Windows;
using DevExpress.Mvvm;


namespace Welnevel.Ted.Editor.Docking
{
	public abstract class BasePanelViewModel : ViewModelBase
	{
		private bool _isBusy;
		private bool _isVisible;
		private bool _isActive;

		public readonly PanelPosition DefaultPosition;

		/// <summary>
		/// This is the runtime type name of the subclass, so all instances of one subclass share
		/// it; the docking layout helper saves panels and matches them against the layout by this
		/// value.
		/// </summary>
		public string Name
		{
			get
			{
				return GetType().Name;
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
				RaisePropertyChanged(() => IsVisible);
			}
		}

		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
				RaisePropertyChanged(() => IsActive);
			}
		}

		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				// Unlike IsVisible and IsActive, IsBusy raises no notification when the value does
				// not change.
				if (_isBusy == value)
				{
					return;
				}
				_isBusy = value;
				RaisePropertyChanged(() => IsBusy);
			}
		}

		public string Caption
		{
			get;
			private set;
		}

		protected BasePanelViewModel(string caption, PanelPosition defaultPosition)
		{
			Caption = caption;
			DefaultPosition = defaultPosition;
		}

		/// <summary>
		/// OnShown runs only when a hidden panel becomes visible, OnActivated on every call with
		/// activate true, and Init only when parameters are passed; for example, ShowPanel(true) on
		/// a panel that is already visible only reactivates it.
		/// </summary>
		public void ShowPanel(bool activate, params object[] initParams)
		{
			bool wasVisible = IsVisible;
			IsVisible = true;
			IsActive = activate;
			if (!wasVisible)
			{
				OnShown();
			}
			if (activate)
			{
				OnActivated();
			}
			if (initParams != null && initParams.Length > 0)
			{
				Init(initParams);
			}
		}

		public void ClosePanel()
		{
			// Both flags are cleared before OnClosed runs, so the hook already sees the panel as
			// hidden and inactive.
			IsVisible = IsActive = false;
			OnClosed();
		}

		public virtual bool CanBeDisplayed()
		{
			return true;
		}

		public virtual Size GetDefaultFloatingSize()
		{
			return new Size(300, 400);
		}

		#region Commands

		private DelegateCommand _closeCommand;
		public DelegateCommand CloseCommand
		{
			get
			{
				// The command is created on first access and then reused.
				return _closeCommand ?? (_closeCommand = new DelegateCommand(ClosePanel));
			}
		}

		#endregion

		protected virtual void Init(params object[] initParams)
		{
		}

		protected virtual void OnShown()
		{
		}

		protected virtual void OnActivated()
		{
		}

		protected virtual void OnClosed()
		{
		}
	}
}
