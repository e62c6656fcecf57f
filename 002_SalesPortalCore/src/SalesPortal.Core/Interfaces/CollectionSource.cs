/*
 * Door or office origin of a collection; default zero matches neither member.
 */
namespace SalesPortal.Core.Interfaces;

public enum CollectionSource
{
    Door = 1,
    Office = 2
}
