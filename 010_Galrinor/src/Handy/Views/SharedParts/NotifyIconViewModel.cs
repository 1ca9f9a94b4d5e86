using System.Windows.Input;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts
{
    /// <summary>
    /// The state of one status icon of the main view (NotifyIconView). The icon shows while Count
    /// is above zero; the counter shows the count from two on.
    /// </summary>
    public class NotifyIconViewModel : ViewModelBase
    {
        private int _count;
        private Color _iconColor;
        private ImageSource _iconImage;

        public NotifyIconView.NotifyTypes NotifyType { get; set; }

        public Color IconColor
        {
            get { return _iconColor; }
            set { _iconColor = value; OnPropertyChanged(nameof(IconColor)); }
        }

        public ImageSource IconImage
        {
            get { return _iconImage; }
            set { _iconImage = value; OnPropertyChanged(nameof(IconImage)); }
        }

        /// <summary>
        /// What the icon tells of: unread messages, missed calls, 1 for an on/off state.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    OnPropertyChanged(nameof(Count));
                    OnPropertyChanged(nameof(Visibility));
                    OnPropertyChanged(nameof(InputTransparency));
                    OnPropertyChanged(nameof(CounterVisibility));
                    OnPropertyChanged(nameof(CounterText));
                }
            }
        }

        public bool Visibility => Count > 0;

        /// <summary>
        /// A hidden icon lets touches through to what lies under it.
        /// </summary>
        public bool InputTransparency => !Visibility;

        public bool CounterVisibility => Count > 1;

        public string CounterText => Count > 99 ? "99+" : Count.ToString();

        public ICommand MenuCommand { get; set; }
    }
}
