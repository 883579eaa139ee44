/*
 * A user control that manages a list of spectrum markers. Its constructor builds commands that add
 * a plain marker, add a delta marker tied to the selected one, remove the selected marker, or move
 * the selected marker to the centre or to a maximum. Every command acts on SelectedMarker. The add
 * commands select the marker they just appended. A private counter numbers new markers and is
 * reset only when the list becomes empty, so numbers are not reused while any marker remains.
 */
namespace GarlaRel;

using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using CommunityToolkit.Mvvm.Input;
using Eremex.AvaloniaUI.Controls.Editors;
using Eremex.AvaloniaUI.Controls.PropertyGrid;
using Eremex.AvaloniaUI.Icons.Other;
using PelvizaBaseControls;
using PelvizaBaseControls.Editors;

/// <summary>
/// Отображает менеджмент маркеров спектра
/// </summary>
public partial class MarkersSpectrum : UserControl
{
    /// <summary>
    /// Last number handed out. After adding 1, 2 and 3 and removing 3, the next marker is still 4;
    /// only emptying the list sets it back to 0, so the next marker is 1 again.
    /// </summary>
    private int lastMarkerNumber;

    public MarkersSpectrum()
    {
        this.InitializeComponent();
        // The registered default collection is shared by every panel, so each panel gets its own.
        this.Markers = [];
        // The counter is incremented before it is used, so the first marker is titled "1". Each
        // new marker starts with value 0.
        this.AddMarkerCommand = new RelayCommand(() =>
        {
            this.lastMarkerNumber++;
            this.Markers.Add(new MarkerSpectrumViewModel(this.lastMarkerNumber.ToString(), 0d));
            // Add appends, so Last() is the marker just created and it becomes the selection.
            this.SelectedMarker = this.Markers.Count > 0 ? this.Markers.Last() : null;
        });

        this.AddDeltaMarkerCommand = new RelayCommand(() =>
        {
            // A delta marker needs an existing reference, so with no selection the command does
            // nothing.
            if(this.SelectedMarker == null)
                return;
            // A delta cannot be built on another delta, so chains are never more than one level
            // deep.
            if (this.SelectedMarker.ParentForDelta != null)
                return;
            this.lastMarkerNumber++;
            // The title combines the new number with the parent's title. With the counter at 3 and
            // "2" selected, the new title is "4 (Δ2)". Delta markers share the same counter as
            // plain markers.
            this.Markers.Add(new MarkerSpectrumViewModel(this.lastMarkerNumber + " (Δ" + this.SelectedMarker.Title + ")", 0d)
            {
                ParentForDelta = this.SelectedMarker
            });
            this.SelectedMarker = this.Markers.Count > 0 ? this.Markers.Last() : null;
        });

        this.RemoveMarkerCommand = new RelayCommand(() =>
        {
            // Only the selected marker is removed. Delta markers whose ParentForDelta points to it
            // stay in the list.
            if (this.SelectedMarker != null)
                this.Markers.Remove(this.SelectedMarker);
            // The selection moves to the last remaining marker, not to a neighbour of the removed
            // one, and becomes null when the list is empty.
            this.SelectedMarker = this.Markers.Count > 0 ? this.Markers.Last() : null;

            // This is the only place the numbering restarts.
            if (this.Markers.Count == 0)
                this.lastMarkerNumber = 0;
        });


        // This command and the three below it forward to the selected view model, which does the
        // positioning, and do nothing when no marker is selected.
        this.SetCenterMarkerCommand = new RelayCommand(() =>
        {
            if (this.SelectedMarker != null)
                this.SelectedMarker.SetCenter();
        });

        this.SetMaximumMarkerCommand = new RelayCommand(() =>
        {
            if (this.SelectedMarker != null)
                this.SelectedMarker.SetMax();
        });

        this.SetMaximumLeftMarkerCommand = new RelayCommand(() =>
        {
            if (this.SelectedMarker != null)
                this.SelectedMarker.SetMaxLeft();
        });

        this.SetMaximumRightMarkerCommand = new RelayCommand(() =>
        {
            if (this.SelectedMarker != null)
                this.SelectedMarker.SetMaxRight();
        });
    }

    /// <summary>
    /// Nothing in this class reads this value or WidthSetValue; they only reach whatever binds to
    /// them.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<MarkersSpectrum, double>(nameof(WidthLabel), 65);

    public double WidthLabel
    {
        get => this.GetValue(WidthLabelProperty);
        set => this.SetValue(WidthLabelProperty, value);
    }

