using System;

namespace Dispatcher.Controls.Annotations
{
	/// <summary>
	/// Code-analysis marker: the marked parameter is a path to a file or folder, relative to
	/// BasePath when one is given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class PathReferenceAttribute : Attribute
	{
		public PathReferenceAttribute()
		{
		}

		public PathReferenceAttribute([NotNull] string basePath)
		{
			BasePath = basePath;
		}

		public string BasePath { get; private set; }
	}
}
