// Stand-in for MAUI: the public face of Microsoft.Maui.Controls.Xaml (XamlFilePathAttribute, LoadFromXaml,
// XamlParseException). The loading itself is Maui.StandIn.XamlLoader.
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Maui.StandIn;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>Names the .xaml a generated class came from; kept only so the app's generated files compile.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class XamlFilePathAttribute([CallerFilePath] string filePath = "") : Attribute
{
    public string FilePath { get; } = filePath;
}

/// <summary>Thrown when XAML names an unknown type, member, resource or value.</summary>
public class XamlParseException(string message, Exception? innerException = null) : Exception(message, innerException);

public static class Extensions
{
    /// <summary>Inflates a XAML string onto an existing object, as InitializeComponent does with its resource.</summary>
    public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml) where TXaml : notnull
    {
        XamlLoader.Inflate(view, XDocument.Parse(xaml, LoadOptions.SetLineInfo), "xaml", view.GetType().Assembly);
        return view;
    }
}
