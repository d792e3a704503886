/*
 * Static lookup tables of colors, icon file names and bin types that other code reads; nothing in
 * this file computes or changes them.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Abfallkalender.HelperClass
{
    static class PalettesAttribute
    {
        /// <summary>
        /// Gets the appointment type colors.
        /// </summary>
        public static Color[] AppointmentTypeColors = {
            Color.FromHex("#dfcfe9"),
            Color.Brown,
            Color.SteelBlue,
            Color.LightSteelBlue,
            Color.Yellow,
            Color.Orange,
            Color.FromHex("#c8f4ff"),
        };

        /// <summary>
        /// Holds seven icon file names, as many as AppointmentTypeColors has colors, so any index
        /// valid in one array is valid in the other; several names repeat.
        /// </summary>
        public static string[] AppointmentTypeIcons = { "abfuhrtonne_braun.png", "abfuhrtonne_grau.png", "abfuhrtonne_braun.png",
                                                        "abfuhrtonne_blau.png", "abfuhrtonne_gelb.png", "abfuhrtonne_grau.png",
                                                        "abfuhrtonne_blau.png" };
    }
    static class BinsAttribute
    {
        /// <summary>
        /// Six bin types with IDs 1 to 6 in list order, so an ID minus one gives its list index;
        /// IDs 3 and 5 share color and icon, as do IDs 1 and 6.
        /// </summary>
        public static List<BinType> bins = new List<BinType> {
            new BinType(){ ID=1, Name="Papier" , Color = Color.FromHex("#61825A"), Icon="abfuhrtonne_blau.png" },
            new BinType(){ ID=2, Name="Bio"    , Color = Color.FromHex("#725048"), Icon="abfuhrtonne_braun.png" },
            new BinType(){ ID=3, Name="Rest"   , Color = Color.FromHex("#3E4F5A"), Icon="abfuhrtonne_grau.png" },
            new BinType(){ ID=4, Name="DSD"    , Color = Color.FromHex("#FFD84D"), Icon="abfuhrtonne_gelb.png" },
            new BinType(){ ID=5, Name="HM"     , Color = Color.FromHex("#3E4F5A"), Icon="abfuhrtonne_grau.png" },
            new BinType(){ ID=6, Name="PPK"    , Color = Color.FromHex("#61825A"), Icon="abfuhrtonne_blau.png" },
        };
    }
    /// <summary>
    /// Holds one bin entry: its numeric ID, name, icon file name and color.
    /// </summary>
    public class BinType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public Color Color { get; set; }
    }
}
