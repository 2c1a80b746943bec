/*
 * Lets a user edit an existing spot. The constructor fills the form from the given Spot.
 * Submitting checks the fields, then sends them as a form-encoded PUT with the global bearer
 * token. Spot length and picker position are linked by two separate tables, one for loading and
 * one for saving. The fee box and the paid switch update each other, and a successful update pops
 * the page.
 */
using RenleLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
	public partial class EditSpotPage : ContentPage
	{
		/// <summary>
		/// Spot being edited; its id goes into the update URL and its values seed the form.
		/// </summary>
		private Spot _spot;

		public EditSpotPage(Spot spot)
		{
			InitializeComponent();
			_spot = spot;
			buildSpot();
		}

		public async void buildSpot()
		{
			// Maps spot length to picker position, for example 15 becomes index 3; an unlisted
			// length leaves the selection unchanged.
			switch (_spot.spotType.length)
			{
				case 5:
					SpotTypePicker.SelectedIndex = 0;
					break;
				case 7:
					SpotTypePicker.SelectedIndex = 1;
					break;
				case 10:
					SpotTypePicker.SelectedIndex = 2;
					break;
				case 15:
					SpotTypePicker.SelectedIndex = 3;
					break;
				case 20:
					SpotTypePicker.SelectedIndex = 4;
					break;
				case 25:
					SpotTypePicker.SelectedIndex = 5;
					break;
				case 30:
					SpotTypePicker.SelectedIndex = 6;
					break;
			}

			Fee.Text = _spot.fee.ToString();
			ApplicantLimit.Text = _spot.applicantLimit.ToString();


			// Flags are stored as ints, and only 1 turns a switch on.
			IsBringer.IsToggled = _spot.isBringer == 1 ? true : false;
			IsPaid.IsToggled = _spot.isPaid == 1 ? true : false;
			IsStayer.IsToggled = _spot.isStayer == 1 ? true : false;
			ApplicationsClosed.IsToggled = _spot.applicationsClosed == 1 ? true : false;
		}

		public async void startUpdateSpot(object sender, EventArgs e)
		{
			if (validateFormFields())
			{
				using (var client = new HttpClient())
				{
					try
					{
						// Hides the submit button and shows the progress frame during the request;
						// each outcome below restores them.
						SumbitGig.IsVisible = false;
						CreatingGigFrame.IsVisible = true;

						client.BaseAddress = new Uri(Global.baseDomain);
						client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

						var content = new FormUrlEncodedContent(new[]
						{
							new KeyValuePair<string, string>("spotType", selectedSpotType().ToString()),
							new KeyValuePair<string, string>("isPaid", IsPaid.IsToggled ? "1" : "0"),
							new KeyValuePair<string, string>("fee", Fee.Text.ToString()),
							new KeyValuePair<string, string>("isBringer", IsBringer.IsToggled ? "1" : "0"),
							new KeyValuePair<string, string>("isStayer", IsStayer.IsToggled ? "1" : "0"),
							new KeyValuePair<string, string>("applicantLimit", ApplicantLimit.Text.ToString()),
							new KeyValuePair<string, string>("applicationsClosed", ApplicationsClosed.IsToggled ? "1" : "0")
						});

						// Relative to the global base domain, giving spot/update/{spot id}/{user
						// id}.
						var response = await client.PutAsync("spot/update/" + _spot.id + "/" + GlobalUser.Id, content);

						if (response.IsSuccessStatusCode)
						{
							string jContent = await response.Content.ReadAsStringAsync();
							var createGigResponse = JsonConvert.DeserializeObject<CreateGigResponse>(jContent);

							SumbitGig.IsVisible = true;
							CreatingGigFrame.IsVisible = false;

							try
							{
								await Navigation.PopAsync();
							}
							catch (Exception ex)
							{
								await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
							}
						}

						else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
						{
							await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
							SumbitGig.IsVisible = true;
							CreatingGigFrame.IsVisible = false;
						}

						else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
						{
							// Reports a 403 using the length loaded with the spot, not the
							// picker's current choice.
							await DisplayAlert("403 Forbidden", "You already have a spot of " + _spot.spotType.length + "mins for this gig", "Ok");
							SumbitGig.IsVisible = true;
							CreatingGigFrame.IsVisible = false;
						}

						else
						{
							await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
							SumbitGig.IsVisible = true;
							CreatingGigFrame.IsVisible = false;
						}
						SumbitGig.IsVisible = true;
					}
					catch (Exception ex)
					{
						await DisplayAlert("Alert", ex.ToString(), "Ok");
						SumbitGig.IsVisible = true;
						CreatingGigFrame.IsVisible = false;
					}

				}
			}
		}

		/// <summary>
		/// Checks only that both text fields are filled; their text is sent as typed.
		/// </summary>
		public bool validateFormFields()
		{
			if (ApplicantLimit.Text == "" || ApplicantLimit.Text == null)
			{
				DisplayAlert("Oops", "Please enter an applicant limit", "Ok");
				return false;
			}
			else if (Fee.Text == "" || Fee.Text == null)
			{
				DisplayAlert("Oops", "Please enter a fee, if unpaid put 0", "Ok");
				return false;
			}

			return true;
		}

		public int selectedSpotType()
		{
			// Indexes 0 to 5 give 1 to 6, index 6 gives 9, and no selection gives 0, so a spot
			// loaded with length 15 (index 3) is sent as 4.
			switch (SpotTypePicker.SelectedIndex)
			{
				case 0:
					return 1;
				case 1:
					return 2;
				case 2:
					return 3;
				case 3:
					return 4;
				case 4:
					return 5;
				case 5:
					return 6;
				case 6:
					return 9;
				default:
					return 0;
			}
		}

		public async void Fee_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Only exactly "0" or empty text marks the spot unpaid.
			if (Fee.Text == "0" || Fee.Text == "")
			{
				IsPaid.IsToggled = false;
			}
			else
			{
				IsPaid.IsToggled = true;
			}
		}

		public async void IsPaid_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
		{
			// Writing "0" fires Fee_TextChanged, which keeps the switch off, so the handlers stop
			// after one round; clearing a paid fee ends as "0".
			if (!IsPaid.IsToggled)
			{
				Fee.Text = "0";
			}
		}
	}
}
