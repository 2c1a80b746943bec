using FFImageLoading.Forms;
using RenleLia.Models;
using RenleLia.Services;
using Octane.Xamarin.Forms.VideoPlayer.Constants;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PickMediaOptions = Plugin.Media.Abstractions.PickMediaOptions;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CreatePostPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        private MediaFile _file;
        private MediaFile _videoFile;

        public CreatePostPage()
        {
            InitializeComponent();

            // Set the UserProfilePictureThumbnail
            UserProfilePictureThumbnail.Source = GlobalUser.ProfilePictureThumbnail;
        }

        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // Editor MaxLength is 500, so count stays in 0..500. Text is read without a null
            // check, so this assumes the Editor never reports null here.
            int count = 500 - PostText.Text.Length;

            PostTextCharacterCount.Text = count + "";

            // Bands: 1..20 warns in orange, 0 turns the frame red, anything else resets to the
            // default colors.
            if( count <= 20 && count > 0)
            {
                // Only change the color of the text, not the background
                PostTextCharacterCount.TextColor = Color.FromHex("#e67e22");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                PostTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if(count == 0)
            {
                // Changing TextColor and BackgroundColor
                PostTextCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                PostTextCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                PostTextCharacterCount.TextColor = Color.FromHex("#3C453F");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                PostTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }

            // The Post button only looks enabled once at least one character is typed; tapping is
            // still allowed and validateFormFields rejects empty text.
            if(count < 500)
            {
                
                CreatePostButtonLabel.Opacity = 1.0;
                CreatePostButton.BackgroundColor = Color.FromHex("#ff7a1d");
            }
            else
            {
                CreatePostButtonLabel.Opacity = 0.7;
                CreatePostButton.BackgroundColor = Color.FromHex("#faa569");
            }
        }

        public async void handleSelectPhoto(object sender, EventArgs e)
        {
            try
            {
                // Initialize the media plugin first
                await CrossMedia.Current.Initialize();
                // Short pause after Initialize before opening the picker.
                await Task.Delay(500);

                var file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                    return;

                // Stored only when a photo was picked, so cancelling the picker keeps an earlier pick.
                _file = file;

                // Display a photo preview
                PostImagePreview.Source = Xamarin.Forms.ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });

                // Ensure the correct aspect ratio of the preview image
                this.PostImagePreview.Aspect = Aspect.AspectFill;

                // Show the PostImagePreviewFrame
                this.PostImagePreviewFrame.IsVisible = true;

                // Also, ensure that the user cannot select video media
                this.VideoButton.IsEnabled = false;
            }
            catch(Exception error)
            {
                // Any failure is reported as a permission problem, whatever the cause.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos", "Ok");
            }
            
        }

        public async void handleSelectVideo(object sender, EventArgs e)
        {
            try
            {
                // Initialize the media plugin first
                await CrossMedia.Current.Initialize();
                await Task.Delay(500);

                var file = await CrossMedia.Current.PickVideoAsync();

                if (file == null)
                    return;

                // Stored only when a video was picked, so cancelling keeps the earlier video.
                this._videoFile = file;

                // Display the Post Video Preview Frame
                this.PostVideoPreview.Source = this._videoFile.Path;
                this.PostVideoPreview.FillMode = FillMode.Resize;
                this.PostVideoPreviewFrame.IsVisible = true;

                // Disable the Image Button from being selected
                this.ImageButton.IsEnabled = false;
            }
            catch(Exception error)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Oops!", error.ToString(), "Ok");
            }
            
        }

        public async void createPost(Object sender, EventArgs e)
        {
            Boolean isFormValid = validateFormFields();

            if (isFormValid)
            {
                // Swaps the Post button for a spinner; a failed send swaps it back.
                this.CreatePostButtonStack.IsVisible = false;
                this.CreatingPostStack.IsVisible = true;

                int postTypeId;

                // Post as Text only
                if(this._file == null && this._videoFile == null)
                {
                    postTypeId = 1;
                }
                else
                {
                    // Will be Image
                    if(this._file != null)
                    {
                        postTypeId = 2;
                    }
                    else
                    {
                        // Will be Video
                        postTypeId = 4;
                    }
                }

                await Task.Delay(500);
                // Awaits the service so the UI thread stays free and the spinner animates.
                CreatePostResponse results = null;
                try
                {
                    results = await this._sdk.createPost(postTypeId, this.PostText.Text, this._file, this._videoFile);
                }
                catch (Exception)
                {
                    results = null;
                }

                // Success is recognised only by this exact message text; any other reply restores
                // the Post button and reports the failure.
                if (results != null && results.Message == "New post created")
                {
                    // Send this new post to the Home Page
                    MessagingCenter.Send<Page, Post>(this, "CreatePostPageClosed", results.Post);
                    await this.Navigation.PopModalAsync();
                }
                else
                {
                    this.CreatingPostStack.IsVisible = false;
                    this.CreatePostButtonStack.IsVisible = true;
                    await this.DisplayAlert("Oops", "Your post could not be created, please try again", "Ok");
                }
            }
        }

        public Boolean validateFormFields()
        {
            // The Post Text must not be empty or null
            if( this.PostText.Text == "" || this.PostText.Text ==  null)
            {
                // Not awaited; the alert shows while false is returned at once.
                this.DisplayAlert("Oops", "Post text must not be empty", "Ok");
                return false;
            }

            return true;
        }

        public async void closePage(object sender, EventArgs e)
        {
            await this.Navigation.PopModalAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Focuses the editor each time the page appears so the keyboard opens.
            this.PostText.Focus();
        }
        
    }
}
