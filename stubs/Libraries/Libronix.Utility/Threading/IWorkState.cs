// Stand-in for Libronix.Utility.Threading: the state of a piece of work that its caller may cancel.
namespace Libronix.Utility.Threading
{
	public interface IWorkState
	{
		bool Canceled { get; }
	}
}
