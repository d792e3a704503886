/*
 * Extends the map library's marker with an image name, image sources, a type id and a tooltip
 * height. Several of these notify bindings through the base class's OnPropertyChanged, while the
 * plain auto-properties do not.
 */
using System;
using Xamarin.Forms;

namespace Abfallkalender.Models
{
    public class CustomMarker : Syncfusion.SfMaps.XForms.MapMarker
    {
		public CustomMarker()
		{

		}
		public CustomMarker(  string imgName)
		{
			ImageName = imgName;

		}
		/// <summary>
		/// Picks one of two fixed icon addresses depending on the flag. The parameterless
		/// constructor leaves ImageName null, and the string constructor uses the given name.
		/// </summary>
		public CustomMarker(bool icon)
		{
			if (icon)
				ImageName = "http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=11";
			else
				ImageName = "http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=13";
		}
		private bool isVisible;

		public bool IsVisible
		{
			get
			{
				return isVisible;
			}
			set
			{
				isVisible = value;
				this.OnPropertyChanged("IsVisible");
			}
		}
		/// <summary>
		/// Private auto-property used as the backing store for ImageName.
		/// </summary>
		private string imageName { get; set; }

		public string ImageName
		{
			get
			{
				return imageName;
			}
			set
			{
				imageName = value;
				this.OnPropertyChanged("ImageName");
			}
		}

		private ImageSource mySource;
		public ImageSource MySource
		{
			get
			{
				return mySource;
			}
			set
			{
				mySource = value;
				this.OnPropertyChanged("MySource");
			}
		}

		/// <summary>
		/// Img, Location and Population are plain auto-properties and raise no change notification
		/// when set.
		/// </summary>
		public ImageSource Img { get; set; }
		public string Location { get; set; }
		public string Population { get; set; }
		private int typeId;
		public int TypeId
		{
			get
			{
				return typeId;
			}
			set
			{
				typeId = value;
				this.OnPropertyChanged("TypeId");
			}
		}

		private int heightToolTip;

		public int HeightToolTip
		{
			get
			{
				return heightToolTip;
			}
			set
			{
				heightToolTip = value;
				this.OnPropertyChanged("HeightToolTip");
			}
		}
		/// <summary>
		/// Every marker starts with the same remote icon, cached for twenty minutes before it is
		/// fetched again.
		/// </summary>
		public ImageSource Image { get; set; } = new UriImageSource()
		{
			Uri = new Uri("https://waste-service.example/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=2"),
			CachingEnabled = true,
			CacheValidity = TimeSpan.FromMinutes(20)
		};
	}
}
