/*
 * Internal class with no fields and only an empty parameterless constructor.
 */
using System.Windows.Forms;

namespace Devices
{
	internal class MiracleProfileCreatorForm
	{
		public MiracleProfileCreatorForm()
		{
		}
	}
}
