/*
 * Empty marker interface with no members to implement.
 */
namespace LanleLio
{
	public interface IImage
	{
	}
}
