/*
 * Holds a named on/off switch identified by a key, with IsEnabled raising change notifications for
 * binding, and groups such switches under a heading name as a read-only list.
 */
using SalesPortal.MAUI.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SalesPortal.MAUI.ViewModels;

public partial class FeatureToggle : ObservableObject
{
    public string Key { get; }
    public string Name { get; }

    [ObservableProperty] private bool _isEnabled;

    public FeatureToggle(string key, string name) { Key = key; Name = name; }
}

public class FeatureGroup
{
    public FeatureGroup(string name, IReadOnlyList<FeatureToggle> items) { Name = name; Items = items; }
    public string Name { get; }
    public IReadOnlyList<FeatureToggle> Items { get; }
}
