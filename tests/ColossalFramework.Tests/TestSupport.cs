/*
 * Two disposable test helpers. TempDir creates a folder under the system temp path with a new GUID
 * in its name and deletes it with its contents on Dispose. LogCapture records each message sent to
 * Application.logMessageReceived, as type, colon, text, from construction until Dispose. The
 * assembly attribute turns off xUnit's parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ColossalFramework.Tests
{
	/// <summary>
	/// A fresh temporary folder, removed when the test ends.
	/// </summary>
	public sealed class TempDir : IDisposable
	{
		public readonly string path = Path.Combine(Path.GetTempPath(), "cf-tests-" + Guid.NewGuid().ToString("N"));

		public TempDir()
		{
			Directory.CreateDirectory(path);
		}

		public string this[string name]
		{
			get { return Path.Combine(path, name); }
		}

		public void Dispose()
		{
			// An IOException is ignored, so a folder that is still in use does not fail the test.
			try { Directory.Delete(path, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// Collects what the engine's log receives while it is open.
	/// </summary>
	public sealed class LogCapture : IDisposable
	{
		public readonly List<string> lines = new List<string>();

		public LogCapture()
		{
			UnityEngine.Application.logMessageReceived += OnLog;
		}

		void OnLog(string condition, string stackTrace, UnityEngine.LogType type)
		{
			lock (lines)
				lines.Add(type + ": " + condition);
		}

		public string text
		{
			get { lock (lines) return string.Join("\n", lines); }
		}

		public void Dispose()
		{
			UnityEngine.Application.logMessageReceived -= OnLog;
		}
	}
}
