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
            Type _type = typeof(Brushes);
            PropertyInfo[] _property = _type.GetProperties();
            BrushConverter cb;
            Brush cc;
            foreach (var item in _property)
            {
                cb = new BrushConverter();
                // The property name is parsed as a colour name, and ToString on the resulting
                // brush gives its colour as "#AARRGGBB" text, which is stored as Hex.
                cc = (Brush)cb.ConvertFromString(item.Name);
                this.Add(new SBrush(item.Name, cc.ToString()));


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
