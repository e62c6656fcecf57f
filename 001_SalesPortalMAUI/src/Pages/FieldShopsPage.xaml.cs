#pragma warning disable

namespace SalesPortal.MAUI.Pages;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using SalesPortal.Core.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.MAUI.ViewModels;
using SalesPortal.MAUI.Constants;

public partial class FieldShopsPage : ContentPage
{
    public FieldShopsPage()
    {
        InitializeComponent();
    }
}
