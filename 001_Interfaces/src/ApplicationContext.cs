using System;

namespace Interfaces
{
    public class ApplicationContext
    {
	    public event EventHandler ScreenTouched;

        /// <summary>
        /// TouchTime is stamped before the event is raised, so handlers already read the new local
        /// time.
        /// </summary>
        public void OnScreenTouched()
        {
			TouchTime = DateTime.Now;
			ScreenTouched?.Invoke(this, null);
        }

	    public DateTime TouchTime { get; private set; }
    }
}
