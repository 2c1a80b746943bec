/*
 * Shows a user's gigs in a ListView, split into an upcoming list and a past list by each gig's
 * date, with every row built in code rather than XAML. The view model holds the gig collection and
 * the chosen Status, and this page hands it WhenTypeChanges as its OnChange callback so the list
 * can be re-filtered and re-sorted from that collection. The two filter buttons only set Status
 * and recolour themselves. Loading is left to the view model, from OnAppearing and from
 * pull-to-refresh. Tapping a row opens a GigPage for that gig.
 */
using FFImageLoading.Forms;
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersGigsPage : ContentPage
    {
        /// <summary>
        /// The order of steps matters. InitializeComponent creates GigsList, NoGigs and the filter
        /// buttons. The view model must exist before its OnChange is set and before the first
        /// ShowGigsOfStatus reads its Status and Gigs. The item template is assigned before any
        /// ItemsSource, so rows are built with it from the start.
        /// </summary>
        public UsersGigsPage()
        {
            // Every named control used below comes from the XAML, so touching any of them before
            // this call would fail.
            InitializeComponent();
            // The page creates its own view model, and every handler here reaches it by casting
            // BindingContext back. Replacing BindingContext with another type would make those
            // casts return null.
            BindingContext = new UsersGigsViewModel();
            (BindingContext as UsersGigsViewModel).OnChange = WhenTypeChanges;
            GigsList.ItemTemplate = LoadDataTemplate();
            ShowGigsOfStatus();
            HighlightStatusButtons();
        }

        /// <summary>
        /// The status argument is ignored. ShowGigsOfStatus reads Status from the view model again,
        /// so the view model must already hold the new value when it invokes this callback.
        /// </summary>
        private void WhenTypeChanges(string status)
        {
            ShowGigsOfStatus();
        }

        /// <summary>
        /// The gigs the caller already loaded are shown at once; OnAppearing loads them when none
        /// were given.
        /// </summary>
        public UsersGigsPage(ObservableCollection<Gig> gigs) : this()
        {
            (BindingContext as UsersGigsViewModel).Gigs = gigs ?? new ObservableCollection<Gig>();
            // The chained parameterless constructor has already filled the list from the view
            // model's initial collection, so the list is rebuilt here to show the caller's gigs. A
            // null argument becomes an empty collection, which leaves only the NoGigs message
            // visible.
            ShowGigsOfStatus();
        }

        /// <summary>
        /// Shows the gigs of the chosen kind: upcoming ones soonest first, past ones latest first.
        /// </summary>
        private void ShowGigsOfStatus()
        {
            // Any Status other than exactly "Past", including null or "Upcoming", selects the
            // upcoming branch.
            var viewModel = BindingContext as UsersGigsViewModel;
            // The split is against midnight today, so a gig dated today counts as upcoming even if
            // its time has passed. A gig dated yesterday falls into Past, and the newest past gig
            // is listed first.
            var today = DateTime.Today;
            // The date field is converted with Convert.ToDateTime for both the filter and the sort
            // key. Each comparison depends on that conversion and on the current culture when the
            // value is text.
            var gigs = viewModel.Status == "Past"
                ? viewModel.Gigs.Where(g => Convert.ToDateTime(g.date) < today).OrderByDescending(g => Convert.ToDateTime(g.date))
                : viewModel.Gigs.Where(g => Convert.ToDateTime(g.date) >= today).OrderBy(g => Convert.ToDateTime(g.date));
            // ToList fixes the filtered result at this moment. Later changes to the view model's
            // Gigs collection are not shown until this method runs again.
            GigsList.ItemsSource = gigs.ToList();
            // The placeholder message appears only when no gig matches the chosen status. An empty
            // Gigs collection therefore shows it for both lists.
            NoGigs.IsVisible = !gigs.Any();
            // The bottom-of-list activity indicator is hidden each time the list is rebuilt.
            bottomOfListActivity.IsVisible = false;
        }

        /// <summary>
        /// Marks which of the two lists is open on the Upcoming / Past Gigs buttons.
        /// </summary>
        private void HighlightStatusButtons()
        {
            // The test uses the same "Past" comparison as ShowGigsOfStatus, so the highlighted
            // button always matches the list that is shown.
            bool upcoming = (BindingContext as UsersGigsViewModel).Status != "Past";
            // The open button takes the app's Primary resource colour with white text. The other
            // button takes the fixed light shade with black text. These two lines and the next two
            // swap those roles.
            FilterUpcoming.BackgroundColor = upcoming ? (Color)Application.Current.Resources["Primary"] : Color.FromHex("#FFD8BC");
            FilterUpcoming.TextColor = upcoming ? Color.White : Color.Black;
            FilterPassed.BackgroundColor = upcoming ? Color.FromHex("#FFD8BC") : (Color)Application.Current.Resources["Primary"];
            FilterPassed.TextColor = upcoming ? Color.Black : Color.White;
        }

        /// <summary>
        /// Only Status is set here. The list is redrawn only if the view model calls OnChange,
        /// because this page never calls ShowGigsOfStatus from the button handlers.
        /// </summary>
        public void filterGigsUpcoming(object sender, EventArgs e)
        {
            (BindingContext as UsersGigsViewModel).Status = "Upcoming";
            // Called after Status is set, so the colours follow the new value.
            HighlightStatusButtons();
        }

        /// <summary>
        /// This mirrors filterGigsUpcoming. The list again changes only through the view model's
        /// OnChange callback.
        /// </summary>
        public void filterGigsPassed(object sender, EventArgs e)
        {
            (BindingContext as UsersGigsViewModel).Status = "Past";
            // Called after Status is set, so the colours follow the new value.
            HighlightStatusButtons();
        }

        /// <summary>
        /// Clearing the selection makes ItemSelected fire once more with a null item. The type
        /// pattern ignores that second call, and the cleared state lets the same row be tapped
        /// again later.
        /// </summary>
        public async void GigsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The pattern check is false for the null selection raised by the clear below, so no
            // page opens twice.
            if (e.SelectedItem is Gig gig)
            {
                // The selection is cleared before navigating, so the row is not left highlighted
                // when the user comes back.
                GigsList.SelectedItem = null;
                // The page is pushed onto this page's navigation stack, so the user comes back
                // here and OnAppearing runs again.
                await Navigation.PushAsync(new GigPage(true, gig, false));
            }
        }

        /// <summary>
        /// Runs on pull-to-refresh. The list's spinner stays on until the view model's Reload
        /// finishes. Any change to the visible rows has to come through the view model, since this
        /// method does not rebuild the list.
        /// </summary>
        public async void RefreshGigs(object sender, EventArgs e)
        {
            await (BindingContext as UsersGigsViewModel).Reload();
            // The spinner is turned off here, after Reload completes.
            GigsList.IsRefreshing = false;
        }

        /// <summary>
        /// This runs on every appearance, including a return from GigPage, so the view model may
        /// reload each time. IsBusy is raised before its OnAppearing starts and lowered only after
        /// it completes.
        /// </summary>
        protected async override void OnAppearing()
        {
            // The base call runs first so normal page handling happens before the awaited load.
            base.OnAppearing();
            var gigsViewModel = BindingContext as UsersGigsViewModel;
            // IsBusy stays true for the whole awaited load; it is lowered only once the load
            // completes.
            gigsViewModel.IsBusy = true;
            await gigsViewModel.OnAppearing();
            gigsViewModel.IsBusy = false;
        }

        /// <summary>
        /// Builds the row template in code. The factory lambda runs once for each cell the ListView
        /// creates, so every row gets its own control tree and its own name scope.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // This sets a binding whose path is resolved against the cell's binding context, the
            // Gig for that row. It returns the same element, so bound controls can be written
            // inline inside the nested object initializers below.
            T Bind<T>(T element, BindableProperty property, string path) where T : BindableObject
            {
                element.SetBinding(property, path);
                return element;
            }

            // This gives a label a dark grey text colour in the light theme and a pale grey in the
            // dark theme. It returns the label so it can wrap Bind calls inline.
            T WithThemeColor<T>(T label) where T : Label
            {
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                return label;
            }

            // The three labels built first are kept in variables so they can be placed in the grid
            // and also registered by name at the end.
            return new DataTemplate(() =>
            {
                // This is the red banner text shown on cancelled gigs. It has no binding of its
                // own; the rotated Frame that contains it is shown or hidden through
                // isGigCancelled.
                var cancelledLabel = new Label
                {
                    Text = "Cancelled!",
                    BackgroundColor = Color.FromRgba(231, 76, 60, 255),
                    FontSize = 14,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    TextColor = Color.FromRgba(255, 255, 255, 255),
                    Padding = new Thickness(0, 0, 0, 0),
                    StyleId = "GigCancelledLabel",
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 0)
                };

                // This label sits under the thumbnail in the image column.
                var townLabel = new Label
                {
                    FontSize = 11,
                    StyleId = "Town",
                    HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                // The binding path goes through the gig's comedy_club object to its town value.
                townLabel.SetBinding(Label.TextProperty, "comedy_club.town");
                // Text colour is set after the binding and is independent of it.
                WithThemeColor(townLabel);

                // The fixed height of 13 keeps the row height the same whether or not the status
                // text is present.
                var statusLabel = new Label
                {
                    FontSize = 12,
                    StyleId = "iOSStatus",
                    Margin = new Thickness(0, 2, 0, 0),
                    HeightRequest = 13
                };
                // The text and colour come from the first entry of users_applied through an
                // indexer path, while visibility is controlled separately by isStatusVisible.
                statusLabel.SetBinding(Label.TextProperty, "users_applied[0].statusString");
                statusLabel.SetBinding(Label.TextColorProperty, "users_applied[0].statusColor");
                // Visibility is bound to the gig itself, not to the users_applied entry.
                statusLabel.SetBinding(VisualElement.IsVisibleProperty, "isStatusVisible");

                // The grid has a fixed 110-wide image column and a star column for the details.
                // Only row 0, 130 high, receives children, at column 0 for the image stack and
                // column 1 for the text stack.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0),
                    ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = 110 },
                                    new ColumnDefinition { Width = GridLength.Star }
                                },
                    RowDefinitions =
                                {
                                    new RowDefinition { Height = 130 },
                                    new RowDefinition { Height = GridLength.Star }
                                },
                    Children =
                                {
                                    {
                                        new StackLayout
                                        {
                                            // Zero spacing lets the negative margins below overlap
                                            // the pieces exactly. Without it, the stack's gaps
                                            // would shift the banner and the town label.
                                            Spacing=0,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                            HorizontalOptions = LayoutOptions.Start,
                                            Children =
                                            {
                                                new Frame
                                                {
                                                    // Frame pads its content by default. Zero padding
                                                    // lets the images fill the rounded, clipped corners.
                                                    Padding = new Thickness(0),
                                                    HasShadow = false,
                                                    CornerRadius=10,
                                                    IsClippedToBounds=true,
                                                    BorderColor = Color.FromRgba(249, 249, 249, 255),
                                                    Content=new StackLayout()
                                                    {
                                                        Spacing=0,
                                                        Children=
                                                        {
                                                            new Image()
                                                            {
                                                                // The bundled image on an orange background is the
                                                                // placeholder. The CachedImage after it has a top
                                                                // margin of minus 80, equal to this image's height
                                                                // of 80, so the thumbnail lies exactly over it and
                                                                // the placeholder shows until or unless the
                                                                // thumbnail loads.
                                                                Source="renleliaBackgroundSmall.png",
                                                                BackgroundColor = Color.FromRgba(255, 122, 29, 255),
                                                                Aspect =Aspect.AspectFill,
                                                                WidthRequest =  110,
                                                                HeightRequest= 80,
                                                                IsOpaque=true
                                                            },
                                                            Bind(new CachedImage
                                                            {
                                                                Aspect = Aspect.AspectFill,
                                                                WidthRequest =  110,
                                                                HeightRequest =  80,
                                                                Margin= new Thickness(0,-80,0,0),
                                                                DownsampleToViewSize=true,
                                                                IsOpaque=true
                                                            }, CachedImage.SourceProperty, "thumbnail"),
                                                        }
                                                    }
                                                },
                                                Bind(new Frame
                                                {
                                                    HasShadow = false,
                                                    Padding = new Thickness(0),
                                                    CornerRadius=10,
                                                    IsClippedToBounds=true,
                                                    Margin= new Thickness(0,-50,0,35),
                                                    HeightRequest=20,
                                                    WidthRequest=110,
                                                    VerticalOptions=LayoutOptions.Start,
                                                    HorizontalOptions=LayoutOptions.Center,
                                                    Rotation=-30,
                                                    Content=cancelledLabel
                                                }, VisualElement.IsVisibleProperty, "isGigCancelled"),
                                                townLabel
                                            }
                                        },
                                        0, 0
                                    },
                                    {
                                        new StackLayout
                                        {
                                            // This is the details column. It is aligned to the
                                            // top, with a 14 top margin, next to the 130-high
                                            // image cell.
                                            Spacing=0,
                                            Orientation= StackOrientation.Vertical,
                                            VerticalOptions = LayoutOptions.Start,
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Margin= new Thickness(0,14,0,0),
                                            Children=
                                            {
                                                WithThemeColor(Bind(new Label
                                                {
                                                    FontSize = 16,
                                                    FontAttributes=Xamarin.Forms.FontAttributes.Bold,
                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Start,
                                                }, Label.TextProperty, "formattedName")),
                                                statusLabel,
                                                new StackLayout
                                                {
                                                    Orientation= StackOrientation.Horizontal,
                                                    Margin= new Thickness(0,7,0,0),
                                                    Children=
                                                    {
                                                        new StackLayout
                                                        {
                                                            // The Date caption and its bound value are stacked,
                                                            // and the Time pair sits beside them 5 units to the
                                                            // right.
                                                            Children=
                                                            {
                                                                WithThemeColor(new Label
                                                                {
                                                                    Text = "Date",
                                                                    FontSize = 13,
                                                                }),
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    FontSize = 14,
                                                                    FontAttributes=Xamarin.Forms.FontAttributes.Bold
                                                                }, Label.TextProperty, "formattedDate"))
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Margin= new Thickness(5,0,0,0),
                                                            Children=
                                                            {
                                                                WithThemeColor(new Label
                                                                {
                                                                    Text = "Time",
                                                                    FontSize = 13,
                                                                }),
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    FontSize = 14,
                                                                    FontAttributes=Xamarin.Forms.FontAttributes.Bold
                                                                }, Label.TextProperty, "start_time"))
                                                            }
                                                        }
                                                    }
                                                },
                                                Bind(new StackLayout
                                                {
                                                    Orientation= StackOrientation.Horizontal,
                                                    Margin= new Thickness(0,15,0,0),
                                                    Children=
                                                    {
                                                        new StackLayout
                                                        {
                                                            // Each counter is a 25-wide icon followed by its
                                                            // bound count. The whole counters row is shown only
                                                            // when isGigOwnedByUserOrAdmin is true for the gig.
                                                            Orientation= StackOrientation.Horizontal,
                                                            Spacing=0,
                                                            Margin= new Thickness(0,0,3,0),
                                                            Children=
                                                            {
                                                                new Image
                                                                {
                                                                    // This icon goes with users_applied_count.
                                                                    Source="appliedSmall.png",
                                                                    WidthRequest=25,
                                                                    IsOpaque=true,
                                                                },
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                                                    FontSize = 12,
                                                                    Margin= new Thickness(3,0,0,0)
                                                                }, Label.TextProperty, "users_applied_count"))
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation= StackOrientation.Horizontal,
                                                            Spacing=0,
                                                            Margin= new Thickness(0,0,3,0),
                                                            Children=
                                                            {
                                                                new Image
                                                                {
                                                                    // This icon goes with users_accepted_count.
                                                                    Source="acceptedSmall.png",
                                                                    WidthRequest=25,
                                                                    IsOpaque=true,
                                                                },
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                                                    FontSize = 12,
                                                                    Margin= new Thickness(3,0,0,0)
                                                                }, Label.TextProperty, "users_accepted_count"))
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation= StackOrientation.Horizontal,
                                                            Spacing=0,
                                                            Margin= new Thickness(0,0,3,0),
                                                            Children=
                                                            {
                                                                new Image
                                                                {
                                                                    // This icon goes with users_withdrawn_count.
                                                                    Source="withdrawnSmall.png",
                                                                    WidthRequest=25,
                                                                    IsOpaque=true,
                                                                },
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                                                    FontSize = 12,
                                                                    Margin= new Thickness(3,0,0,0)
                                                                }, Label.TextProperty, "users_withdrawn_count"))
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation= StackOrientation.Horizontal,
                                                            Spacing=0,
                                                            Margin= new Thickness(0,0,3,0),
                                                            Children=
                                                            {
                                                                new Image
                                                                {
                                                                    // This icon goes with users_in_reserve_count.
                                                                    Source="inReserveSmall.png",
                                                                    WidthRequest=25,
                                                                    IsOpaque=true,
                                                                },
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                                                    FontSize = 12,
                                                                    Margin= new Thickness(3,0,0,0)
                                                                }, Label.TextProperty, "users_in_reserve_count"))
                                                            }
                                                        },
                                                        Bind(new StackLayout
                                                        {
                                                            Orientation= StackOrientation.Horizontal,
                                                            Spacing=0,
                                                            Margin= new Thickness(0,0,3,0),
                                                            Children=
                                                            {
                                                                new Image
                                                                {
                                                                    // This icon and number_of_comedians_not_reviewed sit
                                                                    // in a group with its own visibility binding. That
                                                                    // group is hidden unless
                                                                    // isNumberOfComediansWaitingForReviewVisible is
                                                                    // true, even when the rest of the counters row is
                                                                    // shown.
                                                                    Source="reviewedSmall.png",
                                                                    WidthRequest=25,
                                                                    IsOpaque=true,
                                                                },
                                                                WithThemeColor(Bind(new Label
                                                                {
                                                                    VerticalTextAlignment=Xamarin.Forms.TextAlignment.Center,
                                                                    FontSize = 12,
                                                                    Margin= new Thickness(3,0,0,0)
                                                                }, Label.TextProperty, "number_of_comedians_not_reviewed"))
                                                            }
                                                        }, VisualElement.IsVisibleProperty, "isNumberOfComediansWaitingForReviewVisible"),
                                                    }
                                                }, VisualElement.IsVisibleProperty, "isGigOwnedByUserOrAdmin")
                                            }
                                        },
                                        1, 0
                                    }
                                }
                };
                // The grid is wrapped in a StackLayout to form the cell's view.
                var viewCell = new ViewCell { View = new StackLayout { Children = { grid } } };
                // A fresh name scope is created for each cell, so the same three names can be
                // registered in every row without clashing. Each name matches its label's StyleId.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                // The scope is attached to the cell, so name lookups on that cell resolve to its
                // own labels.
                Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("GigCancelledLabel", cancelledLabel);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("Town", townLabel);
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("iOSStatus", statusLabel);
                // The ListView sets the cell's binding context to its Gig, and every binding path
                // above resolves against it.
                return viewCell;
            });
        }
    }
}
