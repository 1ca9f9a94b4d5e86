using System.Windows.Input;

namespace Galrinor.Views
{
    // PENDING (issue 11): the declarations the view compiles against; their work is still to be written.
    public class DataGroupSet
    {
    }

    public class ReceiveDataGroupContentViewModel : Galrinor.Shared.ViewModelBase
    {
        public ReceiveDataGroupContentViewModel(string configName, IEnumerable<DataGroupSet> dataNames) => throw new NotImplementedException();

        public DisplayInfo SelectedItem { get; set; }

        public DisplayInfo FocusedItem { get; set; }

        public class DisplayInfo
        {
            public ICommand CheckCommand { get; set; }
        }
    }
}
