/*
 * Declares MyClass, an empty class whose only member is a parameterless constructor.
 */
namespace LanleLio
{
	public class MyClass
	{
		public MyClass()
		{
		}
	}
}
