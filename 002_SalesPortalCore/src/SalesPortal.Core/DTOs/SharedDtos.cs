namespace SalesPortal.Shared.DTOs;

// The shop page shapes that IShopService names.

public record ShopResponse;

public record ShopPageRequest;

public record ShopPageResponse;
