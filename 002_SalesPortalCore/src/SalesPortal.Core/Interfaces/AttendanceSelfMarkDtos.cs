/*
 * Carries a GPS self-mark request in and its outcome, message and optional day record out.
 */
namespace SalesPortal.Core.Interfaces;

/// <summary>
/// AccuracyMetres is nullable, so a fix may arrive without any accuracy figure.
/// </summary>
public record SelfMarkRequest(double Latitude, double Longitude, double? AccuracyMetres, bool IsMocked);

/// <summary>Result of a sales-person self-mark.</summary>
public record SelfMarkResultDto(bool Marked, string Message, MyAttendanceDto? Day);
