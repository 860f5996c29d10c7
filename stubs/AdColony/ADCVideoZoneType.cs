// Stand-in for the AdColony plugin's ADCVideoZoneType (the kind of a video zone; src/ADCVideoZone.cs is the plugin's helper
// that uses it). Written for this project, not AdColony's code. The game names no zone type, so the enum declares none.
public enum ADCVideoZoneType
{
}
