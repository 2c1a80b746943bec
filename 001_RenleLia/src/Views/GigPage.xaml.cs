/*
 * Builds the list of spots for a gig from _gig.spots. Each spot gets a row showing its length, how
 * many spots are left, its fee and its flags, plus one action button. The button's label, colour
 * and tap handler depend on three things: whether the current user runs the gig, whether
 * applications are closed, and the user's application status for that spot. Each tap handler swaps
 * the button text for a spinner and awaits an action. It then reads a shared flag (_applied,
 * _confirmed or _withdrawn), restyles the row if the flag is set, and resets the flag to false.
 * Any exception during the rebuild hides the loading indicator and shows an alert.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using RenleLia.Models;

namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GigPage : ContentPage
	{
		/// <summary>
		/// Can be called again to refresh, because the existing rows are cleared before new ones
		/// are built from the current _gig.
		/// </summary>
		public async Task getSpots()
        {
            try
            {
				// The UI work is queued on the main thread and awaited, so the rows exist when this
				// method returns.
				await MainThread.InvokeOnMainThreadAsync(async () =>
                {

					SpotsActivityIndicator.IsVisible = true;

					// Yields for 300 ms after showing the indicator, so it gets drawn before the
					// main thread is busy rebuilding rows.
					await Task.Delay(300);

					// Without this, repeated calls would append a second copy of every row.
					Spots.Children.Clear();


					foreach (Spot spot in _gig.spots)
					{
						// Each iteration creates its own views, and foreach gives a fresh spot
						// variable per pass. So the tap handlers below each capture this row's
						// spot, applyFrame and labels, and act only on their own row.
						Frame spotFrame = new Frame() { HeightRequest = 30, CornerRadius = 15, HasShadow = false };
						StackLayout spotsStack = new StackLayout() { VerticalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal};
						StackLayout innerStack = new StackLayout() { VerticalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Vertical };
						StackLayout labelStack = new StackLayout() { VerticalOptions = LayoutOptions.StartAndExpand, Orientation = StackOrientation.Horizontal, Spacing = 0 };
						Label lengthLabel = new Label() { Text = spot.spotType.length + " minutes", VerticalTextAlignment = TextAlignment.Center };
						// Example: spotsLeft 3 shows "Spots: 3"; spotsLeft 0 or any negative value
						// shows "No Spots Left".
						Label spotsLabel = new Label() { Text = (spot.spotsLeft > 0 ? "Spots: " + spot.spotsLeft : "No Spots Left"), VerticalTextAlignment = TextAlignment.Center, FontSize = 10 };
						// Example: fee 5 gives ", £5" shown after the spots text; fee 0 keeps the
						// label hidden. The leading comma lets these labels read as one run inside
						// the zero-spacing labelStack.
						Label feeLabel = new Label() { Text = ", £" + spot.fee, VerticalTextAlignment = TextAlignment.Center, FontSize = 10, IsVisible = (spot.fee > 0) ? true : false, };
						Label bringerLabel = new Label() { Text = (spot.isBringer == 1) ? ", Bringer" : "", VerticalTextAlignment = TextAlignment.Center, FontSize = 10, IsVisible = (spot.isBringer == 1) ? true : false, TextColor = Color.FromHex("#e74c3c")};
						Label goldStayerLabel = new Label() { Text = (spot.isStayer == 1) ? ", Stayer" : "", VerticalTextAlignment = TextAlignment.Center, FontSize = 10, IsVisible = (spot.isStayer == 1) ? true : false, TextColor = Color.FromHex("#f1c40f") };

						// applyFrame is the row's single visible button. The branches below decide
						// which container stack holds it, and that container's tap recognizer
						// decides what a tap does.
						Frame applyFrame = new Frame() { BackgroundColor = Color.FromHex("#ff7a1d"), HasShadow = false, Padding = new Thickness(10, 5, 10, 5), CornerRadius = 10, WidthRequest = 75 };
						Label applyButtonText = new Label()
						{
							Text = "Apply",
							FontSize = 14,
							FontAttributes = FontAttributes.Bold,
							TextColor = Color.White,
							HorizontalTextAlignment = TextAlignment.Center
						};
						Image applyIcon = new Image()
						{
							Source = "orangequestion.png",
							WidthRequest = 40,
							HeightRequest = 40
						};
						// Has no tap recognizer, so a button placed in it (the "Closed" case) does
						// nothing when tapped.
						StackLayout undoIconStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };

						StackLayout confirmStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
						// Only wired into a row when the user was accepted and the spot requires
						// confirmation.
						confirmStack.GestureRecognizers.Add(new TapGestureRecognizer()
						{
							Command = new Command(async () =>
							{
								/*Handle button loading*/
								ActivityIndicator btnActivity = new ActivityIndicator
								{
									IsRunning = true,
									IsEnabled = true,
									IsVisible = true,
									Color = Color.FromHex("#ff7a1d"),
									WidthRequest = 54,
									HeightRequest = 17
								};
								applyFrame.Content = btnActivity;

								// Content is put back right after the await, so the spinner is
								// replaced once startConfirm returns whatever the outcome. The row
								// is restyled only if _confirmed was set.
								await startConfirm(spot);
								applyFrame.Content = applyButtonText;
								if (_confirmed)
								{
									applyButtonText.Text = "Confirmed";
									StackLayout confirmedStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
									spotsStack.Children.Add(confirmedStack);
									applyIcon.IsVisible = false;
									confirmedStack.Children.Add(applyFrame);
									applyFrame.Content = applyButtonText;
									applyFrame.BackgroundColor = Color.FromHex("#a6a6a6");
									applyFrame.BorderColor = Color.Transparent;
									applyButtonText.TextColor = Color.White;
									// Resetting the shared flag matters because every row's
									// handlers read the same field. A stale true would restyle the
									// next row the user taps.
									_confirmed = false;
								}
							})
						});

						StackLayout editIconStackStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
						// Attached only in the final branch, for gigs the current user runs or
						// administers.
						editIconStackStack.GestureRecognizers.Add(new TapGestureRecognizer()
						{
							Command = new Command(async () =>
							{
								/*Handle button loading*/
								ActivityIndicator btnActivity = new ActivityIndicator
								{
									IsRunning = true,
									IsEnabled = true,
									IsVisible = true,
									Color = Color.FromHex("#ff7a1d"),
									WidthRequest = 54,
									HeightRequest = 17
								};
								applyFrame.Content = btnActivity;

								goToEditSpot(spot);
								applyFrame.Content = applyButtonText;
								if (_withdrawn)
								{
									applyButtonText.Text = "Edit";
									StackLayout editIconStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
									spotsStack.Children.Add(editIconStack);
									applyIcon.IsVisible = false;
									editIconStack.Children.Add(applyFrame);
									applyFrame.Content = applyButtonText;
									applyFrame.BackgroundColor = Color.FromHex("#007BFF");
									applyFrame.BorderColor = Color.Transparent;
									applyButtonText.TextColor = Color.White;
									_withdrawn = false;
								}
							})
						});

						StackLayout undoStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
						// Used for spots the user has an active application on. It is also the
						// handler that a successful apply moves the button into.
						undoStack.GestureRecognizers.Add(new TapGestureRecognizer()
						{
							Command = new Command(async () =>
							{
								/*Handle button loading*/
								ActivityIndicator btnActivity = new ActivityIndicator
								{
									IsRunning = true,
									IsEnabled = true,
									IsVisible = true,
									Color = Color.FromHex("#ff7a1d"),
									WidthRequest = 54,
									HeightRequest = 17
								};
								applyFrame.Content = btnActivity;

								await startWithdraw(spot);
								applyFrame.Content = applyButtonText;
								if (_withdrawn)
								{
									applyButtonText.Text = "Withdrawn";
									StackLayout withdrawnStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
									spotsStack.Children.Add(withdrawnStack);
									applyIcon.IsVisible = false;
									withdrawnStack.Children.Add(applyFrame);
									applyFrame.Content = applyButtonText;
									applyFrame.BackgroundColor = Color.FromHex("#a6a6a6");
									applyFrame.BorderColor = Color.Transparent;
									applyButtonText.TextColor = Color.White;
									_withdrawn = false;
								}
							})
						});

						StackLayout applyIconStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
						// Used for open spots the user has not applied to, including the "Join
						// Reserve" case. Both cases run startApply.
						applyIconStack.GestureRecognizers.Add(new TapGestureRecognizer()
						{
							Command = new Command(async () =>
							{
								/*Handle button loading*/
								ActivityIndicator btnActivity = new ActivityIndicator
								{
									IsRunning = true,
									IsEnabled = true,
									IsVisible = true,
									Color = Color.White,
									WidthRequest = 54,
									HeightRequest = 17
								};
								applyFrame.Content = btnActivity;

								await startApply(spot);
								applyFrame.Content = applyButtonText;
								// On success, the icon and frame move into undoStack, so the next
								// tap on this row withdraws instead of applying again.
								if (_applied)
								{
									applyButtonText.Text = "Withdraw";
									spotsStack.Children.Add(undoStack);
									undoStack.Children.Add(applyIcon);
									undoStack.Children.Add(applyFrame);
									applyFrame.Content = applyButtonText;
									applyFrame.BackgroundColor = Color.Transparent;
									applyFrame.BorderColor = Color.FromHex("#FF7A1D");
									applyButtonText.TextColor = Color.FromHex("#FF7A1D");
									_applied = false;
								}
							})
						});

						// SetAppThemeColor uses the first colour under the light theme and the
						// second under the dark theme.
						lengthLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
						spotsLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
						spotFrame.SetAppThemeColor(Frame.BackgroundColorProperty, Color.White, Color.FromHex("#303236"));

						// The row's info stack is added before any button container. This keeps
						// the action button to the right of the labels.
						Spots.Children.Add(spotFrame);

						spotFrame.Content = spotsStack;

						spotsStack.Children.Add(innerStack);
						innerStack.Children.Add(lengthLabel);
						innerStack.Children.Add(labelStack);

						labelStack.Children.Add(spotsLabel);
						labelStack.Children.Add(feeLabel);
						labelStack.Children.Add(bringerLabel);
						labelStack.Children.Add(goldStayerLabel);

						// Do not show apply button if my gig
						if (_gig.user_id != GlobalUser.Id && !_gig.user_is_comedy_club_admin && _gig.comedy_club.created_user_id != GlobalUser.Id.ToString())
						{
							// A nonzero applicationsClosed skips every status check and shows the
							// inert "Closed" button.
							if(spot.applicationsClosed == 0)
                            {
								// Checked against the whole gig first. If the user applied
								// anywhere on this gig, each spot is then checked on its own, and
								// spots they did not apply to get a plain button with no tap
								// handler.
								if (_gig.users_applied.Count(x => x.user_id == GlobalUser.Id) > 0)
								{
									// Find returns null when there is no match. It is only
									// dereferenced after the Count check below confirms a match
									// exists.
									UsersApplied appliedFor = spot.users_applied.Find(x => x.user_id == GlobalUser.Id);
									if (spot.users_applied.Count(x => x.user_id == GlobalUser.Id) > 0)
									{
										// Statuses 3 and 4 go to the else branch (declined and
										// withdrawn). Every other status keeps a Withdraw button.
										// StatusLabel is page-level, so when several spots were
										// applied for, the last one processed sets its text.
										if (appliedFor.status != 4 && appliedFor.status != 3)
										{
											applyButtonText.Text = "Withdraw";
											spotsStack.Children.Add(undoStack);
											undoStack.Children.Add(applyIcon);
											undoStack.Children.Add(applyFrame);
											applyFrame.Content = applyButtonText;
											applyFrame.BackgroundColor = Color.Transparent;
											applyFrame.BorderColor = Color.FromHex("#FF7A1D");
											applyButtonText.TextColor = Color.FromHex("#FF7A1D");
											StatusLabel.IsVisible = true;

											// A status outside 1, 2, 5 and 6 still shows the
											// Withdraw button. StatusLabel is made visible but
											// keeps whatever text it already had.
											if (appliedFor.status == 1)
											{
												StatusLabel.Text = "You have applied, we will notify you if accepted";
												applyIcon.Source = "orangequestion.png";
												StatusLabel.TextColor = Color.FromHex("#ff7a1d");
											}
											else if (appliedFor.status == 2)
											{
												if (spot.mustConfirm == 1)
												{
													StatusLabel.Text = "You must confirm your spot";
													applyButtonText.Text = "Confirm";
													applyIcon.Source = "purpleconfirm.png";
													StatusLabel.TextColor = Color.FromHex("#9b59b6");

													// check if must confirm
													spotsStack.Children.Remove(undoStack);
													// The previous line took undoStack back out of the
													// row. Putting the icon and frame in confirmStack
													// means a tap confirms rather than withdraws.
													spotsStack.Children.Add(confirmStack);
													confirmStack.Children.Add(applyIcon);
													confirmStack.Children.Add(applyFrame);
													applyFrame.Content = applyButtonText;
												}
												else
												{
													StatusLabel.Text = "You have been accepted";
													applyIcon.Source = "greentick.png";
													StatusLabel.TextColor = Color.Green;
												}
												// The bringer name section is shown for any accepted
												// status-2 spot flagged as a bringer, whether or not
												// it must be confirmed.
												if (spot.isBringer == 1)
                                                {
													AddBringNameStack.IsVisible = true;

													// A null or empty bringer_name leaves the label and
													// the button text at their defaults.
													if (appliedFor.bringer_name != "" && appliedFor.bringer_name != null)
                                                    {
														// already bringer
														BringerNameLabel.Text =  appliedFor.bringer_name;
														AddBringNameButton.Text = "Update Bringer Name";
														// Adds space above the spot list so it clears the
														// bringer name section.
														Spots.Margin = new Thickness(0, 10, 0, 0);
                                                    }

												}
											}
											else if (appliedFor.status == 5)
											{
												StatusLabel.Text = "You are on the reserve list";
												applyIcon.Source = "blueR.png";
												StatusLabel.TextColor = Color.Blue;
											}
											else if (appliedFor.status == 6)
											{
												StatusLabel.Text = "You have confirmed your spot";
												applyIcon.Source = "greentick.png";
												StatusLabel.TextColor = Color.Green;
											}
										}
										else
										{
											// Only status 3 or 4 can reach here, so the else below
											// covers status 4.
											if (appliedFor.status == 3)
											{
												applyButtonText.Text = "Declined";
												StackLayout declinedIconStackStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
												spotsStack.Children.Add(declinedIconStackStack);
												declinedIconStackStack.Children.Add(applyIcon);
												declinedIconStackStack.Children.Add(applyFrame);
												applyFrame.Content = applyButtonText;
												applyFrame.BackgroundColor = Color.FromHex("#e74c3c");
												applyFrame.BorderColor = Color.Transparent;
												applyButtonText.TextColor = Color.White;
												StatusLabel.IsVisible = true;
												StatusLabel.Text = "You have been declined";
												applyIcon.Source = "redcross.png";
												StatusLabel.TextColor = Color.Red;
											}
											else
											{
												// Neither declined nor withdrawn rows get a tap
												// recognizer, so their buttons do nothing.
												applyButtonText.Text = "Withdrawn";
												StackLayout withdrawIconStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
												spotsStack.Children.Add(withdrawIconStack);
												withdrawIconStack.Children.Add(applyIcon);
												withdrawIconStack.Children.Add(applyFrame);
												applyFrame.Content = applyButtonText;
												applyFrame.BackgroundColor = Color.FromHex("#d9d9d9");
												applyFrame.BorderColor = Color.Transparent;
												applyButtonText.TextColor = Color.White;
												StatusLabel.IsVisible = true;
												StatusLabel.Text = "You have withdrawn";
												applyIcon.Source = "greyundo.png";
												StatusLabel.TextColor = Color.Gray;
											}
											
										}
									}
									else
									{
										// otherSpotStack has no tap recognizer, so the button on a
										// spot the user did not apply to is inert.
										StackLayout otherSpotStack = new StackLayout() { HorizontalOptions = LayoutOptions.EndAndExpand };
										spotsStack.Children.Add(otherSpotStack);
										otherSpotStack.Children.Add(applyFrame);
										applyFrame.Content = applyButtonText;
										applyFrame.BackgroundColor = Color.FromHex("#F1F1F1");
									}
								}
								else
								{
									// Full spots still accept applications, labelled "Join
									// Reserve"; tapping it calls startApply like an ordinary
									// apply.
									if (spot.spotsLeft <= 0)
									{
										applyButtonText.Text = "Join Reserve";
										spotsStack.Children.Add(applyIconStack);
										// The negative top margin shifts this button up by 7
										// units.
										applyFrame.Margin = new Thickness(0, -7, 0, 0);
										applyIconStack.Children.Add(applyFrame);
										applyFrame.Content = applyButtonText;
										applyFrame.BackgroundColor = Color.FromHex("#007BFF");
                                    }
									else
                                    {
										spotsStack.Children.Add(applyIconStack);
										applyIconStack.Children.Add(applyFrame);
										applyFrame.Content = applyButtonText;
									}
								}
							}
							else
                            {
								// Applications are closed for this spot, so the button is shown
								// greyed out and placed in a container with no handler.
								applyButtonText.Text = "Closed";
								applyButtonText.Margin = new Thickness(0, 1, 0, 0);
								spotsStack.Children.Add(undoIconStack);
								applyFrame.Margin = new Thickness(0, 0, 0, 0);
								undoIconStack.Children.Add(applyFrame);
								applyFrame.Content = applyButtonText;
								applyFrame.BackgroundColor = Color.FromHex("#B3B3B3");
							}
						}
						else
						{
							applyButtonText.Text = "Edit";
							spotsStack.Children.Add(editIconStackStack);
							editIconStackStack.Children.Add(applyFrame);
							applyFrame.Content = applyButtonText;
							applyFrame.BackgroundColor = Color.FromHex("#007BFF");
							applyFrame.BorderColor = Color.Transparent;
							applyButtonText.TextColor = Color.FromHex("#FFFFFF");
						}

						// The date must be exactly yyyy-MM-dd. Any other format throws, and the
						// catch below shows the alert.
						DateTime gigdate = DateTime.ParseExact(_gig.date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
						
						// Past gigs hide the whole Spots list and push AboutStack down. This runs
						// once per spot, so a gig with no spots never reaches it and its empty
						// list stays visible.
						if (gigdate < DateTime.Today)
                        {
							AboutStack.Margin = new Thickness(0, 20, 0, 0);

							Spots.IsVisible = false;
						}
					}
					
				});

				// Reached only after the awaited main-thread work, including every row, has
				// finished without throwing.
				SpotsActivityIndicator.IsVisible = false;
			}
			catch (Exception)
			{
				// Also catches failures inside the rebuild, such as a bad date string or null
				// nested data on _gig. The indicator is hidden before the alert is awaited.
				SpotsActivityIndicator.IsVisible = false;
				await DisplayAlert("Gigs Error", "Please try again. If the issue continues please contact support contact@support.example", "Ok");
			}
		}
	}
}
