/*
 * Drives start-up and account flows through a freshly launched app: the first page with no saved
 * login, the version check, registration, login, password reset and the saved login on a later
 * start. Tests seed the shared web service's store, act through the UI, then check the page, the
 * navigation stack, alerts, the store and Models.GlobalUser.
 */
using System;
using System.Linq;
using Headless;
using RenleLia.Views;
using Server.Data;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>The program starts, checks its version, registers, logs in and remembers the login.</summary>
    public class StartAndAccountTests : AppTest
    {
        public StartAndAccountTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void StartWithNoSavedLoginOpensTheLoginPage()
        {
            Launch();

            Assert.IsType<LoginPage>(App.CurrentPage);
            Assert.Equal(new[] { typeof(LoginPage) }, App.App.MainPage.Navigation.NavigationStack.Select(p => p.GetType()));
        }

        [Fact]
        public void AnOlderAppVersionAsksForAnUpgradeInsteadOfLoggingIn()
        {
            // A newer Android version than the app's makes the splash screen ask for an upgrade.
            var newer = new AppVersion { Id = Service.Store.NextId("version"), VersionNumber = "9.0.0", Platform = "Android", DateReleased = DateTime.Today };
            Service.Store.AppVersions.Add(newer);
            try
            {
                Launch();

                Assert.IsType<SplashScreenPage>(App.CurrentPage);
                Assert.Contains("Please upgrade your RenleLia app to version 9.0.0", App.Screen());
            }
            finally
            {
                // The store is shared by every test in the collection, so the newer version must
                // go, or every later launch would stop at the upgrade.
                Service.Store.AppVersions.Remove(newer);
            }
        }

        [Fact]
        public void RegisterWithEveryFieldThenTheSameUsernameIsRefused()
        {
            Launch();
            App.Tap("Create an account");
            App.Tap("AndroidTermsLabel");
            Assert.IsType<TermsAndConditionsPage>(App.CurrentPage);
            App.Back();
            App.Tap("AndridPrivacyPolicyLabel");
            Assert.IsType<PrivacyPolicyPage>(App.CurrentPage);
            App.Back();

            var username = "reg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A random username lets the registration succeed against the shared store.
            FillRegistration(username, username + "@mail.example");
            App.Tap("Go!");

            Assert.Equal("Success", App.Alerts.Single().Title);
            var user = Service.Store.Users.Single(u => u.Username == username);
            // The comedian choice gives RoleId 2, and the picked date 1990-05-01 is stored as
            // "1/5/1990".
            Assert.Equal(("Ann", "Lee", 2, "1/5/1990", true), (user.FirstName, user.LastName, user.RoleId, user.Dob, user.MarketingOptIn));
            App.Answer("Ok");
            Assert.IsType<LoginPage>(App.CurrentPage);

            App.Tap("Create an account");
            // The email differs and only the username repeats, so the refusal comes from the
            // username.
            FillRegistration(username, "other" + username + "@mail.example");
            App.Tap("Go!");
            Assert.Equal("An account with this username or email address already exists", App.Alerts.Single().Message);
        }

        [Fact]
        public void LoginOpensTheTabsAndAWrongPasswordFails()
        {
            var account = Account.Register(Service, comedian: false);
            Launch();
            var failed = App.Run(async () => App.CurrentPage.FindByName<Label>("loginFailed"));
            var shownFailure = 0;
            // Counts each time the failure label turns visible; it is hooked up before any tap, so
            // both failed attempts are counted.
            failed.PropertyChanged += (s, e) => shownFailure += e.PropertyName == "IsVisible" && failed.IsVisible ? 1 : 0;

            App.Type("Username", account.Username);
            App.Type("Password", "not the password");
            App.Tap("submitLogin");
            // An empty password is a second failure, which must show the label again.
            App.Type("Password", "");
            App.Tap("submitLogin");

            Assert.Equal(2, shownFailure);
            Assert.Equal("Sorry, Login failed.", failed.Text);
            Assert.IsType<LoginPage>(App.CurrentPage);

            App.Type("Password", account.Password);
            App.Tap("submitLogin");

            Assert.IsType<MainTabbedPage>(App.App.MainPage.Navigation.NavigationStack.Last());
            Assert.Equal(account.Id, Models.GlobalUser.Id);
        }

        [Fact]
        public void ForgotPasswordSendsTheEmailAndShowsTheAnswer()
        {
            var account = Account.Register(Service);
            Launch();
            App.Tap("Forgot password?");
            App.Type("Email", account.Email);
            App.Tap("SendResetLink");

            Assert.Contains(Service.Store.PasswordResets, r => r.Email == account.Email);
            Assert.Equal("If an account exists for that e-mail address, a password reset link has been sent.", App.Alerts.Single().Message);
        }

        [Fact]
        public void ASecondStartLogsInWithTheSavedLogin()
        {
            var account = Account.Register(Service, comedian: false);
            SignIn(account);
            Launcher.Stop();
            // GlobalUser.Id is reset, so the check below proves the saved login set it again.
            Models.GlobalUser.Id = 0;

            Launch();

            Assert.IsType<MainTabbedPage>(App.CurrentPage.Parent);
            // The splash page stays under the tabs, since a saved login goes from the splash page
            // straight to the tabs.
            Assert.Equal(new[] { typeof(SplashScreenPage), typeof(MainTabbedPage) }, App.App.MainPage.Navigation.NavigationStack.Select(p => p.GetType()));
            Assert.Equal(account.Id, Models.GlobalUser.Id);
        }

        /// <summary>
        /// Fills every field of the registration form and turns on the marketing and terms
        /// switches.
        /// </summary>
        void FillRegistration(string username, string email)
        {
            App.Pick("AccountTypePicker", "I Am A Comedian");
            App.Type("FirstName", "Ann");
            App.Type("LastName", "Lee");
            App.Type("Username", username);
            App.Type("Email", email);
            App.Type("Password", "Secret123!");
            App.Type("Password2", "Secret123!");
            App.Pick("Age", "1990-05-01");
            App.Tap("MarketingOptInSwitch");
            App.Tap("AcceptTermsSwitch");
        }
    }
}
