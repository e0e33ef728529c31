using System;

namespace Dispatcher.Helpers
{
    /// <summary>
    /// An action queued to run once the default page is shown again, under a name that keeps it
    /// from being queued twice.
    /// </summary>
    public class ActionItem
    {
        public ActionItem(Action action, string name)
        {
            Action = action;
            Name = name;
        }

        public Action Action { get; }

        public string Name { get; }
    }
}
