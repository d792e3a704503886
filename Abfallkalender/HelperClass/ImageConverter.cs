using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Abfallkalender.HelperClass
{
    /// <summary>
    /// Turns an appointment's subject into the icon of the bin type it names, e.g. "Papier" gives
    /// the blue bin; other subjects get the general waste icon.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string subject = value as string ?? "";
            BinType bin = BinsAttribute.bins.FirstOrDefault(b => subject.Contains(b.Name));
            return new FileImageSource { File = bin != null ? bin.Icon : "wasteseparation40.png" };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
