/*
 * Notification kinds numbered one to six; zero matches no member.
 */
namespace SalesPortal.Core.Enums;

public enum NotificationType
{
    QuoteShared = 1,
    FollowUpReminder = 2,
    OtpVerification = 3,
    NewQuote = 4,
    QuoteAccepted = 5,
    QuoteRejected = 6
}
