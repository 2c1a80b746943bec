// Stand-in for Xamarin.CommunityToolkit (not served here). The app imports three of its namespaces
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

namespace Xamarin.CommunityToolkit.Core
{
    public static class ToolkitCoreInfo
    {
    }
}
