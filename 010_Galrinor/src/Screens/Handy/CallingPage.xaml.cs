/*
 * Code-behind for a page that loads its XAML and binds to a new CallingPageViewModel, whose
 * constructor adds no state beyond what ViewModelBase provides.
 */
using Galrinor.Shared;

namespace Galrinor.Screens.Handy
{
    public partial class CallingPage: ContentPageBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CallingPage()
        {
            InitializeComponent();
            this.BindingContext = new CallingPageViewModel();
        }
    }

    public class CallingPageViewModel : ViewModelBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CallingPageViewModel()
        {

        }
    }
}
