/*
 * Exception type that carries no data and has only a parameterless constructor.
 */
namespace ColossalFramework.UI
{
	using System;

	public class UIAbortRenderingException : Exception
	{
		public UIAbortRenderingException()
		{
		}
	}
}
