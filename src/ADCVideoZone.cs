/*
 * Holds a video zone's identifier and its zone type, both set by the constructor.
 */
using System;

public class ADCVideoZone
{
	
	public ADCVideoZoneType zoneType;
	public String zoneId = String.Empty;
	
	
	public ADCVideoZone( String newZoneId, ADCVideoZoneType newVideoZoneType)
	{
		zoneId = newZoneId;
		zoneType = newVideoZoneType;
	}

}
