namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Accepts a public landing-page enquiry and persists it. Returns the
/// new enquiry's id; the caller (controller) supplies the source IP,
/// since that's request-pipeline context the core layer has no reason
/// to depend on directly.
/// </summary>
public interface IContactEnquiryService
{
    Task<int> SubmitAsync(ContactEnquiryRequest request, string sourceIp, CancellationToken ct = default);
}
