namespace SalesPortal.Core.Pagination
{
}
