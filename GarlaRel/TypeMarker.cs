/*
 * Pairs a marker kind with its display name, and ToString returns that name for display.
 */
using System;

namespace GarlaRel
{
    public struct TypeMarker
    {
        public enum Types
        {
            Normal, Noise,
        }

        /// <summary>
        /// These are mutable static fields of a struct, so each read yields a copy of the preset.
        /// </summary>
        public static TypeMarker Normal = new TypeMarker(Types.Normal, "Нормальный");
        public static TypeMarker Noise = new TypeMarker(Types.Noise, "Шумовой");

        public string Name { get; set; }

        public Types Type { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public TypeMarker(Types type, string name)
        {
            Type = type;
            Name = name;
        }
    }
}
