/*
 * Holds three strings: an ID, a text and a name.
 */
namespace Abfallkalender.Models
{
    public class Item
    {
		public string ID { get; set; }
		public string Text { get; set; }
		public string Name { get; set; }

	}
}
