/*
 * Backs a contact form whose fields carry data-annotation attributes for validation and labels.
 * Each setter stores its value, then raises PropertyChanged and ErrorsChanged for the same
 * property, so a bound form re-reads both the value and its errors. Errors are reported per
 * property from the propErrors dictionary through GetErrors and summarised by HasErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;

namespace Abfallkalender.Models
{
    /// <summary>
    /// Preserve with AllMembers keeps every member from being stripped by the Xamarin linker, which
    /// cannot see members that are reached only through reflection or bindings.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class MessageData : INotifyPropertyChanged, INotifyDataErrorInfo
	{
		#region INotifyPropertyChanged members
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
		#endregion

		#region INotifyDataErrorInfo members
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		private void RaiseErrorChanged(string propName)
		{
			if (ErrorsChanged != null)
				ErrorsChanged(this, new DataErrorsChangedEventArgs(propName));
		}

		/// <summary>
		/// Maps a property name to its current error messages. A key whose list is empty counts as
		/// having no error.
		/// </summary>
		Dictionary<string, List<string>> propErrors = new Dictionary<string, List<string>>();

		[Display(AutoGenerateField = false)]
		public bool HasErrors
		{
			get
			{
				if (propErrors.Values.FirstOrDefault(r => r.Count > 0) != null)
					return true;
				return false;
			}
		}
		#endregion

		Regex emailRegex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
		Regex PhoneRegex = new Regex(@"^[A-Z]{6}[A-Z0-9]{2}([A-Z0-9]{3})?$");

		string lastName;
		string firstName;
		string email;
		string contactNo;
		string comment;

		#region Entry Datas
		/// <summary>
		/// ShortName supplies the label shown for the field. Required and StringLength supply the
		/// messages used when the value is empty or longer than 20 characters.
		/// </summary>
		[Required(AllowEmptyStrings = false, ErrorMessage = "Nachname should not be empty")]
		[StringLength(20, ErrorMessage = "Name should not exceed 20 characters")]
		[Display(ShortName = "Nachname")]
		public string Lastname
		{
			get { return lastName; }
			set
			{
				lastName = value;
				RaisePropertyChanged("Lastname");
				RaiseErrorChanged("Lastname");
			}
		}

		[Display(ShortName = "Vorname")]
		[Required(AllowEmptyStrings = false, ErrorMessage = "Please enter the name.")]
		public string Firstname
		{
			get { return firstName; }
			set
			{
				firstName = value;
				RaisePropertyChanged("Firstname");
				RaiseErrorChanged("Firstname");
			}
		}


		/// <summary>
		/// Gets or sets the email address
		/// </summary>
		[Display(ShortName = "E-mail")]
		[EmailAddress(ErrorMessage = "Please enter a valid e-mail id.")]
		[DataType(DataType.EmailAddress)]
		public string Email
		{
			get { return email; }
			set
			{
				email = value;
				RaisePropertyChanged("Email");
				RaiseErrorChanged("Email");
			}
		}

		[Display(ShortName = "Telefonnummer")]
		[DataType(DataType.PhoneNumber)]
		public string PhoneNumber
		{
			get { return contactNo; }
			set
			{
				contactNo = value;
				RaisePropertyChanged("PhoneNumber");
				RaiseErrorChanged("PhoneNumber");
			}
		}

		[Display(ShortName = "Kommentar")]
		[DataType(DataType.MultilineText)]
		public string Comment
		{
			get { return comment; }
			set
			{
				comment = value;
				RaisePropertyChanged("Comment");
				RaiseErrorChanged("Comment");
			}
		}

		#endregion

		/// <summary>
		/// Returns the stored message list for the property, or null when the name is null or has
		/// no entry. The list returned is the dictionary's own instance, not a copy.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (propertyName == null)
				return null;

			List<string> errors = new List<string>();
			if (propErrors.TryGetValue(propertyName, out errors))
				return errors;
			else return null;
		}

	}
}
