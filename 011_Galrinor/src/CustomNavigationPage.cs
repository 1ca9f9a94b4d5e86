namespace Galrinor;

/// <summary>
/// The app's main page: a NavigationPage over the start-up page, whose RootPage the screens look up.
/// </summary>
public class CustomNavigationPage : NavigationPage
{
    public CustomNavigationPage(Page root) : base(root)
    {
    }
}

/// <summary>
/// Marks a modal page of which only one may be open at a time.
/// </summary>
public interface ISingletonPage
{
}
