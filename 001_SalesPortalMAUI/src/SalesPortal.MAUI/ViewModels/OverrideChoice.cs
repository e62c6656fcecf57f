/*
 * Declares the three override choices: Follow, Allow and Block.
 */
namespace SalesPortal.MAUI.ViewModels;

public enum OverrideChoice { Follow, Allow, Block }
