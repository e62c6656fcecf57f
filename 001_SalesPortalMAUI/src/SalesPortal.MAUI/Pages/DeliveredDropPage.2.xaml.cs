/*
 * Handles the buttons on the delivered-drop page. They open a dialog through GetDialog, set
 * resaleable flags, finish a return and show help text. The handlers share state through
 * LabelsViewModel and the shipment held in SessionStateInMemory. Ending a return builds an
 * OrderDelivery from that shipment and the order rows, refreshes the list and composes a
 * ReturnActivity string. Each handler catches its own exceptions and sets flags to fixed values.
 */
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ResolutionWorkbench;
using System.Net.Http.Json;
using SalesPortal.Core.Resolutions;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveredDropPage
{
    private async void BtnMain_Clicked(object? sender, EventArgs e)
    {
        try
        {
            await GetDialog();
        }
        catch (Exception ex)
        {
            // If the dialog throws, IsReturning is cleared.
            LabelsViewModel.IsReturning = false;
        }
    }
    
    private async void BtnLocateToShp_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // The flag stays on only while the awaited GetDialog call runs. Both the normal path
            // and the catch clear it afterwards.
            LabelsViewModel.IsLocateToShipment = true;
            await GetDialog();
            LabelsViewModel.IsLocateToShipment = false;
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsLocateToShipment = false;
        }
    }
    
    private async void BtnEndReturn_Clicked(object? sender, EventArgs e)
    {
        try
        {
            if (LabelsViewModel.OrderDetails != null)
            {
                // Only editable rows take the all-resaleable choice. Rows that are not editable
                // keep their own IsResaleable value.
                foreach (var row in LabelsViewModel.OrderDetails.Where(a => a.IsEditable))
                    row.IsResaleable = LabelsViewModel.IsAllResaleable;
            }
            
            // The with expression copies the located shipment record and replaces its Lines. A
            // null shipment or null OrderDetails throws here, and the catch then clears
            // IsAllResaleable.
            LabelsViewModel.OrderDelivery = SessionStateInMemory.LocatedShipment! with
            {
                Lines = LabelsViewModel.OrderDetails!.Select(a => new OrderDeliveryLine(
                    a.Title, a.DeliveredInt, a.SelectedReasonIndex, a.ReasonNames, a.IsResaleable)).ToList()
            };
                
            PopupGrid.IsVisible = false;
            // Clearing ItemsSource before assigning the same collection again makes the view
            // rebind, so the row changes above are displayed.
            CollectionViewSz.ItemsSource = null;
            CollectionViewSz.ItemsSource = LabelsViewModel.OrderDetails;
                
            string nw = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // For example, id 42 and ReturnTo "Store" give "    (42; Store; yyyy-MM-dd HH:mm)". A
            // space and the serialized delivery follow it.
            LabelsViewModel.ReturnActivity = $"    ({LabelsViewModel.DeliveryResolutionId}; {LabelsViewModel.ReturnTo}; {nw})" +
                                             " " + LabelsViewModel.OrderDelivery.Serialize();
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsAllResaleable = false;
        }
    }
    
    private async void BtnXmark_Clicked(object? sender, EventArgs e)
    {
        try
        {
            LabelsViewModel.ShowingDispatchDialog = false;
        }
        catch (Exception ex)
        {
            LabelsViewModel.ShowingDispatchDialog = false;
        }
    }
    
    private async void BtnCham_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // These two flags are always set to opposite values. BtnXmark0 sets the reverse pair.
            LabelsViewModel.IsResaleable = true;
            LabelsViewModel.IsINotResaleable = false;
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsResaleable = false;
            LabelsViewModel.IsINotResaleable = true;
        }
    }
    
    private async void BtnXmark0_Clicked(object? sender, EventArgs e)
    {
        try
        {
            LabelsViewModel.IsResaleable = false;
            LabelsViewModel.IsINotResaleable = true;
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsResaleable = false;
            LabelsViewModel.IsINotResaleable = true;
        }
    }
    
    private async void BtnCheckmark_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // This handler and BtnXmark1 keep IsAllResaleable and IsResaleableAndIsNotResaleable
            // opposite. The catch here also clears IsSomeResaleable.
            LabelsViewModel.IsAllResaleable = true;
            LabelsViewModel.IsResaleableAndIsNotResaleable = false;
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsSomeResaleable = false;
            LabelsViewModel.IsAllResaleable = false;
            LabelsViewModel.IsResaleableAndIsNotResaleable = true;
        }
    }
    
    private async void BtnXmark1_Clicked(object? sender, EventArgs e)
    {
        try
        {
            LabelsViewModel.IsAllResaleable = false;
            LabelsViewModel.IsResaleableAndIsNotResaleable = true;
        }
        catch (Exception ex)
        {
            LabelsViewModel.IsAllResaleable = false;
            LabelsViewModel.IsResaleableAndIsNotResaleable = true;
        }
    }
    
    private async void BtnHelp_Clicked(object? sender, EventArgs e)
    {
        try
        {
            // A short tap shows only this hint. The long-press handler loads the full manual.
            HelpMessageText.Text = "Long press on this button for a bigger manual.";
            SimpleView1Border.IsVisible = true;
        }
        catch (Exception ex)
        {
            HelpMessageText.Text = ExceptionOrErrors.ExSummary(ex);
            SimpleView1Border.IsVisible = true;
        }
    }

    private async void BtnHelp_LongPressCompleted(object? sender, LongPressCompletedEventArgs e)
    {
        // Only a long press that completes loads the manual.
        if (e.IsCompleted)
        {
            try
            {
                // The box is cleared first so that repeated long presses do not append the manual
                // twice.
                SimpleView1TextBox.Text = string.Empty;
                // The manual is read line by line from the app package. Each line gets
                // Environment.NewLine appended, so the text ends with a newline.
                var stream = await FileSystem.OpenAppPackageFileAsync("ManualFor_DeliveredDropPage.txt");
                using var reader = new StreamReader(stream);
                while (true)
                {
                    string? line = await reader.ReadLineAsync();
                    if (line == null)
                        break;
                    SimpleView1TextBox.Text += line + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                // Read errors are shown in the help message, not in the manual text box.
                HelpMessageText.Text = ExceptionOrErrors.ExSummary(ex);
                SimpleView1Border.IsVisible = true;
            }
        }
    }
}
