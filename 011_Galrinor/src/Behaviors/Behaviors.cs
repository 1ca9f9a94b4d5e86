/*
 * Two behaviors for MAUI views. ItemSelectedToCommandBehavior runs a bindable command with a
 * ListView's selected item. It copies the list's binding context so that the Command binding
 * resolves against the list's view model. MaxLengthBehavior cuts an Entry's text back whenever it
 * grows past MaxLength. Both attach their handlers in OnAttachedTo and remove them in
 * OnDetachingFrom.
 */
using System.Windows.Input;

namespace Galrinor.Behaviors
{
    /// <summary>
    /// Runs Command with the selected item when a ListView's selection changes.
    /// </summary>
    public class ItemSelectedToCommandBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Bound in XAML, usually to a command on the list's view model.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ItemSelectedToCommandBehavior));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            // A behavior does not inherit the binding context of the control it is attached to.
            // Copying it here, and again on every change, lets the Command binding resolve.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            bindable.ItemSelected += OnItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.ItemSelected -= OnItemSelected;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Deselection raises ItemSelected with null; it is ignored. The command runs only when
            // CanExecute allows it for that item.
            if (e.SelectedItem != null && Command?.CanExecute(e.SelectedItem) == true)
                Command.Execute(e.SelectedItem);
        }
    }

    /// <summary>
    /// Cuts an Entry's text to MaxLength characters.
    /// </summary>
    public class MaxLengthBehavior : Behavior<Entry>
    {
        /// <summary>
        /// With the default of int.MaxValue, no text is ever cut.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(MaxLengthBehavior), int.MaxValue);

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
        }
    }
}
