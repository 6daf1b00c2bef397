using UnityEngine;

/// <summary>
/// Uses Unity's location services to query information such as gps position, heading, etc
/// </summary>
[UseUxInspector]
public class LocationManager : UxSingletonBehaviour<LocationManager> {
	public bool _isAvailable = true;
	public bool isAvailable { get { return _isAvailable && isEnabled; }}
	public float Latitude;
	public float Longitude;
	public float HorizontalAccuracy;
	public bool isEnabled = false;
	
	public double LastUpdate;
	public float StartTime;

	[UxInspectInfo("The accuracy to set for GPS updates")]
	[SerializeField]
	public float Accuracy = 1f;
	[SerializeField]
	[UxInspectInfo("The minimum distance moved before GPS update")]
	public float UpdateMinimum = 1f;
	[SerializeField]
	[UxInspectInfo("The max time to wait for GPS update")]
	public float MaxInitializeTime = 30f;

	public float Heading;
	public double LastHeadingUpdate;

	/// <summary>
	/// Initialize this location manager
	/// </summary>
	public override void Initialize () {
		base.Initialize();
		
		// When the user has turned location off, the service is never started and isAvailable
		// stays false.
		if(!Input.location.isEnabledByUser) {
			_isAvailable = false;
			return;
		}
		
		isEnabled = true;
		// Accuracy and UpdateMinimum are in metres.
		Input.location.Start(Accuracy, UpdateMinimum);
		Input.compass.enabled = true;
		// Real time ignores timeScale, so the startup timeout still counts down while the game is
		// paused.
		StartTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Every frame update, check GPS data
	/// </summary>
	public void Update() {
		// The heading is read before the availability check, so it keeps updating even when GPS
		// has failed.
		Heading = Input.compass.magneticHeading;
		LastHeadingUpdate = Input.compass.timestamp;
		
		if(!_isAvailable || !isEnabled) { return; }
		
		if(Input.location.status == LocationServiceStatus.Initializing) {
			// wait for GPS to startup
			if(Time.realtimeSinceStartup - StartTime > MaxInitializeTime) {
				Input.location.Stop();
				_isAvailable = false;
				isEnabled = false;
			}
		} else
		if(Input.location.status == LocationServiceStatus.Running) {
			// store GPS data
			_isAvailable = true;
			isEnabled = true;
			Latitude = Input.location.lastData.latitude;
			Longitude = Input.location.lastData.longitude;
			HorizontalAccuracy = Input.location.lastData.horizontalAccuracy;
			LastUpdate = Input.location.lastData.timestamp;
		} else
		if(Input.location.status == LocationServiceStatus.Failed || Input.location.status == LocationServiceStatus.Stopped) {
			// the user turned location off, or the service stopped
			_isAvailable = false;
			isEnabled = false;
		}
	}
}
