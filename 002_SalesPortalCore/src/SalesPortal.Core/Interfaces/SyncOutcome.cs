/*
 * Results a sync can report; values start at 1, so the default 0 names none.
 */
namespace SalesPortal.Core.Interfaces;

public enum SyncOutcome
{
    Created = 1,
    Updated = 2,
    Duplicate = 3,
    Rejected = 4,
    Conflict = 5,
}
