/*
 * Displays one video as a modal page, bound either to a post video or to comedian media, and
 * closes by popping the modal stack.
 */
using RenleLia.Models;
using RenleLia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostVideoFullViewPage : ContentPage
    {
        public PostVideoFullViewPage(PostVideo postVideo = null, ComedianMedia comedianMedia = null)
        {
            InitializeComponent();
            if (postVideo != null)
            {
                BindingContext = postVideo;
                return;
            }
            BindingContext = comedianMedia;
        }
        /// <summary>
        /// PopModalAsync removes whichever modal page is on top of the stack, so this page must be
        /// that top page when the handler runs.
        /// </summary>
        public async void closePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
