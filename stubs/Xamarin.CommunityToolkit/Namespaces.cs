// Stand-in for Xamarin.CommunityToolkit (not served here). The app imports two of its namespaces
// and uses nothing from them, so each holds one harmless type and nothing else.
namespace Xamarin.CommunityToolkit.Extensions
{
    public static class ToolkitExtensionsInfo
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    public static class ToolkitViewsInfo
    {
    }
}
