/*
 * Creates a Xamarin.Forms page whose controls are built from its paired XAML markup.
 */
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.ViewModels.ComedyClubs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
	public partial class NearestComedyClubs : ContentPage
	{
		public NearestComedyClubs()
		{
			InitializeComponent();
		}
	}
}
