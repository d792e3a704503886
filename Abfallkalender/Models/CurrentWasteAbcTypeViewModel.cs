/*
 * Groups an ID, a name and a remark with a list of WasteAbcDisposalViewModel entries.
 */
using System.Collections.Generic;

namespace Abfallkalender.Models
{
    public class CurrentWasteAbcTypeViewModel
    {
		public int ID { get; set; }
		public string Name { get; set; }
		public string Remark { get; set; }
		public List<WasteAbcDisposalViewModel> WasteAbcDisposalViewModelList { get; set; }


		/// <summary>
		/// Starts the list empty rather than null, so callers can add entries straight away.
		/// </summary>
		public CurrentWasteAbcTypeViewModel()
		{
			WasteAbcDisposalViewModelList = new List<WasteAbcDisposalViewModel>();
		}

	}
}
