/*
 * Carries one quote column's settings as input to ReplaceForTenantAsync.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

public record QuoteColumnRequest(
	int SortOrder,
	string Header,
	string Key,
	QuoteColumnRole Role,
	QuoteColumnDataType DataType,
	bool IsVisible,
	decimal? WidthWeight);
