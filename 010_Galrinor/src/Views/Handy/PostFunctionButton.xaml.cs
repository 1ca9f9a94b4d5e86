/*
 * Builds a row of icon buttons inside a grid at runtime, giving each its own 40-wide column, and
 * lets callers show or hide the whole row at once.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Views.Handy;

namespace Galrinor.Views.Handy
{
    public partial class PostFunctionButton : ContentViewBase
    {
        public PostFunctionButton()
        {
            InitializeComponent();

        }

        public void AddButton(ImageSource icon, ICommand command)
        {
            // Each call appends a flexible column, a 40-wide column and another flexible column,
            // so every button sits between stretchable spacers.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 40});
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            // Count minus two picks the middle column just added: the first call gives 3 columns
            // and position 1, the second gives 6 and position 4.
            var pos = grid.ColumnDefinitions.Count - 2;

            ImageButton2 button = new ImageButton2() { Source = icon, Command = command};
            grid.Add(button, pos, 0);
        }

        public void SwitchVisibleButton(bool isVisible)
        {
            if (grid.IsVisible != isVisible)
            {
                grid.IsVisible = isVisible;
            }
        }
    }
}
