/*
 * Holds the build mode as a static field, set to DEVELOPMENT.
 */
using UnityEngine;

public class AppConfig 
{
	public enum MODE {DEVELOPMENT,PRODUCTION}

	public static AppConfig.MODE mode = AppConfig.MODE.DEVELOPMENT;

}
