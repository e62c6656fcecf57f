/*
 * Flow submission states; zero matches none of New, Processed or Rejected.
 */
namespace SalesPortal.Core.Enums;

public enum FlowSubmissionStatus
{
    New = 1,
    Processed = 2,
    Rejected = 3
}
