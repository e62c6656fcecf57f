namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Request payload for updating branding. Contains the branding fields plus the PDF layout settings.
/// </summary>
public record UpdateBrandingRequest(
    string? CompanyName,
    string? TagLine,
    string? LogoBase64,
    string? PrimaryColor,
    string? SecondaryColor,
    string? Address,
    string? City,
    string? State,
    string? Country,
    string? PostalCode,
    string? GstNumber,
    string? PanNumber,
    string? Phone,
    string? Email,
    string? Website,
    string? QuoteTermsAndConditions,
    string? QuoteFooterNote,
    string? BankDetails,
    PdfLayoutSettings? PdfLayout = null,
    int? QuoteValidityDays = null);

/// <summary>
/// Admin-facing PDF layout preferences for quotation PDFs.
/// </summary>
public record PdfLayoutSettings
{
    /// <summary>
    /// Show the client details.
    /// </summary>
    public bool ShowClientDetails { get; set; } = true;

    /// <summary>
    /// Show the title block.
    /// </summary>
    public bool ShowTitle { get; set; } = true;

    /// <summary>
    /// Show the terms section.
    /// </summary>
    public bool ShowTerms { get; set; } = true;

    /// <summary>
    /// Show the footer.
    /// </summary>
    public bool ShowFooter { get; set; } = true;

    /// <summary>
    /// Side page margin, in points.
    /// </summary>
    public float SideMargin { get; set; } = 12f;

    /// <summary>
    /// Bottom page margin, in points.
    /// </summary>
    public float BottomMargin { get; set; } = 15f;

    /// <summary>
    /// Base body font size, in points.
    /// </summary>
    public float BaseFontSize { get; set; } = 10f;

    /// <summary>
    /// Product table font size, in points.
    /// </summary>
    public float TableFontSize { get; set; } = 8.5f;

    /// <summary>
    /// Header background color.
    /// </summary>
    public string? HeaderBgColor { get; set; }

    /// <summary>
    /// Header text color.
    /// </summary>
    public string? HeaderTextColor { get; set; }

    /// <summary>
    /// Product table header row background color.
    /// </summary>
    public string? TableHeaderBgColor { get; set; }

    /// <summary>
    /// Product table header row text color.
    /// </summary>
    public string? TableHeaderTextColor { get; set; }

    /// <summary>
    /// Accent color for the totals.
    /// </summary>
    public string? TotalsAccentColor { get; set; }
}
