/*
 * Wraps one image string that the constructor sets and that can be freely reassigned afterwards.
 */
namespace Abfallkalender.Models
{
    public class CarouselModel
    {
		string _image;
		public CarouselModel(string imageString)
		{
			Image = imageString;
		}
		public string Image
		{
			get { return _image; }
			set { _image = value; }
		}
	}
}
