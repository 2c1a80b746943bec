/*
 * Lets the user narrow a list of gigs by country, by a region within that country (county,
 * province or state) and by an earliest date, shown as a modal page. The constructor fills the
 * region lists and the country list and binds them to the pickers. Each picker or date handler
 * writes its choice into a public property and sets HasFilterChanged, so code holding this page
 * can read County, Country and FromDate once closePage has popped it. The country handler swaps
 * the region picker's list and label to match the chosen country. It also turns the flag-labelled
 * display text into a plain country name.
 */
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GigsFilter : ContentPage
    {
        /// <summary>
        /// Holds the region chosen in CountyPicker, which may be a county, an Italian province or a
        /// US state. Only setCountySelected assigns it, so it stays null until that handler runs.
        /// The same name, such as "Antrim", appears in both the UK and Ireland lists, so read it
        /// together with Country.
        /// </summary>
        public string County { get; set; }
        /// <summary>
        /// Holds the plain country name ("Ireland", "Italy", "United Kingdom", "United States" or
        /// "Any"), not the flag-labelled text shown in CountryPicker. Only setCountrySelected
        /// assigns it.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Holds the chosen start date as text in the day/month/four-digit-year pattern written by
        /// setFromDate, or null if that handler has not run.
        /// </summary>
        public string FromDate { get; set; }
        /// <summary>
        /// Set to true by every selection handler and never set back to false in this class, so it
        /// records that the user touched any filter at least once, even if they chose the same
        /// value again.
        /// </summary>
        public bool HasFilterChanged { get; set; }

        /// <summary>
        /// Display strings for CountryPicker. setCountrySelected compares the selected entry
        /// against these exact strings, flag characters included, so any edit here needs the same
        /// edit there.
        /// </summary>
        List<string> _countries = new List<string>();
        /// <summary>
        /// Each region list starts with "Any" at index 0, which the country handler selects by
        /// default whenever it swaps lists in.
        /// </summary>
        List<string> _ukCounties = new List<string>();
        List<string> _irelandCounties = new List<string>();
        List<string> _italianProvinces = new List<string>();
        List<string> _usaStates = new List<string>();
        /// <summary>
        /// The constructor does not use or store its upcomingGigsPage argument.
        /// </summary>
        public GigsFilter(UpcomingGigsPage upcomingGigsPage)
        {

            // Must run first, because it creates CountyPicker, CountryPicker and DateFromPicker,
            // and the two build methods below assign to them.
            InitializeComponent();
            // Regions are built before countries, so every region list is filled before
            // CountryPicker gets its items and a country choice can swap one in.
            buildCounties();
            buildCountries();

            // Stops the user from choosing a day before today. FromDate is only filled from this
            // picker, so its value is never earlier than the day the page opened.
            DateFromPicker.MinimumDate = DateTime.Now;
           

        }

        /// <summary>
        /// Records the region the user picked. The sender must be a Picker, or the cast below
        /// throws.
        /// </summary>
        public async void setCountySelected(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, for example while the items list is
            // being replaced. In that case County keeps its old value.
            if (selectedIndex != -1)
            {
                // Reads the text from ItemsSource at the selected index. This works for every list
                // the country handler can assign, because they all hold strings.
                County = (string)picker.ItemsSource[selectedIndex];
            }
            // Runs even when the index was -1, so a cleared selection still counts as a change.
            HasFilterChanged = true;
        }

        /// <summary>
        /// Turns the chosen display entry into a plain country name and loads the matching region
        /// list and label into the region picker. For example, picking "🇮🇹 Italy" sets Country to
        /// "Italy", shows _italianProvinces with "Any" selected, and changes the label to
        /// "Province". A string that matches none of the branches would be stored unchanged and
        /// would leave the region picker as it was.
        /// </summary>
        public async void setCountrySelected(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;
            if (selectedIndex != -1)
            {
                Country = (string)picker.ItemsSource[selectedIndex];
                // The comparisons below must match the entries added in buildCountries exactly,
                // including the flag characters.
                if (Country == "Any")
                {
                    Country = "Any";
                    // When no country is chosen, the region picker gets a fresh one-item list, so
                    // its only possible value is "Any".
                    List<string> Any = new List<string>();
                    Any.Add("Any");
                    CountyPicker.ItemsSource = Any;
                    // Every branch resets the region picker to index 0, so after a country change
                    // the region picker starts on "Any" instead of a region from the previous
                    // country's list.
                    CountyPicker.SelectedIndex = 0;
                    CountyTitle.Text = "County";
                }
                else if (Country == "🇮🇪 ROI")
                {
                    // Keeps the plain name in Country and drops the flag and the short label shown
                    // in the picker.
                    Country = "Ireland";
                    CountyPicker.ItemsSource = _irelandCounties;
                    CountyPicker.SelectedIndex = 0;
                    CountyTitle.Text = "County";
                }
                else if (Country == "🇮🇹 Italy")
                {
                    Country = "Italy";
                    CountyPicker.ItemsSource = _italianProvinces;
                    CountyPicker.SelectedIndex = 0;
                    // The label follows the kind of region in the list: "Province" for Italy,
                    // "State" for the United States, and "County" for the others.
                    CountyTitle.Text = "Province";
                }
                else if (Country == "🇬🇧 United Kingdom")
                {
                    Country = "United Kingdom";
                    CountyPicker.ItemsSource = _ukCounties;
                    CountyPicker.SelectedIndex = 0;
                    CountyTitle.Text = "County";
                }
                else if (Country == "🇺🇸 United States")
                {
                    Country = "United States";
                    CountyPicker.ItemsSource = _usaStates;
                    CountyPicker.SelectedIndex = 0;
                    CountyTitle.Text = "State";
                }
            }
            // Set for every country choice, including a cleared selection.
            HasFilterChanged = true;
        }

        /// <summary>
        /// Fills the country list and binds it to CountryPicker. Its order sets the order on
        /// screen, and "Any" is first.
        /// </summary>
        async void buildCountries()
        {
            try
            {
                _countries.Add("Any");
                _countries.Add("🇮🇪 ROI");
                _countries.Add("🇮🇹 Italy");
                _countries.Add("🇬🇧 United Kingdom");
                _countries.Add("🇺🇸 United States");
                // The picker is given the field itself, so any later change to _countries affects
                // the list this picker shows.
                CountryPicker.ItemsSource = _countries;
                // Starts the page with "Any" selected, which means no country restriction.
                CountryPicker.SelectedIndex = 0;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fills the four region lists in a fixed order and makes the UK list the first one the
        /// region picker shows. Each list begins with "Any" so that index 0 always means no region
        /// restriction.
        /// </summary>
        async void buildCounties()
        {
            try
            {

                // UK list. It includes Northern Irish counties, and it spells the Derry entry
                // differently from the Ireland list. A region name alone does not always identify
                // one country.
                _ukCounties.Add("Any");
                _ukCounties.Add("Aberdeenshire");
                _ukCounties.Add("Anglesey");
                _ukCounties.Add("Angus (Forfarshire)");
                _ukCounties.Add("Antrim");
                _ukCounties.Add("Argyllshire");
                _ukCounties.Add("Armagh");
                _ukCounties.Add("Ayrshire");
                _ukCounties.Add("Banffshire");
                _ukCounties.Add("Bedfordshire");
                _ukCounties.Add("Berkshire");
                _ukCounties.Add("Berwickshire");
                _ukCounties.Add("Breconshire");
                _ukCounties.Add("Buckinghamshire");
                _ukCounties.Add("Buteshire");
                _ukCounties.Add("Caernarvonshire");
                _ukCounties.Add("Caithness");
                _ukCounties.Add("Cambridgeshire");
                _ukCounties.Add("Cardiganshire");
                _ukCounties.Add("Carmarthenshire");
                _ukCounties.Add("Cheshire");
                _ukCounties.Add("Clackmannanshire");
                _ukCounties.Add("Cornwall");
                _ukCounties.Add("Cumbria");
                _ukCounties.Add("Denbighshire");
                _ukCounties.Add("Derbyshire");
                _ukCounties.Add("Derry / Londonderry");
                _ukCounties.Add("Devon");
                _ukCounties.Add("Dorset");
                _ukCounties.Add("Down");
                _ukCounties.Add("Dumfries-shire");
                _ukCounties.Add("Dunbartonshire");
                _ukCounties.Add("Durham");
                _ukCounties.Add("E. Riding of Yorkshire");
                _ukCounties.Add("East Lothian");
                _ukCounties.Add("East Sussex");
                _ukCounties.Add("Essex");
                _ukCounties.Add("Fermanagh");
                _ukCounties.Add("Fife");
                _ukCounties.Add("Flintshire");
                _ukCounties.Add("Glamorgan");
                _ukCounties.Add("Gloucestershire");
                _ukCounties.Add("Greater London");
                _ukCounties.Add("Greater Manchester");
                _ukCounties.Add("Hampshire");
                _ukCounties.Add("Herefordshire");
                _ukCounties.Add("Hertfordshire");
                _ukCounties.Add("Inverness-shire");
                _ukCounties.Add("Kent");
                _ukCounties.Add("Kincardineshire");
                _ukCounties.Add("Kinross-shire");
                _ukCounties.Add("Kirkcudbrightshire");
                _ukCounties.Add("Lanarkshire");
                _ukCounties.Add("Lancashire");
                _ukCounties.Add("Leicestershire");
                _ukCounties.Add("Lincolnshire");
                _ukCounties.Add("Merionethshire");
                _ukCounties.Add("Merseyside");
                _ukCounties.Add("Midlothian");
                _ukCounties.Add("Monmouthshire");
                _ukCounties.Add("Montgomeryshire");
                _ukCounties.Add("Morayshire");
                _ukCounties.Add("Nairnshire");
                _ukCounties.Add("Norfolk");
                _ukCounties.Add("North Yorkshire");
                _ukCounties.Add("Northamptonshire");
                _ukCounties.Add("Northumberland");
                _ukCounties.Add("Nottinghamshire");
                _ukCounties.Add("Orkney Islands");
                _ukCounties.Add("Oxfordshire");
                _ukCounties.Add("Peebles-shire");
                _ukCounties.Add("Pembrokeshire");
                _ukCounties.Add("Perthshire");
                _ukCounties.Add("Radnorshire");
                _ukCounties.Add("Renfrewshire");
                _ukCounties.Add("Ross & Cromarty");
                _ukCounties.Add("Roxburghshire");
                _ukCounties.Add("Rutland");
                _ukCounties.Add("S. Yorkshire");
                _ukCounties.Add("Selkirkshire");
                _ukCounties.Add("Shetland Islands");
                _ukCounties.Add("Shropshire");
                _ukCounties.Add("Somerset");
                _ukCounties.Add("Staffordshire");
                _ukCounties.Add("Stirlingshire");
                _ukCounties.Add("Suffolk");
                _ukCounties.Add("Surrey");
                _ukCounties.Add("Sutherland");
                _ukCounties.Add("Tyne & Wear");
                _ukCounties.Add("Tyrone");
                _ukCounties.Add("W. Yorkshire");
                _ukCounties.Add("Warwickshire");
                _ukCounties.Add("West Lothian");
                _ukCounties.Add("West Midlands");
                _ukCounties.Add("West Sussex");
                _ukCounties.Add("Wigtownshire");
                _ukCounties.Add("Wiltshire");
                _ukCounties.Add("Worcestershire");

                // Italian provinces. Several use English names, such as "Florence" and "Milan", so
                // values stored in County follow this spelling.
                _italianProvinces.Add("Any");
                _italianProvinces.Add("Agrigento");
                _italianProvinces.Add("Alessandria");
                _italianProvinces.Add("Ancona");
                _italianProvinces.Add("Aosta");
                _italianProvinces.Add("Arezzo");
                _italianProvinces.Add("Ascoli Piceno");
                _italianProvinces.Add("Asti");
                _italianProvinces.Add("Avellino");
                _italianProvinces.Add("Bari");
                _italianProvinces.Add("Barletta-Andria-Trani");
                _italianProvinces.Add("Belluno");
                _italianProvinces.Add("Benevento");
                _italianProvinces.Add("Bergamo");
                _italianProvinces.Add("Biella");
                _italianProvinces.Add("Bologna");
                _italianProvinces.Add("Bolzano");
                _italianProvinces.Add("Brescia");
                _italianProvinces.Add("Brindisi");
                _italianProvinces.Add("Cagliari");
                _italianProvinces.Add("Caltanissetta");
                _italianProvinces.Add("Campobasso");
                _italianProvinces.Add("Carbonia-Iglesias");
                _italianProvinces.Add("Caserta");
                _italianProvinces.Add("Catania");
                _italianProvinces.Add("Catanzaro");
                _italianProvinces.Add("Chieti");
                _italianProvinces.Add("Como");
                _italianProvinces.Add("Cosenza");
                _italianProvinces.Add("Cremona");
                _italianProvinces.Add("Crotone");
                _italianProvinces.Add("Cuneo");
                _italianProvinces.Add("Enna");
                _italianProvinces.Add("Fermo");
                _italianProvinces.Add("Ferrara");
                _italianProvinces.Add("Florence");
                _italianProvinces.Add("Foggia");
                _italianProvinces.Add("Forlì-Cesena");
                _italianProvinces.Add("Frosinone");
                _italianProvinces.Add("Genoa");
                _italianProvinces.Add("Gorizia");
                _italianProvinces.Add("Grosseto");
                _italianProvinces.Add("Imperia");
                _italianProvinces.Add("Isernia");
                _italianProvinces.Add("L'Aquila");
                _italianProvinces.Add("La Spezia");
                _italianProvinces.Add("Latina");
                _italianProvinces.Add("Lecce");
                _italianProvinces.Add("Lecco");
                _italianProvinces.Add("Livorno");
                _italianProvinces.Add("Lodi");
                _italianProvinces.Add("Lucca");
                _italianProvinces.Add("Macerata");
                _italianProvinces.Add("Mantua");
                _italianProvinces.Add("Massa-Carrara");
                _italianProvinces.Add("Matera");
                _italianProvinces.Add("Medio Campidano");
                _italianProvinces.Add("Messina");
                _italianProvinces.Add("Milan");
                _italianProvinces.Add("Modena");
                _italianProvinces.Add("Monza e Brianza");
                _italianProvinces.Add("Naples");
                _italianProvinces.Add("Novara");
                _italianProvinces.Add("Nuoro");
                _italianProvinces.Add("Ogliastra");
                _italianProvinces.Add("Olbia-Tempio");
                _italianProvinces.Add("Oristano");
                _italianProvinces.Add("Padua");
                _italianProvinces.Add("Palermo");
                _italianProvinces.Add("Parma");
                _italianProvinces.Add("Pavia");
                _italianProvinces.Add("Perugia");
                _italianProvinces.Add("Pesaro e Urbino");
                _italianProvinces.Add("Pescara");
                _italianProvinces.Add("Piacenza");
                _italianProvinces.Add("Pisa");
                _italianProvinces.Add("Pistoia");
                _italianProvinces.Add("Pordenone");
                _italianProvinces.Add("Potenza");
                _italianProvinces.Add("Prato");
                _italianProvinces.Add("Ragusa");
                _italianProvinces.Add("Ravenna");
                _italianProvinces.Add("Reggio di Calabria");
                _italianProvinces.Add("Reggio nell'Emilia");
                _italianProvinces.Add("Rieti");
                _italianProvinces.Add("Rimini");
                _italianProvinces.Add("Rome");
                _italianProvinces.Add("Rovigo");
                _italianProvinces.Add("Salerno");
                _italianProvinces.Add("Sassari");
                _italianProvinces.Add("Savona");
                _italianProvinces.Add("Siena");
                _italianProvinces.Add("Sondrio");
                _italianProvinces.Add("Syracuse");
                _italianProvinces.Add("Taranto");
                _italianProvinces.Add("Teramo");
                _italianProvinces.Add("Terni");
                _italianProvinces.Add("Trapani");
                _italianProvinces.Add("Trento");
                _italianProvinces.Add("Treviso");
                _italianProvinces.Add("Trieste");
                _italianProvinces.Add("Turin");
                _italianProvinces.Add("Udine");
                _italianProvinces.Add("Varese");
                _italianProvinces.Add("Venice");
                _italianProvinces.Add("Verbano-Cusio-Ossol");
                _italianProvinces.Add("Vercelli");
                _italianProvinces.Add("Verona");
                _italianProvinces.Add("Vibo Valentia");
                _italianProvinces.Add("Vicenza");
                _italianProvinces.Add("Viterbo");

                // Ireland list. It covers all the counties of the island, including those also
                // found in the UK list above.
                _irelandCounties.Add("Any");
                _irelandCounties.Add("Antrim");
                _irelandCounties.Add("Armagh");
                _irelandCounties.Add("Carlow");
                _irelandCounties.Add("Cavan");
                _irelandCounties.Add("Clare");
                _irelandCounties.Add("Cork");
                _irelandCounties.Add("Donegal");
                _irelandCounties.Add("Down");
                _irelandCounties.Add("Dublin");
                _irelandCounties.Add("Fermanagh");
                _irelandCounties.Add("Galway");
                _irelandCounties.Add("Kerry");
                _irelandCounties.Add("Kildare");
                _irelandCounties.Add("Kilkenny");
                _irelandCounties.Add("Laois");
                _irelandCounties.Add("Leitrim");
                _irelandCounties.Add("Limerick");
                _irelandCounties.Add("Londonderry");
                _irelandCounties.Add("Longford");
                _irelandCounties.Add("Louth");
                _irelandCounties.Add("Mayo");
                _irelandCounties.Add("Meath");
                _irelandCounties.Add("Monaghan");
                _irelandCounties.Add("Offaly");
                _irelandCounties.Add("Roscommon");
                _irelandCounties.Add("Sligo");
                _irelandCounties.Add("Tipperary");
                _irelandCounties.Add("Tyrone");
                _irelandCounties.Add("Waterford");
                _irelandCounties.Add("Westmeath");
                _irelandCounties.Add("Wexford");
                _irelandCounties.Add("Wicklow");

                // US states, shown under the label "State" when this list is active.
                _usaStates.Add("Any");
                _usaStates.Add("Alabama");
                _usaStates.Add("Alaska");
                _usaStates.Add("Arizona");
                _usaStates.Add("Arkansas");
                _usaStates.Add("California");
                _usaStates.Add("Colorado");
                _usaStates.Add("Connecticut");
                _usaStates.Add("Delaware");
                _usaStates.Add("Florida");
                _usaStates.Add("Georgia");
                _usaStates.Add("Hawaii");
                _usaStates.Add("Idaho");
                _usaStates.Add("Illinois");
                _usaStates.Add("Indiana");
                _usaStates.Add("Iowa");
                _usaStates.Add("Kansas");
                _usaStates.Add("Kentucky");
                _usaStates.Add("Louisiana");
                _usaStates.Add("Maine");
                _usaStates.Add("Maryland");
                _usaStates.Add("Massachusetts");
                _usaStates.Add("Michigan");
                _usaStates.Add("Minnesota");
                _usaStates.Add("Mississippi");
                _usaStates.Add("Missouri");
                _usaStates.Add("Montana");
                _usaStates.Add("Nebraska");
                _usaStates.Add("Nevada");
                _usaStates.Add("New Hampshire");
                _usaStates.Add("New Jersey");
                _usaStates.Add("New Mexico");
                _usaStates.Add("New York");
                _usaStates.Add("North Carolina");
                _usaStates.Add("North Dakota");
                _usaStates.Add("Ohio");
                _usaStates.Add("Oklahoma");
                _usaStates.Add("Oregon");
                _usaStates.Add("Pennsylvania");
                _usaStates.Add("Rhode Island");
                _usaStates.Add("South Carolina");
                _usaStates.Add("South Dakota");
                _usaStates.Add("Tennessee");
                _usaStates.Add("Texas");
                _usaStates.Add("Utah");
                _usaStates.Add("Vermont");
                _usaStates.Add("Virginia");
                _usaStates.Add("Washington");
                _usaStates.Add("West Virginia");
                _usaStates.Add("Wisconsin");
                _usaStates.Add("Wyoming");


                // Until a country is chosen, the region picker shows the UK list, while
                // CountryPicker shows "Any".
                CountyPicker.ItemsSource = _ukCounties;
                // Selects "Any", the first entry of the UK list.
                CountyPicker.SelectedIndex = 0;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Stores the chosen date as text. The parameter e is not read; the value comes from
        /// DateFromPicker.Date instead.
        /// </summary>
        public async void setFromDate(object sender, DateChangedEventArgs e)
        {
            // In a .NET custom format string, "/" is replaced by the current culture's date
            // separator. As a result, the stored text uses that separator between the two-digit
            // day, the two-digit month and the four-digit year.
            FromDate = DateFromPicker.Date.ToString("dd/MM/yyyy");
            HasFilterChanged = true;
        }


        /// <summary>
        /// Closes the page. The filter properties stay on this instance, so the code that opened
        /// the page can still read them afterwards.
        /// </summary>
        public async void closePage(object sender, EventArgs e)
        {
            // Uses PopModalAsync, which assumes the page was pushed onto the modal stack. Nothing
            // in the properties is cleared or reset here.
            await Navigation.PopModalAsync();
        }
    }

}