    public static readonly StyledProperty<double> WidthSetValueProperty =
        AvaloniaProperty.Register<MarkersSpectrum, double>(nameof(WidthSetValue), 200);

    public double WidthSetValue
    {
        get => this.GetValue(WidthSetValueProperty);
        set => this.SetValue(WidthSetValueProperty, value);
    }

    /// <summary>
    /// This index and IsEnableSetType are stored and exposed here but not used by any command in
    /// this class.
    /// </summary>
    public static readonly StyledProperty<int> SelectedIndexUnitFrequencyProperty =
        AvaloniaProperty.Register<MarkersSpectrum, int>(nameof(SelectedIndexUnitFrequency), 2);

    public int SelectedIndexUnitFrequency
    {
        get => this.GetValue(SelectedIndexUnitFrequencyProperty);
        set => this.SetValue(SelectedIndexUnitFrequencyProperty, value);
    }

    public static readonly StyledProperty<bool> IsEnableSetTypeProperty =
        AvaloniaProperty.Register<MarkersSpectrum, bool>(nameof(IsEnableSetType), true);

    public bool IsEnableSetType
    {
        get => this.GetValue(IsEnableSetTypeProperty);
        set => this.SetValue(IsEnableSetTypeProperty, value);
    }

    /// <summary>
    /// Assigning a new collection replaces the list. The commands read this.Markers each time they
    /// run, so they act on whichever collection is current.
    /// </summary>
    public static readonly StyledProperty<ObservableCollection<MarkerSpectrumViewModel>> MarkersProperty =
        AvaloniaProperty.Register<MarkersSpectrum, ObservableCollection<MarkerSpectrumViewModel>>(
            nameof(Markers), []);

    public ObservableCollection<MarkerSpectrumViewModel> Markers
    {
        get => this.GetValue(MarkersProperty);
        set => this.SetValue(MarkersProperty, value);
    }

    /// <summary>
    /// Defaults to null. Every command checks for null before touching it.
    /// </summary>
    public static readonly StyledProperty<MarkerSpectrumViewModel> SelectedMarkerProperty =
        AvaloniaProperty.Register<MarkersSpectrum, MarkerSpectrumViewModel>(nameof(SelectedMarker), null);

    public MarkerSpectrumViewModel SelectedMarker
    {
        get => this.GetValue(SelectedMarkerProperty);
        set => this.SetValue(SelectedMarkerProperty, value);
    }

    /// <summary>
    /// The commands are held in styled properties so bindings can reach them. Assigning a different
    /// command replaces the behaviour set up in the constructor.
    /// </summary>
    public static readonly StyledProperty<RelayCommand> AddMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(AddMarkerCommand), null);

    public RelayCommand AddMarkerCommand
    {
        get => this.GetValue(AddMarkerCommandProperty);
        set => this.SetValue(AddMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> AddDeltaMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(AddDeltaMarkerCommand), null);

    public RelayCommand AddDeltaMarkerCommand
    {
        get => this.GetValue(AddDeltaMarkerCommandProperty);
        set => this.SetValue(AddDeltaMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> RemoveMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(RemoveMarkerCommand), null);

    public RelayCommand RemoveMarkerCommand
    {
        get => this.GetValue(RemoveMarkerCommandProperty);
        set => this.SetValue(RemoveMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> SetCenterMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(SetCenterMarkerCommand), null);

    public RelayCommand SetCenterMarkerCommand
    {
        get => this.GetValue(SetCenterMarkerCommandProperty);
        set => this.SetValue(SetCenterMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> SetMaximumMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(SetMaximumMarkerCommand), null);

    public RelayCommand SetMaximumMarkerCommand
    {
        get => this.GetValue(SetMaximumMarkerCommandProperty);
        set => this.SetValue(SetMaximumMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> SetMaximumLeftMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(SetMaximumLeftMarkerCommand), null);

    public RelayCommand SetMaximumLeftMarkerCommand
    {
        get => this.GetValue(SetMaximumLeftMarkerCommandProperty);
        set => this.SetValue(SetMaximumLeftMarkerCommandProperty, value);
    }

    public static readonly StyledProperty<RelayCommand> SetMaximumRightMarkerCommandProperty =
        AvaloniaProperty.Register<MarkersSpectrum, RelayCommand>(nameof(SetMaximumRightMarkerCommand), null);

    public RelayCommand SetMaximumRightMarkerCommand
    {
        get => this.GetValue(SetMaximumRightMarkerCommandProperty);
        set => this.SetValue(SetMaximumRightMarkerCommandProperty, value);
    }
}
