/*
 * Signs in a newly registered non-comedian, taps every tab of the main tabbed page by its title
 * and checks that the current page and the text screen match it, then checks the tab order by page
 * type.
 */
using System.Linq;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>Every tab of MainTabbedPage opens on the running app.</summary>
    public class TabsTests : AppTest
    {
        public TabsTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void EveryTabOpens()
        {
            SignIn(Account.Register(Service, comedian: false));
            // The signed-in page sits inside the tabbed page, so its parent gives the list of
            // tabs.
            var tabs = (MainTabbedPage)App.CurrentPage.Parent;

            foreach (var title in tabs.Children.Select(p => p.Title).ToList())
            {
                App.Tap(title);
                Assert.Equal(title, App.CurrentPage.Title);
                Assert.Contains("== " + App.CurrentPage.GetType().Name + ": " + title + " ==", App.Screen());
            }
            Assert.Equal(new[] { typeof(UpcomingGigsPage), typeof(DashboardPage), typeof(FeedPage), typeof(ComediansPage), typeof(NearestComedyClubs), typeof(ProfilePage) },
                tabs.Children.Select(p => p.GetType()));
        }
    }
}
