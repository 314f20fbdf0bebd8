// Stand-in for NDesk.Options (OptionSet, OptionException): the same option syntax, with the parsing handed on
// to the Mono.Options package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace NDesk.Options
{
	public class OptionException : Exception
	{
		public OptionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class OptionSet : IEnumerable
	{
		readonly Mono.Options.OptionSet m_Options = new Mono.Options.OptionSet();

		public OptionSet Add(string prototype, string description, Action<string> action)
		{
			m_Options.Add(prototype, description, action);
			return this;
		}

		/// <summary>
		/// Runs the actions of the options found and returns the arguments that are no options.
		/// </summary>
		public List<string> Parse(IEnumerable<string> arguments)
		{
			try
			{
				return m_Options.Parse(arguments);
			}
			catch (Mono.Options.OptionException ex)
			{
				throw new OptionException(ex.Message, ex);
			}
		}

		public void WriteOptionDescriptions(TextWriter o)
		{
			m_Options.WriteOptionDescriptions(o);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Options.GetEnumerator();
		}
	}
}
