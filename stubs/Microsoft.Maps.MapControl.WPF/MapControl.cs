// Stand-in for the outside WPF map control (assembly Microsoft.Maps.MapControl.WPF), which the
// panel's XAML names by assembly. Only the members that telsaVan calls. It draws no map tiles
// (no map service is reached): the map is a layer that places pins, dialogs and lines by position.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Maps.MapControl.WPF
{
    /// <summary>A geographic point; two locations are equal when both coordinates are.</summary>
    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public static bool operator ==(Location a, Location b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Latitude == b.Latitude && a.Longitude == b.Longitude;
        }

        public static bool operator !=(Location a, Location b) { return !(a == b); }

        public override bool Equals(object obj) { return this == obj as Location; }

        public override int GetHashCode() { return Latitude.GetHashCode() ^ Longitude.GetHashCode(); }
    }

    public class LocationCollection : ObservableCollection<Location> { }

    /// <summary>A layer whose children are placed by their attached Position.</summary>
    public class MapLayer : Canvas
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer));

        public static void SetPosition(DependencyObject element, Location location)
        {
            element.SetValue(PositionProperty, location);
        }

        public static Location GetPosition(DependencyObject element)
        {
            return (Location)element.GetValue(PositionProperty);
        }
    }

    /// <summary>The map itself: a layer (children are added to it directly).</summary>
    public class Map : MapLayer { }

    /// <summary>A pin at a location.</summary>
    public class Pushpin : ContentControl
    {
        public Location Location
        {
            get { return MapLayer.GetPosition(this); }
            set { MapLayer.SetPosition(this, value); }
        }
    }

    /// <summary>A line through locations.</summary>
    public class MapPolyline : Shape
    {
        public LocationCollection Locations { get; set; }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var lcr_Geometry = new StreamGeometry();
                if (Locations == null || Locations.Count == 0) return lcr_Geometry;
                using (StreamGeometryContext lcr_Context = lcr_Geometry.Open())
                {
                    lcr_Context.BeginFigure(new Point(Locations[0].Longitude, -Locations[0].Latitude), false, false);
                    for (int i = 1; i < Locations.Count; i++)
                        lcr_Context.LineTo(new Point(Locations[i].Longitude, -Locations[i].Latitude), true, false);
                }
                return lcr_Geometry;
            }
        }
    }
}
