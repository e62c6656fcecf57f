using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Time;
using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Where a team is on a map right now, from the last position each one reported. Not a trail — that
/// is one person over one day, and is a screen of its own. Read-only: nothing here creates a fix.
///
/// <para>One request carries the positions. The rows feed the list beside the map, and the rows
/// that have coordinates are drawn on the map, which is rebuilt as a whole page on each load.</para>
/// </summary>
public partial class LiveStaffMapViewModel : ObservableObject
{
    // camelCase so the script on the page reads the same names the model is built with.
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly IApiService _api;

    public LiveStaffMapViewModel(IApiService api)
    {
        _api = api;
        _summary = "";
        _mapHtml = "";
        _fetchedLabel = "";
        People = new ObservableCollection<LivePersonRow>();
        _css = "";
        _js = "";
    }

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    [ObservableProperty]
    private string? _message;

    [ObservableProperty]
    private string _summary;

    [ObservableProperty]
    private bool _trackingOff;

    [ObservableProperty]
    private string _mapHtml;

    [ObservableProperty]
    private string _fetchedLabel;

    /// <summary>
    /// The map library's own CSS and script, already read off disk. Held here rather than fetched
    /// inside <see cref="BuildHtml"/> because this is what makes that method pure — it takes everything
    /// it draws with as arguments, so handing it the same arguments twice gives the same page twice.
    /// </summary>
    private string _css;

    private string _js;

    public ObservableCollection<LivePersonRow> People { get; }

