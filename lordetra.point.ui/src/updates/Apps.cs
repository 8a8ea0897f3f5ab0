using lordetra.point.ui.controls;
using lordetra.updates.shared.updates;

namespace lordetra.point.ui.updates
{
	/// <summary>
	/// Описание приложения в справочнике "Приложения"
	/// </summary>
	internal class Apps
	{
		/// <summary>
		/// Holds no state and does nothing when created.
		/// </summary>
		public Apps()
		{
		}
	}
}
