/*
 * Builds the running order screen in code: a header with the title, a busy spinner, Edit and close
 * buttons, then two tabs whose list views share one item template, selection handler and refresh
 * handler.
 */
using RenleLia.Effects;
using RenleLia.Models;
using RenleLia.ViewModels;
using MvvmHelpers;
using Xam.Plugin.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningOrderPage : ContentPage
    {
        private StackLayout MainStack;
        private ActivityIndicator IsBusyActvityIndicator;
        private Button EditButton;
        private TabItem Tab1;
        private ListView FirstSectionResults;
        private TabItem Tab2;
        private ListView SecondSectionResults;

        public RunningOrderPage()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Each theme-aware colour takes its light value first and its dark value second; only the
        /// first list binds its items, to AllContacts.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));

            var titleLabel = new Label
            {
                Text = "Running Order",
                FontSize = 30,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            titleLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));

            IsBusyActvityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                IsEnabled = true,
                IsRunning = true,
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center
            };

            EditButton = new Button
            {
                Text = "Edit",
                BackgroundColor = Color.FromHex("#367AF6"),
                TextColor = Color.White,
                Padding = new Thickness(5, 2, 5, 2),
                Margin = new Thickness(0, 1, 10, 0),
                HeightRequest = 17,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                CornerRadius = 8
            };
            EditButton.SetBinding(Button.CommandProperty, "EditCommand");
            EditButton.Clicked += editButtonClicked;

            var closeButton = new ImageButton
            {
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                IsOpaque = true
            };
            closeButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "close.png", "closeDarkMode.png");
            closeButton.Clicked += CloseRunningOrder;

            var buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            buttonRow.Children.Add(IsBusyActvityIndicator);
            buttonRow.Children.Add(EditButton);
            buttonRow.Children.Add(closeButton);

            var headerStack = new StackLayout
            {
                Padding = new Thickness(20),
                Orientation = StackOrientation.Horizontal
            };
            headerStack.Children.Add(titleLabel);
            headerStack.Children.Add(buttonRow);

            MainStack = new StackLayout { Margin = new Thickness(0, 30, 0, 0) };
            MainStack.Children.Add(headerStack);

            var tabView = new TabViewControl { VerticalOptions = LayoutOptions.FillAndExpand };
            tabView.SetAppThemeColor(TabViewControl.HeaderBackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));
            tabView.SetDynamicResource(TabViewControl.HeaderSelectionUnderlineColorProperty, "Primary");
            tabView.SetAppThemeColor(TabViewControl.HeaderTabTextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
            tabView.SetValue(TabViewControl.HeaderTabTextFontSizeProperty, 12d);

            Tab1 = new TabItem { HeaderText = "1st Section" };
            FirstSectionResults = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                GroupDisplayBinding = new Binding("Key"),
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                IsPullToRefreshEnabled = false,
                Margin = new Thickness(0, 0, 0, 25)
            };
            FirstSectionResults.SetBinding(ListView.ItemsSourceProperty, new Binding("AllContacts", BindingMode.TwoWay));
            FirstSectionResults.ItemSelected += RunningOrderList_ItemSelected;
            FirstSectionResults.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));
            FirstSectionResults.Refreshing += RefreshNotifications;
            FirstSectionResults.SetBinding(Sorting.IsSortableProperty, "AllowOrdering");
            FirstSectionResults.ItemTemplate = CreateRunningOrderItemTemplate();

            var firstSectionStack = new StackLayout();
            firstSectionStack.Children.Add(FirstSectionResults);
            Tab1.Content = firstSectionStack;
            tabView.ItemSource.Add(Tab1);

            Tab2 = new TabItem { HeaderText = "2nd Section" };
            SecondSectionResults = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                GroupDisplayBinding = new Binding("Key"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                SeparatorVisibility = SeparatorVisibility.None,
                IsVisible = false,
                IsPullToRefreshEnabled = true,
                Margin = new Thickness(0, 0, 0, 25)
            };
            SecondSectionResults.ItemSelected += RunningOrderList_ItemSelected;
            SecondSectionResults.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));
            SecondSectionResults.Refreshing += RefreshNotifications;
            SecondSectionResults.SetBinding(Sorting.IsSortableProperty, "AllowOrdering");
            SecondSectionResults.ItemTemplate = CreateRunningOrderItemTemplate();

            var secondSectionStack = new StackLayout();
            secondSectionStack.Children.Add(SecondSectionResults);
            Tab2.Content = secondSectionStack;
            tabView.ItemSource.Add(Tab2);

            MainStack.Children.Add(tabView);

            Content = MainStack;
        }
    }
}
