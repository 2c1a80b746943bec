/*
 * Posts the typed email as the form field "email" to the server's forgot-password path. It then
 * shows the Message from the JSON reply, titled by whether the HTTP status was a success. An empty
 * email is refused before any request, and any exception is shown as an alert.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using RenleLia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// Opened from LoginPage. Sends the email address to the server, which mails a reset link,
    /// and shows the server's answer.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
        }

        public async void sendResetLink(object sender, EventArgs e)
        {
            // Whitespace-only input counts as empty, so no request is sent for it.
            if (string.IsNullOrWhiteSpace(Email.Text))
            {
                await DisplayAlert("Oops!", "Please enter your email address", "Ok");
                return;
            }

            // The client is disposed once the reply, or the error, has been shown.
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The relative "forgot-password" is resolved against this base, so baseDomain
                    // needs a trailing "/" for the path to be appended rather than replace its
                    // last segment.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    FormUrlEncodedContent arguements = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("email", Email.Text)
                    });
                    HttpResponseMessage response = await client.PostAsync("forgot-password", arguements);
                    Response reply = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                    // The body is read as a Response on failure too, so the server's Message is
                    // shown whatever the status.
                    await DisplayAlert(response.IsSuccessStatusCode ? "Email Sent" : "Oops!", reply.Message, "Ok");
                }
                catch (Exception ex)
                {
                    // Catches network errors as well as any failure while reading or parsing the
                    // reply.
                    await DisplayAlert("Oops!", ex.Message, "Ok");
                }
            }
        }
    }
}
