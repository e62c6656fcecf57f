using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using System.Text;
using System.Text.Json;
using SalesPortal.MAUI.Services;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using SalesPortal.Core.Geo;

using System.Globalization;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Where you are, on your beat, or on today's deliveries — the route drawn as numbered pins on a
/// map, with your position on it.
///
/// Two jobs, one screen: finding the nearest shop when the beat is not walked in order, and
/// finding the nearest drop when a route has to be flexed. Both end at the same two actions —
/// get the directions, or take the order / open the delivery — so neither is a screen of its own.
/// </summary>
public partial class FieldMapViewModel : ObservableObject, IQueryAttributable
{
    public const string BeatMode     = "beat";
    public const string DeliveryMode = "deliveries";

    /// <summary>
    /// The map tiles. Leaflet and its stylesheet are inlined into the page when they are present
    /// (MapAssets), but the tiles always come from the network: disconnected, the labelled pins
    /// and the order line still draw on the app's own background while tile requests simply fail.
    /// </summary>
    private const string TileUrl = "https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png";

    // ---- bindable state ----

    [ObservableProperty] private string? _mode = BeatMode;

    [ObservableProperty] private string _headerTitle = "On the map";

    [ObservableProperty] private string _summary = "";

    [ObservableProperty] private string? _message;

    [ObservableProperty] private string _mapHtml = "";

    [ObservableProperty] private bool _nearestFirst;

    [ObservableProperty] private MapStop? _selected;

    [ObservableProperty] private bool _isEmpty;

    [ObservableProperty] private int _unlocatedCount;

    /// <summary>What the lists show, ordered.</summary>
    public ObservableCollection<MapStop> Stops { get; } = [];

    public bool IsDeliveryMode => Mode == DeliveryMode;

    public bool IsBeatMode => Mode == BeatMode;

    public string OpenLabel => IsDeliveryMode ? "Open drop" : "Take order";

    public Color NearestButtonBackground => ThemeColors.Get(NearestFirst ? "BrandBg" : "SurfaceAlt", "#0F172A");

    public Color NearestButtonText => ThemeColors.Get(NearestFirst ? "OnDarkTitle" : "TextPrimary", "#0F172A");

    /// <summary>
    /// JavaScript for the page to run. A view model has no handle on the WebView it draws its
    /// map into, so redrawing a pin asks for the call to be made rather than reaching for it.
    /// </summary>
    public event Action<string>? ScriptRequested;

    private int _routeId;
    private Location? _me;

    // The route in the user's chosen order, BEFORE the nearest-first reorder. Geolocation reorders
    // Stops, so without this a second Locate would measure distances from already-reordered
    // stops and quietly drift. Keeping the source order lets every Locate produce the same answer.
    private readonly List<MapStop> _inOrder = new();

    partial void OnModeChanged(string? value)
    {
        OnPropertyChanged(nameof(IsBeatMode));
        OnPropertyChanged(nameof(IsDeliveryMode));
        OnPropertyChanged(nameof(OpenLabel));
    }

    partial void OnNearestFirstChanged(bool value)
    {
        OnPropertyChanged(nameof(NearestButtonBackground));
        OnPropertyChanged(nameof(NearestButtonText));
    }

