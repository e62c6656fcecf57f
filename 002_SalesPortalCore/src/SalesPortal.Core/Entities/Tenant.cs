/*
 * Defines the stored shape of a tenant and of its WhatsApp settings, both built on a shared base
 * that holds an id, creation and update times, the ids of the creating and updating users, and a
 * deleted flag. A Tenant links to optional per-service configuration objects and to lists of
 * users, clients and quotes. WhatsAppConfiguration links back through TenantId and Tenant. No
 * logic runs here beyond default values.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Entities
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
        /// <summary>
        /// Filled in UTC when the object is constructed, so a new entity carries a creation time
        /// even if nothing sets it; any later assignment replaces it.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAt { get; set; }
        public bool IsDeleted { get; set; }
        public int? CreatedBy { get; set; }
        public int? UpdatedBy { get; set; }
    }

    public class Tenant : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string Slug { get; set; } = string.Empty;
        public string AdminEmail { get; set; } = string.Empty;
        public string AdminPhone { get; set; } = string.Empty;
        /// <summary>
        /// A new tenant starts as Pending until some other code sets a different status.
        /// </summary>
        public TenantStatus Status { get; set; } = TenantStatus.Pending;
        public string? SubscriptionPlan { get; set; }
        public DateTime? SubscriptionExpiry { get; set; }

        // Navigation properties
        public TenantBranding? Branding { get; set; }
        public WhatsAppConfiguration? WhatsAppConfig { get; set; }
        public EmailConfiguration? EmailConfig { get; set; }
        /// <summary>
        /// Each collection starts as an empty list, so callers can add to it or enumerate it
        /// without a null check.
        /// </summary>
        public ICollection<InboxConfiguration> InboxConfigurations { get; set; } = new List<InboxConfiguration>();
        public QuoteFollowUpSettings? FollowUpSettings { get; set; }
        
        // AI and Evveria configuration
        public AiConfiguration?     AiConfig     { get; set; }
        public EvveriaConfiguration? EvveriaConfig { get; set; }
        
        public ICollection<User> Users { get; set; } = new List<User>();
        public ICollection<Client> Clients { get; set; } = new List<Client>();
        public ICollection<Quote> Quotes { get; set; } = new List<Quote>();
    }

    public class WhatsAppConfiguration : BaseEntity
    {
        public int TenantId { get; set; }
        public WhatsAppProvider Provider { get; set; } = WhatsAppProvider.AllelixDefault;
        public string? ApiKey { get; set; }
        public string? PhoneNumberId { get; set; }
        public string? BusinessAccountId { get; set; }
        public string? FromPhoneNumber { get; set; }
        /// <summary>
        /// All three notification switches default to on, so a new configuration notifies both
        /// admin and salesperson unless they are turned off.
        /// </summary>
        public bool SendFollowUpToAdmin { get; set; } = true;
        public bool SendFollowUpToSalesPerson { get; set; } = true;
        public bool SendQuoteNotificationToAdmin { get; set; } = true;
        public string? FollowUpMessageTemplate { get; set; }
        public string? QuoteMessageTemplate { get; set; }
        /// <summary>
        /// null! only silences the nullable warning; the reference stays null until something
        /// assigns it.
        /// </summary>
        public Tenant Tenant { get; set; } = null!;
    }
}
