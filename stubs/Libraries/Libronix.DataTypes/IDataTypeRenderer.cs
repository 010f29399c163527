// Stand-in for Libronix.DataTypes.IDataTypeRenderer: the caller's renderer of saved references to display text.
using System.Threading;
using System.Threading.Tasks;

namespace Libronix.DataTypes
{
	public interface IDataTypeRenderer
	{
		Task<string> RenderReference(string reference, string language, CancellationToken cancellationToken);
	}
}