    // ---- query wiring ----

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("Mode", out var mode) && mode is string m) Mode = m;
        if (query.TryGetValue("Title", out var title) && title is string t) HeaderTitle = t;
        if (query.TryGetValue("RouteId", out var routeId) && routeId is int id) _routeId = id;

        if (query.TryGetValue("Stops", out var stops) && stops is IEnumerable<MapStop> list)
        {
            _inOrder.Clear();
            _inOrder.AddRange(list);
        }

        if (query.TryGetValue("Unlocated", out var unlocated) && unlocated is int n) UnlocatedCount = n;

        OnPropertyChanged(nameof(IsBeatMode));
        OnPropertyChanged(nameof(IsDeliveryMode));

        Rebuild();
    }

    // ---- position ----

    /// <summary>
    /// Where you are, and the distance to each stop from there. Without a position the stops
    /// keep their order and a message says why no distances are shown.
    /// </summary>
    public async Task LocateAsync()
    {
        var here = await CurrentPositionAsync();
        if (here is null)
        {
            await MainThread.InvokeOnMainThreadAsync(() => Message = "Could not get your position, so distances are not shown.");
            return;
        }

        // One distance per stop, in metres, from the fix — before the reorder, because the
        // reorder depends on them.
        var distances = _inOrder
            .Select(s => GeoMath.DistanceMetres(here.Latitude, here.Longitude, s.Latitude, s.Longitude))
            .ToList();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            _me = here;

            for (var i = 0; i < _inOrder.Count; i++)
                _inOrder[i].MetresFromMe = distances[i];

            Message = null;

            ScriptRequested?.Invoke(Js($"setMe({Num(here.Latitude)},{Num(here.Longitude)})"));
            ApplyOrder();
        });
    }

    private static async Task<Location?> CurrentPositionAsync()
    {
        // The last known fix first: reading a position the device already holds needs no fix at
        // all. Only when there is none is a fresh fix asked for.
        try
        {
            var last = await Geolocation.Default.GetLastKnownLocationAsync();
            if (last is not null) return last;

            return await Geolocation.Default.GetLocationAsync(
                new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch
        {
            return null;
        }
    }

    // ---- ordering ----

    [RelayCommand]
    private void ToggleNearestFirst()
    {
        NearestFirst = !NearestFirst;
        ApplyOrder();
    }

    /// <summary>
    /// Puts the map and the lists into the order wanted, and tells the page about it.
    ///
    /// The map's numbers are re-read rather than rebuilt: every pin here was already placed.
    /// </summary>
    private void ApplyOrder()
    {
        var ordered = NearestFirst && _me is not null
            ? _inOrder.OrderBy(s => s.Done).ThenBy(s => s.MetresFromMe ?? double.MaxValue).ToList()
            : _inOrder.ToList();

        for (var i = 0; i < ordered.Count; i++)
            ordered[i].Position = i + 1;

        Stops.Clear();
        foreach (var s in ordered) Stops.Add(s);

        Summary = BuildSummary(ordered);

        // The page knows each stop by its position in _inOrder, which is also its index in the
        // page's own stop list, so the new order travels as a plain list of those integers.
        ScriptRequested?.Invoke(Js($"setOrder({JsonSerializer.Serialize(ordered.Select(IndexOf))})"));
    }

    /// <summary>Where a stop sits in the route's own order — the currency the page traffics in.</summary>
    private int IndexOf(MapStop stop) => _inOrder.IndexOf(stop);

    private string BuildSummary(IReadOnlyList<MapStop> ordered)
    {
        var parts = new List<string> { $"{ordered.Count} stop{(ordered.Count == 1 ? "" : "s")}" };

        var open = ordered.Count(s => !s.Done);
        if (IsDeliveryMode && open != ordered.Count) parts.Add($"{open} still open");

        var nearest = ordered.Where(s => !s.Done && s.MetresFromMe is not null).OrderBy(s => s.MetresFromMe).FirstOrDefault();
        if (nearest is not null) parts.Add($"nearest {nearest.Name}, {nearest.DistanceLabel}");

        if (UnlocatedCount > 0) parts.Add($"{UnlocatedCount} not on the map (no location saved)");

        return string.Join(" · ", parts);
    }

    // ---- selection ----

    /// <summary>
    /// Picks a stop from the list and focuses it on the map. A tapped pin arrives separately,
    /// through <see cref="HandleMapUrl"/>.
    /// </summary>
    [RelayCommand]
    private void SelectStop(MapStop? stop)
    {
        if (stop is null) return;

        Selected = stop;

        // The stop's position in the route's own order, which is what the page is told to open.
        ScriptRequested?.Invoke(Js($"focusStop({IndexOf(stop)})"));
    }

    /// <summary>
    /// Called with every URL the map asks to load. The pin's scheme is the one the app owns;
    /// everything else is the map itself moving about and must not be interfered with.
    /// </summary>
    public void HandleMapUrl(string url)
    {
        // Only the stop taps are this page's business. Every other URL belongs to the map itself
        // — tiles, the stylesheet, the library.
        const string scheme = "app://stop/";

        var at = url.IndexOf(scheme, StringComparison.OrdinalIgnoreCase);
        if (at < 0) return;

        if (!int.TryParse(url[(at + scheme.Length)..].TrimEnd('/'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var index))
            return;

        if (index < 0 || index >= _inOrder.Count) return;

        Selected = _inOrder[index];
    }

    // ---- navigation ----

    [RelayCommand]
    private async Task NavigateAsync(MapStop? stop)
    {
        stop ??= Selected;
        if (stop is null) return;

        try
        {
            await Map.Default.OpenAsync(stop.Latitude, stop.Longitude, new MapLaunchOptions
            {
                Name = stop.Name,
                NavigationMode = NavigationMode.Driving,
            });
        }
        catch
        {
            Message = "No map app on this phone to hand the directions to.";
        }
    }

    /// <summary>
    /// Opens the stop. From deliveries that is the delivery's detail page, by the stop's id;
    /// from a beat it is the order page, with the stop's payload as its shop.
    /// </summary>
    [RelayCommand]
    private async Task OpenStopAsync(MapStop? stop)
    {
        stop ??= Selected;
        if (stop is null) return;

        if (IsDeliveryMode)
        {
            await Shell.Current.GoToAsync("deliverydetail",
                new Dictionary<string, object> { ["DeliveryId"] = stop.Id });
            return;
        }

        if (stop.Payload is null) return;

        await Shell.Current.GoToAsync("fieldorder", new Dictionary<string, object>
        {
            ["Shop"] = stop.Payload,
            ["RouteId"] = _routeId,
        });
    }

    /// <summary>The shop's order history.</summary>
    [RelayCommand]
    private async Task ViewOrdersAsync(MapStop? stop)
    {
        stop ??= Selected;
        if (stop is null || stop.Id == 0) return;

        await Shell.Current.GoToAsync($"shoporders?shopId={stop.Id}");
    }

    // ---- maps ----

    private void Rebuild()
    {
        IsEmpty = _inOrder.Count == 0;
        ApplyOrder();
        _ = BuildMapAsync();
    }

    private async Task BuildMapAsync()
    {
        var (libCss, libJs) = await MapAssets.LoadAsync();

        // The page behind the map, and the colour of the words on it, come out of the theme the
        // page is being shown in.
        var pageBg = ThemeColors.Get("PageBg", "#0F172A").ToHex();
        var muted = ThemeColors.Get("TextSubtle", "#0F172A").ToHex();

        var html = BuildHtml(_inOrder, libCss, libJs, pageBg, muted);
        await MainThread.InvokeOnMainThreadAsync(() => MapHtml = html);
    }

    // ---- script ----

    private static string Js(string call) => $"try{{{call}}}catch(e){{}}";

    /// <summary>
    /// InvariantCulture because the latitudes and longitudes go into the page raw and are parsed
    /// as JavaScript literals, which a decimal comma would break.
    /// </summary>
    private static string Num(double value) =>
        value.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Called when the page comes back on screen, to send the position, the order and the
    /// selected stop to the map again.
    /// </summary>
    public void ReapplyState()
    {
        if (_me is not null)
            ScriptRequested?.Invoke(Js($"setMe({Num(_me.Latitude)},{Num(_me.Longitude)})"));

        ScriptRequested?.Invoke(Js($"setOrder({JsonSerializer.Serialize(Stops.Select(IndexOf))})"));

        if (Selected is not null) ScriptRequested?.Invoke(Js($"focusStop({IndexOf(Selected)})"));
    }

    // ---- HTML ----

    /// <summary>
    /// The route as a map: one numbered pin per stop in visiting order, joined by the line the
    /// salesperson walks, with you-are-here, and taps that call back into the app.
    /// </summary>
    /// <param name="libCss">
    /// Leaflet's stylesheet and script (<see cref="MapAssets"/>). When both are present they are
    /// inlined; otherwise the page loads them from the CDN.
    /// </param>
    /// <param name="pageBg">The theme's own page colour, behind the map and the empty state.</param>
    private static string BuildHtml(
        IReadOnlyList<MapStop> stops,
        string libCss,
        string libJs,
        string pageBg,
        string emptyText)
    {
        var inline = libCss.Length > 0 && libJs.Length > 0;
        var css = inline
            ? $"<style>{libCss}</style>"
            : "<link rel=\"stylesheet\" href=\"https://cdn.jsdelivr.net/npm/leaflet@1.9.4/dist/leaflet.css\" />";
        var script = inline
            ? $"<script>{libJs}</script>"
            : "<script src=\"https://cdn.jsdelivr.net/npm/leaflet@1.9.4/dist/leaflet.js\"></script>";

        var data = JsonSerializer.Serialize(stops.Select(s =>
            new { lat = s.Latitude, lng = s.Longitude, name = s.Name, note = s.Note, done = s.Done }).ToList(),
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

        var sb = new StringBuilder();

        sb.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n");
        sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1, maximum-scale=1, user-scalable=no\" />\n");
        sb.Append(css).Append('\n');
        sb.Append("<style>\n");
        sb.Append("  html, body { margin:0; padding:0; height:100%; font-family:sans-serif; background:").Append(pageBg).Append(";}\n");
        sb.Append("  .empty { display:flex; align-items:center; justify-content:center; height:100%;\n");
        sb.Append("           font-size:14px; text-align:center; padding:24px; box-sizing:border-box; color:").Append(emptyText).Append(";}\n");
        sb.Append("  #map { height:100%; width:100%; }\n");
        sb.Append("  .num { background:#1d4ed8; color:#fff; border:2px solid #fff; border-radius:50%;\n");
        sb.Append("         width:28px; height:28px; line-height:26px; text-align:center; font-size:12px;\n");
        sb.Append("         font-weight:700; box-shadow:0 1px 4px rgba(0,0,0,.4); }\n");
        sb.Append("  .num.done { background:#94a3b8; }\n");
        sb.Append("  .num.sel  { background:#B45309; transform:scale(1.25); }\n");
        sb.Append("</style>\n</head>\n<body>\n");
        sb.Append("<div id=\"map\"></div>\n");
        sb.Append(script).Append('\n');
        sb.Append("<script>\n");
        sb.Append("const stops = ").Append(data).Append(";\n");
        sb.Append("const TILE_URL = ").Append(JsonSerializer.Serialize(TileUrl)).Append(";\n");
        sb.Append("var map = null, pins = [], meMarker = null, meCircle = null, legLine = null, orderLine = null;\n");
        sb.Append("var order = stops.map(function (_, i) { return i; });\nvar selected = -1;\n\n");

        sb.Append("(function () {\n");
        sb.Append("  // The library ships inside the app, so this is a packaging fault rather than a lost signal —\n");
        sb.Append("  // and telling a salesperson with no bars to \"find a connection\" would send them chasing one\n");
        sb.Append("  // that would not help.\n");
        sb.Append("  if (typeof L === 'undefined') {\n");
        sb.Append("    document.body.innerHTML = '<div class=\"empty\">The map could not start on this device.</div>';\n");
        sb.Append("    return;\n");
        sb.Append("  }\n");
        sb.Append("  if (stops.length === 0) {\n");
        sb.Append("    document.body.innerHTML = '<div class=\"empty\">Nothing to show on the map.</div>';\n");
        sb.Append("    return;\n");
        sb.Append("  }\n\n");
        sb.Append("  map = L.map('map', { zoomControl: true });\n");
        sb.Append("  // Tiles are the one part that still needs a connection. When they fail the pins, the numbers,\n");
        sb.Append("  // the order and the distances are all still drawn — on a blank background, which is a working\n");
        sb.Append("  // map of the round rather than an error page.\n");
        sb.Append("  L.tileLayer(TILE_URL, { maxZoom: 19, attribution: '&copy; OpenStreetMap contributors' }).addTo(map);\n\n");
        sb.Append("  stops.forEach(function (s, i) {\n");
        sb.Append("    var m = L.marker([s.lat, s.lng], { icon: icon(i) }).addTo(map);\n");
        sb.Append("    m.bindPopup(popup(s));\n");
        sb.Append("    // A cancelled navigation is the only message channel a plain WebView has back to the app.\n");
        sb.Append("    // The pin highlights itself first, so a device where the interception does not fire still\n");
        sb.Append("    // shows the tap working — the native list below the map is the reliable way to select.\n");
        sb.Append("    m.on('click', function () {\n");
        sb.Append("      select(i);\n");
        sb.Append("      window.location = 'app://stop/' + i;\n");
        sb.Append("    });\n");
        sb.Append("    pins.push(m);\n");
        sb.Append("  });\n\n");
        sb.Append("  // Leaflet measures its container the moment the map is created, and in a WebView that is\n");
        sb.Append("  // routinely BEFORE layout has settled — it measures near zero, and fitAll then picks the zoom\n");
        sb.Append("  // that would squeeze the whole beat onto a postage stamp. That is the whole reason the shops\n");
        sb.Append("  // arrived as specks on a view of half the country. Re-measure and re-fit once the size is real.\n");
        sb.Append("  //\n");
        sb.Append("  // Three passes rather than one: the first is for the case where layout was already done, and the\n");
        sb.Append("  // two timers cover a WebView still measuring. Re-fitting an already-correct map is a no-op, so\n");
        sb.Append("  // the extra passes cost nothing and the slow case stops being a broken screen.\n");
        sb.Append("  refit();\n");
        sb.Append("  setTimeout(refit, 150);\n");
        sb.Append("  setTimeout(refit, 600);\n");
        sb.Append("  window.addEventListener('resize', refit);\n");
        sb.Append("})();\n\n");

        sb.Append("function refit() {\n");
        sb.Append("  if (!map) return;\n");
        sb.Append("  map.invalidateSize();\n");
        sb.Append("  fitAll();\n");
        sb.Append("}\n\n");

        sb.Append("function icon(i) {\n");
        sb.Append("  var s = stops[i];\n");
        sb.Append("  var cls = 'num' + (s.done ? ' done' : '') + (i === selected ? ' sel' : '');\n");
        sb.Append("  return L.divIcon({\n");
        sb.Append("    className: '', iconSize: [28, 28], iconAnchor: [14, 14],\n");
        sb.Append("    html: '<div class=\"' + cls + '\">' + (order.indexOf(i) + 1) + '</div>'\n");
        sb.Append("  });\n");
        sb.Append("}\n\n");

        sb.Append("function popup(s) {\n");
        sb.Append("  // Built as a node so a shop name is treated as text, never as markup.\n");
        sb.Append("  var d = document.createElement('div');\n");
        sb.Append("  var b = document.createElement('strong');\n");
        sb.Append("  b.textContent = s.name;\n");
        sb.Append("  d.appendChild(b);\n");
        sb.Append("  if (s.note) {\n");
        sb.Append("    var n = document.createElement('div');\n");
        sb.Append("    n.textContent = s.note;\n");
        sb.Append("    d.appendChild(n);\n");
        sb.Append("  }\n");
        sb.Append("  return d;\n");
        sb.Append("}\n\n");

        sb.Append("function redraw() {\n");
        sb.Append("  pins.forEach(function (m, i) { m.setIcon(icon(i)); });\n\n");
        sb.Append("  if (orderLine) { map.removeLayer(orderLine); orderLine = null; }\n");
        sb.Append("  if (order.length > 1) {\n");
        sb.Append("    orderLine = L.polyline(order.map(function (i) { return [stops[i].lat, stops[i].lng]; }),\n");
        sb.Append("      { color: '#1d4ed8', weight: 3, opacity: 0.5, dashArray: '6,6' }).addTo(map);\n");
        sb.Append("  }\n  drawLeg();\n}\n\n");

        sb.Append("// The straight line from the phone to the chosen stop. A bearing and a distance, drawn as such —\n");
        sb.Append("// the road route is what the Navigate button hands to the maps app.\n");
        sb.Append("function drawLeg() {\n");
        sb.Append("  if (legLine) { map.removeLayer(legLine); legLine = null; }\n");
        sb.Append("  if (!meMarker || selected < 0) return;\n");
        sb.Append("  legLine = L.polyline([meMarker.getLatLng(), [stops[selected].lat, stops[selected].lng]],\n");
        sb.Append("    { color: '#B45309', weight: 3, opacity: 0.85 }).addTo(map);\n");
        sb.Append("}\n\n");

        sb.Append("function select(i) {\n");
        sb.Append("  selected = i;\n");
        sb.Append("  redraw();\n");
        sb.Append("}\n\n");

        sb.Append("// ── Called from the app ──\n");
        sb.Append("function setOrder(next) {\n");
        sb.Append("  order = next;\n");
        sb.Append("  redraw();\n");
        sb.Append("}\n\n");

        sb.Append("function setMe(lat, lng) {\n");
        sb.Append("  if (!map) return;\n");
        sb.Append("  if (meMarker) map.removeLayer(meMarker);\n");
        sb.Append("  if (meCircle) map.removeLayer(meCircle);\n");
        sb.Append("  meCircle = L.circleMarker([lat, lng], {\n");
        sb.Append("    radius: 14, color: '#1d4ed8', weight: 1, fillColor: '#1d4ed8', fillOpacity: 0.15\n");
        sb.Append("  }).addTo(map);\n");
        sb.Append("  meMarker = L.circleMarker([lat, lng], {\n");
        sb.Append("    radius: 7, color: '#fff', weight: 3, fillColor: '#1d4ed8', fillOpacity: 1\n");
        sb.Append("  }).addTo(map).bindPopup('You are here');\n");
        sb.Append("  drawLeg();\n");
        sb.Append("}\n\n");

        sb.Append("function focusStop(i) {\n");
        sb.Append("  if (!map || i < 0 || i >= stops.length) return;\n");
        sb.Append("  select(i);\n");
        sb.Append("  map.setView([stops[i].lat, stops[i].lng], Math.max(map.getZoom(), 16));\n");
        sb.Append("  pins[i].openPopup();\n");
        sb.Append("}\n\n");

        sb.Append("// The beat is what this map is of, so the beat is what it fits to.\n");
        sb.Append("//\n");
        sb.Append("// \"Me\" used to be in the bounds too, and that is how a perfectly good round ends up drawn at the\n");
        sb.Append("// scale of a state: a salesperson who opens the map from home, or whose first fix is a cell-tower\n");
        sb.Append("// guess in the wrong district, drags one corner of the rectangle to wherever they are and squeezes\n");
        sb.Append("// the twelve shops they actually care about into a smudge. The same reasoning the trail map\n");
        sb.Append("// already applies to its shop layer.\n");
        sb.Append("//\n");
        sb.Append("// It is still included when it is genuinely nearby, because \"where am I relative to the round\" is\n");
        sb.Append("// worth seeing when the answer fits on the screen anyway.\n");
        sb.Append("var MeIncludeMetres = 5000;\n\n");

        sb.Append("function fitAll() {\n");
        sb.Append("  if (!map) return;\n\n");
        sb.Append("  var bounds = stops.map(function (s) { return [s.lat, s.lng]; });\n\n");
        sb.Append("  if (meMarker && bounds.length) {\n");
        sb.Append("    var me = meMarker.getLatLng();\n");
        sb.Append("    var near = bounds.some(function (b) {\n");
        sb.Append("      return map.distance(me, L.latLng(b[0], b[1])) <= MeIncludeMetres;\n");
        sb.Append("    });\n");
        sb.Append("    if (near) bounds.push([me.lat, me.lng]);\n");
        sb.Append("  } else if (meMarker) {\n");
        sb.Append("    bounds.push(meMarker.getLatLng());   // nothing else to show — me is the map\n");
        sb.Append("  }\n\n");
        sb.Append("  if (!bounds.length) return;\n");
        sb.Append("  if (bounds.length === 1) map.setView(bounds[0], 16);\n");
        sb.Append("  else map.fitBounds(bounds, { padding: [30, 30], maxZoom: 17 });\n}\n");
        sb.Append("</script>\n</body>\n</html>");

        return sb.ToString();
    }

    [RelayCommand]
    private void FitAll() => ScriptRequested?.Invoke(Js("fitAll()"));
}
