/*
 * Holds one field tracker, created with the tracker itself.
 */
namespace WELRORA.SharedClasses
{
	public class SPCFormTracker : ISPCFormTracker
	{
		public IImportTracker<int, int?> FieldTracker
		{
			get { return _fieldTracker; }
		}
		IImportTracker<int, int?> _fieldTracker = new BasicTracker<int, int?>();
	}
}
