/*
 * Which API capability a call needs; the mall info query uses Any.
 */
namespace Logic.Api
{
	public enum EApiFunc
	{
		Unknown = 0,
		Any = 1,
		Item = 2,
		Order = 3,
	}
}
