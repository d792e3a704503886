/*
 * Stores one saved address as a SQLite table row, with its street, house-number range, Guid, and
 * waste-type, hour and day settings all kept as strings.
 */
using System;
using SQLite;

namespace Abfallkalender.Models
{
    public class LocalAddress
    {
		/// <summary>
		/// Because of AutoIncrement, a new row inserted with Id 0 receives the next key from
		/// SQLite.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string HouseNumberExtra { get; set; }
        public string HouseNumberEnd { get; set; }
        public string HouseNumberExtraEnd { get; set; }
        public string Guid { get; set; }
		public string WasteTypeSelected { get; set; }
		public string WasteTypeExisting { get; set; }
		public string WasteHour { get; set; }
        public string WasteDays { get; set; }
    }
}
