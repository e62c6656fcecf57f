namespace SalesPortal.MAUI.ViewModels;

/// <summary>An approve or send-back decision on a registered shop; the note is what the salesperson is told.</summary>
public record ApprovalDto<T>(T? Note);

/// <summary>Why a shop's registration is withdrawn.</summary>
public record CancelRegistrationDto(string Reason);

/// <summary>Why a shop is closed or reopened; a reopen may leave it empty.</summary>
public record ReasonDto(string Reason);
