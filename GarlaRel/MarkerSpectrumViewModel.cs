/*
 * Holds the state of one spectrum marker for data binding: its position, the frequency and value
 * it shows, its color and its kind. Change handlers keep related values in step. Moving the marker
 * copies Position into Frequency unless a parent for delta readout is set. A new Color is written
 * into the text brush, and Type and IsNormal mirror each other.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using PelvizaBaseControls;
using System.Collections.Generic;

namespace GarlaRel
{



    public partial class MarkerSpectrumViewModel : ObservableObject
    {

        [ObservableProperty]
        private string title = "";

        [ObservableProperty]
        private double position;


        [ObservableProperty]
        private double frequency;

        [ObservableProperty]
        private string value = "";

        [ObservableProperty]
        private double valueDouble;

        [ObservableProperty]
        private Color color;

        [ObservableProperty]
        private SolidColorBrush textBlockForeground = new SolidColorBrush();

        [ObservableProperty]
        private TypeMarker type = TypeMarker.Normal;

        [ObservableProperty]
        private bool isNormal = true;

        [ObservableProperty]
        private List<TypeMarker> listType = [TypeMarker.Normal, TypeMarker.Noise];

        [ObservableProperty]
        private bool isVisible = true;


        [ObservableProperty]
        private MarkerSpectrumViewModel? parentForDelta;

        [ObservableProperty]
        private bool isTrackingMaximum;


        public bool IsAutoUpdateValue = true;

        /// <summary>
        /// These are preset positions that the Set methods below copy into Position, so a jump also
        /// runs OnPositionChanged and updates Frequency.
        /// </summary>
        public double PositionMaxLeft;
        public double PositionMaxRight;
        public double PositionMax;
        public double PositionCenter;
        public bool IsStatic;

        public void SetMax() => Position = PositionMax;
        public void SetCenter() => Position = PositionCenter;
        public void SetMaxLeft() => Position = PositionMaxLeft;
        public void SetMaxRight() => Position = PositionMaxRight;


        public MarkerSpectrumViewModel()
        {
            // The brush is replaced before Color is assigned, so OnColorChanged writes the color
            // into the brush that stays in the property.
            TextBlockForeground = new SolidColorBrush();
            Color = RandomColors.GetNextColor();
        }

        public MarkerSpectrumViewModel(string title, double position)
        {
            TextBlockForeground = new SolidColorBrush();
            Color = RandomColors.GetNextColor();
            Title = title;
            // ParentForDelta is still null here, so this assignment also copies the position into
            // Frequency.
            Position = position;

            Value = "";
        }




        partial void OnPositionChanged(double value)
        {
            // With no parent, a Position of 1500 gives a Frequency of 1500. With a parent set,
            // this handler leaves Frequency unchanged.
            if (ParentForDelta == null)
                Frequency = Position;
        }



        partial void OnColorChanged(Color value) => TextBlockForeground.Color = Color;



        partial void OnTypeChanged(TypeMarker oldValue, TypeMarker newValue)
        {
            // Only a change of the inner kind is mirrored. Normal sets IsNormal to true, and any
            // other kind sets it to false.
            if (newValue.Type != oldValue.Type)
            {
                IsNormal = newValue.Type == TypeMarker.Types.Normal;
            }
        }



        partial void OnIsNormalChanged(bool oldValue, bool newValue)
        {
            if (oldValue != newValue)
            {
                // True maps to the Normal preset and false to Noise, the two entries offered in
                // ListType.
                Type = newValue ? TypeMarker.Normal : TypeMarker.Noise;
            }
        }



        partial void OnIsVisibleChanged(bool oldValue, bool newValue)
        {
        }




    }
}
