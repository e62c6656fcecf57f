/*
 * Pins small domain rules with fixed inputs: feature keys and the roles they apply to, delivery
 * failure and return reason text, the password rule, the UTC-to-IST date switch and how a product
 * title is chosen.
 */
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;

namespace SalesPortal.Core.Tests;

public class RuleTests
{
    [Fact]
    public void Feature_catalogue_knows_its_keys_and_the_roles_it_configures()
    {
        Assert.True(FeatureCatalog.IsValid("order_capture"));
        Assert.False(FeatureCatalog.IsValid("Take orders"));
        Assert.Contains("delivery", FeatureCatalog.UserAssignableKeys);
        Assert.DoesNotContain("products", FeatureCatalog.UserAssignableKeys);
        Assert.True(FeatureCatalog.IsConfigurableRole(UserRole.DeliveryPerson));
        Assert.False(FeatureCatalog.IsConfigurableRole(UserRole.TenantAdmin));
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("  ab  ", true)]
    [InlineData("12-34-56", true)]
    [InlineData("shop shut", false)]
    public void Other_failure_reason_needs_five_characters_with_a_letter(string? text, bool refused)
    {
        // OtherProblem returns a message when the text is refused: null, text that trims to fewer
        // than five characters, or text with no letter at all.
        Assert.Equal(refused, DeliveryFailureReasons.OtherProblem(text) is not null);
    }

    [Fact]
    public void Failure_reason_is_stored_as_the_chip_or_the_prefixed_text()
    {
        Assert.Equal("No cash", DeliveryFailureReasons.Compose("No cash", "ignored"));
        // Only the Other chip keeps the typed text, trimmed and prefixed; any other chip is stored
        // as it is and the text is dropped.
        Assert.Equal("Other reason: shop shut", DeliveryFailureReasons.Compose(DeliveryFailureReasons.Other, "  shop shut "));
    }

    [Fact]
    public void Return_reason_labels_match_the_default_reasons()
    {
        foreach (var (name, _, reason) in ReturnReasonLabels.Defaults)
            Assert.Equal(name, ReturnReasonLabels.For(reason));
    }

    [Theory]
    [InlineData("", "A password is required.")]
    [InlineData("short", "A password must be at least 8 characters.")]
    [InlineData(" padded pass", "A password cannot start or end with a space.")]
    [InlineData("long enough", null)]
    public void Password_rule(string password, string? error)
    {
        Assert.Equal(error, IAuthService.ValidatePassword(password));
        // 129 characters is refused too, so the rule also has an upper length limit.
        Assert.NotNull(IAuthService.ValidatePassword(new string('x', 129)));
    }

    [Fact]
    public void Ist_turns_the_date_over_at_1830_utc()
    {
        var before = new DateTime(2026, 3, 31, 18, 29, 0, DateTimeKind.Utc).ToIst();
        var after = new DateTime(2026, 3, 31, 18, 30, 0, DateTimeKind.Utc).ToIst();

        // IST is UTC plus 5:30, so 18:29 UTC is 23:59 the same day and 18:30 UTC is midnight of 1
        // April.
        Assert.Equal(new DateTime(2026, 3, 31, 23, 59, 0), before);
        Assert.Equal(new DateTime(2026, 4, 1), after);
        Assert.Equal(Ist.Now.Date, Ist.Today);
    }

    [Fact]
    public void Product_title_is_the_name_or_else_the_description()
    {
        Assert.Equal("Parle-G 100 g", Product.TitleOf("  Parle-G 100 g ", "Biscuits"));
        // With a blank name the title falls back to the description's first line; with both empty
        // it is the empty string.
        Assert.Equal("Marie Gold 250 g", Product.TitleOf(" ", "Marie Gold 250 g\nCarton of 48"));
        Assert.Equal("", Product.TitleOf("", null));
    }
}
