namespace SalesPortal.Core.Entities;

// The entities the other entities and the repository contracts point at. Only the navigation
// and repository signatures use them, so they carry no members beyond BaseEntity's.

/// <summary>A person who signs in: tenant admin, manager, salesman or delivery crew.</summary>
public class User : BaseEntity { }

/// <summary>A product in the tenant's catalogue.</summary>
public class Product : BaseEntity
{
    /// <summary>
    /// The name a product is shown under. A product created from an import may carry its
    /// name only in the description, so a blank name falls back to the description's first line.
    /// </summary>
    public static string TitleOf(string name, string? description)
    {
        if (!string.IsNullOrWhiteSpace(name))
            return name.Trim();
        var firstLine = description?.Trim().Split('\n')[0].Trim();
        return string.IsNullOrEmpty(firstLine) ? "" : firstLine;
    }
}

/// <summary>A retail shop on the tenant's beats.</summary>
public class Shop : BaseEntity { }

/// <summary>An order taken in the field for a shop.</summary>
public class FieldOrder : BaseEntity { }

/// <summary>A quotation customer.</summary>
public class Client : BaseEntity { }

/// <summary>A quotation sent to a client.</summary>
public class Quote : BaseEntity { }

/// <summary>One event in a quote's history.</summary>
public class QuoteActivity : BaseEntity { }

/// <summary>A tenant-defined column of the quote line table.</summary>
public class QuoteColumn : BaseEntity { }

/// <summary>A scheduled follow-up on a quote.</summary>
public class FollowUp : BaseEntity { }

/// <summary>A message sent about a quote.</summary>
public class NotificationLog : BaseEntity { }

/// <summary>A one-time code sent to a phone number.</summary>
public class OtpVerification : BaseEntity { }

/// <summary>A mail read from a tenant's inbox.</summary>
public class InboxMessage : BaseEntity { }

/// <summary>The tenant's letterhead and document settings.</summary>
public class TenantBranding : BaseEntity { }

/// <summary>The tenant's outgoing mail settings.</summary>
public class EmailConfiguration : BaseEntity { }

/// <summary>One mailbox the tenant reads enquiries from.</summary>
public class InboxConfiguration : BaseEntity { }

/// <summary>The tenant's quote follow-up reminders.</summary>
public class QuoteFollowUpSettings : BaseEntity { }

/// <summary>The tenant's AI drafting settings.</summary>
public class AiConfiguration : BaseEntity { }

/// <summary>The tenant's Evveria flow settings.</summary>
public class EvveriaConfiguration : BaseEntity { }
