/*
 * Declares a component-engine class with only an empty constructor.
 */
namespace ComponentEngine
{
	public class BlockManager
	{
		public BlockManager()
		{
		}
	}
	
}
