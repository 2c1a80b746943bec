/*
 * Shows a comedian's media as a tappable three-column grid of thumbnails, and handles the page's
 * post, follower, link and layout events. getImagesForComedian fetches the media list from _sdk
 * into _medias, clears ComedianImageGalleryGrid, adds enough fixed-height rows and places each
 * item by walking a row counter and a column counter. Taps on tiles, posts and follower labels
 * push modal pages through Navigation. OnAppearing drops two MessagingCenter subscriptions and
 * then starts the post, image and gig loads again, so the gallery is rebuilt each time the page
 * appears.
 */
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class ComedianProfilePage : ContentPage
    {
        /// <summary>
        /// Any exception inside is caught and shown in an alert rather than leaving this async void
        /// method. IsBusy is set before the work and reset in finally on every path.
        /// </summary>
        public async void getImagesForComedian()
        {
            IsBusy = true;
            try
            {
                _medias = _sdk.getMediaForComedian(_comedian.Id);
                // Both the children and the row definitions are cleared, so a rebuild on a later
                // OnAppearing does not stack new tiles or rows on the old ones.
                ComedianImageGalleryGrid.Children.Clear();
                ComedianImageGalleryGrid.RowDefinitions.Clear();
                if (_medias.Count > 0)
                {
                    NoImages.IsVisible = false;
                    ImagesActivityStack.IsVisible = false;
                    // Three tiles per row, rounded up: 7 items give 7 / 3.0 = 2.33, so 3 rows.
                    double rows = Math.Ceiling(_medias.Count / 3.0);
                    for (int i = 0; i < (int)rows; i++)
                    {
                        ComedianImageGalleryGrid.RowDefinitions.Add(new RowDefinition
                        {
                            Height = _widthDevidedByThree
                        });
                    }
                    // tk is the current row and t the next column (0, 1, 2). Placing a tile in
                    // column 2 wraps t to 0 and moves tk down a row. For example, the fifth item
                    // finds t = 1 and tk = 1, so it lands in row 1, column 1.
                    int tk = 0;
                    int t = 0;
                    
                    foreach (var media in _medias)
                    {
                        // TypeId 2 is drawn as a still thumbnail from ThumbnailPath; any other
                        // TypeId is drawn as a video tile from FilePath.
                        if (media.TypeId == 2)
                        {
                            var img = new Xamarin.Forms.Image
                            {
                                Source = media.ThumbnailPath,
                                Aspect = Aspect.AspectFill,
                                HeightRequest = _widthDevidedByThree
                            };

                            // The handler captures this iteration's media, so each tile opens its
                            // own item in the full view.
                            img.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
                            {
                                Command = new Command(async () =>
                                {

                                    await Navigation.PushModalAsync(new PostImageFullViewPage(null, media));

                                })
                            });
                            Grid.SetRow(img, tk);
                            if (t == 0)
                            {
                                Grid.SetColumn(img, 0);
                                t = 1;
                            }
                            else if (t == 1)
                            {
                                Grid.SetColumn(img, 1);
                                t = 2;
                            }
                            else if (t == 2)
                            {
                                Grid.SetColumn(img, 2);
                                t = 0;
                                tk++;
                            }
                            ComedianImageGalleryGrid.Children.Add(img);
                        }
                        else //VIDEO STACLAYOUT
                        {
                            StackLayout stack = new StackLayout
                            {
                                HeightRequest = _widthDevidedByThree,
                                IsClippedToBounds = true,
                                VerticalOptions = LayoutOptions.Start
                            };
                            // A small round badge holding the play icon. Its negative top margin
                            // of 110 pulls it up over the video that sits above it in the same
                            // stack.
                            Frame thumbFrame = new Frame {
                                    HasShadow = false,
                                    Padding = new Thickness(0),
                                    Margin = new Thickness(0, -110, 10, 0),
                                    WidthRequest = 20,
                                    HeightRequest = 20,
                                    VerticalOptions = LayoutOptions.Start,
                                    HorizontalOptions = LayoutOptions.EndAndExpand,
                                    IsClippedToBounds = true,
                                    CornerRadius = 10,
                                    BorderColor= Color.Black
                                };
                            var playImg = new Image
                            {
                                BackgroundColor = Color.White,
                                Source = "play.png",
                                
                            };
                            thumbFrame.Content = playImg;
                            // With controls hidden and autoplay off, the player acts as a preview
                            // only. A tap on it opens the full video page.
                            var video = new Octane.Xamarin.Forms.VideoPlayer.VideoPlayer
                            {
                                VerticalOptions = LayoutOptions.Start,
                                Source = media.FilePath,
                                HeightRequest = _widthDevidedByThree,
                                DisplayControls = false,
                                AutoPlay = false
                            };
                            video.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer()
                            {
                                Command = new Command(async () =>
                                {

                                    await Navigation.PushModalAsync(new PostVideoFullViewPage(null, media));

                                })
                            });
                            // The video is added before the badge so that the badge follows it in
                            // the stack and the negative margin can move it back up over the
                            // video.
                            stack.Children.Add(video);
                            stack.Children.Add(thumbFrame);

                            // Video tiles advance the shared row and column counters the same way
                            // image tiles do, so both kinds fill one continuous grid order.
                            Grid.SetRow(stack, tk);
                            if (t == 0)
                            {
                                Grid.SetColumn(stack, 0);
                                t = 1;                      
                            }
                            else if (t == 1)
                            {
                                Grid.SetColumn(stack, 1);
                                t = 2;
                            }
                            else if (t == 2)
                            {
                                Grid.SetColumn(stack, 2);
                                t = 0;
                                tk++;
                            }
                            ComedianImageGalleryGrid.Children.Add(stack);
                        }
                    }
                }
                else
                {
                    _medias.Clear();
                    // With nothing to show, the placeholder is made visible and the loading stack
                    // is hidden.
                    NoImages.IsVisible = true;
                    ImagesActivityStack.IsVisible = false;
                }

            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, is what the user sees.
                await DisplayAlert("Oops", e.ToString(), "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Expects the sender to be an ImageButton bound to a Post. Otherwise the as-casts give
        /// null, and the resulting exception is caught and shown in an alert.
        /// </summary>
        public async void comment(object sender, EventArgs e)
        {
            try
            {
                var imgBtn = sender as Xamarin.Forms.ImageButton;
                var post = imgBtn.BindingContext as Post;
                await Navigation.PushModalAsync(new CommentOnPostPage(post));
            }
            catch (Exception ml)
            {
                await DisplayAlert("Exception", ml.ToString(), "Ok");
            }
        }
        public async void more(object sender, EventArgs e)
        {
            try
            {
                var imgBtn = sender as Xamarin.Forms.ImageButton;
                var post = imgBtn.BindingContext as Post;
                string action = "";
                // A post by someone else offers "Report" and a post by the signed-in user offers
                // "Delete".
                if (post.User.Id != GlobalUser.Id)
                {
                    action = await DisplayActionSheet("Options", "Cancel", "Report");
                }
                else
                {
                    action = await DisplayActionSheet("Options", "Cancel", "Delete");
                }
                // DisplayActionSheet returns the text of the chosen button. A Delete choice leads
                // to the service call only after the user also answers Yes to the confirmation.
                if (action != "")
                {
                    if (action == "Delete")
                    {
                        if (await DisplayAlert("Wait!", "Are you sure you want to delete this post?", "Yes", "No"))
                        {
                            // The post leaves _posts only when the service answers with code "200".
                            var x = await _sdk.deletePost(post.Id);
                            if (x.Code == "200")
                            {
                                _posts.Remove(post);
                            }
                        }
                    }
                }
            }
            catch (Exception dg)
            {
                await DisplayAlert("Exception", dg.ToString(), "Ok");
            }
        }
        public async void showFollowers(object sender, EventArgs e)
        {
            // Wrapping the page in a NavigationPage gives the modal its own navigation stack and
            // bar.
            await Navigation.PushModalAsync(new NavigationPage(new ComedianFollowersPage(_comedian)));
            return;
        }
        public async void showFollowing(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ComedianFollowingPage(_comedian)));
            return;
        }
        public async void launchPerformaceVideoLink(object sender, EventArgs e)
        {
            try
            {
                // A null or malformed link makes the Uri constructor throw. The empty catch
                // swallows that, so the tap simply does nothing.
                await Browser.OpenAsync(new Uri(_comedian.PerformanceVideoLink));
            }
            catch(Exception)
            {
                
            }
        }
        /// <summary>
        /// Moves the close button clear of the status area: a top margin of 60 on iOS and 20 on
        /// Android. Other platforms keep the margin set in markup.
        /// </summary>
        public void platformSpecificStyle()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                CloseButton.Margin = new Thickness(0, 60, 20, -20);
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                CloseButton.Margin = new Thickness(0, 20, 20, -20);
            }
        }
        /// <summary>
        /// Keeps the first maxChars characters and appends an ellipsis. For example, "Hello world"
        /// with 5 gives "Hello...", which is 8 characters. A value no longer than maxChars comes
        /// back unchanged, and a null value throws.
        /// </summary>
        public string Truncate(string value, int maxChars)
        {
            if (value.Length > maxChars)
            {
                return value.Substring(0, maxChars) + "...";
            }
            return value;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The subscriptions to "NewChatMessage" and "NewMessageSent" that were registered with
            // the main page as subscriber are removed before the data loads start.
            MessagingCenter.Unsubscribe<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "NewChatMessage");
            MessagingCenter.Unsubscribe<Page, ChatMessage>(Application.Current.MainPage, "NewMessageSent");
            
            // The three loads are started without awaiting, so they run side by side and each one
            // manages its own busy state and errors.
            getPostsForComedian();
            getImagesForComedian();
            getGigsForUserWhereAccepted();
        }
    }
}
