/*
 * Parses a charge reply: a Code and Message string, plus the details nested under the "Charge"
 * key. That object's next_action holds a type and a redirect_to_url with url and return_url. Any
 * nested object missing from the JSON stays null, so callers must check each level before reading
 * deeper.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class Charge
    {
        [JsonProperty("Code")]
        public string Code { get; set; }


        [JsonProperty("Message")]
        public string Message { get; set; }


        [JsonProperty("Charge")]
        public StripeChargeDetails stripeChargeDetails { get; set; }
    }

    public class StripeChargeDetails
    {
        public string id { get; set; }

        [JsonProperty("next_action")]
        public NextAction nextAction { get; set; }
    }

    public class NextAction
    {
        [JsonProperty("redirect_to_url")]
        public RedirectToUrl redirectToUrl { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class RedirectToUrl
    {
        [JsonProperty("return_url")]
        public string ReturnUrl { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }


}
