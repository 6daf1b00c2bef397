/// <summary>
/// Represents a PubNub event
/// </summary>
public class PubNubEvent {
	public int event_type;
	public int src_id;
	public string value1;
	public string value2;
	
	/// <summary>
	/// Get a unique hash representing this event
	/// </summary>
	public override int GetHashCode() {
		// Equal events always give equal hashes. XOR does let swapped fields collide, e.g. type 1
		// with src 2 and type 2 with src 1.
		int ret = event_type ^ src_id;
		if(value1 != null) { ret ^= value1.GetHashCode(); }
		if(value2 != null) { ret ^= value2.GetHashCode(); }
		return ret;
	}
	
	/// <summary>
	/// Compare whether this event is the same as another
	/// </summary>
	public override bool Equals(object otherObject) {
		PubNubEvent other = otherObject as PubNubEvent;
		if(other == null) return false;
		if(other.event_type != event_type) return false;
		if(other.src_id != src_id) return false;
		// string.Compare counts two nulls as equal, but a null and an empty string as different.
		if(string.Compare(value1, other.value1) != 0) return false;
		if(string.Compare(value2, other.value2) != 0) return false;
		return true;
	}
}
