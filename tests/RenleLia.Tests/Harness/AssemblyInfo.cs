using Xunit;

// Xamarin.Forms keeps process-wide statics (Application.Current, Device, MessagingCenter): one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
