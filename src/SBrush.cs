/*
 * Builds a list of every named WPF brush by reflecting over the public static properties of
 * Brushes, pairing each property name with the colour text of the brush that name converts to.
 */
using System;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Serialization;
namespace ImagesConverter 
{
    public class SBrushList : System.Collections.Generic.List<SBrush>
    {

        public SBrushList()
        {
            Type type = typeof(Brushes);
            PropertyInfo[] properties = type.GetProperties();
            BrushConverter converter;
            Brush brush;
            foreach (var item in properties)
            {
                converter = new BrushConverter();
                // The property name is parsed as a colour name, and ToString on the resulting
                // brush gives its colour as "#AARRGGBB" text, which is stored as Hex.
                brush = (Brush)converter.ConvertFromString(item.Name);
                this.Add(new SBrush(item.Name, brush.ToString()));


            }

        }
    }

    public class SBrush
    {

        public SBrush(string name, string hex)
        { this.Name = name; this.Hex = hex; }

        public string Name { get; set; }
        public string Hex { get; set; }

       

    }
}
