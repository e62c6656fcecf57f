/*
 * Tests a delivery line where the delivered and returned boxes are two views of one quantity, and
 * which returned lines become return DTOs. Every row comes from Line over the same two reasons.
 */
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Tests;

/// <summary>What comes back off the van at a drop, and what of it is sent.</summary>
public class DeliveryRuleTests
{
    /// <summary>
    /// Order matters: index 0 is reason 3 (not resaleable) and index 1 is reason 4 (resaleable),
    /// which the expected DTOs below depend on.
    /// </summary>
    static readonly IReadOnlyList<CachedReturnReason> Reasons =
    [
        new() { Id = 3, Name = "Damaged", IsResaleableByDefault = false },
        new() { Id = 4, Name = "Not needed", IsResaleableByDefault = true },
    ];

    /// <summary>
    /// The defaults give 12 units worth 600, so one unit is worth 50 in every value checked below.
    /// A null itemId gives a line with no order item.
    /// </summary>
    static DeliveryLineRow Line(int? itemId = 11, decimal quantity = 12m, decimal total = 600m) =>
        new(new SyncDeliveryLineDto("Tea 250 g", "TEA250", quantity, total, itemId), Reasons);

    [Fact]
    public void The_delivered_and_returned_boxes_are_one_fact()
    {
        var line = Line();
        Assert.Equal("12", line.DeliveredText);

        // Returning 2 of 12 leaves 10 delivered and a returned value of 2 × 50 = 100.
        line.ReturnedText = "2";
        Assert.Equal(("10", 10m, 100m), (line.DeliveredText, line.DeliveredQuantity, line.ReturnedValue));

        // Delivering 9 of 12 implies 3 returned, worth 3 × 50 = 150.
        line.DeliveredText = "9";
        Assert.Equal((3m, 150m), (line.ReturnedQuantity, line.ReturnedValue));

        line.DeliveredText = "13";
        Assert.True(line.IsOverDelivered);
        // Returning 15 of 12 shows 0 delivered, and the returned value stays at the line's 600
        // total rather than 15 × 50 = 750.
        line.ReturnedText = "15";
        Assert.True(line.IsOverReturned);
        Assert.Equal((0m, 600m), (line.DeliveredQuantity, line.ReturnedValue));
    }

    [Fact]
    public void A_line_can_come_back_only_with_an_order_item_and_reasons_to_give()
    {
        Assert.True(Line().CanReturn);
        Assert.False(Line(itemId: null).CanReturn);
        // An empty reason list blocks returns even when the line has an order item.
        Assert.False(new DeliveryLineRow(new SyncDeliveryLineDto("Tea", "TEA", 2m, 10m, 11), []).CanReturn);
    }

    [Fact]
    public void Only_returning_lines_with_an_item_and_a_reason_are_sent_each_with_its_own_resaleable_flag()
    {
        var damaged = Line(itemId: 11);
        damaged.ReturnedText = "2";
        damaged.SelectedReasonIndex = 0;
        var unwanted = Line(itemId: 12);
        unwanted.ReturnedText = "1";
        unwanted.SelectedReasonIndex = 1;
        // This line returns 1 unit but picks no reason, and the next line picks a reason but
        // returns nothing, so neither is sent.
        var noReason = Line(itemId: 13);
        noReason.ReturnedText = "1";
        var kept = Line(itemId: 14);
        kept.SelectedReasonIndex = 1;

        var sent = ReturnLineRules.ToDto([damaged, unwanted, noReason, kept]);

        // The resaleable flag follows the chosen reason's default: reason 3 gives false and reason
        // 4 gives true.
        Assert.Equal([new SyncDeliveryReturnLineDto(11, 2m, 3, false), new SyncDeliveryReturnLineDto(12, 1m, 4, true)], sent);
    }
}
