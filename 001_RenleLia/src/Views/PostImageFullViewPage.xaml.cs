/*
 * Displays one image as a modal page, bound either to a post image or to comedian media, and
 * closes by popping the modal stack.
 */
using RenleLia.Models;
using RenleLia.ViewModels;
using System;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostImageFullViewPage : ContentPage
    {
        public PostImageFullViewPage(PostImage postImage = null, ComedianMedia comedianMedia = null)
        {
            InitializeComponent();
            // A post image takes precedence over comedian media; if neither argument is passed,
            // the binding context is null.
            if (postImage != null)
            {
                BindingContext = postImage;
                return;
            }
            BindingContext = comedianMedia;
        }
        public async void closePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
