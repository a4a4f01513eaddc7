namespace WELRORA.xuEye
{
	/// <summary>
	/// An LED dimmer with several channels.
	/// </summary>
	public interface IDimmer
	{
		void Initialize();
		void Dim(int channel, double factor);
	}
}
