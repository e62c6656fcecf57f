// Stand-in for MAUI Controls (Microsoft.Maui.Controls.Shapes): the shape a Border's outline takes.
namespace Microsoft.Maui.Controls.Shapes;

/// <summary>
/// Declares none of MAUI's Fill, Stroke or StrokeThickness.
/// </summary>
public abstract class Shape : View { }

public sealed class RoundRectangle : Shape
{
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(RoundRectangle));

    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
}
