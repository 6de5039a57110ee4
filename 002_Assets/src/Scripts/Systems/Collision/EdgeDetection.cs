namespace Systems.Collision
{
	// What counts as the aircraft in its top-view image (AircraftModel.edgeDetectionType).
	public enum EdgeDetection
	{
		Alpha = 0,		// opaque pixels on a transparent background
		Luminance = 1,	// darker pixels on a white background
	}
}
