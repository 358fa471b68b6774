/// <summary>
/// The environment a skin's env field names, such as Sunset or Underwater.
/// </summary>
public enum EnvironmentType
{
	Default,
	Day,
	Sunset,
	Moon,
	Underwater
}
