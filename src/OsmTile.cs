/*
 * One map tile: its URL, zoom level, pixel size (256 by default) and latitude and longitude
 * bounds, with derived midpoints and spans.
 */
namespace Services;

public class OsmTile
{
    public int SizeInPixels = 256;
    public string Url;
    public double MinLanitude;
    public double MaxLanitude;
    public double MinLongitude;
    public double MaxLongitude;
    public int Zoom;
    public double MidLanitude => (MaxLanitude + MinLanitude) / 2;
    public double MidLongitude => (MaxLongitude + MinLongitude) / 2;
    public double LanitudeSize => MaxLanitude - MinLanitude;
    public double LongitudeSize => MaxLongitude - MinLongitude;
}
