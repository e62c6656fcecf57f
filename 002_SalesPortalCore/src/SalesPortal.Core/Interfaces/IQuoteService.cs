/*
 * Quote workflow operations. Most act on an existing quote id plus the requester's id, while
 * creation takes tenant and salesperson, and PDF generation takes tenant.
 */
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public interface IQuoteService
{
    Task<Quote> CreateQuoteAsync(int tenantId, int salesPersonId, CreateQuoteRequest request);
    Task<Quote> UpdateQuoteAsync(int quoteId, int requesterId, UpdateQuoteRequest request);
    Task<Quote> SendQuoteAsync(int quoteId, int requesterId);
    Task<byte[]> GeneratePdfAsync(int quoteId, int tenantId);
    Task SetFollowUpAsync(int quoteId, int requesterId, DateTime followUpDate, string? notes);
    /// <summary>
    /// notes is optional and defaults to null.
    /// </summary>
    Task UpdateStatusAsync(int quoteId, int requesterId, QuoteStatus newStatus, string? notes = null);
    Task CompleteQuoteAsync(int quoteId, int requesterId);
    Task ShareOnWhatsAppAsync(int quoteId, int requesterId);
}
