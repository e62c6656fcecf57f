/*
 * Pairs a fixed day number and label with an observable IsOn flag that a bound switch can toggle.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SalesPortal.MAUI.ViewModels;

public partial class DayToggle : ObservableObject
{
    public DayToggle(int value, string label)
    {
        Value = value;
        Label = label;
    }

    public int Value { get; }
    public string Label { get; }

    [ObservableProperty] private bool _isOn;
}
