// Stand-in for Xamarin.Forms.Maps (not served here): Map, its span and pins, and a Geocoder reading gazetteer.json.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters) => Meters = meters;
        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius) { Center = center; Radius = radius; }
        public Position Center { get; }
        public Distance Radius { get; }
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public Map(MapSpan region) => VisibleRegion = region;

        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan VisibleRegion { get; private set; }
    }

    public class Geocoder
    {
        record Place(string Address, double Latitude, double Longitude);

        static string Fold(string s) => new string(s.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

        /// <summary>
        /// Reads gazetteer.json beside the assembly on every call and keeps places whose address
        /// equals the query once both are lowercased and stripped to letters and digits, so "Main
        /// St. 5" matches "main st 5". The library asks the platform's geocoding service instead.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var file = Path.Combine(Path.GetDirectoryName(typeof(Geocoder).Assembly.Location), "gazetteer.json");
            var places = JsonSerializer.Deserialize<List<Place>>(File.ReadAllText(file));
            var key = Fold(address ?? "");
            return Task.FromResult<IEnumerable<Position>>(places.Where(p => Fold(p.Address) == key).Select(p => new Position(p.Latitude, p.Longitude)).ToList());
        }
    }
}
