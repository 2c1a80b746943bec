/*
 * A StackLayout whose child elements are built from its paired XAML markup.
 */
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class CreditCardDisplayView : StackLayout
    {
        public CreditCardDisplayView()
        {
            // Creates the XAML-declared children, so they exist only after this call.
            InitializeComponent();
        }
    }
}
