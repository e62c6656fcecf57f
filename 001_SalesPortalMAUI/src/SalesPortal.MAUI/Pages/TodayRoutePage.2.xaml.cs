/*
 * Supplies typed binding definitions over TodayRouteViewModel members for the rest of the page
 * class to attach to its controls. Each property is expression-bodied, so every read builds a
 * fresh binding instead of returning a stored one. The check-in bindings reach through the
 * nullable CheckIn section with ?., so a missing section makes the lambda yield null instead of
 * throwing.
 */
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class TodayRoutePage : ContentPage
{
    // Bindings against the page's TodayRouteViewModel.
    private static BindingBase DayLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.DayLabel);

    /// <summary>
    /// Binding.Create takes the static lambda as a typed getter and derives the member path from
    /// it, so a renamed or removed view-model member breaks compilation here rather than silently
    /// at run time.
    /// </summary>
    private static BindingBase RouteNameBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.RouteName);

    private static BindingBase ShopCountBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.ShopCount);

    private static BindingBase StatusMessageBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.StatusMessage);

    private static BindingBase IsRefreshingBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.IsRefreshing);

    private static BindingBase LoadCommandBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.LoadCommand);

    private static BindingBase ShopsBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.Shops);

    private static BindingBase CanRegisterShopBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CanRegisterShop);

    private static BindingBase RegisterShopCommandBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.RegisterShopCommand);

    private static BindingBase OpenMapCommandBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.OpenMapCommand);

    // Bindings into the day's check-in section (CheckIn may be null).
    private static BindingBase CheckInGreetingBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.Greeting);

    private static BindingBase CheckInPromptBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.Prompt);

    private static BindingBase CheckInActionLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.ActionLabel);

    private static BindingBase CheckInToggleCommandBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.ToggleCommand);

    /// <summary>
    /// If CanAct is a value type, ?. widens the lambda's result to its nullable form, so a null
    /// CheckIn makes the lambda return null rather than false.
    /// </summary>
    private static BindingBase CheckInCanActBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.CanAct);

    private static BindingBase CheckInShowDetailBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.ShowDetail);

    private static BindingBase CheckInStatusColorBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.StatusColor);

    private static BindingBase CheckInStatusLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.StatusLabel);

    private static BindingBase CheckInTimeLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.TimeLabel);

    private static BindingBase CheckInDayLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.DayLabel);

    private static BindingBase CheckInPlaceLabelBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.PlaceLabel);

    /// <summary>
    /// Like the others, reading this property allocates a new binding, so applying it to several
    /// controls gives each control its own instance.
    /// </summary>
    private static BindingBase CheckInMessageBinding =>
        Binding.Create(static (TodayRouteViewModel vm) => vm.CheckIn?.Message);
}
