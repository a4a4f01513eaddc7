namespace WELRORA.CondorSigma
{
	/// <summary>
	/// What the points of a statistics graph stand for.
	/// </summary>
	public enum GraphDataType
	{
		Measurement,
		Sample,
		Grouping,
		Grading,
	}

	/// <summary>
	/// The distance a force graph plots force against: along one axis or the total path.
	/// </summary>
	public enum ENDistanceTypes
	{
		X,
		Y,
		Z,
		Total,
	}

	/// <summary>
	/// Where the measurements a force graph shows come from.
	/// </summary>
	public enum MeasurementGraphOutput
	{
		UFS,
		LoadMeasurements,
	}

	/// <summary>
	/// A screen that calculates test results of measurements.
	/// </summary>
	public interface IMeasurementCalculationProvider
	{
	}

	/// <summary>
	/// The process-wide context (<see cref="Context"/>).
	/// </summary>
	public interface IContext
	{
	}
}
