/*
 * Tracks which of twelve fixed tag buttons the user has picked and paints each button to match. A
 * tap is mapped by the button's text to a numeric id, and handleTagTapped appends an Add or Remove
 * entry for that id to the shared _tags list. The list is therefore a running log, not a set, and
 * the latest entry for an id tells whether that tag is chosen. tagStyling does all the painting.
 * Each time the page appears, loadTags repaints buttons from the entries already in _tags, and
 * handleDone closes the modal page.
 */
using RenleLia.Models;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagsPage : ContentPage
    {

        /// <summary>
        /// Holds TagId and Direction entries in tap order and may hold several entries per id. It
        /// is public, so code outside the page can fill or read it, and handleDone leaves it
        /// intact.
        /// </summary>
        public List<UserTag> _tags = new List<UserTag>();

        /// <summary>
        /// Builds the XAML-defined controls, including the named buttons that loadTags refers to.
        /// _tags starts empty unless other code fills it before the page appears.
        /// </summary>
        public TagsPage(EditProfilePage editProfilePage)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender must be a Button, or the cast throws. Its Text is compared with ==, so
        /// matching is exact and case-sensitive. Text that matches none of the twelve labels
        /// changes neither the list nor any styling. Every branch except Story Telling's follows
        /// the same pattern, with ids 1 to 12 in label order.
        /// </summary>
        public async void handleTagTapped(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            
            if (button.Text == "LGBTQ"){
                // Only the latest entry for the id decides: none, or a Remove, means the tag is
                // not chosen, so the tap adds it.
                if (_tags.FindLastIndex(t => t.TagId == 1) < 0 || _tags.FindLast(t => t.TagId == 1).Direction == "Remove"){
                    // Appending instead of editing keeps the history. Tapping LGBTQ three times
                    // gives [Add 1], then [Add 1, Remove 1], then [Add 1, Remove 1, Add 1]. The
                    // final Add means chosen, so the button gets the filled style through tapped =
                    // false.
                    _tags.Add(new UserTag(){TagId = 1, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    // A chosen tag is unchosen by appending a Remove entry, and tapped = true
                    // restores the outlined style.
                    _tags.Add(new UserTag(){ TagId = 1, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }else if(button.Text == "Slapstic"){
                if (_tags.FindLastIndex(t => t.TagId == 2) < 0 || _tags.FindLast(t => t.TagId == 2).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 2, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 2, Direction = "Remove" });
                    tagStyling(sender, true);    
                }                
            }else if(button.Text == "Dark"){
                if (_tags.FindLastIndex(t => t.TagId == 3) < 0 || _tags.FindLast(t => t.TagId == 3).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 3, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 3, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }else if(button.Text == "Self Deprecating"){
                if (_tags.FindLastIndex(t => t.TagId == 4) < 0 || _tags.FindLast(t => t.TagId == 4).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 4, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 4, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }else if(button.Text == "Romantic"){
                if (_tags.FindLastIndex(t => t.TagId == 5) < 0 || _tags.FindLast(t => t.TagId == 5).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 5, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 5, Direction = "Remove" });
                    tagStyling(sender, true);    
                }                
            }else if(button.Text == "Improv"){
                if (_tags.FindLastIndex(t => t.TagId == 6) < 0 || _tags.FindLast(t => t.TagId == 6).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 6, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 6, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "Clean"){
                if (_tags.FindLastIndex(t => t.TagId == 7) < 0 || _tags.FindLast(t => t.TagId == 7).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 7, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 7, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "One Liners"){
                if (_tags.FindLastIndex(t => t.TagId == 8) < 0 || _tags.FindLast(t => t.TagId == 8).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 8, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 8, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "Story Telling"){
                // Traced over three taps, the first gives [Add 9]. The second turns that same
                // entry into Remove, so the list stays [Remove 9]. The third finds Remove as
                // latest and appends, giving [Remove 9, Add 9].
                if (_tags.FindLastIndex(t => t.TagId == 9) < 0 || _tags.FindLast(t => t.TagId == 9).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 9, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    // Unlike the other branches, this one changes the Direction of the latest entry
                    // for id 9 in place.
                    _tags.FindLast(t => t.TagId == 9).Direction = "Remove";
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "Deadpan"){
                if (_tags.FindLastIndex(t => t.TagId == 10) < 0 || _tags.FindLast(t => t.TagId == 10).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 10, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 10, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "Political"){
                if (_tags.FindLastIndex(t => t.TagId == 11) < 0 || _tags.FindLast(t => t.TagId == 11).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 11, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 11, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
            else if(button.Text == "Musical"){
                if (_tags.FindLastIndex(t => t.TagId == 12) < 0 || _tags.FindLast(t => t.TagId == 12).Direction == "Remove"){
                    _tags.Add(new UserTag(){TagId = 12, Direction = "Add"});
                    tagStyling(sender, false);
                }else{
                    _tags.Add(new UserTag(){ TagId = 12, Direction = "Remove" });
                    tagStyling(sender, true);
                }
            }
        }

        /// <summary>
        /// Walks the log in list order. Each entry's TagId picks its named button and gives it the
        /// filled style through tagStyling with false, and ids outside 1 to 12 are passed over.
        /// Nothing here sets a button back to the outlined style, so a button no entry names keeps
        /// whatever look it already had.
        /// </summary>
        public async void loadTags(){
            foreach(UserTag tag in _tags){
                if (tag.TagId == 1){
                    tagStyling(this.LGBTQ, false);
                }else if(tag.TagId == 2){
                    tagStyling(this.Slapstic, false);
                }else if(tag.TagId == 3){
                    tagStyling(this.Dark, false);
                }else if(tag.TagId == 4){
                    tagStyling(this.SelfDeprecating, false);
                }else if(tag.TagId == 5){
                    tagStyling(this.Romantic, false);
                }else if(tag.TagId == 6){
                    tagStyling(this.Improv, false);
                }else if(tag.TagId == 7){
                    tagStyling(this.Clean, false);
                }else if(tag.TagId == 8){
                    tagStyling(this.OneLiners, false);
                }else if(tag.TagId == 9){
                    tagStyling(this.StoryTelling, false);
                }else if(tag.TagId == 10){
                    tagStyling(this.Deadpan, false);
                }else if(tag.TagId == 11){
                    tagStyling(this.Political, false);
                }else if(tag.TagId == 12){
                    tagStyling(this.Musical, false);
                }    
            }
        }

        /// <summary>
        /// Callers pass false after choosing a tag and true after unchoosing it. False paints a
        /// #ff7a1d fill with white text, while true paints a white fill with #ff7a1d text. The
        /// border is #ff7a1d in both cases, so only fill and text swap. The sender must be a
        /// Button, or the cast throws.
        /// </summary>
        public async void tagStyling(object sender, bool tapped){
            if (tapped){
                Button button = (Button)sender;
                button.BackgroundColor = Color.FromHex("#FFFFFF");
                button.BorderColor = Color.FromHex("#ff7a1d");
                button.TextColor = Color.FromHex("#ff7a1d");
            }else{
                Button button = (Button)sender;
                button.BackgroundColor = Color.FromHex("#ff7a1d");
                button.BorderColor = Color.FromHex("#ff7a1d");
                button.TextColor = Color.FromHex("#FFFFFF");
            }
        }

        /// <summary>
        /// Pops the top page off the modal navigation stack. _tags is not cleared, so any holder of
        /// this page can still read the entries after it closes.
        /// </summary>
        public async void handleDone(object sender, EventArgs e){
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Runs on every appearance, so buttons are repainted each time the page is shown, not only
        /// the first time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // By now the constructor has created the named buttons, so the fields that loadTags
            // paints are set.
            loadTags();
        }
    }
}
