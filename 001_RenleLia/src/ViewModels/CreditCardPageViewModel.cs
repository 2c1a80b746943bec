using MvvmHelpers;

namespace RenleLia.ViewModels
{
    /// <summary>
    /// The card being typed into a payment form; the card's brand image and colour follow
    /// CardNumber.
    /// </summary>
    public class CreditCardPageViewModel : BaseViewModel
    {
        string _cardNumber;
        string _cardExpirationDate;
        string _cardCvv;

        public string CardNumber
        {
            get => _cardNumber;
            set => SetProperty(ref _cardNumber, value);
        }

        public string CardExpirationDate
        {
            get => _cardExpirationDate;
            set => SetProperty(ref _cardExpirationDate, value);
        }

        public string CardCvv
        {
            get => _cardCvv;
            set => SetProperty(ref _cardCvv, value);
        }
    }
}
