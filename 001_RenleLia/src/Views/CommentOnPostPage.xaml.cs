/*
 * Shows a post's comments and lets the signed-in user add comments and like or unlike them.
 * OnAppearing sizes the list and starts loadAllCommentsForPost, which fills the shared _comments
 * collection from the SDK. createComment inserts each comment the SDK accepts at the top of that
 * same collection, and likeComment updates the row's icon and count label before calling the SDK.
 * Failures are reported through alert dialogs rather than thrown.
 */
using FFImageLoading.Forms;
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentOnPostPage : ContentPage
    {
        //bind data services
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Stays null until a load succeeds; createComment creates and binds an empty collection if
        /// it is still null.
        /// </summary>
        ObservableCollection<Comment> _comments;
        /// <summary>
        /// The post whose Id is passed to every SDK call on this page.
        /// </summary>
        Post _post;
        public CommentOnPostPage(Post post)
        {
            InitializeComponent();
            _post = post;

            //add the profile image thumbnail
            UserProfilePictureThumbnail.Source = GlobalUser.ProfilePictureThumbnail;

        }

        //loads all the comments
        public async void loadAllCommentsForPost()
        {
            // IsBusy is reset after the try/catch, so a failed load still clears it.
            IsBusy = true;
            try
            {
                // Each load replaces the collection, so comments inserted earlier by createComment
                // are dropped in favour of what the SDK returns.
                _comments = await _sdk.getAllCommentsForPost(_post.Id);
                if (_comments.Count > 0)
                {
                    CommentsList.ItemsSource = _comments;
                    NoComments.IsVisible = false;
                    CommentsActivityStack.IsVisible = false;
                    CommentsList.IsVisible = true;
                }
                else
                {
                    // The empty collection is still bound, so a later createComment insert shows
                    // up in this list.
                    CommentsList.ItemsSource = _comments;
                    NoComments.IsVisible = true;
                    CommentsActivityStack.IsVisible = false;
                }

            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown to the user.
                string exceptionMessage = ex.ToString();
                await DisplayAlert("Oops", exceptionMessage, "Ok");
            }

            IsBusy = false;
        }

        //creates a comment
        public async void createComment(object sender, EventArgs e)
        {
            var isValidated = validateFormFields();
            if (isValidated)
            {
                CreateCommentButtonStack.IsVisible = false;
                CreatingPostStack.IsVisible = true;
                // Keeps the progress stack visible for at least half a second before the SDK call
                // starts.
                await Task.Delay(500); //pause for effect
                bool createCommentResult = false;
                try
                {
                    // An exception from the SDK is treated the same as a false result, so both
                    // reach the alert branch below.
                    createCommentResult = await _sdk.createComment(_post.Id, CommentText.Text);
                }
                catch (Exception)
                {
                    createCommentResult = false;
                }
                if (createCommentResult)
                {
                    if (_comments == null)
                    {
                        _comments = new ObservableCollection<Comment>();
                        CommentsList.ItemsSource = _comments;
                    }
                    // For the first comment, the empty-state view is swapped for the list before
                    // the insert.
                    if (_comments.Count < 1)
                    {
                        NoComments.IsVisible = false;
                        CommentsList.IsVisible = true;
                    }

                    // The timestamp comes from the device's local clock, for example "2024-03-07
                    // 9:05:02", because the comment is built locally rather than read back from
                    // the SDK.
                    string ts = DateTime.Now.ToString("yyyy-MM-dd H:mm:ss");
                    var comment = new Comment
                    {
                        UserId = GlobalUser.Id,
                        PostId = _post.Id,
                        Text = CommentText.Text,
                        Timestamp = ts,
                        User = new User
                        {
                            FirstName = GlobalUser.FirstName,
                            LastName = GlobalUser.LastName,
                            Username = GlobalUser.Username,
                            ProfilePictureThumbnail = GlobalUser.ProfilePictureThumbnail
                        }
                    };


                    // Index 0 puts the new comment at the top of the list.
                    _comments.Insert(0, comment);

                    CreateCommentButtonStack.IsVisible = true;
                    CreatingPostStack.IsVisible = false;

                    // The box is cleared only on success, so after a failure the user can retry
                    // with the same text.
                    CommentText.Text = "";

                    // Scrolling to the inserted item keeps it on screen even when the list was
                    // scrolled down.
                    CommentsList.ScrollTo(comment, ScrollToPosition.MakeVisible, true);
                }
                else
                {
                    CreateCommentButtonStack.IsVisible = true;
                    CreatingPostStack.IsVisible = false;
                    await DisplayAlert("Oops!", "Something went wrong posting this comment.", "Ok");
                }


            }
        }

        public async void likeComment(object sender, EventArgs e)
        {
            try
            {
                // The button's BindingContext is the list row's Comment, and the count label must
                // be child 1 of the button's parent StackLayout.
                ImageButton button = sender as ImageButton;
                Comment comment = button.BindingContext as Comment;
                StackLayout _stackLayout = button.Parent as StackLayout;
                // The model's HasUserLiked decides between like and unlike, and it changes only
                // after the SDK call succeeds.
                if (!comment.HasUserLiked)
                {
                    //update ui
                    button.Source = "heartliked60.png";
                    Label _incrementText = (Label)_stackLayout.Children[1];
                    // The label is bumped before the SDK call, for example 4 becomes 5, while
                    // comment.LikesCount stays 4 until the call succeeds.
                    _incrementText.Text = (comment.LikesCount + 1).ToString();
                    // A 50 ms vibration and a quick scale up to 1.2 and back give feedback on the
                    // tap.
                    Vibration.Vibrate(TimeSpan.FromSeconds(.05));
                    await button.ScaleTo(1.2, 50, null);
                    await button.ScaleTo(1, 50, null);
                    if (comment != null)
                    {
                        await Task.Delay(200); // pause for effect..
                        var likeResult = await _sdk.likeComment(_post.Id, comment.Id);
                        if (!likeResult)
                        {
                            await DisplayAlert("Oops!", "Something went wrong liking this comment.", "Ok");
                        }
                        else
                        {
                            comment.LikesCount = comment.LikesCount + 1;
                            comment.HasUserLiked = true;
                        }

                    }
                }
                else
                {
                    // On a failed unlike, the icon and label are not put back, but the model still
                    // holds HasUserLiked as true.
                    button.Source = "heart60.png";
                    Label _incrementText = (Label)_stackLayout.Children[1];
                    // A zero count shows as an empty label. For example, LikesCount 1 gives "",
                    // and LikesCount 5 gives "4".
                    _incrementText.Text = (comment.LikesCount - 1) > 0 ? (comment.LikesCount - 1).ToString() : "";
                    if (comment != null)
                    {
                        await Task.Delay(200);
                        var unlikeResult = await _sdk.unlikeComment(_post.Id, comment.Id);
                        if (!unlikeResult)
                        {
                            await DisplayAlert("Oops!", "Something went wrong liking this post.", "Ok");
                        }
                        else
                        {
                            comment.LikesCount = comment.LikesCount - 1;
                            comment.HasUserLiked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Exception", ex.ToString(), "Ok");
            }
        }

        //validates form fields for creating a comment
        public bool validateFormFields()
        {
            // This check runs before any UI change in createComment, so an empty comment never
            // reaches the SDK.
            if (CommentText.Text == "" || CommentText.Text == null)
            {
                DisplayAlert("Oops", "Comment text must not be empty", "Ok");
                return false;
            }

            return true;
        }

        //updates the character counter
        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // The counter shows how many of 100 characters are left. For example, 85 typed
            // characters leave 15.
            int charCount = (100 - CommentText.Text.Length);
            CommentTextCharacterCount.Text = charCount.ToString();
            // 1 to 20 characters left takes the first style, exactly 0 fills the frame background,
            // and any other count, including a negative one past 100 characters, gets the default
            // style.
            if (charCount <= 20 && charCount > 0)
            {
                CommentTextCharacterCount.TextColor = Color.FromHex("#e67e22");
                CommentTextCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                CommentTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if (charCount == 0)
            {
                CommentTextCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                CommentTextCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                CommentTextCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                CommentTextCharacterCount.TextColor = Color.FromHex("#3C453F");
                CommentTextCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                CommentTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }

            // The button is dimmed to 0.7 opacity only when the box is empty, which gives a count
            // of 100.
            if (charCount < 100)
            {
                CreateCommentButtonLabel.Opacity = 1;
                CreateCommentButton.BackgroundColor = Color.FromHex("#ff7a1d");
            }
            else
            {
                CreateCommentButtonLabel.Opacity = 0.7;
                CreateCommentButton.BackgroundColor = Color.FromHex("#faa569");
            }
        }

        //opens the profile of the comment's author
        public async void showUserProfile(object sender, EventArgs e)
        {
            try
            {
                // The tapped Frame's BindingContext is the row's Comment, and its User is what
                // opens in the profile page.
                Comment selectedComment = (sender as Frame).BindingContext as Comment;
                if (selectedComment != null)
                {
                    await Navigation.PushModalAsync(new ComedianProfilePage(selectedComment.User));
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Exception", ex.ToString(), "Ok");
            }
        }

        //closes the current page
        public async void closePage(object sender, EventArgs e)
        {
            // Pops the top page off the modal stack.
            await Navigation.PopModalAsync();
        }
        /// <summary>
        /// Runs each time the page appears, so returning from a profile page opened by
        /// showUserProfile reloads the comments.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            //load the comments
            CommentsList.HeightRequest = Application.Current.MainPage.Height - WriteCommentStack.Height;
            // The load is not awaited, so OnAppearing returns at once while the comments load.
            loadAllCommentsForPost();

        }
    }
}
