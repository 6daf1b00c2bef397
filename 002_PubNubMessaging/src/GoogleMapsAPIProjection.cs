using System;
using UnityEngine;

/// <summary>
/// The Web Mercator projection of the map images: world pixel coordinates and ground resolution at
/// one zoom level, where the whole world is 256 * 2^zoom pixels wide.
/// </summary>
public class GoogleMapsAPIProjection
{
    private const double TileSize = 256.0;
    private const double EarthRadius = 6378137.0;

    private readonly double worldSize;

    public GoogleMapsAPIProjection(int zoom)
    {
        worldSize = TileSize * Math.Pow(2, zoom);
    }

    /// <summary>
    /// x of the argument is the latitude and y the longitude, in degrees, as GoogleMap passes them;
    /// the result is the world pixel (x east, y south) at this zoom.
    /// </summary>
    public Vector2 FromCoordinatesToPixel(Vector2 coordinates)
    {
        double sinLatitude = Math.Sin(coordinates.x * Math.PI / 180.0);
        // Clamped where Mercator runs to infinity at the poles.
        sinLatitude = Math.Min(Math.Max(sinLatitude, -0.9999), 0.9999);
        double x = (coordinates.y + 180.0) / 360.0 * worldSize;
        double y = (0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)) * worldSize;
        return new Vector2((float)x, (float)y);
    }

    /// <summary>
    /// The number of pixels that the given ground distance covers at that latitude.
    /// </summary>
    public float MetersToPixels(float latitude, float meters)
    {
        double metersPerPixel = Math.Cos(latitude * Math.PI / 180.0) * 2 * Math.PI * EarthRadius / worldSize;
        return (float)(meters / metersPerPixel);
    }
}
