using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;
using Color = Microsoft.Maui.Graphics.Color;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One feature row in the user-restrictions editor. The three buttons are a
/// tri-state choice (follow the role / allow / block). The button colors are
/// computed from the choice in this VM.
/// </summary>
public partial class UserFeatureRow : ObservableObject
{
    // Theme-aware unselected-button colors, resolved once.
    private static readonly Color Unselected = ThemeColors.Get("Surface", "#0F172A");
    private static readonly Color UnselectedText = ThemeColors.Get("TextSubtle", "#0F172A");

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FollowBackground), nameof(FollowText),
        nameof(AllowBackground), nameof(AllowText),
        nameof(BlockBackground), nameof(BlockText))]
    private OverrideChoice _choice;

    public UserFeatureRow(string key, string name, bool roleDefault, bool? own)
    {
        Key = key;
        Name = name;
        RoleDefault = roleDefault;
        _choice = own is null ? OverrideChoice.Follow : (own.Value ? OverrideChoice.Allow : OverrideChoice.Block);
    }

    public string Key { get; }
    public string Name { get; }
    public bool RoleDefault { get; }
    public string RoleDefaultLabel => RoleDefault ? "Their role: allowed" : "Their role: not allowed";

    /// <summary>The own-override to save: null when following the role.</summary>
    public bool? Override => Choice switch
    {
        OverrideChoice.Allow => true,
        OverrideChoice.Block => false,
        _ => null
    };

    [RelayCommand] private void FollowRole() => Choice = OverrideChoice.Follow;
    [RelayCommand] private void Allow() => Choice = OverrideChoice.Allow;
    [RelayCommand] private void Block() => Choice = OverrideChoice.Block;

    // Selected = a theme color for the choice, with button text on it;
    // unselected = a soft surface with subtle text.
    public Color FollowBackground => Choice == OverrideChoice.Follow ? ThemeColors.Get("TextMuted", "#0F172A") : Unselected;
    public Color FollowText       => Choice == OverrideChoice.Follow ? ThemeColors.Get("OnDarkTitle", "#0F172A") : UnselectedText;
    public Color AllowBackground  => Choice == OverrideChoice.Allow  ? ThemeColors.Get("SuccessBg", "#0F172A") : Unselected;
    public Color AllowText        => Choice == OverrideChoice.Allow  ? ThemeColors.Get("OnDarkTitle", "#0F172A") : UnselectedText;
    public Color BlockBackground  => Choice == OverrideChoice.Block  ? ThemeColors.Get("DangerBg", "#0F172A") : Unselected;
    public Color BlockText        => Choice == OverrideChoice.Block  ? ThemeColors.Get("OnDarkTitle", "#0F172A") : UnselectedText;
}

/// <summary>
/// One category group of feature rows on the user-restrictions page, with the
/// category name and its rows.
/// </summary>
public class UserFeatureGroup
{
    public UserFeatureGroup(string name, IReadOnlyList<UserFeatureRow> items)
    {
        Name = name;
        Items = items;
    }

    public string Name { get; }
    public IReadOnlyList<UserFeatureRow> Items { get; }
}
