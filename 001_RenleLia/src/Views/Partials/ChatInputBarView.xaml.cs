/*
 * Runs the chat composer bar. As text changes, it records the keystroke time, shows or hides the
 * send label and animates the bar through five height steps chosen from the text's length and line
 * count. The same keystroke time, together with _isTyping, drives the typing-indicator calls made
 * through _sdk. On completion the text is HTML-encoded, URLs are wrapped in anchor tags and the
 * result is broadcast as a ChatMessage on "NewMessageSent". It also opens a reused GIF selector
 * modal and a photo picker, and checkForGif copies a chosen GIF's URL into the input.
 */
using FFImageLoading.Forms;
using RenleLia.Controls;
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.Views.Partials.Chat;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views.Partials
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatInputBarView : ContentView
    {
        /// <summary>
        /// Receives the typing-indicator calls: state 1 when typing starts and 0 when it stops,
        /// always for Global.chatRoomInFocus and GlobalUser.Id.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        /// <summary>
        /// Unix time in whole seconds of the latest TextChanged; compared against the clock in
        /// sendTypingIndicatorRequest.
        /// </summary>
        private Int64 _lastKeystrokeTime;
        /// <summary>
        /// The last indicator state sent, so each start or stop is sent once per transition rather
        /// than on every timer tick.
        /// </summary>
        private bool _isTyping;

        /// <summary>
        /// Created once in the constructor and reused for every opening, so its selection fields
        /// persist between openings and are read by checkForGif.
        /// </summary>
        public GifSelectorPage _gifSelectorPage;
        public Boolean _cameFromGifSelectorPage;

        public ImageButton _gifButton;

        public MediaFile _imageFile;
        public Boolean _imageSelected;

        public ChatInputBarView()
        {
            InitializeComponent();

            // On iOS the view's height is bound one-way to the editor's rendered height, so it
            // follows the editor. Other platforms get fixed resting heights of 50 for the outer
            // view and 40 for the frame.
            if (Device.RuntimePlatform == "iOS")
            {
                SetBinding(HeightRequestProperty, new Binding(nameof(chatTextInput.Height), source: chatTextInput, mode: BindingMode.OneWay));
                ContentView.HeightRequest = 90;
            }
            else
            {
                ContentView.HeightRequest = 50;
                Frame.HeightRequest = 40;
            }

            _gifSelectorPage = new GifSelectorPage(this);
            _gifButton = GifButton;
        }

        /// <summary>
        /// Stops the typing timer before sending, so no further indicator checks run for this
        /// message. The input is cleared and the bar set to its compact layout even when building
        /// or sending the message throws.
        /// </summary>
        public async void Handle_Completed(object sender, EventArgs e)
        {
            chatTextInput.Focus();
            try
            {
                Interval.Stop(Interval._timer);

                Regex urlExpression = new Regex(@"(Http:\/\/[^\s]+|Https:\/\/[^\s]+|HTTP:\/\/[^\s]+|HTTPS:\/\/[^\s]+|https:\/\/[^\s]+|http:\/\/[^\s]+|www.[^\s]+|Www.[^\s]+)");

                string msg = urlExpression.Replace(WebUtility.HtmlEncode(chatTextInput.Text), "<a href=\"$1\" target=\"_blank\" style=\"text-decoration:\">$1</a>");

                var chatMessage = new ChatMessage()
                {
                    Message = msg,
                    UserId = GlobalUser.Id,
                    ChatMessageType = 1,
                    FormattedTime = DateTime.Now.ToString("HH:mm"),
                };

                // Any subscriber to "NewMessageSent" on the main page receives the message; it is
                // not sent to the server here.
                MessagingCenter.Send(Xamarin.Forms.Application.Current.MainPage, "NewMessageSent", chatMessage);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.ToString(), "Ok");
            }

            // In Xamarin.Forms, changing Text raises TextChanged, so clearing it runs
            // chatTextInput_TextChanged again and starts a new typing-indicator cycle.
            chatTextInput.Text = "";

            ContentView.HeightRequest = 40;
            Frame.HeightRequest = 30;

            SendLabel.VerticalTextAlignment = TextAlignment.Center;
            SendLabel.Margin = new Thickness(0, 0, 10, 0);
            chatTextInput.VerticalOptions = LayoutOptions.CenterAndExpand;
        }
        public void UnFocusEntry()
        {
            chatTextInput?.Unfocus();
        }
        /// <summary>
        /// Restores the resting heights: 90 and 30 on iOS, 50 and 40 elsewhere.
        /// </summary>
        public async void onEntryUnfocused(Object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                ContentView.HeightRequest = 90;
                Frame.HeightRequest = 30;
            }
            else
            {
                ContentView.HeightRequest = 50;
                Frame.HeightRequest = 40;
            }

            SendLabel.VerticalTextAlignment = TextAlignment.Center;
            SendLabel.Margin = new Thickness(0, 0, 10, 0);
        }

        public async void onEntryFocused(Object sender, FocusEventArgs e)
        {
            setInputSize();
        }

        /// <summary>
        /// Each keystroke refreshes the timestamp, then waits 500 before handing
        /// sendTypingIndicatorRequest to Interval.Set with a value of 1000.
        /// </summary>
        public async void chatTextInput_TextChanged(Object sender, TextChangedEventArgs e)
        {
            _lastKeystrokeTime = DateTimeOffset.Now.ToUnixTimeSeconds();
            showHideSendButton();
            setInputSize();
            try
            {
                await Task.Delay(500);
                Interval.Set(() =>
                {
                    sendTypingIndicatorRequest();
                }, 1000);
            } catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Exception", ex.ToString(), "Ok");
            }
        }
        /// <summary>
        /// Picks a height step from the newline-separated piece count and the character count. The
        /// character count can raise the step but never lower it below the piece count. For
        /// example, 80 characters on one line gives three lines, and 20 characters in three pieces
        /// also gives three. A null Text throws on Length and falls to the one-line layout in the
        /// catch.
        /// </summary>
        private async void setInputSize()
        {
            try
            {
                if (chatTextInput.Text.Length > 0 || chatTextInput.Text.Length < 35)
                {
                    if (chatTextInput.Text.Split('\n').Length == 1)
                    {
                        if (chatTextInput.Text.Length < 35)
                        {
                            // Where two ranges share a boundary, the first test wins: 70
                            // characters gives two lines and 100 gives three.
                            oneLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 35 && chatTextInput.Text.Length <= 70)
                        {
                            twoLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 70 && chatTextInput.Text.Length <= 100)
                        {
                            threeLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 100 && chatTextInput.Text.Length <= 130)
                        {
                            fourLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 130)
                        {
                            fiveLineChatInput();
                        }
                        else
                        {
                            oneLineChatInput();
                        }
                    }
                    else if (chatTextInput.Text.Split('\n').Length == 2)
                    {
                        if (chatTextInput.Text.Length >= 35 && chatTextInput.Text.Length <= 70)
                        {
                            twoLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 70 && chatTextInput.Text.Length <= 100)
                        {
                            threeLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 100 && chatTextInput.Text.Length <= 130)
                        {
                            fourLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 130)
                        {
                            fiveLineChatInput();
                        }
                        else
                        {
                            twoLineChatInput();
                        }
                    }
                    else if (chatTextInput.Text.Split('\n').Length == 3)
                    {
                        if (chatTextInput.Text.Length >= 70 && chatTextInput.Text.Length <= 100)
                        {
                            threeLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 100 && chatTextInput.Text.Length <= 130)
                        {
                            fourLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 130)
                        {
                            fiveLineChatInput();
                        }
                        else
                        {
                            threeLineChatInput();
                        }
                    }
                    else if (chatTextInput.Text.Split('\n').Length == 4)
                    {
                        if (chatTextInput.Text.Length >= 100 && chatTextInput.Text.Length <= 130)
                        {
                            fourLineChatInput();
                        }
                        else if (chatTextInput.Text.Length >= 130)
                        {
                            fiveLineChatInput();
                        }
                        else
                        {
                            fourLineChatInput();
                        }
                    }
                    else if (chatTextInput.Text.Split('\n').Length >= 5)
                    {
                        fiveLineChatInput();
                    }
                }
                else
                {
                    oneLineChatInput();
                }
            } catch (Exception ex)
            {
                oneLineChatInput();
            }
        }

        /// <summary>
        /// iOS gets a taller outer view of 65 and frame of 30; elsewhere 50 and 40. The send label
        /// is centred because there is only one line.
        /// </summary>
        async private void oneLineChatInput()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                ExtraAnimations.HeightTo(ContentView, 65, 150, null);
                ExtraAnimations.HeightTo(Frame, 30, 150, null);
            }
            else
            {
                ExtraAnimations.HeightTo(ContentView, 50, 150, null);
                ExtraAnimations.HeightTo(Frame, 40, 150, null);
            }

            SendLabel.VerticalTextAlignment = TextAlignment.Center;
            SendLabel.Margin = new Thickness(0, 0, 10, 0);
            chatTextInput.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        /// <summary>
        /// From two lines up, each step adds 20 to both heights, keeping the outer view 35 above
        /// the frame. The send label and editor are pinned to the top, with a bottom margin of 10
        /// on the label.
        /// </summary>
        async private void twoLineChatInput()
        {
            ExtraAnimations.HeightTo(ContentView, 85, 150, null);
            ExtraAnimations.HeightTo(Frame, 50, 150, null);

            SendLabel.VerticalTextAlignment = TextAlignment.Start;
            SendLabel.Margin = new Thickness(0, 0, 10, 10);
            chatTextInput.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        async private void threeLineChatInput()
        {
            ExtraAnimations.HeightTo(ContentView, 105, 150, null);
            ExtraAnimations.HeightTo(Frame, 70, 150, null);

            SendLabel.VerticalTextAlignment = TextAlignment.Start;
            SendLabel.Margin = new Thickness(0, 0, 10, 10);
            chatTextInput.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        async private void fourLineChatInput()
        {
            ExtraAnimations.HeightTo(ContentView, 125, 150, null);
            ExtraAnimations.HeightTo(Frame, 90, 150, null);

            SendLabel.VerticalTextAlignment = TextAlignment.Start;
            SendLabel.Margin = new Thickness(0, 0, 10, 10);
            chatTextInput.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        async private void fiveLineChatInput()
        {
            ExtraAnimations.HeightTo(ContentView, 145, 150, null);
            ExtraAnimations.HeightTo(Frame, 110, 150, null);

            SendLabel.VerticalTextAlignment = TextAlignment.Start;
            SendLabel.Margin = new Thickness(0, 0, 10, 10);
            chatTextInput.VerticalOptions = LayoutOptions.StartAndExpand;
        }

        /// <summary>
        /// Typing counts as active while the last keystroke is newer than now minus 1.5 seconds,
        /// both truncated to whole seconds. For a keystroke at 1000: at 1001.2 the limit is 999, so
        /// typing holds; at 1002.6 the limit is 1001, so the stop is sent. Typing therefore ends
        /// about 1.5 to 2.5 seconds after the last key.
        /// </summary>
        async private void sendTypingIndicatorRequest()
        {
            try
            {
                if (_lastKeystrokeTime > DateTimeOffset.Now.AddSeconds(-1.5).ToUnixTimeSeconds())
                {
                    if (!_isTyping)
                    {
                        _isTyping = true;
                        // The SDK call is posted to the main thread, and its failures are
                        // discarded so a failed indicator does not interrupt typing.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await _sdk.typingIndicator(Global.chatRoomInFocus.Id, 1, GlobalUser.Id);
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    }
                }
                else
                {
                    if (_isTyping)
                    {
                        _isTyping = false;
                        // Once typing ends, the timer is stopped, so the checks resume only on the
                        // next keystroke through TextChanged.
                        Interval.Stop(Interval._timer);
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await _sdk.typingIndicator(Global.chatRoomInFocus.Id, 0, GlobalUser.Id);
                            }
                            catch (Exception ex)
                            {
                            }
                        });
                    }
                }
            } catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Exception", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// The send label appears only while there is at least one character.
        /// </summary>
        public async void showHideSendButton()
        {
            if (chatTextInput.Text.Length > 0)
            {
                SendLabel.IsVisible = true;
            }
            else
            {
                SendLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// Any running typing timer is stopped before the modal opens. The 500 wait gives a pending
        /// timer tick time to finish before navigation.
        /// </summary>
        public async void loadGifSelector (System.Object sender, EventArgs e)
        {
            try
            {
                if (Interval._timer != null)
                {
                    Interval.Stop(Interval._timer);
                    Interval.Stop(Interval._timer);
                    await Task.Delay(500);
                }

                // Flags that the next return to the chat comes from the GIF selector.
                _cameFromGifSelectorPage = true;

                // The bar colours follow the device theme: dark gets a dark bar with white text,
                // otherwise a white bar with black text.
                await Navigation.PushModalAsync(new NavigationPage(_gifSelectorPage)
                {
                    BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("#282a2f") : Color.White,
                    BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.White : Color.Black
                });
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Exception", ex.ToString(), "Ok");
            }
        }

        public async void loadImageSelector(System.Object sender, EventArgs e)
        {
            try
            {

                // The plugin is initialised on each call before picking, with a 200 pause
                // afterwards.
                await CrossMedia.Current.Initialize();
                await Task.Delay(200);

                var file = await CrossMedia.Current.PickPhotoAsync();

                // PickPhotoAsync returns null when the user cancels. In that case _imageFile and
                // _imageSelected are left unchanged.
                if (file == null)
                    return;

                _imageFile = file;
                _imageSelected = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a denied permission, shows the same photo-access message.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos", "Ok");
            }
        }

        /// <summary>
        /// If a GIF was chosen, its fixed-width URL replaces the input text, so sending it goes
        /// through Handle_Completed like typed text.
        /// </summary>
        public async void checkForGif()
        {
            if (_gifSelectorPage._gifSelected)
            {
                chatTextInput.Text = _gifSelectorPage._selectedGiphy.Images.FixedWidth.Url;
            }
        }
    }
}
