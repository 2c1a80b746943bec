/*
 * Maps a comedy festival show entry and a payment request to their JSON keys. Every descriptive
 * field, including dates, prices and venue capacity, is free text, so no format is enforced here.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class RenleLiaComedyFestival
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        [JsonProperty("show_name")]
        public string ShowName { get; set; }
        [JsonProperty("show_type")]
        public string ShowType { get; set; }
        [JsonProperty("acts_appearing")]
        public string ActsAppearing { get; set; }
        [JsonProperty("dates")]
        public string Dates { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("ticket_prices")]
        public string TicketPrices { get; set; }
        [JsonProperty("venue_capacity")]
        public string VenueCapacity { get; set; }
        [JsonProperty("venue_name")]
        public string VenueName { get; set; }
        [JsonProperty("venue_sl1")]
        public string VenueSl1 { get; set; }
        [JsonProperty("venue_sl2")]
        public string VenueSl2 { get; set; }
        [JsonProperty("venue_town")]
        public string VenueTown { get; set; }
        [JsonProperty("venue_city")]
        public string VenueCity { get; set; }
        [JsonProperty("venue_postcode")]
        public string VenuePostcode { get; set; }
        [JsonProperty("venue_country")]
        public string VenueCountry { get; set; }
    }

    public class RenleLiaComedyFestivalPayment
    {
        /// <summary>
        /// This key is camelCase gigId, unlike the snake_case keys elsewhere, and renaming it
        /// changes the JSON the payment is written or read as.
        /// </summary>
        [JsonProperty("gigId")]
        public int GigId { get; set; }
        /// <summary>
        /// Card fields are strings, so leading zeros in the number or month survive serialization.
        /// </summary>
        [JsonProperty("card_number")]
        public string CardNumber { get; set; }
        [JsonProperty("exp_month")]
        public string ExpMonth { get; set; }
        [JsonProperty("exp_year")]
        public string ExpYear { get; set; }
        [JsonProperty("cvc")]
        public string Cvc { get; set; }
    }
}
