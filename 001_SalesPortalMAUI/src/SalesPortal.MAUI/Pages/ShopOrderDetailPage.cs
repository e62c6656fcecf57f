/*
 * Gives the page read and write access to values on ShopOrderDetailViewModel through static
 * accessor methods, one group per bound value. Each getter returns a tuple of the value and an
 * IsSet flag. Where the value sits on the Door object (a CompletedDropDetailDto) or the Order
 * object (a ShopOrderRow), the getter checks each step of the path from the view model to the
 * value and returns (default, false) as soon as one is null. Setters check the same path and do
 * nothing when a step is null, so a write made before Door or Order is loaded is dropped without
 * an error. The ...SourcePart, ...DoorPart and ...OrderPart methods return the object at each step
 * of that path. Values with only a getter, such as the Has... flags and the two commands, can be
 * read but not written back.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages {
    public partial class ShopOrderDetailPage : global::Microsoft.Maui.Controls.ContentPage {

        /// <summary>
        /// Returns the Door object, the second step on the path to every Door value. It reads
        /// source.Door without checking source for null, so it needs a non-null view model, and it
        /// returns null when no Door has been loaded.
        /// </summary>
        private static object GetDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to decimal CompletedDropDetailDto.Collected.
        /// </summary>
        private static (decimal Collected, bool IsSet) GetDoorCollected(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // The 'is object' test is true for any non-null reference and does not go through any
            // == operator the type might define, so it is a plain null check on the view model.
            if ((source is object)) {
                {
                    // Door is the middle step of the path. Checking it separately means a view
                    // model that has no Door yet gets a 'not set' result instead of a
                    // NullReferenceException.
                    if ((source.Door is object)) {
                        // Both steps exist, so the stored Collected amount comes back with IsSet
                        // true, even when that amount is 0m.
                        return (source.Door.Collected, true);
                    }
                }
            }
            // Reached when the view model or its Door is null. For example, a null Door gives (0m,
            // false), and only the IsSet flag tells this apart from a real amount of zero, which
            // gives (0m, true).
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal CompletedDropDetailDto.Collected.
        /// </summary>
        private static void SetDoorCollected(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // Writes only when the whole path exists. With a null view model or a null Door, the
            // new value is discarded and nothing is thrown.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        // Assigns onto the Door instance that the view model currently references,
                        // so any other reader of source.Door sees the new amount.
                        source.Door.Collected = value;
                        // Returns right after the write. Falling past this block means a step was
                        // null, and the method ends with nothing written.
                        return ;
                    }
                }
            }
        }

        /// <summary>
        /// First step of the Door.Collected path, which is the view model itself returned as
        /// object.
        /// </summary>
        private static object DoorCollectedSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Second step of the same path. Like GetDoorPart, it reads Door without a null check on
        /// the view model.
        /// </summary>
        private static object DoorCollectedDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to ObservableCollection{string} ShopOrderDetailViewModel.DoorPaymentLines.
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<string> PaymentLines, bool IsSet) GetDoorPaymentLines(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Only the view model is checked here, because DoorPaymentLines is read straight off
            // it with no object in between.
            if ((source is object)) {
                {
                    // typed is just another name for source. The property value is returned as it
                    // stands, so a null collection comes back as (null, true).
                    var typed = source;
                    return (typed.DoorPaymentLines, true);
                }
            }
            // Only a null view model reaches this line, and the result is (null, false).
            return (default, false);
        }

        /// <summary>
        /// DoorPaymentLines sits directly on the view model, so its path has this one step and no
        /// Door part.
        /// </summary>
        private static object DoorPaymentLinesSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasDoorPayments.
        /// </summary>
        private static (bool HasDoorPayments, bool IsSet) GetHasDoorPayments(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Read-only flag with no matching setter, so the value can be read through these
            // accessors but never written back.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasDoorPayments, true);
                }
            }
            // A null view model gives (false, false). IsSet is the only thing that separates this
            // from the flag really being false.
            return (default, false);
        }

        private static object HasDoorPaymentsSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasDoorCredit.
        /// </summary>
        private static (bool HasDoorCredit, bool IsSet) GetHasDoorCredit(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Same shape as GetHasDoorPayments: one null check on the view model, then the flag as
            // currently stored.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasDoorCredit, true);
                }
            }
            return (default, false);
        }

        private static object HasDoorCreditSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to decimal CompletedDropDetailDto.CreditBooked.
        /// </summary>
        private static (decimal CreditBooked, bool IsSet) GetDoorCreditBooked(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Same two-step null walk as GetDoorCollected, here for the booked credit amount.
            if ((source is object)) {
                {
                    // A missing Door makes the result (0m, false) instead of an exception.
                    if ((source.Door is object)) {
                        return (source.Door.CreditBooked, true);
                    }
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal CompletedDropDetailDto.CreditBooked.
        /// </summary>
        private static void SetDoorCreditBooked(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // A CreditBooked write that arrives before Door is assigned has nowhere to go and is
            // ignored.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        source.Door.CreditBooked = value;
                        return ;
                    }
                }
            }
        }

        private static object DoorCreditBookedSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Door step of the CreditBooked path. It may return null when the view model has no Door
        /// yet.
        /// </summary>
        private static object DoorCreditBookedDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasOfficeReceipts.
        /// </summary>
        private static (bool HasOfficeReceipts, bool IsSet) GetHasOfficeReceipts(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Another single-step flag read from the view model. It is get-only, like the other
            // Has... flags.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasOfficeReceipts, true);
                }
            }
            return (default, false);
        }

        private static object HasOfficeReceiptsSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to decimal CompletedDropDetailDto.OfficeCollected.
        /// </summary>
        private static (decimal OfficeCollected, bool IsSet) GetDoorOfficeCollected(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Reads OfficeCollected from Door, with the same null handling on the view model and
            // on Door as the other Door amounts.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        return (source.Door.OfficeCollected, true);
                    }
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal CompletedDropDetailDto.OfficeCollected.
        /// </summary>
        private static void SetDoorOfficeCollected(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // Stores OfficeCollected on Door only when both the view model and Door exist.
            // Otherwise the value is dropped.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        source.Door.OfficeCollected = value;
                        return ;
                    }
                }
            }
        }

        private static object DoorOfficeCollectedSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Door step of the OfficeCollected path, read without a null check on the view model.
        /// </summary>
        private static object DoorOfficeCollectedDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasCreditedReturns.
        /// </summary>
        private static (bool HasCreditedReturns, bool IsSet) GetHasCreditedReturns(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Get-only flag. A null view model yields (false, false).
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasCreditedReturns, true);
                }
            }
            return (default, false);
        }

        private static object HasCreditedReturnsSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to decimal CompletedDropDetailDto.CreditedReturns.
        /// </summary>
        private static (decimal CreditedReturns, bool IsSet) GetDoorCreditedReturns(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // CreditedReturns is read from Door exactly as stored. Nothing here combines it with
            // the other Door amounts.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        return (source.Door.CreditedReturns, true);
                    }
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal CompletedDropDetailDto.CreditedReturns.
        /// </summary>
        private static void SetDoorCreditedReturns(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // Writes CreditedReturns onto Door when both steps of the path exist. With a null Door
            // the write has no effect.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        source.Door.CreditedReturns = value;
                        return ;
                    }
                }
            }
        }

        private static object DoorCreditedReturnsSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        private static object DoorCreditedReturnsDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to decimal CompletedDropDetailDto.StillOwed.
        /// </summary>
        private static (decimal StillOwed, bool IsSet) GetDoorStillOwed(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // StillOwed is returned as stored on Door. Nothing in these accessors derives it from
            // Collected, CreditBooked or CreditedReturns.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        return (source.Door.StillOwed, true);
                    }
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal CompletedDropDetailDto.StillOwed.
        /// </summary>
        private static void SetDoorStillOwed(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // StillOwed can also be written through this path. With Door loaded, the value is
            // stored as given and is not checked against the other Door amounts.
            if ((source is object)) {
                {
                    if ((source.Door is object)) {
                        source.Door.StillOwed = value;
                        return ;
                    }
                }
            }
        }

        private static object DoorStillOwedSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Door step of the StillOwed path. It returns null when no Door is loaded.
        /// </summary>
        private static object DoorStillOwedDoorPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Door;
        }

        /// <summary>
        /// Provides get access to IAsyncRelayCommand ShopOrderDetailViewModel.OpenDoorCommand.
        /// </summary>
        private static (global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand OpenDoorCommand, bool IsSet) GetOpenDoorCommand(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Returns the command object itself. There is no setter, so these accessors never
            // replace the command.
            if ((source is object)) {
                {
                    var typed = source;
                    // Only the view model is null-checked, so if the command property itself were
                    // null the result would still be (null, true).
                    return (typed.OpenDoorCommand, true);
                }
            }
            return (default, false);
        }

        private static object OpenDoorCommandSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.CanCorrectDoor.
        /// </summary>
        private static (bool CanCorrectDoor, bool IsSet) GetCanCorrectDoor(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Get-only flag read directly from the view model. A null view model gives (false,
            // false).
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.CanCorrectDoor, true);
                }
            }
            return (default, false);
        }

        private static object CanCorrectDoorSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasHistory.
        /// </summary>
        private static (bool HasHistory, bool IsSet) GetHasHistory(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Single-step read of HasHistory with no Door or Order involved.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasHistory, true);
                }
            }
            return (default, false);
        }

        private static object HasHistorySourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to ObservableCollection{ShopOrderAuditRow} ShopOrderDetailViewModel.History.
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<global::SalesPortal.MAUI.ViewModels.ShopOrderAuditRow> History, bool IsSet) GetHistory(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Returns the History collection reference itself rather than a copy, so later adds
            // and removes on that collection are visible through the returned reference.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.History, true);
                }
            }
            return (default, false);
        }

        private static object HistorySourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasFailureReason.
        /// </summary>
        private static (bool HasFailureReason, bool IsSet) GetHasFailureReason(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Get-only flag, separate from FailureReason below, which has both a getter and a
            // setter.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasFailureReason, true);
                }
            }
            return (default, false);
        }

        private static object HasFailureReasonSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to string ShopOrderDetailViewModel.FailureReason.
        /// </summary>
        private static (string FailureReason, bool IsSet) GetFailureReason(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Returns the FailureReason text as stored, including null, with IsSet true whenever
            // the view model exists.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.FailureReason, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to string ShopOrderDetailViewModel.FailureReason.
        /// </summary>
        private static void SetFailureReason(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, string value) {
            // Unlike the Door setters, only the view model has to exist, so the text is written
            // whenever source is non-null. A null string is passed through unchanged.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.FailureReason = value;
                    return ;
                }
            }
        }

        private static object FailureReasonSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.CanSchedule.
        /// </summary>
        private static (bool CanSchedule, bool IsSet) GetCanSchedule(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // CanSchedule has both a getter and a setter here, while CanEditSchedule further down
            // has only a getter.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.CanSchedule, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to bool ShopOrderDetailViewModel.CanSchedule.
        /// </summary>
        private static void SetCanSchedule(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, bool value) {
            // Writes CanSchedule straight onto the view model. It is skipped only when the view
            // model is null.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.CanSchedule = value;
                    return ;
                }
            }
        }

        private static object CanScheduleSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to string ShopOrderDetailViewModel.DeliveryStatusLabel.
        /// </summary>
        private static (string DeliveryStatusLabel, bool IsSet) GetDeliveryStatusLabel(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Single-step read of the status label. A null view model gives (null, false).
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.DeliveryStatusLabel, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to string ShopOrderDetailViewModel.DeliveryStatusLabel.
        /// </summary>
        private static void SetDeliveryStatusLabel(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, string value) {
            // The label can be written back as well as read, and any string is stored as given.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.DeliveryStatusLabel = value;
                    return ;
                }
            }
        }

        private static object DeliveryStatusLabelSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to string ShopOrderDetailViewModel.ExistingNoteLabel.
        /// </summary>
        private static (string ExistingNoteLabel, bool IsSet) GetExistingNoteLabel(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Reads ExistingNoteLabel directly. HasExistingNote below is a separate get-only flag,
            // and nothing here keeps the two in step.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.ExistingNoteLabel, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to string ShopOrderDetailViewModel.ExistingNoteLabel.
        /// </summary>
        private static void SetExistingNoteLabel(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, string value) {
            // Stores the label on the view model unchanged whenever the view model is non-null.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.ExistingNoteLabel = value;
                    return ;
                }
            }
        }

        private static object ExistingNoteLabelSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasExistingNote.
        /// </summary>
        private static (bool HasExistingNote, bool IsSet) GetHasExistingNote(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Get-only flag. A missing view model gives (false, false).
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasExistingNote, true);
                }
            }
            return (default, false);
        }

        private static object HasExistingNoteSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.CanEditSchedule.
        /// </summary>
        private static (bool CanEditSchedule, bool IsSet) GetCanEditSchedule(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // CanEditSchedule is read-only through these accessors, in contrast to CanSchedule
            // above.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.CanEditSchedule, true);
                }
            }
            return (default, false);
        }

        private static object CanEditScheduleSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to DateTime ShopOrderDetailViewModel.ScheduledDate.
        /// </summary>
        private static (global::System.DateTime ScheduledDate, bool IsSet) GetScheduledDate(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // DateTime is a value type, so a null view model returns DateTime.MinValue with IsSet
            // false rather than a null.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.ScheduledDate, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to DateTime ShopOrderDetailViewModel.ScheduledDate.
        /// </summary>
        private static void SetScheduledDate(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, global::System.DateTime value) {
            // Writes the chosen date onto the view model as given. No range check is made here.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.ScheduledDate = value;
                    return ;
                }
            }
        }

        private static object ScheduledDateSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to ObservableCollection{string} ShopOrderDetailViewModel.DriverNames.
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<string> DriverNames, bool IsSet) GetDriverNames(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Returns the DriverNames collection reference with IsSet true whenever the view model
            // exists.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.DriverNames, true);
                }
            }
            return (default, false);
        }

        private static object DriverNamesSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to int ShopOrderDetailViewModel.SelectedDriverIndex.
        /// </summary>
        private static (int SelectedDriverIndex, bool IsSet) GetSelectedDriverIndex(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // A null view model yields (0, false). Because 0 is also a value the int property
            // itself can hold, only IsSet tells the two cases apart.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.SelectedDriverIndex, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to int ShopOrderDetailViewModel.SelectedDriverIndex.
        /// </summary>
        private static void SetSelectedDriverIndex(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, int value) {
            // The index is stored as given. Nothing here checks it against the size of
            // DriverNames, so values such as -1 or one past the end reach the view model
            // unchanged.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.SelectedDriverIndex = value;
                    return ;
                }
            }
        }

        private static object SelectedDriverIndexSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to string ShopOrderDetailViewModel.ScheduleNote.
        /// </summary>
        private static (string ScheduleNote, bool IsSet) GetScheduleNote(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Reads the schedule note text as stored, null included.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.ScheduleNote, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to string ShopOrderDetailViewModel.ScheduleNote.
        /// </summary>
        private static void SetScheduleNote(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, string value) {
            // Writes the note text onto the view model whenever the view model is non-null.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.ScheduleNote = value;
                    return ;
                }
            }
        }

        private static object ScheduleNoteSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to string ShopOrderDetailViewModel.ScheduleActionLabel.
        /// </summary>
        private static (string ScheduleActionLabel, bool IsSet) GetScheduleActionLabel(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Get-only label. There is no setter, so it can only be read through these accessors.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.ScheduleActionLabel, true);
                }
            }
            return (default, false);
        }

        private static object ScheduleActionLabelSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to IAsyncRelayCommand ShopOrderDetailViewModel.SaveScheduleCommand.
        /// </summary>
        private static (global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand SaveScheduleCommand, bool IsSet) GetSaveScheduleCommand(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Returns the save command object. Like OpenDoorCommand, it has no setter here.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.SaveScheduleCommand, true);
                }
            }
            return (default, false);
        }

        private static object SaveScheduleCommandSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.IsBusy.
        /// </summary>
        private static (bool IsBusy, bool IsSet) GetIsBusy(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Single-step read of IsBusy. A null view model gives (false, false).
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.IsBusy, true);
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to bool ShopOrderDetailViewModel.IsBusy.
        /// </summary>
        private static void SetIsBusy(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, bool value) {
            // IsBusy has a setter here, so it can be written back through this path, unlike the
            // get-only HasOrder below.
            if ((source is object)) {
                {
                    var typed = source;
                    typed.IsBusy = value;
                    return ;
                }
            }
        }

        private static object IsBusySourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderDetailViewModel.HasOrder.
        /// </summary>
        private static (bool HasOrder, bool IsSet) GetHasOrder(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // HasOrder is read from the view model itself and does not look at Order, so it can
            // disagree with whether Order is null.
            if ((source is object)) {
                {
                    var typed = source;
                    return (typed.HasOrder, true);
                }
            }
            return (default, false);
        }

        private static object HasOrderSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Provides get access to decimal ShopOrderRow.SubTotal.
        /// </summary>
        private static (decimal SubTotal, bool IsSet) GetOrderSubTotal(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Order (a ShopOrderRow) is the second object on this path. Its null check plays the
            // same role for the order amounts that Door's check plays for the drop amounts.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        return (source.Order.SubTotal, true);
                    }
                }
            }
            // Reached when the view model or its Order is null, giving (0m, false).
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal ShopOrderRow.SubTotal.
        /// </summary>
        private static void SetOrderSubTotal(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // A SubTotal write is stored on Order as given. DiscountAmount and GstAmount are
            // separate values, and nothing here recalculates them.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        source.Order.SubTotal = value;
                        return ;
                    }
                }
            }
        }

        private static object OrderSubTotalSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Order step of the SubTotal path. It is read without a null check on the view model and
        /// returns null when no Order is loaded.
        /// </summary>
        private static object OrderSubTotalOrderPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Order;
        }

        /// <summary>
        /// Provides get access to decimal ShopOrderRow.DiscountAmount.
        /// </summary>
        private static (decimal DiscountAmount, bool IsSet) GetOrderDiscountAmount(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // Reads DiscountAmount from Order using the same two-step null walk as SubTotal.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        return (source.Order.DiscountAmount, true);
                    }
                }
            }
            return (default, false);
        }

        /// <summary>
        /// Provides set access to decimal ShopOrderRow.DiscountAmount.
        /// </summary>
        private static void SetOrderDiscountAmount(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source, decimal value) {
            // Stores DiscountAmount on Order only when both the view model and Order exist.
            // Otherwise the value is dropped.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        source.Order.DiscountAmount = value;
                        return ;
                    }
                }
            }
        }

        private static object OrderDiscountAmountSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Order step of the DiscountAmount path.
        /// </summary>
        private static object OrderDiscountAmountOrderPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Order;
        }

        /// <summary>
        /// Provides get access to bool ShopOrderRow.HasGst.
        /// </summary>
        private static (bool HasGst, bool IsSet) GetOrderHasGst(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // HasGst lives on Order rather than on the view model, so unlike the other Has...
            // flags it needs both null checks and gives (false, false) when Order is missing.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        return (source.Order.HasGst, true);
                    }
                }
            }
            return (default, false);
        }

        private static object OrderHasGstSourcePart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source;
        }

        /// <summary>
        /// Order step of the HasGst path. There is no setter for HasGst.
        /// </summary>
        private static object OrderHasGstOrderPart(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            return source.Order;
        }

        /// <summary>
        /// Provides get access to decimal ShopOrderRow.GstAmount.
        /// </summary>
        private static (decimal GstAmount, bool IsSet) GetOrderGstAmount(global::SalesPortal.MAUI.ViewModels.ShopOrderDetailViewModel source) {
            // GstAmount uses the same two-step walk. A missing Order gives (0m, false), which can
            // be told apart from a real zero tax that comes back with IsSet true.
            if ((source is object)) {
                {
                    if ((source.Order is object)) {
                        return (source.Order.GstAmount, true);
                    }
                }
            }
            // Reached when either the view model or its Order is null.
            return (default, false);
        }
    }
}
