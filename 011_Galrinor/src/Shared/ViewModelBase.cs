/*
 * Base view model that raises property-change notifications and exposes layout and driving-mode
 * flags read from shared settings. It also keeps a nesting busy counter: IsBusy becomes true at
 * the first StartBusy and false once EndBusy brings the count back to zero, with that change
 * raised through the application dispatcher.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls;



namespace Galrinor.Shared
{
	public class ViewModelBase : INotifyPropertyChanged, IDisposable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void Dispose()
		{
			// Drops every subscriber, so later OnPropertyChanged calls notify nobody.
			PropertyChanged = null;
		}

		#region Screen Settings

		/// <summary>
		/// True for any layout other than Handy, so it is always the opposite of IsHandyLayout.
		/// </summary>
		public bool IsSmaphoLayout { get { return ViewSettings.Layout != GalrinorViewLayouts.Handy; } }
		public bool IsHandyLayout { get { return ViewSettings.Layout == GalrinorViewLayouts.Handy; } }
		public bool IsHandyHighResolution{ get { return ViewSettings.Layout == GalrinorViewLayouts.Handy && ViewSettings.Resolution == GalrinorViewResolution.High; } }

		private int _busyCount = 0;
		public bool IsBusy { get { return 0 < _busyCount; } }

		protected void StartBusy()
		{
			System.Threading.Interlocked.Increment( ref _busyCount );

			// Only the step from 0 to 1 notifies; two nested StartBusy calls raise one change.
			if( 1 == _busyCount ) {
				Application.Current.Dispatcher.Dispatch( () => OnPropertyChanged( nameof( IsBusy ) ) );
			}
		}

		protected void EndBusy()
		{
			System.Threading.Interlocked.Decrement( ref _busyCount );
			// Clamps at zero so an extra EndBusy cannot leave a negative count; each such call
			// still notifies.
			if( 0 >= _busyCount ) {
				_busyCount = 0;
				Application.Current.Dispatcher.Dispatch( () => OnPropertyChanged( nameof( IsBusy ) ) );
			}
		}

		#endregion


		#region INotifyPropertyChanged

		protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		#endregion


		#region Common

		/// <summary>
		/// True only when the admin restriction and the local setting are both on.
		/// </summary>
		public virtual bool IsDrivingModeOn { get { return Data.Local.Settings.AdminSettings.FunctionRestrictions.DrivingMode && Data.Local.Settings.DrivingModeOn; } }
		public string DrivingModeText { get { return Resx.AppResources.DrivingMode_Title; } }
		public string DrivingModeComment { get { return Resx.AppResources.DrivingMode_Comment; } }

		#endregion
	}
}
