/*
 * Two shared string keys, each equal to its own field name.
 */
namespace Resources.Scripts.GameObjects.Enums
{
	public static class Parameters
	{
		public static string message = "message";
		public static string number = "number";
	}
}
