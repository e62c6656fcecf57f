/*
 * Two submission sources, Forward and Pull; neither takes the zero value.
 */
namespace SalesPortal.Core.Enums;

public enum FlowSubmissionSource
{
    Forward = 1,
    Pull = 2
}
