// Stand-in for MAUI: the Shell's element tree (Microsoft.Maui.Controls): BaseShellItem, ShellItem/FlyoutItem/
// TabBar, ShellSection/Tab, ShellContent, MenuItem, and the FlyoutBehavior/FlyoutDisplayOptions enums.
// As in MAUI, a ShellContent or MenuItem placed straight into a Shell is wrapped in implicit items.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Maui.StandIn;

namespace Microsoft.Maui.Controls;

public enum FlyoutDisplayOptions
{
    AsSingleItem,
    AsMultipleItems,
}

public class BaseShellItem : Element
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(BaseShellItem), "");

    public static readonly BindableProperty IsVisibleProperty =
        BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BaseShellItem), true);

    public string Title
    {
        get => (string)GetValue(TitleProperty)!;
        set => SetValue(TitleProperty, value);
    }

    /// <summary>The name `//route` navigation finds this item by; empty for none.</summary>
    public string Route { get; set; } = "";

    public bool IsVisible
    {
        get => (bool)GetValue(IsVisibleProperty)!;
        set => SetValue(IsVisibleProperty, value);
    }

    public bool FlyoutItemIsVisible
    {
        get => Shell.GetFlyoutItemIsVisible(this);
        set => Shell.SetFlyoutItemIsVisible(this, value);
    }

    /// <summary>True for the wrapper made around a ShellContent or MenuItem placed in a parent that holds items.</summary>
    internal bool IsImplicit { get; init; }
}

[ContentProperty(nameof(Items))]
public class ShellItem : BaseShellItem
{
    private ShellSection? current;

    public ShellItem() => Items = new ShellElements<ShellSection>(this, ShellSection.From);

    public IList<ShellSection> Items { get; }

    public ShellSection? CurrentItem
    {
        get => current ?? Items.FirstOrDefault(s => s.IsVisible) ?? Items.FirstOrDefault();
        set => Shell.ChangeOf(this, () => current = value);
    }

    public FlyoutDisplayOptions FlyoutDisplayOptions { get; set; }

    /// <summary>Makes the section current without moving the page on screen (the caller does that).</summary>
    internal void Choose(ShellSection section) => current = section;

    internal static ShellItem From(object value) => value switch
    {
        ShellItem item => item,
        MenuItem menu => new MenuShellItem(menu),
        _ => new ShellItem { IsImplicit = true, Items = { ShellSection.From(value) } },
    };

    public static implicit operator ShellItem(ShellSection section) => From(section);

    public static implicit operator ShellItem(ShellContent content) => From(content);

    public static implicit operator ShellItem(MenuItem menuItem) => From(menuItem);
}

public class FlyoutItem : ShellItem
{
}

public class TabBar : ShellItem
{
}

/// <summary>A MenuItem placed among a Shell's items: shown in the flyout, never navigated to.</summary>
internal sealed class MenuShellItem : ShellItem
{
    public MenuShellItem(MenuItem menuItem)
    {
        MenuItem = menuItem;
        IsImplicit = true;
        menuItem.Parent = this;
    }

    public MenuItem MenuItem { get; }
}

[ContentProperty(nameof(Items))]
public class ShellSection : BaseShellItem
{
    private ShellContent? current;

    public ShellSection() => Items = new ShellElements<ShellContent>(this, ShellContent.From);

    public IList<ShellContent> Items { get; }

    public ShellContent? CurrentItem
    {
        get => current ?? Items.FirstOrDefault(c => c.IsVisible) ?? Items.FirstOrDefault();
        set => Shell.ChangeOf(this, () => current = value);
    }

    internal void Choose(ShellContent content) => current = content;

    /// <summary>Pages pushed over this section's content, bottom first (its navigation stack less the root).</summary>
    internal List<Page> Pushed { get; } = [];

    internal static ShellSection From(object value) => value switch
    {
        ShellSection section => section,
        _ => new ShellSection { IsImplicit = true, Items = { ShellContent.From(value) } },
    };

    public static implicit operator ShellSection(ShellContent content) => From(content);
}

public class Tab : ShellSection
{
}

[ContentProperty(nameof(Content))]
public class ShellContent : BaseShellItem
{
    private Page? page;

    /// <summary>A page given directly; otherwise ContentTemplate makes one when first shown.</summary>
    public object? Content { get; set; }

    public DataTemplate? ContentTemplate { get; set; }

    /// <summary>The page, made once on first need through the app's services and kept, as MAUI does.</summary>
    internal Page GetOrCreatePage()
    {
        if (page is null)
        {
            page = Content as Page
                ?? (ContentTemplate is not null ? AppServices.CreatePage(ContentTemplate) : null)
                ?? throw new InvalidOperationException($"ShellContent '{Route}' has neither Content nor ContentTemplate.");
            page.Parent = this;
        }
        return page;
    }

    internal static ShellContent From(object value) => value switch
    {
        ShellContent content => content,
        Page page => new ShellContent { IsImplicit = true, Content = page },
        _ => throw new ArgumentException($"{value.GetType().Name} cannot be placed in a Shell."),
    };
}

public class MenuItem : Element
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), "");

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);

    public string Text
    {
        get => (string)GetValue(TextProperty)!;
        set => SetValue(TextProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public event EventHandler? Clicked;

    /// <summary>What tapping the item does: runs its command, then raises Clicked.</summary>
    internal void Activate()
    {
        if (Command is { } command && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// The Items of a Shell, ShellItem or ShellSection: parents what is added, and (through the non-generic IList,
/// as XAML adds) wraps a ShellContent or MenuItem in the implicit items the level needs.
/// </summary>
internal sealed class ShellElements<T>(Element owner, Func<object, T> wrap) : Collection<T>, IList where T : Element
{
    protected override void InsertItem(int index, T item)
    {
        item.Parent = owner;
        base.InsertItem(index, item);
    }

    protected override void SetItem(int index, T item)
    {
        item.Parent = owner;
        base.SetItem(index, item);
    }

    int IList.Add(object? value)
    {
        Add(wrap(value ?? throw new ArgumentNullException(nameof(value))));
        return Count - 1;
    }

    void IList.Insert(int index, object? value) =>
        Insert(index, wrap(value ?? throw new ArgumentNullException(nameof(value))));
}
