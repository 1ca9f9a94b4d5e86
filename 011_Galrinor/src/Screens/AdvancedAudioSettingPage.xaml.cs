/*
 * Builds the advanced audio settings page. It gives its view model the two picker controls,
 * returns focus to the matching button whenever a picker loses focus, and exposes both buttons as
 * its focusable views.
 */
using Galrinor.Shared;

namespace Galrinor.Screens
{
  public partial class AdvancedAudioSettingPage : ContentPageBase, IFocusController
  {
    public AdvancedAudioSettingPage()
    {
      this.InitializeComponent();

      this.BindingContext = new AdvancedAudioSettingPageViewModel();

      // ViewModel casts BindingContext, so this must run after the assignment above or ViewModel
      // would be null.
      this.ViewModel.PkrAudioSourceForIP = this.pkrAudioSourceForIP;
      this.pkrAudioSourceForIP.Unfocused += this.PkrAudioSourceForIP_Unfocused;

      this.ViewModel.PkrNoiseSupression = this.pkrNoiseSupression;
      this.pkrNoiseSupression.Unfocused += this.PkrNoiseSupression_Unfocused;
    }

    public AdvancedAudioSettingPageViewModel? ViewModel => this.BindingContext as AdvancedAudioSettingPageViewModel;

    public View[] GetFocasables()
    {
      // Noise suppression button comes first, then audio source.
      return new View[] { this.btnNoiseSupression, this.btnAudioSourceForIP };
    }

    /// <summary>
    /// Sends focus back to the button paired with this picker.
    /// </summary>
    private void PkrAudioSourceForIP_Unfocused(object? sender, FocusEventArgs e)
    {
      this.btnAudioSourceForIP.Focus();
    }

    private void PkrNoiseSupression_Unfocused(object? sender, FocusEventArgs e)
    {
      this.btnNoiseSupression.Focus();
    }
  }
}
