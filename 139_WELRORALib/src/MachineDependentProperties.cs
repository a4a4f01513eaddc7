namespace WELRORA.Lib {
/// <summary>
/// Encapsulates that what could not otherwise be located within the method.
/// </summary>
public class MachineDependentProperties {
	/// <summary>
	/// The unload position.
	/// </summary>
	public Positions UnloadPosition;
		
	/// <summary>
	/// The initial position.
	/// </summary>
	public Positions InitialPosition;

	/// <summary>
	/// Default constructor.
	/// </summary>
	public MachineDependentProperties() {}
}
}
