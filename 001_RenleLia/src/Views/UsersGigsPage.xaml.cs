/*
 * Code-behind for a Xamarin.Forms page whose layout is declared in XAML and compiled at build
 * time.
 */
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersGigsPage : ContentPage
    {
        public UsersGigsPage()
        {
            // The XAML-declared controls are built here and cannot be used before this call.
            InitializeComponent();
        }
    }
}
