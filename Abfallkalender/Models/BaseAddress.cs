/*
 * Holds a street and a house-number range with its extra parts, and none of the five strings is
 * ever null. The fields start as empty strings and every setter turns a null value into an empty
 * string, so callers can concatenate them or read Length without null checks.
 */
namespace Abfallkalender.Models
{
    public class BaseAddress
    {
        private string street = "" ;
        private string houseNumber = "";
        private string houseNumberExtra = "";
        private string houseNumberEnd = "";
        private string houseNumberExtraEnd = "";

		public string Street { get => street; set { if (value == null) value = ""; street = value; } }
        public string HouseNumber { get => houseNumber; set { if (value == null) value = ""; houseNumber = value; } }
        public string HouseNumberExtra { get => houseNumberExtra; set { if (value == null) value = ""; houseNumberExtra = value; } }
        public string HouseNumberEnd { get => houseNumberEnd; set { if (value == null) value = ""; houseNumberEnd = value; } }
        public string HouseNumberExtraEnd { get => houseNumberExtraEnd; set { if (value == null) value = ""; houseNumberExtraEnd = value; } }
    }
}
