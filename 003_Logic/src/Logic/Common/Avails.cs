/*
 * Values are powers of two, so parts can combine as bit flags.
 */
namespace Logic.Common
{
	public enum EAvalParts
	{
		Login = 1,
		ApiAny = 2,
		ApiItem = 4,
		ApiOrder = 8,
	}
}
