namespace SalesPortal.MAUI.ViewModels;

/// <summary>The four tiers a status badge can be in.</summary>
public enum PositionFreshness { Fresh, Late, Stale, Never }
