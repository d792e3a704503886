using Abfallkalender.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Abfallkalender.HelperClass
{
    /// <summary>
    /// Shows a message on the current page.
    /// </summary>
    public class MessageService : IMessageService
    {
        public async Task ShowAsync(string message)
        {
            await Application.Current.MainPage.DisplayAlert("Abfallkalender", message, "OK");
        }
    }
}
