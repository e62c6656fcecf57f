/*
 * Immutable positional records carry contact enquiry data and tenant create and update requests;
 * they hold values only, with no validation or behaviour.
 */
using System;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record ContactEnquiryRequest(
    string Name,
    string Email,
    string Phone,
    string Company,
    string Message);

public record ContactEnquiryDto(
    int Id,
    string Name,
    string Email,
    string Phone,
    string Company,
    string Message,
    bool Notified,
    string NotifyError,
    DateTime CreatedAt);

public record CreateTenantRequest(
    string Name,
    string Slug,
    string AdminEmail,
    string AdminPhone,
    string AdminFirstName,
    string AdminLastName);

/// <summary>
/// SubscriptionExpiry is nullable, so an update can carry no expiry date at all.
/// </summary>
public record UpdateTenantRequest(
    string Name,
    TenantStatus Status,
    string SubscriptionPlan,
    DateTime? SubscriptionExpiry);
