/// <summary>
/// A sound whose volume the SoundOcclusionListener updates from the zones and portals between it and the listener.
/// </summary>
public interface SoundOcclusionSource
{
	bool Exists();
	void UpdateVolume(bool movingObject = false);
}