    [RelayCommand]
    public async Task LoadAsync()
    {
        // Read off disk before the request goes to the network.
        (string libCss, string libJs) = await MapAssets.LoadAsync();
        _css = libCss;
        _js = libJs;

        IsBusy = true;
        try
        {
            LiveBoardDto? board = await _api.GetAsync<LiveBoardDto>("field/admin/staff/live");
            if (board is null)
            {
                Message = "Could not read the team's positions.";
                Redraw([]);
                return;
            }

            TrackingOff = !board.TrackingEnabled;

            // Sorted here rather than trusted to arrive in order.
            var rows = (board.People ?? Array.Empty<LivePositionDto>())
                .Select(p => new LivePersonRow(p, board.AsOf, board.PingIntervalSeconds))
                .OrderBy(r => r.SortOrder)
                .ThenBy(r => r.FullName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // Replaced in place on the main thread, since the page binds to this collection.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                People.Clear();
                foreach (LivePersonRow row in rows)
                    People.Add(row);
            });

            FetchedLabel = $"Fetched {Ist.Now:HH:mm}";
            Summary = Describe(rows, board.PingIntervalSeconds);
            Message = null;
            Redraw(rows);
        }
        catch (Exception ex)
        {
            Message = "Could not load the team's positions: " + ex.Message;
            Redraw([]);
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    [RelayCommand]
    private static async Task OpenTrailAsync(LivePersonRow? row)
    {
        if (row is null || Shell.Current is null) return;

        // Today, the day the board is about; the trail page can move to another day from there.
        await Shell.Current.GoToAsync(
            $"adminstafftrail?userId={row.UserId}&date={Ist.Today:yyyy-MM-dd}");
    }

    private static string Describe(IReadOnlyList<LivePersonRow> rows, int intervalSeconds)
    {
        if (rows.Count == 0)
            return "Nobody on this team works the field yet.";

        int reporting = rows.Count(r => r.HasPosition);
        int fresh = rows.Count(r => r.Freshness == PositionFreshness.Fresh);
        int minutes = Math.Max(1, intervalSeconds / 60);
        string cadence = minutes == 1 ? "every minute" : $"every {minutes} min";

        // Minutes rather than seconds, and never less than one.
        return $"{fresh} of {rows.Count} up to date · {reporting} have ever reported · expected {cadence}";
    }

    /// <summary>
    /// Builds the whole page from the rows and writes it to <see cref="MapHtml"/>. Positions the
    /// handset gave without coordinates are not drawn here — the row list carries those with their
    /// age, and a marker at 0,0 would be wrong in a way that matters on a map.
    /// </summary>
    private void Redraw(IReadOnlyList<LivePersonRow> rows)
    {
        // Theme colours are read here and passed in, so BuildHtml reads none itself.
        string pageBg = ThemeColors.Get("PageBg", "#0F172A").ToHex();
        string emptyText = ThemeColors.Get("TextSubtle", "#0F172A").ToHex();

        string empty = TrackingOff
            ? "Staff tracking is switched off for this company, so no positions are being recorded."
            : rows.Count == 0
                ? "Nobody on this team works the field yet."
                : "Nobody has reported a position yet.";

        MapHtml = BuildHtml(rows.Where(r => r.HasPosition).ToList(), _css, _js,
            pageBg, emptyText, empty);
    }

    /// <summary>
    /// Leaflet over OpenStreetMap tiles, with one plain marker per person coloured by the age of the
    /// position, and a faint circle under it where the handset reported a wide accuracy. Names sit in
    /// the popups rather than over every dot, because this map exists to show several people at once.
    ///
    /// <para><paramref name="libCss"/> and <paramref name="libJs"/> are the Leaflet library itself,
    /// bundled in the app and inlined here so the map does not need to download it. When either is
    /// empty the page links the library from a CDN instead.</para>
    ///
    /// <para>The script re-measures the map and re-fits it to the markers after creation, on two
    /// timers and on resize, because a WebView can report a size of zero when the map is created.</para>
    ///
    /// <para><paramref name="pageBg"/> is passed in rather than read where it is used so this method is
    /// pure: it never reads a theme colour itself.</para>
    /// </summary>
    private static string BuildHtml(IReadOnlyList<LivePersonRow> rows,
        string libCss, string libJs, string pageBg, string emptyText, string emptyNote)
    {
        // Usually true. The files are part of the build, so a failed copy would be the only
        // reason these are empty — and the CDN fallback keeps a map visible in that case rather than
        // a blank box.
        bool bundled = libCss.Length > 0 && libJs.Length > 0;

        string styles = bundled
            ? "<style>" + libCss + "</style>"
            : "<link rel=\"stylesheet\" href=\"https://cdn.jsdelivr.net/npm/leaflet@1.9.4/dist/leaflet.css\" />";

        string script = bundled
            ? "<script>" + libJs + "</script>"
            : "<script src=\"https://cdn.jsdelivr.net/npm/leaflet@1.9.4/dist/leaflet.js\"></script>";

        var model = new List<object>();
        foreach (LivePersonRow row in rows)
        {
            // The state is the same word the list uses, so the script picks the pin's colour from it.
            model.Add(new
            {
                lat = row.Latitude,
                lng = row.Longitude,
                name = row.FullName,
                role = row.RoleLabel,
                age = row.AgeLabel,
                place = row.PlaceLabel,
                at = row.RecordedAtLabel,
                state = row.Freshness.ToString().ToLowerInvariant(),
                accuracy = row.AccuracyMetres
            });
        }

        var sb = new StringBuilder();
        sb.Append("""
                  <!DOCTYPE html>
                  <html>
                  <head>
                  <meta charset="utf-8" />
                  <meta name="viewport" content="width=device-width, initial-scale=1, maximum-scale=1, user-scalable=no" />

                  """);
        sb.Append(styles).Append('\n');
        sb.Append("<style>\n");
        sb.Append("  html, body { margin:0; padding:0; height:100%; font-family:sans-serif; background:")
          .Append(pageBg).Append(";}\n");
        sb.Append("  .empty { display:flex; align-items:center; justify-content:center; height:100%;\n")
          .Append("           font-size:14px; text-align:center; padding:24px; box-sizing:border-box; color:")
          .Append(emptyText).Append(";}\n");
        sb.Append("""
                    #map { height:100%; width:100%; }
                    .lbl { font-weight:600; }
                    .sub { color:#64748b; font-size:12px; }
                  </style>
                  </head>
                  <body>
                  <div id="map"></div>

                  """);
        sb.Append(script).Append('\n');
        sb.Append("<script>\n");
        sb.Append("const people = ").Append(JsonSerializer.Serialize(model, Json)).Append(";\n");
        sb.Append("const emptyNote = ").Append(JsonSerializer.Serialize(emptyNote, Json)).Append(";\n");

        sb.Append("""
                  (function () {
                    // The library ships inside the app, so this is a packaging fault rather than a lost signal.
                    if (typeof L === 'undefined') {
                      document.body.innerHTML = '<div class="empty">The map could not start on this device.</div>';
                      return;
                    }
                    if (people.length === 0) {
                      document.body.innerHTML = '<div class="empty"></div>';
                      document.querySelector('.empty').textContent = emptyNote;
                      return;
                    }

                    // Two fingers to zoom, one to pan, and a double tap to zoom in — spelled out rather than left
                    // to the defaults, because this same page is also rendered small inside the depot board's card,
                    // where pinching it is the only way to see anything and a silent default is not good enough to
                    // rely on. The viewport above blocks the BROWSER's own pinch on purpose: that would scale the
                    // page and its controls, where what is wanted is the map zooming underneath them.
                    const map = L.map('map', {
                      zoomControl: true,
                      touchZoom: true,
                      doubleClickZoom: true,
                      scrollWheelZoom: true,
                      dragging: true,
                      tap: true
                    });
                    L.tileLayer('https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png', {
                      maxZoom: 19,
                      attribution: '&copy; OpenStreetMap contributors'
                    }).addTo(map);

                    // Age, as colour. The same three words the list uses, so a pin and its row cannot disagree
                    // about how old a position is.
                    const colours = { fresh: '#15803D', late: '#B45309', stale: '#B91C1C' };
                    const bounds = [];

                    people.forEach(p => {
                      const colour = colours[p.state] || '#64748b';

                      // What the handset said it was sure of, when it said anything useful. Drawn under the pin and
                      // very faint: it is a caveat on the dot above it, not a thing in its own right. Skipped below
                      // 50 m, where the circle is smaller than the pin and adds nothing but ink.
                      if (p.accuracy && p.accuracy >= 50) {
                        L.circle([p.lat, p.lng], {
                          radius: p.accuracy, color: colour, weight: 1, opacity: 0.35,
                          fillColor: colour, fillOpacity: 0.08
                        }).addTo(map);
                      }

                      L.circleMarker([p.lat, p.lng], {
                        radius: 9, color: '#fff', weight: 2, fillColor: colour, fillOpacity: 1
                      }).addTo(map).bindPopup(
                        '<div class="lbl">' + escapeHtml(p.name) + '</div>'
                        + '<div class="sub">' + escapeHtml(p.role) + '</div>'
                        + '<div>' + escapeHtml(p.place) + '</div>'
                        + '<div>' + escapeHtml(p.age) + '</div>'
                        + '<div class="sub">' + escapeHtml(p.at) + '</div>');

                      bounds.push([p.lat, p.lng]);
                    });

                    // One person fits to a zoom that shows their doorway and nothing around it, which says nothing
                    // about where they are. Everyone else fits to the team with room to breathe.
                    function fit() {
                      if (bounds.length === 1) map.setView(bounds[0], 15);
                      else map.fitBounds(bounds, { padding: [28, 28], maxZoom: 16 });
                    }

                    // Leaflet measures its container the moment the map is created, and in a WebView that is
                    // routinely BEFORE layout has settled — it measures near zero, and the fit below then picks the
                    // zoom that would squeeze everything onto a postage stamp. That is the whole reason the pins
                    // arrived as specks on a view of half the country. Re-measure and re-fit once the size is real.
                    //
                    // Three passes rather than one: the first is for the case where layout was already done, and the
                    // two timers cover a WebView that is still measuring. Re-fitting an already-correct map is a
                    // no-op, so the extra passes cost nothing and the slow case stops being a broken screen.
                    function refit() { map.invalidateSize(); fit(); }
                    refit();
                    setTimeout(refit, 150);
                    setTimeout(refit, 600);
                    window.addEventListener('resize', refit);

                    function escapeHtml(s) {
                      return String(s).replace(/[&<>"']/g, c => ({
                        '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;', "'": '&#39;'
                      })[c]);
                    }
                  })();
                  </script>
                  </body>
                  </html>
                  """);
        return sb.ToString();
    }

    // What the live endpoint returns: the last position of each person, inside a board that says
    // whether tracking is on and how often a position is expected.

    public record LivePositionDto(
        int UserId,
        string FullName,
        UserRole Role,
        double? Latitude,
        double? Longitude,
        DateTime? RecordedAt,
        double? AccuracyMetres,
        int? BatteryPercent,
        string? PlaceName);

    public record LiveBoardDto(
        bool TrackingEnabled,
        int PingIntervalSeconds,
        DateTime AsOf,
        IReadOnlyList<LivePositionDto> People);
}
