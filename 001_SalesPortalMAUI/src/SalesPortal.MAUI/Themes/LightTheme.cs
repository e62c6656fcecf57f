/*
 * Builds the light counterpart of DarkTheme under identical keys; the colors are parsed and added
 * once, when the constructor runs.
 */
using Microsoft.Maui.Graphics;

namespace SalesPortal.MAUI.Themes
{
    /// <summary>
    /// XAML-defined color resources, light set.
    /// </summary>
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources\\Styles\\LightTheme.xaml")]
    public class LightTheme : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    
        /// <summary>
        /// HeaderBg, BrandBg, SuccessBg, DangerBg and every OnDark/OnBrand key get the same values
        /// as in DarkTheme.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private void InitializeComponent()
        {
            global::Microsoft.Maui.Graphics.Color l1 = Color.FromArgb("#F8FAFC");
            global::Microsoft.Maui.Graphics.Color l2 = Color.FromArgb("#FFFFFF");
            global::Microsoft.Maui.Graphics.Color l3 = Color.FromArgb("#F1F5F9");
            global::Microsoft.Maui.Graphics.Color l4 = Color.FromArgb("#F9FAFB");
            global::Microsoft.Maui.Graphics.Color l5 = Color.FromArgb("#E2E8F0");
            global::Microsoft.Maui.Graphics.Color l6 = Color.FromArgb("#CBD5E1");
            global::Microsoft.Maui.Graphics.Color l7 = Color.FromArgb("#0F172A");
            global::Microsoft.Maui.Graphics.Color l8 = Color.FromArgb("#334155");
            global::Microsoft.Maui.Graphics.Color l9 = Color.FromArgb("#475569");
            global::Microsoft.Maui.Graphics.Color l10 = Color.FromArgb("#64748B");
            global::Microsoft.Maui.Graphics.Color l11 = Color.FromArgb("#1D4ED8");
            global::Microsoft.Maui.Graphics.Color l12 = Color.FromArgb("#1E40AF");
            global::Microsoft.Maui.Graphics.Color l13 = Color.FromArgb("#EFF6FF");
            global::Microsoft.Maui.Graphics.Color l14 = Color.FromArgb("#DBEAFE");
            global::Microsoft.Maui.Graphics.Color l15 = Color.FromArgb("#B91C1C");
            global::Microsoft.Maui.Graphics.Color l16 = Color.FromArgb("#7F1D1D");
            global::Microsoft.Maui.Graphics.Color l17 = Color.FromArgb("#FEF2F2");
            global::Microsoft.Maui.Graphics.Color l18 = Color.FromArgb("#FEE2E2");
            global::Microsoft.Maui.Graphics.Color l19 = Color.FromArgb("#FECACA");
            global::Microsoft.Maui.Graphics.Color l20 = Color.FromArgb("#B45309");
            global::Microsoft.Maui.Graphics.Color l21 = Color.FromArgb("#92400E");
            global::Microsoft.Maui.Graphics.Color l22 = Color.FromArgb("#FEF3C7");
            global::Microsoft.Maui.Graphics.Color l23 = Color.FromArgb("#FDE68A");
            global::Microsoft.Maui.Graphics.Color l24 = Color.FromArgb("#15803D");
            global::Microsoft.Maui.Graphics.Color l25 = Color.FromArgb("#BBF7D0");
            global::Microsoft.Maui.Graphics.Color l26 = Color.FromArgb("#0369A1");
            global::Microsoft.Maui.Graphics.Color l27 = Color.FromArgb("#7C3AED");
            global::Microsoft.Maui.Graphics.Color l28 = Color.FromArgb("#0F172A");
            global::Microsoft.Maui.Graphics.Color l29 = Color.FromArgb("#1D4ED8");
            global::Microsoft.Maui.Graphics.Color l30 = Color.FromArgb("#15803D");
            global::Microsoft.Maui.Graphics.Color l31 = Color.FromArgb("#B91C1C");
            global::Microsoft.Maui.Graphics.Color l32 = Color.FromArgb("#FFFFFF");
            global::Microsoft.Maui.Graphics.Color l33 = Color.FromArgb("#94A3B8");
            global::Microsoft.Maui.Graphics.Color l34 = Color.FromArgb("#93C5FD");
            global::Microsoft.Maui.Graphics.Color l35 = Color.FromArgb("#BFDBFE");
            global::Microsoft.Maui.Graphics.Color l36 = Color.FromArgb("#FCD34D");
            global::Microsoft.Maui.Graphics.Color l37 = Color.FromArgb("#FCA5A5");
            global::Microsoft.Maui.Graphics.Color l38 = Color.FromArgb("#86EFAC");
            global::Microsoft.Maui.Graphics.Color l39 = Color.FromArgb("#FDE68A");
    this.Add("PageBg", l1);
    this.Add("Surface", l2);
    this.Add("SurfaceAlt", l3);
    this.Add("SurfaceRaised", l4);
    this.Add("Border", l5);
    this.Add("BorderStrong", l6);
    this.Add("TextPrimary", l7);
    this.Add("TextBody", l8);
    this.Add("TextMuted", l9);
    this.Add("TextSubtle", l10);
    this.Add("Brand", l11);
    this.Add("BrandDeep", l12);
    this.Add("BrandTint", l13);
    this.Add("BrandTintStrong", l14);
    this.Add("Danger", l15);
    this.Add("DangerDeep", l16);
    this.Add("DangerTint", l17);
    this.Add("DangerTintStrong", l18);
    this.Add("DangerBorder", l19);
    this.Add("Warning", l20);
    this.Add("WarningDeep", l21);
    this.Add("WarningTint", l22);
    this.Add("WarningBorder", l23);
    this.Add("Success", l24);
    this.Add("SuccessTint", l25);
    this.Add("Info", l26);
    this.Add("Accent", l27);
    this.Add("HeaderBg", l28);
    this.Add("BrandBg", l29);
    this.Add("SuccessBg", l30);
    this.Add("DangerBg", l31);
    this.Add("OnDarkTitle", l32);
    this.Add("OnDarkMuted", l33);
    this.Add("OnDarkAccent", l34);
    this.Add("OnBrandMuted", l35);
    this.Add("OnDarkWarning", l36);
    this.Add("OnDarkDanger", l37);
    this.Add("OnDarkSuccess", l38);
    this.Add("OnDarkAmber", l39);
        }
    }
}
