using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shows a Static Maps image on an NGUI texture and pans its UV window so the player's current
/// position stays in view.
/// </summary>
public class GoogleMap : UxBehaviour
{
    /// <summary>
    /// Specify the center of the map 
    /// </summary>
    public GoogleMapLocation centerLocation;

    /// <summary>
    /// Indicate whether to load the map when the scene starts
    /// </summary>
    public bool loadOnStart = true;

    /// <summary>
    /// Indicate whether the map Center should be set to the players location
    /// </summary>
    public bool autoLocateCenter = true;

    /// <summary>
    /// Specify the zoom level of the map
    /// </summary>
    public int zoom = 14;

    /// <summary>
    /// Specify the size of the map (Square only)
    /// </summary>
    public int size = 512;

    /// <summary>
    /// Specify the map type
    /// </summary>
    public MapType mapType;

    /// <summary>
    /// The map is double resolution if set to true
    /// </summary>
    public bool doubleResolution;

    /// <summary>
    /// The fraction of the map texture that is displayed.
    /// </summary>
    [UxInspectInfo("")]
    [SerializeField]
    public float              DisplayedSize;
    
    /// <summary>
    /// Assign for automatic loading the map to a 2D Plane in the scene.
    /// </summary>
    [SerializeField]
    [UxInspectInfo("")]
    public UITexture          destinationTex;

    /// <summary>
    /// Indicate the custom markers displayed on the map
    /// </summary>
    public GoogleMapMarker[] markers;

    /// <summary>
    /// Indicate the custom paths displayed on the map
    /// </summary>
    public GoogleMapPath[] paths;

    /// <summary>
    /// Specify the map type
    /// </summary>
    public enum MapType
    {
        /// <summary>
        /// A normal street map
        /// </summary>
        RoadMap = 0,

        /// <summary>
        /// A satellite image
        /// </summary>
        Satellite = 1,

        /// <summary>
        /// A terrain map
        /// </summary>
        Terrain = 2,

        /// <summary>
        /// A hybrid map
        /// </summary>
        Hybrid = 3
    }

    public GoogleMapsAPIProjection projection;

    private bool        Initialized = false;

    /// <summary>
    /// The material of the map shown last, released with its texture when the next one replaces it.
    /// </summary>
    private Material    MapMaterial;

    public override void Initialize()
    {
        base.Initialize();

        // The texture stays hidden until the first location fix in Update. Update does nothing
        // while projection is null.
        destinationTex.gameObject.SetActive(false);
        projection = new GoogleMapsAPIProjection(zoom);

        // Removing before adding keeps a single subscription if Initialize runs more than once.
        MiteNiaManager.LocationUpdatedDelegate -= LocationUpdated;
        MiteNiaManager.LocationUpdatedDelegate += LocationUpdated;
    }

    public override void Shutdown()
    {
        base.Shutdown();

        // The delegate is static, so without this it would keep calling Refresh on this object
        // after shutdown.
        MiteNiaManager.LocationUpdatedDelegate -= LocationUpdated;
    }

    public void Update()
    {
        if(UxSingletonBehaviour<LocationManager>.Instance.isAvailable && projection != null)
        {
            // Runs only on the first frame with a location: it fixes the map centre at that
            // position, shows the texture and requests the image.
            if (!Initialized)
            {
                Initialized = true;
                centerLocation.latitude = UxSingletonBehaviour<LocationManager>.Instance.Latitude;
                centerLocation.longitude = UxSingletonBehaviour<LocationManager>.Instance.Longitude;

                destinationTex.gameObject.SetActive(true);

                Refresh();
            }               


            // Pans the view by the pixel distance between the map centre and the current position.
            // Dividing by size turns pixels into UV units. Example: size 512, shift 64,
            // DisplayedSize 0.5 gives x = 0.5 - 0.125 - 0.25 = 0.125.
            Rect Offset = destinationTex.uvRect;
            // x holds latitude and y holds longitude, for both the centre and the current
            // position.
            Vector2 Center = new Vector2(centerLocation.latitude, centerLocation.longitude);
            Vector2 CenterOffset = projection.FromCoordinatesToPixel(Center);

            Vector2 Origin = new Vector2(UxSingletonBehaviour<LocationManager>.Instance.Latitude, UxSingletonBehaviour<LocationManager>.Instance.Longitude);
            Vector2 OriginOffset = projection.FromCoordinatesToPixel(Origin);

            Vector2 Shift = new Vector2(CenterOffset.x - OriginOffset.x, CenterOffset.y - OriginOffset.y);

            Offset.x = 0.5f - Shift.x / size - DisplayedSize / 2;
            Offset.y = 0.5f - Shift.y / size - DisplayedSize / 2;

            // Keeps the window from starting below zero on either axis.
            Offset.x = Mathf.Max(0, Offset.x);
            Offset.y = Mathf.Max(0, Offset.y);

            Offset.width = DisplayedSize;
            Offset.height = DisplayedSize;

            destinationTex.uvRect = Offset;
        }  
    }

    /// <summary>
    /// Refresh the map
    /// </summary>
    public void Refresh()
    {
        // Only logs; the request is still sent.
        if (autoLocateCenter && markers.Length == 0 && paths.Length == 0)
        {
            Debug.LogError("Auto Center will only work if paths or markers are used.");
        }

        Debug.Log("Starting google maps load!!!");
        // Each call starts its own download. Every one that succeeds replaces the texture, so the
        // last to finish is shown.
        StartCoroutine(_Refresh());
    }

