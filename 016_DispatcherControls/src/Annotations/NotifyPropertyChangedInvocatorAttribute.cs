using System;

namespace Dispatcher.Controls.Annotations
{
	/// <summary>
	/// Code-analysis marker: the marked method raises INotifyPropertyChanged.PropertyChanged for
	/// the property named by its parameter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		public NotifyPropertyChangedInvocatorAttribute()
		{
		}

		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		public string ParameterName { get; private set; }
	}
}
