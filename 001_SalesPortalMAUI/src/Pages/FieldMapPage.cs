/*
 * Runs a page that pairs a list of stop rows with a canvas of marker pins. Each row edits its
 * stop's fields through two-way bindings and sends its tap and remove commands to the ancestor
 * FieldMapViewModel. On the canvas, pressing a pin selects its stop and starts a drag. Each move
 * updates the pin's pixel position and the stop's MapX/MapY as fractions of the canvas size.
 * Ending a drag calls RefreshStopsTable, and a press away from any pin places a new stop while
 * placing mode is on.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Input;
using Microsoft.Extensions.DependencyInjection;
using SalesPortal.Core.Services;
using SalesPortal.MAUI.Controls;

namespace SalesPortal.MAUI.Pages;

public partial class FieldMapPage : ContentPage
{
    private readonly MapDataService _dataService;
    private readonly FieldMapViewModel _vm;
    private readonly QuickActionService _quickActions;

    public FieldMapPage(MapDataService dataService, FieldMapViewModel vm, QuickActionService quickActions)
    {
        InitializeComponent();
        _dataService = dataService;
        _vm          = vm;
        _quickActions = quickActions;
        // Starts view-model initialization without awaiting it, so the constructor returns before
        // loading finishes.
        _ = vm.InitializeAsync();
    }

    public static DataTemplate StopTemplate { get; } = new DataTemplate(() =>
    {
        // The row's BindingContext is the stop, so commands are looked up on the nearest ancestor
        // context of type FieldMapViewModel, while the "." bindings pass the stop itself as the
        // parameter.
        var viewModelSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(FieldMapViewModel));

        // Columns hold position, name, note, distance and remove; the two star columns split the
        // leftover width equally.
        var row = new Grid
        {
            ColumnSpacing = 8,
            Padding = new Thickness(4),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            }
        };

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectStopCommand", source: viewModelSource));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        row.GestureRecognizers.Add(tap);

        var position = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 48 };
        position.SetBinding(Entry.TextProperty, new Binding(nameof(MapStop.Position), BindingMode.TwoWay));
        row.Add(position, 0, 0);

        var name = new Entry { Placeholder = "Name" };
        name.SetBinding(Entry.TextProperty, new Binding(nameof(MapStop.Name), BindingMode.TwoWay));
        row.Add(name, 1, 0);

        var note = new Entry { Placeholder = "Note" };
        note.SetBinding(Entry.TextProperty, new Binding(nameof(MapStop.Note), BindingMode.TwoWay));
        note.SetBinding(ToolTipProperties.TextProperty, new Binding(nameof(MapStop.Note)));
        row.Add(note, 2, 0);

        var distance = new Label { VerticalOptions = LayoutOptions.Center };
        distance.SetBinding(Label.TextProperty, new Binding(nameof(MapStop.DistanceLabel)));
        // The distance label is hidden whenever HasDistance is false.
        distance.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(MapStop.HasDistance)));
        row.Add(distance, 3, 0);

        var remove = new Button { Text = "Remove" };
        remove.SetBinding(Button.CommandProperty, new Binding("RemoveStopCommand", source: viewModelSource));
        remove.SetBinding(Button.CommandParameterProperty, new Binding("."));
        row.Add(remove, 4, 0);

        return row;
    });

    /// <summary>
    /// Set when a press lands on a pin and cleared on release or cancel; it persists across
    /// separate touch events.
    /// </summary>
    private bool _isDragging = false;

    private void OnCanvasTouch(object sender, TouchEventArgs e)
    {
        var canvas = (PlanCanvasView)MapCanvas;
        var pt = e.Touches[0];
        // Pins are tested from largest Y down, so among overlapping pins the lower one on screen
        // wins. The first pin within range handles the event and returns.
        foreach (var pin in _vm.MarkerPins.OrderByDescending(p => p.Y))
        {
            var px = (float)pin.X;
            var py = (float)pin.Y;
            // Euclidean hit test: a touch at (100,100) against a pin at (120,115) gives distance
            // 25, which is under 30 and counts as a hit.
            if (Math.Sqrt(Math.Pow(pt.X - px, 2) + Math.Pow(pt.Y - py, 2)) < 30)
            {
                if (e.Type == TouchActionType.Pressed)
                {
                    _isDragging = true;
                    _vm.SelectedStop = pin.Stop;
                }
                else if (e.Type == TouchActionType.Moved && _isDragging)
                {
                    // Moves are applied only strictly inside the canvas. The stop keeps normalized
                    // coordinates, so x=150 on a 300-wide canvas stores 0.5.
                    if (pt.X > 0 && pt.Y > 0 && pt.X < canvas.Width && pt.Y < canvas.Height)
                    {
                        pin.X = pt.X;
                        pin.Y = pt.Y;
                        canvas.RefreshPin(pin);
                        pin.Stop.MapX = pt.X / canvas.Width;
                        pin.Stop.MapY = pt.Y / canvas.Height;

                        ToolTipProperties.SetText(MapCanvas, $"Pinned to {pin.Stop.Name}");
                        MainThread.BeginInvokeOnMainThread(() => ToolTipProperties.SetIsVisible(MapCanvas, true));
                    }
                }
                else if (e.Type == TouchActionType.Released || e.Type == TouchActionType.Cancelled)
                {
                    if (_isDragging)
                    {
                        _isDragging = false;
                        // The table is refreshed once when the drag ends, not on every move.
                        _dataService.RefreshStopsTable();
                        MainThread.BeginInvokeOnMainThread(() => ToolTipProperties.SetIsVisible(MapCanvas, false));
                    }
                }
                return;
            }
        }

        // Reached only when no pin is within 30 units. A move here is ignored, so a pin stops
        // following a finger that outruns it. Placement divides by the size: (60,40) on a 240x160
        // canvas places the stop at (0.25,0.25).
        if (e.Type == TouchActionType.Pressed && _vm.IsPlacing)
        {
            _vm.PlaceStopAt(pt.X / canvas.Width, pt.Y / canvas.Height);
        }
        else if (e.Type == TouchActionType.Released)
        {
            // Ends a drag whose finger was released away from every pin.
            if (_isDragging)
            {
                _isDragging = false;
                _dataService.RefreshStopsTable();
                MainThread.BeginInvokeOnMainThread(() => ToolTipProperties.SetIsVisible(MapCanvas, false));
            }
        }
        else if (e.Type == TouchActionType.Cancelled)
        {
            // A cancel away from pins clears the drag but, unlike release, does not refresh the
            // table.
            _isDragging = false;
            MainThread.BeginInvokeOnMainThread(() => ToolTipProperties.SetIsVisible(MapCanvas, false));
        }
    }
}