    IEnumerator _Refresh()
    {
        string url = "http://maps.googleapis.com/maps/api/staticmap";
        string qs = string.Empty;

        // With autoLocateCenter, no centre or zoom is sent, and the API fits the view to the
        // markers and paths.
        if (!autoLocateCenter)
        {
            // A non-empty address takes priority over latitude and longitude. The same rule
            // applies to marker and path points.
            if (centerLocation.address != string.Empty)
            {
                qs += "center=" + WWW.EscapeURL(centerLocation.address);
            }
            else
            {
                qs += "center=" + WWW.EscapeURL(string.Format("{0},{1}", centerLocation.latitude, centerLocation.longitude));
            }

            qs += "&zoom=" + zoom.ToString();
        }

        // Always square. For example, 512 gives "512x512". scale=2 doubles the returned pixels.
        qs += "&size=" + WWW.EscapeURL(string.Format("{0}x{0}", size));
        qs += "&scale=" + ((doubleResolution) ? "2" : "1");
        // Lowercased enum names are sent as API values, so renaming a member changes the request.
        qs += "&maptype=" + mapType.ToString().ToLower();

        bool usingSensor = UxSingletonBehaviour<LocationManager>.Instance.isAvailable;
        qs += "&sensor=" + ((usingSensor) ? "true" : "false");


        foreach (GoogleMapMarker marker in markers)
        {
            // The style segment must come before the marker's locations, joined by "|".
            qs += "&markers=" + string.Format(
                "size:{0}|color:{1}|label:{2}",
                marker.size.ToString().ToLower(),
                marker.color,
                marker.label
            );

            foreach (GoogleMapLocation loc in marker.locations)
            {
                if (loc.address != string.Empty)
                {
                    qs += "|" + WWW.EscapeURL(loc.address);
                }
                else
                {
                    qs += "|" + WWW.EscapeURL(string.Format("{0},{1}", loc.latitude, loc.longitude));
                }
            }
        }


        foreach (GoogleMapPath path in paths)
        {
            qs += "&path=" + string.Format(
                "weight:{0}|color:{1}",
                path.weight,
                path.color
            );

            // fillcolor is sent only when fill is set.
            if (path.fill)
            {
                qs += "|fillcolor:" + path.fillColor;
            }

            foreach (GoogleMapLocation loc in path.locations)
            {
                if (loc.address != string.Empty)
                {
                    qs += "|" + WWW.EscapeURL(loc.address);
                }
                else
                {
                    qs += "|" + WWW.EscapeURL(string.Format("{0},{1}", loc.latitude, loc.longitude));
                }
            }
        }
        WWW www = new WWW(url + "?" + qs);

        Debug.Log("Got URL as " + www.url);

        yield return www;

        // Show the map
        if (destinationTex != null && String.IsNullOrEmpty(www.error))
        {
            Debug.Log("1");

            Shader shader = Shader.Find("Unlit/Transparent Colored");
            Texture2D texture = www.texture;
            if (MapMaterial != null)
            {
                Destroy(MapMaterial.mainTexture);
                Destroy(MapMaterial);
            }
            Material material = new Material(shader);
            MapMaterial = material;
            material.mainTexture = texture;
            destinationTex.material = material;
            destinationTex.color = Color.white;

            Debug.Log("2");

            Rect Offset = destinationTex.uvRect;

            // A value outside 0..1 falls back to showing the whole texture.
            if(DisplayedSize < 0f || DisplayedSize > 1)
            {
                DisplayedSize = 1f;
            }

            Debug.Log("3");

            // Centres the crop. For example, DisplayedSize 0.5 gives x = y = 0.25, width 0.5,
            // which covers the middle half.
            Offset.x =  .5f - DisplayedSize / 2;
            Offset.y =  .5f - DisplayedSize / 2;
            Offset.width = DisplayedSize;
            Offset.height = DisplayedSize;
            destinationTex.uvRect = Offset;


            destinationTex.mainTexture = texture;
            Debug.Log("4");
        }
        www.Dispose();
    }

    public void LocationUpdated()
    {
        // Every location update starts a new download.
        Refresh();
    }
}

/// <summary>
/// A Google map marker
/// </summary>
[System.Serializable]
public class GoogleMapMarker
{
    /// <summary>
    /// Specify the size of the marker
    /// </summary>
    public GoogleMapMarkerSize size;

    /// <summary>
    /// Specify the color of the marker
    /// </summary>
    public GoogleMapColor color;

    /// <summary>
    /// Specify the label ot the marker (single upper alpha character or single 0 to 9 digit)
    /// </summary>
    public string label;

    /// <summary>
    /// Specify the list of locations displayed for this marker
    /// </summary>
    public GoogleMapLocation[] locations;

    /// <summary>
    /// Lowercased names are sent as the marker size value.
    /// </summary>
    public enum GoogleMapMarkerSize
    {
        Tiny = 0,
        Small = 1,
        Mid = 2,
    }
}

/// <summary>
/// A google map path
/// </summary>
[System.Serializable]
public class GoogleMapPath
{
    /// <summary>
    /// Indicate the thickness of the line (in pixels)
    /// </summary>
    public int weight = 5;

    /// <summary>
    /// Specify the color of the line
    /// </summary>
    public GoogleMapColor color;

    /// <summary>
    /// If the line is closed, fill the area with a color
    /// </summary>
    public bool fill;

    /// <summary>
    /// Specify the fill color
    /// </summary>
    public GoogleMapColor fillColor;

    /// <summary>
    /// Specify the list of path points
    /// </summary>
    public GoogleMapLocation[] locations;
}

/// <summary>
/// A location, defined either by an address or by its latitude/longitude
/// </summary>
[System.Serializable]
public class GoogleMapLocation
{
    /// <summary>
    /// The address, if latitude/longitude are not specified
    /// </summary>
    public string address;

    /// <summary>
    /// The latitude of the location, if no address is specified
    /// </summary>
    public float latitude;

    /// <summary>
    /// The longitude of the location, if no address is specified
    /// </summary>
    public float longitude;
}
