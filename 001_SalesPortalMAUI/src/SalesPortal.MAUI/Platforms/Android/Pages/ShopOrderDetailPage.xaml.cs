#if WINDOWS
#pragma warning disable CA1416, CA1422, CA1423, MAUI1001
#endif
#if ANDROID
#pragma warning disable CA1416, CA1422, CA1423, MAUI1001
#endif

#nullable enable
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;

using global::System.Runtime.InteropServices;




namespace SalesPortal.MAUI.Pages
{
	[global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Pages\\ShopOrderDetailPage.xaml")]
	public partial class ShopOrderDetailPage : global::Microsoft.Maui.Controls.ContentPage
	{
		private sealed partial class DetailState
		{
			public DetailState()
			{
			}
		}
	}
}
